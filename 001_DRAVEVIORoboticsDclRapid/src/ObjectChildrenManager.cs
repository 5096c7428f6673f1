/*
 * Turns a parsed RAPID object's child-position record into named source ranges and hands them out
 * on request. The constructor takes the object's ObjectType and an AdaptModule.RobObjectChildren
 * whose generic slots P1, P2 and so on mean different things per type; InitChildren copies each
 * slot the type uses into a matching TextPos field bound to the module. Each getter passes its
 * field through EvaluatePosition, which rejects a field the type never filled and turns all-zero
 * or reversed ranges into TextPos.Empty. Fields are set only during construction, so a getter's
 * answer depends solely on the type and the positions given then. Failures go through
 * ExceptionHelp: GeneralException to ReThrowException, anything else to GenerateException.
 */
using System;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    class ObjectChildrenManager
    {
        /// <summary>
        /// Each child field stays null unless InitChildren assigns it for the current object type,
        /// so null means this kind of object has no such child, while TextPos.Empty means the child
        /// exists but has no usable range.
        /// </summary>
        TextPos _name = null;
        TextPos _dataDeclList = null;
        TextPos _end = null;
        TextPos _local = null;
        /// <summary>
        /// Position of the data type part; read by GetTypePos.
        /// </summary>
        TextPos _tType = null;
        TextPos _expList = null;
        TextPos _expression = null;
        TextPos _paramDeclList = null;
        TextPos _statements = null;
        TextPos _errStatements = null;
        TextPos _undoStatements = null;
        TextPos _varParamTransMode = null;
        TextPos _persParamTransMode = null;
        TextPos _inOutParamTransMode = null;
        TextPos _dimOfConformArr = null;
        TextPos _dataObjRef = null;
        TextPos _objNameRef = null;
        TextPos _argList = null;
        TextPos _sysModAttr = null;
        TextPos _noStepInAttr = null;
        TextPos _viewOnlyAttr = null;
        TextPos _readOnlyAttr = null;
        TextPos _typeDefList = null;
        TextPos _routineDeclList = null;
        TextPos _bwdStatements = null;
        TextPos _thenStatements = null;
        TextPos _elseIfThenStatements = null;
        TextPos _elseStatements = null;
        TextPos _forExpression = null;
        TextPos _toExpression = null;
        TextPos _stepExpression = null;
        TextPos _caseStatementList = null;
        TextPos _recCompList = null;
        /// <summary>
        /// Chooses the slot layout in InitChildren and names the object kind in the
        /// InvalidOperationException message.
        /// </summary>
        ObjectType _type;
        /// <summary>
        /// Passed into every TextPos built by TextPosFromChild.
        /// </summary>
        ModuleInfo _modInfo;

        #region Constructors
        //--------------------------------------------------------------------------
        internal ObjectChildrenManager(ObjectType type, object children, ModuleInfo info)
        {
            // _type and _modInfo must be stored before InitChildren runs, because TextPosFromChild
            // reads _modInfo for every slot it converts.
            _type = type;
            _modInfo = info;
            // The cast is outside any try block, so a children object of another type surfaces as
            // an InvalidCastException straight from the constructor.
            InitChildren(_type, (AdaptModule.RobObjectChildren)children);
        }
        #endregion


        #region Public Methods
        //--------------------------------------------------------------------------
        public TextPos GetName()
        {
            // Same pattern in each getter: a GeneralException goes to ReThrowException, any other
            // exception to GenerateException, and if those helpers return the getter falls through
            // to TextPos.Empty.
            try
            {
                // Filled for constant, variable and persistent declarations (P3), function (P3),
                // trap (P2), required or alternative parameter (P5), label (P1), alias type (P3),
                // record component (P2), module (P1), procedure (P2), for statement (P1, the loop
                // variable) and record declaration (P2).
                return EvaluatePosition(_name, "Name");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetName", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetName", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetDataDeclarationList()
        {
            try
            {
                // Filled for function (P5), trap (P3), module (P7) and procedure (P4)
                // declarations.
                return EvaluatePosition(_dataDeclList, "DataDeclarationList");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetDataDeclarationList", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetDataDeclarationList", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetEnd()
        {
            try
            {
                // Filled for function, module and procedure (P9), trap (P7), while (P3), if (P5),
                // for (P6), test (P4) and record declaration (P4).
                return EvaluatePosition(_end, "End");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetEnd", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetEnd", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetLocal()
        {
            try
            {
                // Filled for constant, variable and persistent declarations, function, trap, alias
                // type, procedure and record declarations, always from P1.
                return EvaluatePosition(_local, "Local");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetLocal", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetLocal", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetTypePos()
        {
            try
            {
                // Filled for constant, variable and persistent declarations (P2), function (P2),
                // required or alternative parameter (P4), alias type (P2) and record component
                // (P1); the error text uses "Type", not the method name.
                return EvaluatePosition(_tType, "Type");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetTypePos", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetTypePos", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetExpressionList()
        {
            try
            {
                // Filled only for constant, variable and persistent declarations, from P4.
                return EvaluatePosition(_expList, "ExpressionList");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetExpressionList", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetExpressionList", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetExpression()
        {
            try
            {
                // Filled for data declarations (P5), return and raise (P1), compact if, elseif
                // part and case part (P1), while (P1), required and optional argument (P2),
                // evaluate-and-call (P1), if (P1) and test (P1).
                return EvaluatePosition(_expression, "Expression");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetExpression", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetExpression", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetParameterDeclarationList()
        {
            try
            {
                // Filled for function (P4), procedure (P3) and optional parameter (P1, where it is
                // the only child).
                return EvaluatePosition(_paramDeclList, "ParameterDeclarationList");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetParameterDeclarationList", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetParameterDeclarationList", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetStatements()
        {
            try
            {
                // Filled for function (P6), trap (P4), compact if, elseif part and case part (P2),
                // while (P2), for (P5), test (P3) and procedure (P5).
                return EvaluatePosition(_statements, "Statements");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetStatements", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetStatements", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetErrorStatements()
        {
            try
            {
                // Filled only for function (P7), trap (P5) and procedure (P7) declarations.
                return EvaluatePosition(_errStatements, "ErrorStatements");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetErrorStatements", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetErrorStatements", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetUndoStatements()
        {
            try
            {
                // Filled only for function (P8), trap (P6) and procedure (P8) declarations.
                return EvaluatePosition(_undoStatements, "UndoStatements");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetUndoStatements", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetUndoStatements", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetVariableParamTransferMode()
        {
            try
            {
                // Filled only for required and alternative parameters, from P1; the string passed
                // here is the one shown in the error message.
                return EvaluatePosition(_varParamTransMode, "VaribleParameterTransferMode");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetVariableParamTransferMode", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetVariableParamTransferMode", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetPersistentParamTransferMode()
        {
            try
            {
                // Filled only for required and alternative parameters, from P2.
                return EvaluatePosition(_persParamTransMode, "PersistentParameterTransferMode");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetPersistentParamTransferMode", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetPersistentParamTransferMode", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetInOutParamTransferMode()
        {
            try
            {
                // Filled only for required and alternative parameters, from P3.
                return EvaluatePosition(_inOutParamTransMode, "InOutParameterTransferMode");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetInOutParamTransferMode", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetInOutParamTransferMode", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetDimensonOfConformantArray()
        {
            try
            {
                // Filled only for required and alternative parameters, from P6.
                return EvaluatePosition(_dimOfConformArr, "DimensonOfConformantArray");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetDimensonOfConformantArray", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetDimensonOfConformantArray", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetDataObjectReference()
        {
            try
            {
                // Filled for connect and assignment statements (P1) and optional arguments (P3).
                return EvaluatePosition(_dataObjRef, "DataObjectReference");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetDataObjectReference", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetDataObjectReference", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetObjectNameReference()
        {
            try
            {
                // Filled for connect and assignment (P2), goto (P1), procedure call (P1) and
                // required and optional arguments (P1).
                return EvaluatePosition(_objNameRef, "ObjectNameReference");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetObjectNameReference", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetObjectNameReference", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetArgumentList()
        {
            try
            {
                // Filled for procedure call and evaluate-and-call statements, both from P2.
                return EvaluatePosition(_argList, "ArgumentList");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetArgumentList", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetArgumentList", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetSystemModuleAttribute()
        {
            try
            {
                // Filled only for modules, from P2.
                return EvaluatePosition(_sysModAttr, "SystemModuleAttribute");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetSystemModuleAttribute", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetSystemModuleAttribute", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetNoStepInAttribute()
        {
            try
            {
                // Filled only for modules, from P3.
                return EvaluatePosition(_noStepInAttr, "NoStepInAttribute");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetNoStepInAttribute", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetNoStepInAttribute", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetViewOnlyAttribute()
        {
            try
            {
                // Filled only for modules, from P4.
                return EvaluatePosition(_viewOnlyAttr, "ViewOnlyAttribute");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetViewOnlyAttribute", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetViewOnlyAttribute", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetReadOnlyAttribute()
        {
            try
            {
                // Filled only for modules, from P5.
                return EvaluatePosition(_readOnlyAttr, "ReadOnlyAttribute");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetReadOnlyAttribute", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetReadOnlyAttribute", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetTypeDefinitionList()
        {
            try
            {
                // Filled only for modules, from P6.
                return EvaluatePosition(_typeDefList, "TypeDefinitionList");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetTypeDefinitionList", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetTypeDefinitionList", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetRoutineDeclarationList()
        {
            try
            {
                // Filled only for modules, from P8.
                return EvaluatePosition(_routineDeclList, "RoutineDeclarationList");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetRoutineDeclarationList", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetRoutineDeclarationList", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetBackwardStatements()
        {
            try
            {
                // Filled only for procedure declarations, from P6; function and trap declarations
                // leave it null.
                return EvaluatePosition(_bwdStatements, "BackwardStatements");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetBackwardStatements", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetBackwardStatements", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetThenStatement()
        {
            try
            {
                // Filled only for if statements, from P2; compact if keeps its body in the
                // statements field instead.
                return EvaluatePosition(_thenStatements, "ThenStatement");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetThenStatement", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetThenStatement", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetElseIfThenStatement()
        {
            try
            {
                // Filled only for if statements, from P3.
                return EvaluatePosition(_elseIfThenStatements, "ElseIfThenStatement");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetElseIfThenStatement", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetElseIfThenStatement", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetElseStatement()
        {
            try
            {
                // Filled only for if statements, from P4.
                return EvaluatePosition(_elseStatements, "ElseStatement");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetElseStatement", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetElseStatement", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetForExpression()
        {
            try
            {
                // Filled only for for statements, from P2.
                return EvaluatePosition(_forExpression, "ForExpression");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetForExpression", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetForExpression", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetToExpression()
        {
            try
            {
                // Filled only for for statements, from P3.
                return EvaluatePosition(_toExpression, "ToExpression");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetToExpression", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetToExpression", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetStepExpression()
        {
            try
            {
                // Filled only for for statements, from P4.
                return EvaluatePosition(_stepExpression, "StepExpression");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetStepExpression", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetStepExpression", e);
            }
            return TextPos.Empty;
        }

        //--------------------------------------------------------------------------
        public TextPos GetCaseStatementList()
        {
            try
            {
                // Filled only for test statements, from P2.
                return EvaluatePosition(_caseStatementList, "CaseStatementList");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetCaseStatementList", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetCaseStatementList", e);
            }
            return TextPos.Empty;   
        }

        //--------------------------------------------------------------------------
        public TextPos GetRecordComponentList()
        {
            try
            {
                // Filled only for record declarations, from P3.
                return EvaluatePosition(_recCompList, "RecordComponentList");
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetRecordComponentList", e);
            } 
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetRecordComponentList", e);
            }
            return TextPos.Empty;   
        }
        #endregion


        #region Private Methods
        //--------------------------------------------------------------------------
        private void InitChildren(ObjectType type, AdaptModule.RobObjectChildren children)
        {
            try
            {
                // Slot meaning depends on the type: P2 is the data type for declarations but the
                // name for a trap or procedure. A type with no case here leaves every field null,
                // so each getter then reports the child as not part of that type.
                switch (type)
                {
                    // Data declarations share one layout: local flag, type, name, array dimension
                    // expression list, then initial value expression.
                    case ObjectType.ConstantDeclaration:
                    case ObjectType.VariableDeclaration:
                    case ObjectType.PersistentDeclaration:
                        #region ConstantDeclaration : VariableDeclaration : PersistentDeclaration
                        _local = TextPosFromChild(children.P1);
                        _tType = TextPosFromChild(children.P2);
                        _name = TextPosFromChild(children.P3);
                        _expList = TextPosFromChild(children.P4);
                        _expression = TextPosFromChild(children.P5);
                        break;
                        #endregion

                    // Functions differ from procedures by having a return type in P2 and no
                    // backward section, which shifts name and all later slots by one.
                    case ObjectType.FunctionDeclaration:
                        #region FunctionDeclaration 
                        _local = TextPosFromChild(children.P1);
                        _tType = TextPosFromChild(children.P2);
                        _name = TextPosFromChild(children.P3);
                        _paramDeclList = TextPosFromChild(children.P4);
                        _dataDeclList = TextPosFromChild(children.P5);
                        _statements = TextPosFromChild(children.P6);
                        _errStatements = TextPosFromChild(children.P7);
                        _undoStatements = TextPosFromChild(children.P8);
                        _end = TextPosFromChild(children.P9);
                        break;
                        #endregion

                    // Traps have neither type nor parameter list, so name moves to P2 and the end
                    // to P7.
                    case ObjectType.TrapDeclaration:
                        #region TrapDeclaration 
                        _local = TextPosFromChild(children.P1);
                        _name = TextPosFromChild(children.P2);
                        _dataDeclList = TextPosFromChild(children.P3); 
                        _statements = TextPosFromChild(children.P4);
                        _errStatements = TextPosFromChild(children.P5);
                        _undoStatements = TextPosFromChild(children.P6);
                        _end = TextPosFromChild(children.P7);
                        break;
                        #endregion

                    // The three transfer-mode slots come first, so the data type lands in P4 and
                    // the name in P5.
                    case ObjectType.RequiredParameter:
                    case ObjectType.AlternativeParameter:
                        #region RequiredParameter : AlternativeParameter
                        _varParamTransMode = TextPosFromChild(children.P1);
                        _persParamTransMode = TextPosFromChild(children.P2);
                        _inOutParamTransMode = TextPosFromChild(children.P3);
                        _tType = TextPosFromChild(children.P4);
                        _name = TextPosFromChild(children.P5);
                        _dimOfConformArr = TextPosFromChild(children.P6);
                        break;
                        #endregion

                    // Only the parameter list is filled; name and type of an optional parameter
                    // stay null.
                    case ObjectType.OptionalParameter:
                        #region OptionalParameter
                        _paramDeclList = TextPosFromChild(children.P1);
                        break;
                        #endregion

                    case ObjectType.LabelStatement:
                        #region LabelStatement
                        _name = TextPosFromChild(children.P1);
                        break;
                        #endregion  
                  
                    case ObjectType.ReturnStatement:
                    case ObjectType.RaiseStatement:
                        #region ReturnStatement : RaiseStatement
                        _expression = TextPosFromChild(children.P1);
                        break;
                        #endregion

                    // Both statement kinds use the same two slots: a data object reference, then
                    // an object name reference.
                    case ObjectType.ConnectStatement:
                    case ObjectType.AssignmentStatement:
                        #region ConnectStatement : AssignmentStatement
                        _dataObjRef = TextPosFromChild(children.P1);
                        _objNameRef = TextPosFromChild(children.P2);
                        break;
                        #endregion

                    case ObjectType.GotoStatement:
                        #region GotoStatement
                        _objNameRef = TextPosFromChild(children.P1);
                        break;
                        #endregion

                    // These three share a condition or case expression in P1 and a statement list
                    // in P2, with no end position.
                    case ObjectType.CompactIfStatement:
                    case ObjectType.ElseifStatementPart:
                    case ObjectType.CaseStatementPart:
                        #region CompactIfStatement : ElseifStatementPart : CaseStatementPart
                        _expression = TextPosFromChild(children.P1);
                        _statements = TextPosFromChild(children.P2);
                        break;
                        #endregion

                    case ObjectType.WhileStatement:
                        #region WhileStatement
                        _expression = TextPosFromChild(children.P1);
                        _statements = TextPosFromChild(children.P2);
                        _end = TextPosFromChild(children.P3);
                        break;
                        #endregion

                    case ObjectType.ProcedureCallStatement:
                        #region ProcedureCallStatement
                        _objNameRef = TextPosFromChild(children.P1);
                        _argList = TextPosFromChild(children.P2);
                        break;
                        #endregion

                    case ObjectType.RequiredArgument:
                        #region RequiredArgument
                        _objNameRef = TextPosFromChild(children.P1);
                        _expression = TextPosFromChild(children.P2);
                        break;
                        #endregion

                    // Like a required argument, plus a data object reference in P3.
                    case ObjectType.OptionalArgument:
                        #region OptionalArgument
                        _objNameRef = TextPosFromChild(children.P1);
                        _expression = TextPosFromChild(children.P2);
                        _dataObjRef = TextPosFromChild(children.P3);
                        break;
                        #endregion

                    case ObjectType.ProcedureEvaluateAndCall:
                        #region ProcedureEvaluateAndCall
                        _expression = TextPosFromChild(children.P1);
                        _argList = TextPosFromChild(children.P2);
                        break;
                        #endregion   
                   
                    case ObjectType.AliasTypeDeclaration:
                        #region AliasTypeDeclaration
                        _local = TextPosFromChild(children.P1);
                        _tType = TextPosFromChild(children.P2);
                        _name = TextPosFromChild(children.P3);
                        break;
                        #endregion
                    
                    case ObjectType.RecordComponentDeclaration:
                        #region RecordComponentDeclaration
                        _tType = TextPosFromChild(children.P1);
                        _name = TextPosFromChild(children.P2);
                        break;
                        #endregion
                    // Module uses all nine slots: name, four attribute flags, then type
                    // definitions, data declarations, routines and end.
                    case ObjectType.Module:
                        #region Module
                        _name = TextPosFromChild(children.P1);
                        _sysModAttr = TextPosFromChild(children.P2);
                        _noStepInAttr = TextPosFromChild(children.P3);
                        _viewOnlyAttr = TextPosFromChild(children.P4);
                        _readOnlyAttr = TextPosFromChild(children.P5);
                        _typeDefList = TextPosFromChild(children.P6);
                        _dataDeclList = TextPosFromChild(children.P7);
                        _routineDeclList = TextPosFromChild(children.P8);
                        _end = TextPosFromChild(children.P9);
                        break;  
                        #endregion

                    // P6 holds the backward statements, which is why error and undo statements sit
                    // in P7 and P8 here.
                    case ObjectType.ProcedureDeclaration:
                        #region ProcedureDeclaration
                        _local = TextPosFromChild(children.P1);
                        _name = TextPosFromChild(children.P2);
                        _paramDeclList = TextPosFromChild(children.P3);
                        _dataDeclList = TextPosFromChild(children.P4);
                        _statements = TextPosFromChild(children.P5);
                        _bwdStatements = TextPosFromChild(children.P6);
                        _errStatements = TextPosFromChild(children.P7);
                        _undoStatements = TextPosFromChild(children.P8);
                        _end = TextPosFromChild(children.P9);
                        break;  
                        #endregion
                        
                    // Then, elseif and else parts each get their own field, unlike the compact if
                    // above.
                    case ObjectType.IfStatement:
                        #region IfStatement
                        _expression = TextPosFromChild(children.P1);
                        _thenStatements = TextPosFromChild(children.P2);
                        _elseIfThenStatements = TextPosFromChild(children.P3);
                        _elseStatements = TextPosFromChild(children.P4);
                        _end = TextPosFromChild(children.P5);
                        break;  
                        #endregion

                    // P1 is the loop variable, stored in the name field, followed by the from, to
                    // and step expressions.
                    case ObjectType.ForStatement:
                        #region ForStatement
                        _name = TextPosFromChild(children.P1);
                        _forExpression = TextPosFromChild(children.P2);
                        _toExpression = TextPosFromChild(children.P3);
                        _stepExpression = TextPosFromChild(children.P4);
                        _statements = TextPosFromChild(children.P5);
                        _end = TextPosFromChild(children.P6);
                        break;  
                        #endregion

                    // P2 holds the case list and P3 the remaining statements.
                    case ObjectType.TestStatement:
                        #region TestStatement
                        _expression = TextPosFromChild(children.P1);
                        _caseStatementList = TextPosFromChild(children.P2);
                        _statements = TextPosFromChild(children.P3);
                        _end = TextPosFromChild(children.P4);
                        break;  
                        #endregion

                    case ObjectType.RecordDeclaration:
                        #region RecordDeclaration
                        _local = TextPosFromChild(children.P1);
                        _name = TextPosFromChild(children.P2);
                        _recCompList = TextPosFromChild(children.P3);
                        _end = TextPosFromChild(children.P4);
                        break; 
                        #endregion
                }
            }
            catch (GeneralException e)
            {
                // A failure partway through leaves fields assigned before it in place and later
                // ones null, provided the helpers return.
                ExceptionHelp.ReThrowException(this, "InitChildren", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "InitChildren", e);
            }
        }

        //--------------------------------------------------------------------------
        private TextPos TextPosFromChild(AdaptModule.PositionObject pos)
        {
            try
            {
                // Copies the four line and column values and ties them to the module stored in
                // _modInfo.
                return new TextPos(_modInfo, pos.startLine, pos.startCol, pos.endLine, pos.endCol);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "TextPosFromChild", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "TextPosFromChild", e);
            }
            // Reached only when an exception helper returns; the calling slot then stays null,
            // which EvaluatePosition later treats as an unsupported child.
            return null;

        }

        //--------------------------------------------------------------------------
        private string InvalidOperationMessage(string name, string objType)
        {
            try
            {
                // For example GetName on an IfStatement gives "Name is not a part of IfStatement",
                // since InitChildren never sets the name for that type.
                return string.Format("{0} is not a part of {1}", name, objType);
            }
            catch (Exception e)
            {
                // Formatting failure is traced under the label "InvalidOperationString" and yields
                // an empty message, so building the message itself never throws.
                ExceptionHelp.TraceHandledSystemExceptions(this, "InvalidOperationString", e);
                return string.Empty;
            }
        }

        //--------------------------------------------------------------------------
        private TextPos EvaluatePosition(TextPos pos, string name)
        {
            try
            {
                // A null field means the type has no such child. The exception is thrown inside
                // this method's own try, so it reaches the catch (Exception) below and goes to
                // GenerateException rather than straight to the caller.
                if (pos == null)
                {
                    throw new InvalidOperationException(InvalidOperationMessage(name, _type.ToString()));
                }

                // Start and end all zero marks a child absent from the source text. This must come
                // first: (0,0)-(0,0) would pass both reversed-range checks below and be returned
                // as is.
                if (pos.StartRow == 0 && pos.StartColumn == 0 && pos.EndRow == 0 && pos.EndColumn == 0)
                {
                    return TextPos.Empty;
                }

                // End row before start row, for example rows 5 to 4, is treated as empty.
                if (pos.EndRow < pos.StartRow)
                {
                    return TextPos.Empty;
                }

                // On a single row, start column after end column, for example row 3 from column 10
                // to column 2, is treated as empty; equal columns pass through.
                if (pos.EndRow == pos.StartRow && pos.StartColumn > pos.EndColumn)
                {
                    return TextPos.Empty;
                }
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "EvaluatePosition", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "EvaluatePosition", e);
            }
            // Any range passing all checks comes back as the same TextPos instance.
            return pos;
        }
        #endregion
    }
}
