/*
 * Gives callers the text positions of the parts of one Rapid object, such as the name, declaration
 * lists, statement lists, parameter transfer modes and argument list, by forwarding each request
 * to an ObjectChildrenManager. ObjectChildrenBase keeps the object type and its own copy of the
 * ModuleInfo. ObjectChildren adds the manager, which it builds once in its constructor from the
 * type, the raw children object and the caller's ModuleInfo. Every getter wraps its single
 * forwarding call in the same two catch clauses. It returns TextPos.Empty only when the
 * ExceptionHelp call comes back without throwing.
 */
using System;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// Class ObjectChildrenBase.
    /// </summary>
    public class ObjectChildrenBase
    {
        /// <summary>
        /// Set once in the constructor and never changed, because there is no setter.
        /// </summary>
        private ObjectType _type;
        /// <summary>
        /// Stays null when the constructor gets a null ModuleInfo. Otherwise it holds a copy made
        /// by the ModuleInfo copy constructor, which shares the source's TaskInfo but starts with
        /// no cached RobSymbolDynamic.
        /// </summary>
        private ModuleInfo _mInfo;

        /// <summary>
        /// Object constructor.
        /// </summary>
        public ObjectChildrenBase(ObjectType type, ModuleInfo info)
        {
            try {
                _type = type;
                // A null ModuleInfo is accepted and leaves the ModuleInfo property null, so
                // readers of that property must allow for null.
                if (info != null) {
                    // The copy has its own name, URL and module type fields, so later Name or Type
                    // changes on the caller's object do not reach it.
                    _mInfo = new ModuleInfo(info);
                }
            } catch (GeneralException error) {
                // GeneralException has to be caught before Exception, because C# rejects a catch
                // clause that comes after a broader clause for a base type.
                ExceptionHelp.ReThrowException(this, "ObjectChildrenBase", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "ObjectChildrenBase", error);
            }
        }

        /// <summary>
        /// Object property Type.
        /// </summary>
        public ObjectType Type
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// Object property ModuleInfo.
        /// </summary>
        public ModuleInfo ModuleInfo
        {
            get
            {
                return _mInfo;
            }
        }
    }

    /// <summary>
    /// Class ObjectChildren.
    /// </summary>
    public class ObjectChildren : ObjectChildrenBase
    {
        /// <summary>
        /// Created once in the constructor and used by every getter. It stays null if its
        /// construction failed and the helper returned instead of throwing; every getter then ends
        /// in its Exception clause.
        /// </summary>
        private ObjectChildrenManager _manager;

        /// <summary>
        /// ObjectChildren constructor.
        /// </summary>
        public ObjectChildren(ObjectType type, ModuleInfo info, object children) : base(type, info)
        {
            try {
                // The manager is given the caller's ModuleInfo itself, not the copy that the base
                // constructor stored.
                _manager = new ObjectChildrenManager(type, children, info);
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "ObjectChildren", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "ObjectChildren", error);
            }
        }

        /// <summary>
        /// Returns the name element textposition.
        /// </summary>
        public TextPos GetName()
        {
            try {
                // The position comes from the manager unchanged; this class adds only the error
                // wrapping around it.
                return _manager.GetName();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetName", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetName", error);
            }
            // Reached only when a helper call returns instead of throwing, so callers can test for
            // TextPos.Empty to detect a failed lookup.
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the data declaration list textposition.
        /// </summary>
        public TextPos GetDataDeclarationList()
        {
            try {
                return _manager.GetDataDeclarationList();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetDataDeclarationList", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetDataDeclarationList", error);
            }
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the end textposition.
        /// </summary>
        public TextPos GetEnd()
        {
            try {
                // Same pattern as GetName. The method-name string passed to the helpers identifies
                // which getter failed.
                return _manager.GetEnd();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetEnd", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetEnd", error);
            }
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the local element textposition.
        /// </summary>
        public TextPos GetLocal()
        {
            try {
                return _manager.GetLocal();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetLocal", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetLocal", error);
            }
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the typepos element textposition.
        /// </summary>
        public TextPos GetTypePos()
        {
            try {
                return _manager.GetTypePos();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetTypePos", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetTypePos", error);
            }
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the expression list textposition.
        /// </summary>
        public TextPos GetExpressionList()
        {
            try {
                return _manager.GetExpressionList();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetExpressionList", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetExpressionList", error);
            }
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the expression textposition.
        /// </summary>
        public TextPos GetExpression()
        {
            try {
                return _manager.GetExpression();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetExpression", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetExpression", error);
            }
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the parameter declaration list textposition.
        /// </summary>
        public TextPos GetParameterDeclarationList()
        {
            try {
                return _manager.GetParameterDeclarationList();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetParameterDeclarationList", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetParameterDeclarationList", error);
            }
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the statement list textposition.
        /// </summary>
        public TextPos GetStatements()
        {
            try {
                return _manager.GetStatements();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetStatements", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetStatements", error);
            }
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the error statement list textposition.
        /// </summary>
        public TextPos GetErrorStatements()
        {
            try {
                // GetStatements, GetErrorStatements and GetUndoStatements each ask the manager
                // separately. Nothing in this class caches a result, so each call reaches the
                // manager again.
                return _manager.GetErrorStatements();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetErrorStatements", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetErrorStatements", error);
            }
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the undo statement list textposition.
        /// </summary>
        public TextPos GetUndoStatements()
        {
            try {
                return _manager.GetUndoStatements();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetUndoStatements", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetUndoStatements", error);
            }
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the variable parameter transfer mode.
        /// </summary>
        public TextPos GetVariableParamTransferMode()
        {
            try {
                return _manager.GetVariableParamTransferMode();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetVariableParamTransferMode", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetVariableParamTransferMode", error);
            }
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the persitent parameter transfer mode.
        /// </summary>
        public TextPos GetPersistentParamTransferMode()
        {
            try {
                return _manager.GetPersistentParamTransferMode();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetPersistentParamTransferMode", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetPersistentParamTransferMode", error);
            }
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the inout parameter transfer mode.
        /// </summary>
        public TextPos GetInOutParamTransferMode()
        {
            try {
                return _manager.GetInOutParamTransferMode();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetInOutParamTransferMode", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetInOutParamTransferMode", error);
            }
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the dimension of conformand array textposition.
        /// </summary>
        public TextPos GetDimensonOfConformantArray()
        {
            try {
                // The name is spelled exactly as on the manager, GetDimensonOfConformantArray, so
                // a rename has to change both sides together.
                return _manager.GetDimensonOfConformantArray();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetDimensonOfConformantArray", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetDimensonOfConformantArray", error);
            }
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the data object refernce textposition.
        /// </summary>
        public TextPos GetDataObjectReference()
        {
            try {
                return _manager.GetDataObjectReference();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetDataObjectReference", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetDataObjectReference", error);
            }
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the object name refernce textposition.
        /// </summary>
        public TextPos GetObjectNameReference()
        {
            try {
                return _manager.GetObjectNameReference();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetObjectNameReference", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetObjectNameReference", error);
            }
            return TextPos.Empty;
        }

        /// <summary>
        /// Returns the argument list textposition.
        /// </summary>
        public TextPos GetArgumentList()
        {
            try {
                return _manager.GetArgumentList();
            } catch (GeneralException error) {
                ExceptionHelp.ReThrowException(this, "GetArgumentList", error);
            } catch (Exception error) {
                ExceptionHelp.GenerateException(this, "GetArgumentList", error);
            }
            // As in every getter of this class, TextPos.Empty is the only value returned on
            // failure.
            return TextPos.Empty;
        }
    }
}
