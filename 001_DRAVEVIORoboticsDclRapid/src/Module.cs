/*
 * Wraps one program module reached through an integer client handle, and exposes its text,
 * symbols, statement structure and edit operations as thin calls into AdaptModule, plus AdaptTask
 * for the file name. The constructor copies the given ModuleInfo and connects to its Url, and
 * almost every later call passes that _moduleClient handle. A task handle and an ObjectBrowser are
 * created lazily, only when FileName or Routines first needs them, and Dispose releases all three.
 * Each member follows the same shape: GeneralException goes to ExceptionHelp.ReThrowException, any
 * other exception to GenerateException (a few edit methods use ReThrowException for both), and the
 * preset default after the catch is returned only if those helpers return. Higher-level members
 * such as CreateProcedure, SetModuleType, ProcedureExtension and ModPossible compose the lower
 * calls, building source text or looking up a routine and then writing or locating it.
 */
namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    using DRAVEVIO.Robotics;
    using DRAVEVIO.Robotics.Dcl;
    using System;
    using System.Collections;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Holds native client handles, so instances must be disposed; a using block works through the
    /// explicit IDisposable.Dispose, and cleanup runs in the Dispose(bool) override of DclBase.
    /// </summary>
    public class Module : DclBase, IDisposable
    {
        /// <summary>
        /// Set only with new ModuleInfo(...) from the caller's value, in the constructor and in the
        /// Info setter, and handed out the same way by the Info getter, so callers never hold the
        /// stored reference.
        /// </summary>
        private ModuleInfo _moduleInfo;
        /// <summary>
        /// Null until the ObjectBrowser property first needs it; it is reused across Routines calls
        /// and disposed only on the disposing path of Dispose(bool).
        /// </summary>
        private ObjectBrowser _objectBrowser;
        /// <summary>
        /// Zero means not connected. AdaptModule.Connect fills it in the constructor, every
        /// AdaptModule call passes it, and Dispose disconnects it and sets it back to zero.
        /// </summary>
        private int _moduleClient;
        /// <summary>
        /// Zero until TaskConnect runs, which only the FileName getter triggers. Dispose
        /// disconnects it before the module handle.
        /// </summary>
        private int _taskClient;

        /// <summary>
        /// Copies the module description and opens the module connection that every other member
        /// relies on.
        /// </summary>
        public Module(ModuleInfo moduleInfo)
        {
            try
            {
                // Both handles and the browser are reset before Connect, so they hold their
                // unconnected values if Connect throws part way.
                this._taskClient = 0;
                this._moduleClient = 0;
                this._objectBrowser = null;
                this._moduleInfo = new ModuleInfo(moduleInfo);
                // The out argument writes the new handle straight into the field. It uses the Url
                // of the argument, which equals the one in the copy just made.
                AdaptModule.Connect(moduleInfo.Url, out this._moduleClient, DclBase.ClientID);
            }
            catch (GeneralException exception)
            {
                // Passes the class name as a string rather than this, because the object is not
                // yet fully built.
                ExceptionHelp.ReThrowException("Module", "Module", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException("Module", "Module", exception);
            }
        }

        /// <summary>
        /// Releases the browser and both native handles once; the IsDisposed check makes any later
        /// call a no-op. Only the disposing path touches the managed ObjectBrowser, while the two
        /// handles are disconnected on either path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!base.IsDisposed)
                {
                    try
                    {
                        // Managed objects are disposed only when disposing is true; on the other
                        // path the browser is left alone.
                        if (disposing && (this._objectBrowser != null))
                        {
                            this._objectBrowser.Dispose();
                            this._objectBrowser = null;
                        }
                        // The task handle is disconnected before the module handle. Each handle is
                        // zeroed right after its disconnect, so a repeated pass would not
                        // disconnect it twice.
                        if (this._taskClient != 0)
                        {
                            AdaptTask.Disconnect(this._taskClient);
                            this._taskClient = 0;
                        }
                        if (this._moduleClient != 0)
                        {
                            AdaptModule.Disconnect(this._moduleClient);
                            this._moduleClient = 0;
                        }
                    }
                    finally
                    {
                        // In finally, so DclBase still marks the object disposed even if a
                        // disconnect throws.
                        base.Dispose(disposing);
                    }
                }
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "Dispose", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "Dispose", exception);
            }
        }

        /// <summary>
        /// Asks the adapter for the module's change counter on every read; nothing is cached here.
        /// </summary>
        public int ChangeCount
        {
            get
            {
                // Starts at -1 and is passed by ref, so -1 comes back if the adapter leaves it
                // untouched.
                int changeCount = -1;
                try
                {
                    AdaptModule.AdaptGetChangeCount(this._moduleClient, ref changeCount);
                }
                catch (GeneralException exception)
                {
                    ExceptionHelp.ReThrowException(this, "get ChangeCount", exception);
                }
                catch (Exception exception)
                {
                    ExceptionHelp.GenerateException(this, "get ChangeCount", exception);
                }
                return changeCount;
            }
        }

        /// <summary>
        /// Returns only the adapter's yes/no for textPos; ModPossible returns the matching
        /// positions themselves.
        /// </summary>
        public bool ContainsModPosObjects(TextPos textPos)
        {
            bool containsModPos = false;
            try
            {
                containsModPos = AdaptModule.IsModPossible(this._moduleClient, textPos);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "ContainsModPosObjects", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "ContainsModPosObjects", exception);
            }
            return containsModPos;
        }

        /// <summary>
        /// Inserts an empty procedure skeleton after position. For Name "Main" the inserted text is
        /// a blank line, then "\tPROC Main()", "\t\t&lt;SMT&gt;" and "\tENDPROC", each ending in a
        /// newline.
        /// </summary>
        public void CreateProcedure(TextPos position, string Name)
        {
            try
            {
                // An empty name is rejected. A null Name fails on .Length with a
                // NullReferenceException, which the second catch passes to ReThrowException.
                if (Name.Length == 0)
                {
                    throw new ArgumentOutOfRangeException("Name");
                }
                StringBuilder builder = new StringBuilder();
                builder.Append("\n");
                builder.Append("\tPROC ");
                builder.Append(Name);
                builder.Append("()\n");
                builder.Append("\t\t<SMT>\n");
                builder.Append("\tENDPROC\n");
                // Goes through the SetText overload that fixes QueryMode.Try, with InsertAfter, so
                // the text is added after position rather than replacing it.
                this.SetText(position, builder.ToString(), ReplaceMode.InsertAfter);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "CreateProcedure", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.ReThrowException(this, "CreateProcedure", exception);
            }
        }

        /// <summary>
        /// The explicit interface method calls DclBase's parameterless Dispose, so using blocks
        /// such as the one in PasteFromModule release the object through the base class.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Copies range into the adapter's buffer; PasteFromBuffer is the matching step that writes
        /// it back out.
        /// </summary>
        internal void CopyToBuffer(TextPos range)
        {
            try
            {
                if (range == null)
                {
                    throw new ArgumentNullException(" range cannot be null! ");
                }
                // The cast to object forces a reference comparison, so only the TextPos.Empty
                // instance itself is rejected; a different TextPos with the same values passes.
                if ((object) range == (object) TextPos.Empty)
                {
                    throw new ArgumentException(" range cannot be TextPos.Empty! ");
                }
                AdaptModule.CopyToBuffer(this._moduleClient, range);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "CopyToBuffer", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.ReThrowException(this, "CopyToBuffer", exception);
            }
        }

        /// <summary>
        /// Forwards to the adapter together with the stored module info; declarationPos is filled
        /// only by the adapter.
        /// </summary>
        public void GetObjectListExt(string symbolUrl, RobObjectListType type, out TextPos declarationPos)
        {
            try
            {
                AdaptModule.GetObjectListExt(this._moduleClient, this._moduleInfo, symbolUrl, type, out declarationPos);
            }
            catch (GeneralException exception)
            {
                // The out parameter has to be assigned on every path the compiler sees, including
                // these catch blocks, so it is set to null before the helper call.
                declarationPos = null;
                // The URL and the type are attached as context strings for the wrapped exception.
                ExceptionHelp.ReThrowException(this, "GetObjectListExt", exception, new string[] { "Url: ", symbolUrl, "; Type: ", type.ToString() });
            }
            catch (Exception exception)
            {
                declarationPos = null;
                ExceptionHelp.GenerateException(this, "GetObjectListExt", exception, new string[] { "Url: ", symbolUrl, "; Type: ", type.ToString() });
            }
        }

        /// <summary>
        /// Asks the adapter which object covers textRange for the given destination kind, then
        /// repackages the raw coordinates and attributes as an ObjectInfo.
        /// </summary>
        public ObjectInfo GetObject(TextPos textRange, ObjectDestination objectDest)
        {
            ObjectType fType;
            ObjectExpType fExpType;
            string dataType;
            int startRow;
            int startColumn;
            int endRow;
            int endColumn;
            int index;
            int smtListLength;
            ObjectInfo info = null;
            try
            {
                AdaptModule.GetObject(this._moduleClient, textRange, objectDest, out startRow, out startColumn, out endRow, out endColumn, out fType, out fExpType, out dataType, out index, out smtListLength);
                // Rebuilds the position bound to this module's info from the four coordinates the
                // adapter returned.
                TextPos objPos = new TextPos(this._moduleInfo, startRow, startColumn, endRow, endColumn);
                info = new ObjectInfo(objPos, fType, fExpType, dataType, index, smtListLength);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetObject", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetObject", exception);
            }
            return info;
        }

        /// <summary>
        /// Fetches the child structure of the object at position and wraps it in a class chosen by
        /// the object's type. If the call fails, null is returned after the catch, provided the
        /// helpers return.
        /// </summary>
        public ObjectChildrenBase GetObjectChildren(TextPos position)
        {
            ObjectType fType;
            // Created before the call because it is passed by ref into the adapter.
            AdaptModule.RobObjectChildren fChildren = new AdaptModule.RobObjectChildren();
            try
            {
                AdaptModule.GetObjectChildren(this._moduleClient, position, out fType, ref fChildren);
                // For example an IfStatement yields ObjectChildrenIfStatement, and an
                // AssignmentStatement falls into the shared ObjectChildren group below.
                switch (fType)
                {
                    // Six types get their own subclass; each receives the raw fChildren together
                    // with the module info.
                    case ObjectType.Module:
                        return new ObjectChildrenModule(fType, this._moduleInfo, fChildren);

                    case ObjectType.ProcedureDeclaration:
                        return new ObjectChildrenProcDecl(fType, this._moduleInfo, fChildren);

                    case ObjectType.IfStatement:
                        return new ObjectChildrenIfStatement(fType, this._moduleInfo, fChildren);

                    case ObjectType.ForStatement:
                        return new ObjectChildrenForStatement(fType, this._moduleInfo, fChildren);

                    case ObjectType.TestStatement:
                        return new ObjectChildrenTestStatement(fType, this._moduleInfo, fChildren);

                    case ObjectType.RecordDeclaration:
                        return new ObjectChildrenRecordDecl(fType, this._moduleInfo, fChildren);

                    // This group of declarations, parameters, statements and arguments shares the
                    // generic ObjectChildren wrapper, which still gets fChildren.
                    case ObjectType.ConstantDeclaration:
                    case ObjectType.VariableDeclaration:
                    case ObjectType.PersistentDeclaration:
                    case ObjectType.FunctionDeclaration:
                    case ObjectType.TrapDeclaration:
                    case ObjectType.RequiredParameter:
                    case ObjectType.OptionalParameter:
                    case ObjectType.AlternativeParameter:
                    case ObjectType.LabelStatement:
                    case ObjectType.ReturnStatement:
                    case ObjectType.RaiseStatement:
                    case ObjectType.ConnectStatement:
                    case ObjectType.GotoStatement:
                    case ObjectType.AssignmentStatement:
                    case ObjectType.CompactIfStatement:
                    case ObjectType.WhileStatement:
                    case ObjectType.ProcedureCallStatement:
                    case ObjectType.ElseifStatementPart:
                    case ObjectType.CaseStatementPart:
                    case ObjectType.RequiredArgument:
                    case ObjectType.OptionalArgument:
                    case ObjectType.ProcedureEvaluateAndCall:
                    case ObjectType.AliasTypeDeclaration:
                    case ObjectType.RecordComponentDeclaration:
                        return new ObjectChildren(fType, this._moduleInfo, fChildren);

                    // Any other type gets only the base wrapper, and the fetched fChildren are not
                    // passed on.
                    default:
                        return new ObjectChildrenBase(fType, this._moduleInfo);
                }
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetObjectChildren", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetObjectChildren", exception);
            }
            return null;
        }

        /// <summary>
        /// Turns two row/column points into the statement range the adapter reports for them.
        /// </summary>
        public TextPos GetStatementsRange(int firstRow, int firstCol, int secondRow, int secondCol)
        {
            // Stays TextPos.Empty if no range comes back. The exclusion status produced by the
            // adapter is discarded.
            TextPos outRange = TextPos.Empty;
            try
            {
                int exclusionStatus = 0;
                AdaptModule.GetStatementsRange(this._moduleClient, this._moduleInfo, firstRow, firstCol, secondRow, secondCol, out outRange, out exclusionStatus);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetStatementsRange", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetStatementsRange", exception);
            }
            return outRange;
        }

        /// <summary>
        /// The same as GetObject with ObjectDestination.Statement; it adds only its own method name
        /// to the exception context.
        /// </summary>
        public ObjectInfo GetStatement(TextPos textRange)
        {
            ObjectInfo statementInfoFlat = null;
            try
            {
                statementInfoFlat = this.GetObject(textRange, ObjectDestination.Statement);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetStatement", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetStatement", exception);
            }
            return statementInfoFlat;
        }

        /// <summary>
        /// Returns the adapter's argument list for the call at textRange; GetTextPosFromArgumentNr
        /// scans this list.
        /// </summary>
        public ArgumentInfo[] GetRoutineArguments(TextPos textRange)
        {
            ArgumentInfo[] arguments = null;
            try
            {
                AdaptModule.GetRoutineArguments(this._moduleClient, textRange, out arguments);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetRoutineArguments", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetRoutineArguments", exception);
            }
            return arguments;
        }

        /// <summary>
        /// Returns the raw SymbolInfo list of the routine's parameters; GetRoutineInstrParameters
        /// makes the same call and then converts the entries.
        /// </summary>
        public SymbolInfo[] GetRoutineParameters(string symbolUrl)
        {
            SymbolInfo[] parameters = null;
            try
            {
                AdaptModule.ModuleGetRoutineParameters(this._moduleClient, symbolUrl, out parameters);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetRoutineParameters", exception, new string[] { "Url: ", symbolUrl });
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetRoutineParameters", exception, new string[] { "Url: ", symbolUrl });
            }
            return parameters;
        }

        /// <summary>
        /// Converts each parameter symbol through ToInstructionParameter, which costs one
        /// GetSymbolProperties round trip per parameter, and stores the results in reverse order.
        /// </summary>
        public InstructionParameter[] GetRoutineInstrParameters(string symbolUrl)
        {
            SymbolInfo[] infoArray = null;
            InstructionParameter[] parameterArray = null;
            try
            {
                AdaptModule.ModuleGetRoutineParameters(this._moduleClient, symbolUrl, out infoArray);
                // A null array from the adapter would fail here on Length and land in the general
                // catch.
                parameterArray = new InstructionParameter[infoArray.Length];
                // Writing from the end reverses the order: adapter entries a, b, c produce c, b,
                // a. An empty list produces an empty array.
                int index = infoArray.Length - 1;
                for (int i = 0; i < infoArray.Length; i++)
                {
                    parameterArray[index--] = this.ToInstructionParameter(infoArray[i]);
                }
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetRoutineInstrParameters", exception, new string[] { "Url: ", symbolUrl });
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetRoutineInstrParameters", exception, new string[] { "Url: ", symbolUrl });
            }
            return parameterArray;
        }

        /// <summary>
        /// Builds an editable parameter description from a parameter symbol, using its properties
        /// looked up by URL.
        /// </summary>
        public InstructionParameter ToInstructionParameter(SymbolInfo symbolInfo)
        {
            // Checked outside the try, so this ArgumentException reaches the caller directly and
            // is not wrapped by ExceptionHelp.
            if (symbolInfo.Type != SymbolType.Parameter)
            {
                throw new ArgumentException(string.Format("SymbolInfo.Type must be of SymbolType.Parameter! Passed SymbolType = {0}", symbolInfo.Type.ToString()));
            }
            SymbolData symbolData = null;
            try
            {
                symbolData = this.GetSymbolProperties(symbolInfo.Url);
                // Visible copies Required, Value starts as the literal "<EXP>", and Symbol ties
                // the symbol back to this module.
                return new InstructionParameter { Name = symbolInfo.Name, AlternativeParNo = symbolData.AlternativeParameterNumber, ArgumentNr = symbolData.ParameterNumber, DataType = symbolData.DataType, DataTypeUrl = symbolData.DataTypeUrl, Dimension = symbolData.Dimension, Required = symbolData.Required, Symbol = new Symbol(symbolInfo, this), Visible = symbolData.Required, Value = "<EXP>" };
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "ToInstructionParameter", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.ReThrowException(this, "ToInstructionParameter", exception);
            }
            return null;
        }

        /// <summary>
        /// Asks the adapter for the symbol at textRange and returns its name, URL and type as a
        /// SymbolInfo.
        /// </summary>
        public SymbolInfo GetSymbol(TextPos textRange)
        {
            string fUrl = string.Empty;
            string fName = string.Empty;
            SymbolType fSymType = SymbolType.Alias;
            SymbolInfo info = null;
            try
            {
                AdaptModule.GetSymbol(this._moduleClient, textRange, out fUrl, out fName, out fSymType);
                info = new SymbolInfo(fName, fUrl, fSymType);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetSymbol", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetSymbol", exception);
            }
            return info;
        }

        /// <summary>
        /// Looks up a function by name in two passes. First it searches by scope from the module
        /// URL; if that finds nothing, it searches by block with local visibility only. The first
        /// hit is returned, or null when both passes are empty.
        /// </summary>
        public SymbolInfo GetFunction(string name)
        {
            SymbolInfo[] infoArray = null;
            try
            {
                SearchPropertiesLimited searchProperties;
                // Starts from reset search properties, so only the fields set below differ from
                // the defaults.
                SearchPropertiesLimited.ResetSearchProperties(out searchProperties);
                searchProperties.Types = SymbolType.Function;
                searchProperties.Method = SymbolSearchMethod.Scope;
                // A new Rapid object is opened for each lookup and disposed when the using block
                // ends.
                using (Rapid rapid = new Rapid())
                {
                    infoArray = rapid.SearchSymbols(searchProperties, string.Empty, name, this._moduleInfo.Url);
                    if (infoArray.Length < 1)
                    {
                        // Runs only when the scope search found nothing; global visibility is
                        // turned off and local visibility turned on for this second pass.
                        searchProperties.Method = SymbolSearchMethod.Block;
                        searchProperties.GlobalVisibility = false;
                        searchProperties.LocalVisibility = true;
                        infoArray = rapid.SearchSymbols(searchProperties, string.Empty, name, this._moduleInfo.Url);
                    }
                    // When several symbols match, only the first is returned.
                    if (infoArray.Length > 0)
                    {
                        return infoArray[0];
                    }
                }
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetFunction", exception, new string[] { "Function: ", name });
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetFunction", exception, new string[] { "Function: ", name });
            }
            return null;
        }

        /// <summary>
        /// Same two-pass lookup as GetFunction, but for procedures, with builtin and installed
        /// symbols excluded from both passes.
        /// </summary>
        public SymbolInfo GetRoutine(string name)
        {
            SymbolInfo[] infoArray = null;
            try
            {
                SearchPropertiesLimited searchProperties;
                SearchPropertiesLimited.ResetSearchProperties(out searchProperties);
                searchProperties.Types = SymbolType.Procedure;
                searchProperties.Builtin = false;
                searchProperties.Installed = false;
                searchProperties.Method = SymbolSearchMethod.Scope;
                using (Rapid rapid = new Rapid())
                {
                    infoArray = rapid.SearchSymbols(searchProperties, string.Empty, name, this._moduleInfo.Url);
                    if (infoArray.Length < 1)
                    {
                        searchProperties.Method = SymbolSearchMethod.Block;
                        searchProperties.GlobalVisibility = false;
                        searchProperties.LocalVisibility = true;
                        infoArray = rapid.SearchSymbols(searchProperties, string.Empty, name, this._moduleInfo.Url);
                    }
                    if (infoArray.Length > 0)
                    {
                        return infoArray[0];
                    }
                }
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetRoutine", exception, new string[] { "Routine: ", name });
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetRoutine", exception, new string[] { "Routine: ", name });
            }
            return null;
        }

        /// <summary>
        /// Asks the adapter for the routine at textRange; ProcedureExtension(TextPos) starts from
        /// this.
        /// </summary>
        public SymbolInfo GetRoutine(TextPos textRange)
        {
            string fUrl;
            string fName;
            SymbolType fSymType;
            SymbolInfo info = null;
            try
            {
                AdaptModule.GetRoutine(this._moduleClient, textRange, out fUrl, out fName, out fSymType);
                info = new SymbolInfo(fName, fUrl, fSymType);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetRoutine", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetRoutine", exception);
            }
            return info;
        }

        public void GetSymbolDeclaration(string symbolUrl, out TextPos declarationPos, out TextPos valuePos)
        {
            // Both outputs start as null so they are assigned on every path; the adapter then
            // fills them with the declaration range and the value range.
            declarationPos = null;
            valuePos = null;
            try
            {
                AdaptModule.GetSymbolDeclaration(this._moduleClient, symbolUrl, this._moduleInfo, out declarationPos, out valuePos);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetSymbolDeclaration", exception, new string[] { "Url: ", symbolUrl });
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetSymbolDeclaration", exception, new string[] { "Url: ", symbolUrl });
            }
        }

        /// <summary>
        /// Searches symbols of one data type from the start point of textRange; the end point of
        /// the range is not used.
        /// </summary>
        public SymbolInfo[] SearchSymbolByDataType(TextPos textRange, string dataType, SymbolSearchMethod method, string blockUrl, bool bRecursive)
        {
            SymbolInfo[] symbols = null;
            try
            {
                // Built with new and then Reset, unlike the static ResetSearchProperties used in
                // GetFunction. Types is left at its reset value here.
                SearchPropertiesLimited searchProperties = new SearchPropertiesLimited();
                searchProperties.Reset();
                searchProperties.Method = method;
                // Only the start row and column become the search position, cast to uint. A null
                // textRange fails here and goes to GenerateException.
                searchProperties.Line = (uint) textRange.StartRow;
                searchProperties.Column = (uint) textRange.StartColumn;
                searchProperties.Recursive = bRecursive;
                AdaptModule.SearchSymbolsByDataType(this._moduleClient, searchProperties, blockUrl, dataType, out symbols);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbolByDataType", exception, new string[] { "Url: ", blockUrl, "; DataType: ", dataType });
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "SearchSymbolByDataType", exception, new string[] { "Url: ", blockUrl, "; DataType: ", dataType });
            }
            return symbols;
        }

        /// <summary>
        /// Same setup as SearchSymbolByDataType, but it filters by symbol type. The type is set in
        /// the properties and also passed to the adapter.
        /// </summary>
        public SymbolInfo[] SearchSymbolBySymbolTypes(TextPos textRange, SymbolType type, SymbolSearchMethod method, string blockUrl, bool bRecursive)
        {
            SymbolInfo[] symbols = null;
            try
            {
                SearchPropertiesLimited searchProperties = new SearchPropertiesLimited();
                searchProperties.Reset();
                searchProperties.Method = method;
                searchProperties.Line = (uint) textRange.StartRow;
                searchProperties.Column = (uint) textRange.StartColumn;
                searchProperties.Recursive = bRecursive;
                searchProperties.Types = type;
                AdaptModule.SearchSymbolsBySymbolTypes(this._moduleClient, searchProperties, blockUrl, type, out symbols);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbolBySymbolTypes", exception, new string[] { "Url: ", blockUrl, "; DataType: ", type.ToString() });
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "SearchSymbolBySymbolTypes", exception, new string[] { "Url: ", blockUrl, "; DataType: ", type.ToString() });
            }
            return symbols;
        }

        /// <summary>
        /// Same setup, filtering symbol names by a regular expression that the adapter receives as
        /// a string.
        /// </summary>
        public SymbolInfo[] SearchSymbolsByRegularExpression(TextPos textRange, string regExp, SymbolSearchMethod method, string blockUrl, bool bRecursive)
        {
            SymbolInfo[] symbols = null;
            try
            {
                SearchPropertiesLimited searchProperties = new SearchPropertiesLimited();
                searchProperties.Reset();
                searchProperties.Method = method;
                searchProperties.Line = (uint) textRange.StartRow;
                searchProperties.Column = (uint) textRange.StartColumn;
                searchProperties.Recursive = bRecursive;
                AdaptModule.SearchSymbolsByRegularExpression(this._moduleClient, searchProperties, blockUrl, regExp, out symbols);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbolsByRegularExpression", exception, new string[] { "Url: ", blockUrl, "; RegExp: ", regExp });
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "SearchSymbolsByRegularExpression", exception, new string[] { "Url: ", blockUrl, "; RegExp: ", regExp });
            }
            return symbols;
        }

        /// <summary>
        /// Same setup, combining a data type filter with a name regular expression in one adapter
        /// call.
        /// </summary>
        public SymbolInfo[] SearchSymbolsByDataTypeAndRegularExpression(TextPos textRange, string dataType, string regExp, SymbolSearchMethod method, string blockUrl, bool bRecursive)
        {
            SymbolInfo[] symbols = null;
            try
            {
                SearchPropertiesLimited searchProperties = new SearchPropertiesLimited();
                searchProperties.Reset();
                searchProperties.Method = method;
                searchProperties.Line = (uint) textRange.StartRow;
                searchProperties.Column = (uint) textRange.StartColumn;
                searchProperties.Recursive = bRecursive;
                AdaptModule.SearchSymbolsByDataTypeAndRegExp(this._moduleClient, searchProperties, blockUrl, dataType, regExp, out symbols);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbolsByDataTypeAndRegularExpression", exception, new string[] { "Url: ", blockUrl, "; DataType: ", dataType, "; RegExp: ", regExp });
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "SearchSymbolsByDataTypeAndRegularExpression", exception, new string[] { "Url: ", blockUrl, "; DataType: ", dataType, "; RegExp: ", regExp });
            }
            return symbols;
        }

        /// <summary>
        /// Returns the adapter's property record for the symbol at Url; ToInstructionParameter
        /// reads parameter numbers, type, dimension and the required flag from it.
        /// </summary>
        public SymbolData GetSymbolProperties(string Url)
        {
            SymbolData propertiesBuffer = null;
            try
            {
                AdaptModule.GetSymbolProperties(this._moduleClient, Url, out propertiesBuffer);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetSymbolProperties", exception, new string[] { "Url: ", Url });
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetSymbolProperties", exception, new string[] { "Url: ", Url });
            }
            return propertiesBuffer;
        }

        /// <summary>
        /// Returns the component symbols of the record type at Url.
        /// </summary>
        public SymbolInfo[] GetRecordComponents(string Url)
        {
            SymbolInfo[] components = null;
            try
            {
                AdaptModule.ModuleGetRecordComponents(this._moduleClient, Url, out components);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetRecordComponents", exception, new string[] { "Url: ", Url });
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetRecordComponents", exception, new string[] { "Url: ", Url });
            }
            return components;
        }

        /// <summary>
        /// Checks Value against data type Type and returns the adapter's status. Component starts
        /// empty and goes in by ref, so the caller sees whatever text the adapter puts there.
        /// </summary>
        public ValidationStatus ValidateData(string Type, string Value, out string Component)
        {
            // Unknown is returned only when the adapter call fails and the helpers return.
            ValidationStatus status = ValidationStatus.Unknown;
            Component = string.Empty;
            try
            {
                status = AdaptModule.ValidateData(this._moduleClient, Type, Value, ref Component);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "ValidateData", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "ValidateData", exception);
            }
            return status;
        }

        /// <summary>
        /// Starts as an empty array instead of null, so an empty array comes back when the call
        /// fails and the helpers return.
        /// </summary>
        public PreferableDataType[] GetPreferableDataTypes(string instruction, string parameter)
        {
            PreferableDataType[] typeArray = new PreferableDataType[0];
            try
            {
                typeArray = AdaptModule.GetPreferableDataTypes(this._moduleClient, instruction, parameter);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetPreferableDataTypes", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetPreferableDataTypes", exception);
            }
            return typeArray;
        }

        /// <summary>
        /// Rewrites the MODULE header line with a new name and attribute list. The existing NoView,
        /// NoStepIn, ViewOnly and ReadOnly flags are merged into the requested ones, so this method
        /// can add those flags but never clear them. SystemModule comes only from the argument.
        /// </summary>
        public void SetModuleType(ModuleAttributeType attributeTypes, string moduleName)
        {
            try
            {
                ModuleAttributes attributesInfo = this.Attributes;
                // The current name goes into the pattern as is. Because "." does not match a
                // newline by default, the match ends at the end of the header line, and its length
                // is used only as the width of the range to replace.
                Regex regex = new Regex("MODULE " + this.Name + ".*\\(*.*\\)*");
                Match match = regex.Match(this.Text, 0, this.Text.Length);
                // Locates the header from row 1, column 1; the -1 end values are the same open-end
                // form that GetText(int, int) uses.
                TextPos position = this.SearchText(new TextPos(this._moduleInfo, 1, 1, -1, -1), "MODULE " + this.Name);
                // A one-row range that starts where SearchText found the header and extends
                // match.Length columns.
                TextPos textRange = new TextPos(this._moduleInfo, position.StartRow, position.StartColumn, position.StartRow, position.StartColumn + match.Length);
                string text = "MODULE " + moduleName;
                if (attributesInfo.NoView)
                {
                    attributeTypes |= ModuleAttributeType.NoView;
                }
                if (attributesInfo.NoStepIn)
                {
                    attributeTypes |= ModuleAttributeType.NoStepIn;
                }
                if (attributesInfo.ViewOnly)
                {
                    attributeTypes |= ModuleAttributeType.ViewOnly;
                }
                if (attributesInfo.ReadOnly)
                {
                    attributeTypes |= ModuleAttributeType.ReadOnly;
                }
                // For example, name "New" with SystemModule requested and NoStepIn already set
                // gives "MODULE New(SYSMODULE,NOSTEPIN)\n"; with no flags at all it gives "MODULE
                // New\n".
                if (attributeTypes != ModuleAttributeType.None)
                {
                    text = text + "(";
                    // Each masked value is nonzero only when its flag is set, and
                    // Convert.ToBoolean turns nonzero into true. The order matches the keywords
                    // array below.
                    bool[] flagArray = new bool[] { Convert.ToBoolean((int) (attributeTypes & ModuleAttributeType.SystemModule)), Convert.ToBoolean((int) (attributeTypes & ModuleAttributeType.NoView)), Convert.ToBoolean((int) (attributeTypes & ModuleAttributeType.NoStepIn)), Convert.ToBoolean((int) (attributeTypes & ModuleAttributeType.ViewOnly)), Convert.ToBoolean((int) (attributeTypes & ModuleAttributeType.ReadOnly)) };
                    string[] keywords = new string[] { "SYSMODULE", "NOVIEW", "NOSTEPIN", "VIEWONLY", "READONLY" };
                    bool keywordWritten = false;
                    for (int i = 0; i < flagArray.Length; i++)
                    {
                        if (flagArray[i])
                        {
                            // The comma goes in only after a keyword has already been written, so
                            // there is never a leading or trailing comma.
                            if (keywordWritten)
                            {
                                text = text + ",";
                            }
                            text = text + keywords[i];
                            keywordWritten = true;
                        }
                    }
                    text = text + ")\n";
                }
                else
                {
                    text = text + "\n";
                }
                // Uses QueryMode.Force, while the plain SetText overloads use Try.
                this.SetText(textRange, text, ReplaceMode.ReplaceText, QueryMode.Force);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "SetModuleType", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "SetModuleType", exception);
            }
        }

        /// <summary>
        /// Returns the declaration range of the routine at textRange by combining GetRoutine with
        /// GetSymbolDeclaration; the value range is discarded.
        /// </summary>
        public TextPos ProcedureExtension(TextPos textRange)
        {
            TextPos symDeclaration = TextPos.Empty;
            try
            {
                // If no routine comes back, routine.SymbolUrl throws a NullReferenceException,
                // which the general catch passes to GenerateException.
                SymbolInfo routine = this.GetRoutine(textRange);
                TextPos valuePos = TextPos.Empty;
                this.GetSymbolDeclaration(routine.SymbolUrl, out symDeclaration, out valuePos);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "ProcedureExtension", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "ProcedureExtension", exception);
            }
            return symDeclaration;
        }

        /// <summary>
        /// The same as the TextPos overload, but it finds the routine by name. GetRoutine(string)
        /// returns null when neither search pass matches, and that null fails on SymbolUrl inside
        /// the try.
        /// </summary>
        public TextPos ProcedureExtension(string name)
        {
            TextPos symDeclaration = TextPos.Empty;
            try
            {
                SymbolInfo routine = this.GetRoutine(name);
                TextPos valuePos = TextPos.Empty;
                this.GetSymbolDeclaration(routine.SymbolUrl, out symDeclaration, out valuePos);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "ProcedureExtension", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "ProcedureExtension", exception);
            }
            return symDeclaration;
        }

        /// <summary>
        /// Checks whether module m is still known to r by asking for the symbol at the part of its
        /// Url that starts at "RAPID/".
        /// </summary>
        public static bool Exists(Rapid r, Module m)
        {
            // Starts as true, so it stays true when an error is handed to a helper that then
            // returns.
            bool exists = true;
            try
            {
                // For Url "ctrl/RAPID/Task1/Mod1" the identifier becomes "RAPID/Task1/Mod1". If
                // "RAPID/" is absent, IndexOf returns -1 and Substring throws
                // ArgumentOutOfRangeException, which goes to GenerateException.
                int index = m.Info.Url.IndexOf("RAPID/");
                string ident = m.Info.Url.Substring(index);
                exists = r.GetRobSymbolDynamic(ident) != null;
            }
            catch (GeneralException exception)
            {
                // This one HResult is treated as the module being absent; every other
                // GeneralException is rethrown.
                if (exception.HResult == -1073442816)
                {
                    exists = false;
                }
                else
                {
                    ExceptionHelp.ReThrowException("Module", "Exists", exception);
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException("Module", "Exists", exception);
            }
            return exists;
        }

        /// <summary>
        /// The getter returns a new ModuleInfo each time. The setter replaces only the stored
        /// description; the client handle opened by the constructor stays connected to the original
        /// Url.
        /// </summary>
        public ModuleInfo Info
        {
            get
            {
                try
                {
                    return new ModuleInfo(this._moduleInfo);
                }
                catch (GeneralException exception)
                {
                    ExceptionHelp.ReThrowException(this, "get_Info", exception);
                }
                catch (Exception exception)
                {
                    ExceptionHelp.GenerateException(this, "get_Info", exception);
                }
                return null;
            }
            set
            {
                try
                {
                    this._moduleInfo = new ModuleInfo(value);
                }
                catch (GeneralException exception)
                {
                    ExceptionHelp.ReThrowException(this, "set_Info", exception);
                }
                catch (Exception exception)
                {
                    ExceptionHelp.GenerateException(this, "set_Info", exception);
                }
            }
        }

        /// <summary>
        /// Read from the stored info, not from the controller; FileName and SetModuleType build
        /// their requests from it.
        /// </summary>
        public string Name
        {
            get
            {
                try
                {
                    return this._moduleInfo.Name;
                }
                catch (GeneralException exception)
                {
                    ExceptionHelp.ReThrowException(this, "get_Name", exception);
                }
                catch (Exception exception)
                {
                    ExceptionHelp.GenerateException(this, "get_Name", exception);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Creates the browser on first use and keeps it for later calls. After disposal it reports
        /// an error through GenerateException instead of creating a new browser.
        /// </summary>
        private ObjectBrowser ObjectBrowser
        {
            get
            {
                try
                {
                    if (base.IsDisposed)
                    {
                        ExceptionHelp.GenerateException(this, "get ObjectBrowser", "Object disposed");
                    }
                    else if (this._objectBrowser == null)
                    {
                        this._objectBrowser = new ObjectBrowser();
                    }
                }
                catch (GeneralException exception)
                {
                    ExceptionHelp.ReThrowException(this, "get ObjectBrowser", exception);
                }
                catch (Exception exception)
                {
                    ExceptionHelp.GenerateException(this, "get ObjectBrowser", exception);
                }
                return this._objectBrowser;
            }
        }

        /// <summary>
        /// Connects to the task named in the module's TaskInfo only when no task handle exists yet;
        /// the handle is then kept until Dispose.
        /// </summary>
        private void TaskConnect()
        {
            try
            {
                if (this._taskClient == 0)
                {
                    AdaptTask.Connect(this._moduleInfo.TaskInfo.Url, out this._taskClient, DclBase.ClientID);
                }
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "TaskConnect", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "TaskConnect", exception);
            }
        }

        /// <summary>
        /// Makes sure the task connection exists, then asks the task for the file name of the
        /// module with this Name.
        /// </summary>
        public string FileName
        {
            get
            {
                try
                {
                    this.TaskConnect();
                    return AdaptTask.GetModuleFileName(this._taskClient, this.Name);
                }
                catch (GeneralException exception)
                {
                    ExceptionHelp.ReThrowException(this, "get_FileName", exception);
                }
                catch (Exception exception)
                {
                    ExceptionHelp.GenerateException(this, "get_FileName", exception);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Read from the stored ModuleInfo, not queried from the adapter.
        /// </summary>
        public ModuleType Type
        {
            get
            {
                try
                {
                    return this._moduleInfo.Type;
                }
                catch (GeneralException exception)
                {
                    ExceptionHelp.ReThrowException(this, "get_Type", exception);
                }
                catch (Exception exception)
                {
                    ExceptionHelp.GenerateException(this, "get_Type", exception);
                }
                return ModuleType.Unknown;
            }
        }

        /// <summary>
        /// Makes a GetTextProperties call and keeps only the row count; MaxLineLength makes the
        /// same call and keeps the other value.
        /// </summary>
        public int RowCount
        {
            get
            {
                try
                {
                    int rowCount;
                    int maxLineLength;
                    AdaptModule.GetTextProperties(this._moduleClient, out rowCount, out maxLineLength);
                    return rowCount;
                }
                catch (GeneralException exception)
                {
                    ExceptionHelp.ReThrowException(this, "get_RowCount", exception);
                }
                catch (Exception exception)
                {
                    ExceptionHelp.GenerateException(this, "get_RowCount", exception);
                }
                return -1;
            }
        }

        /// <summary>
        /// Fetches the full module text on every read; SetModuleType reads it once for its regex
        /// match.
        /// </summary>
        public string Text
        {
            get
            {
                try
                {
                    string outTextRange = string.Empty;
                    AdaptModule.GetText(this._moduleClient, out outTextRange);
                    return outTextRange;
                }
                catch (GeneralException exception)
                {
                    ExceptionHelp.ReThrowException(this, "get_Text", exception);
                }
                catch (Exception exception)
                {
                    ExceptionHelp.GenerateException(this, "get_Text", exception);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Wraps the adapter's attribute value in a new ModuleAttributes on every read;
        /// SetModuleType and SyncPersStatus depend on it.
        /// </summary>
        public ModuleAttributes Attributes
        {
            get
            {
                try
                {
                    return new ModuleAttributes(AdaptModule.GetModuleAttributes(this._moduleClient));
                }
                catch (GeneralException exception)
                {
                    ExceptionHelp.ReThrowException(this, "get_Attributes", exception);
                }
                catch (Exception exception)
                {
                    ExceptionHelp.GenerateException(this, "get_Attributes", exception);
                }
                return null;
            }
        }

        /// <summary>
        /// Same adapter call as RowCount, keeping the maximum line length instead; -1 is returned
        /// after a failure the helpers let through.
        /// </summary>
        public int MaxLineLength
        {
            get
            {
                try
                {
                    int rowCount;
                    int outMaxLineLength;
                    AdaptModule.GetTextProperties(this._moduleClient, out rowCount, out outMaxLineLength);
                    return outMaxLineLength;
                }
                catch (GeneralException exception)
                {
                    ExceptionHelp.ReThrowException(this, "get_MaxLineLength", exception);
                }
                catch (Exception exception)
                {
                    ExceptionHelp.GenerateException(this, "get_MaxLineLength", exception);
                }
                return -1;
            }
        }

        /// <summary>
        /// Lists the module's routines by browsing the children of its Url and mapping each child's
        /// kind to a SymbolType.
        /// </summary>
        public RoutineInfo[] Routines
        {
            get
            {
                RoutineInfo[] infoArray = null;
                ArrayList childrenInfo = null;
                try
                {
                    // The shared browser is pointed at this module's Url before every listing.
                    this.ObjectBrowser.Url = this._moduleInfo.Url;
                    // Passed by ref starting at null; the browser supplies the list of children.
                    this.ObjectBrowser.GetChildren(ref childrenInfo);
                    infoArray = new RoutineInfo[childrenInfo.Count];
                    for (int i = 0; i < childrenInfo.Count; i++)
                    {
                        RobObjectInfo info = (RobObjectInfo) childrenInfo[i];
                        // The initial Function value is always overwritten or abandoned by the
                        // throw below.
                        SymbolType routineType = SymbolType.Function;
                        if (info.Type == RobObjectInfoType.Function)
                        {
                            routineType = SymbolType.Function;
                        }
                        else if (info.Type == RobObjectInfoType.Procedure)
                        {
                            routineType = SymbolType.Procedure;
                        }
                        else
                        {
                            // Any child that is not a function, procedure or trap throws, so one
                            // such child makes the whole property fail through GenerateException.
                            if (info.Type != RobObjectInfoType.Trap)
                            {
                                throw new Exception("Unkown Routine type: " + info.Type.ToString());
                            }
                            routineType = SymbolType.Trap;
                        }
                        // this.Info builds a new ModuleInfo for every routine entry.
                        infoArray[i] = new RoutineInfo(info.Name, this.Info, routineType);
                    }
                }
                catch (GeneralException exception)
                {
                    ExceptionHelp.ReThrowException(this, "get_Routines", exception);
                }
                catch (Exception exception)
                {
                    ExceptionHelp.GenerateException(this, "get_Routines", exception);
                }
                return infoArray;
            }
        }

        /// <summary>
        /// Collects the modifiable positions in textRange and describes each one with its value
        /// text and symbol URL.
        /// </summary>
        public TargetCollection ModPossible(TextPos textRange)
        {
            PositionCollection positions;
            TargetCollection pcol = null;
            try
            {
                AdaptModule.GetModPossible(this._moduleClient, textRange, out positions);
                // Sized from the number of positions the adapter returned.
                pcol = new TargetCollection(positions.Count);
                string symbolName = string.Empty;
                string symbolUrl = string.Empty;
                string sValue = "*";
                SymbolType symType = SymbolType.NoSymbol;
                foreach (TextPos tpos in positions)
                {
                    // Reset on each pass so values from the previous position never carry over if
                    // the lookup leaves them unset.
                    symbolName = symbolUrl = string.Empty;
                    symType = SymbolType.NoSymbol;
                    // GetSymbol gives the url first, then the name; only the url is kept, as the
                    // symbol url of the TargetInfo below.
                    AdaptModule.GetSymbol(this._moduleClient, tpos, out symbolUrl, out symbolName, out symType);
                    // Defaults to "*" for each position; only constants, variables and persistents
                    // get their actual text. For example, a procedure-call symbol keeps "*".
                    sValue = "*";
                    switch (symType)
                    {
                        case SymbolType.Constant:
                        case SymbolType.Variable:
                        case SymbolType.Persistent:
                            AdaptModule.GetTextRange(this._moduleClient, tpos, out sValue);
                            break;
                    }
                    // Each entry records the value text, this module's Url, the position and the
                    // symbol URL found above.
                    pcol.Add(new TargetInfo(sValue, this._moduleInfo.Url, tpos, symbolUrl));
                }
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "ModPossible", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "ModPossible", exception);
            }
            return pcol;
        }

        /// <summary>
        /// Builds a zero-width range at Row and Column for this module; no adapter call is made.
        /// </summary>
        public TextPos GetToken(int Row, int Column)
        {
            TextPos fToken = null;
            try
            {
                fToken = new TextPos(this._moduleInfo, Row, Column, Row, Column);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetToken", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetToken", exception);
            }
            return fToken;
        }

        /// <summary>
        /// Finds the position of argument number argumentNr in the call at textPos by a linear
        /// scan, stopping at the first match. null means no argument has that number.
        /// </summary>
        public TextPos GetTextPosFromArgumentNr(TextPos textPos, int argumentNr)
        {
            TextPos pos = null;
            try
            {
                foreach (ArgumentInfo info in this.GetRoutineArguments(textPos))
                {
                    if (info.ArgumentNumber == argumentNr)
                    {
                        pos = info.Position;
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetTextPosFromArgumentNr", exception);
            }
            return pos;
        }

        /// <summary>
        /// Asks the adapter to generate the given instruction at InsertPosition and returns the
        /// argument descriptions it produces.
        /// </summary>
        public RapidRulesArgument[] GenerateInstruction(string instruction, int parameter, int alternative, TextPos InsertPosition)
        {
            RapidRulesArgument[] argumentArray = null;
            try
            {
                AdaptModule.GenerateInstruction(this._moduleClient, instruction, parameter, alternative, InsertPosition, out argumentArray);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GenerateInstruction", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GenerateInstruction", exception);
            }
            return argumentArray;
        }

        /// <summary>
        /// Uses parameter 0 and alternative 0 and delegates to the four-argument overload.
        /// </summary>
        public TextCollection GenerateInstructionTemplate(string instruction, TextPos InsertPosition)
        {
            TextCollection outTemplate = null;
            try
            {
                outTemplate = this.GenerateInstructionTemplate(instruction, 0, 0, InsertPosition);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GenerateInstructionTemplate", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GenerateInstructionTemplate", exception);
            }
            return outTemplate;
        }

        public TextCollection GenerateInstructionTemplate(string instruction, int parameter, int alternative, TextPos InsertPosition)
        {
            TextCollection outTemplate = null;
            // The selected index produced by the adapter is not returned by this overload.
            int selected = -1;
            try
            {
                AdaptModule.GenerateInstructionTemplate(this._moduleClient, instruction, parameter, alternative, InsertPosition, out outTemplate, out selected);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GenerateInstructionTemplate", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GenerateInstructionTemplate", exception);
            }
            return outTemplate;
        }

        /// <summary>
        /// Generates a template for an instruction chosen from a pick list, taking its name,
        /// parameter number and alternative number from the item.
        /// </summary>
        public TextCollection GenerateInstructionTemplate(PickListInstruction instruction, TextPos InsertPosition, out int selected)
        {
            TextCollection templateBuffer = null;
            // Set to -1 first, so the out value is assigned even on the failure path.
            selected = -1;
            try
            {
                // Keyword entries are rejected; both catches pass the error to ReThrowException.
                if (instruction.KeyWord)
                {
                    throw new ArgumentOutOfRangeException("Instruction is a keyword!");
                }
                AdaptModule.GenerateInstructionTemplate(this._moduleClient, instruction.InstructionName, instruction.ParameterNumber, instruction.AlternativeNumber, InsertPosition, out templateBuffer, out selected);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GenerateInstructionTemplate", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.ReThrowException(this, "GenerateInstructionTemplate", exception);
            }
            return templateBuffer;
        }

        /// <summary>
        /// Returns the adapter's template text for datatype at InsertPosition; the text stays empty
        /// if the call fails and the helpers return.
        /// </summary>
        public string GenerateDataTypeTemplate(string datatype, TextPos InsertPosition)
        {
            string templateBuffer = string.Empty;
            try
            {
                AdaptModule.GenerateDataTypeTemplate(this._moduleClient, datatype, InsertPosition, out templateBuffer);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GenerateDataTypeTemplate", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GenerateDataTypeTemplate", exception);
            }
            return templateBuffer;
        }

        /// <summary>
        /// Returns the position where text is found when searching from searchStart; SetModuleType
        /// uses it to locate the MODULE header.
        /// </summary>
        public TextPos SearchText(TextPos searchStart, string text)
        {
            TextPos outFoundPos = null;
            try
            {
                outFoundPos = AdaptModule.SearchText(this._moduleClient, searchStart, text);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "SearchText", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "SearchText", exception);
            }
            return outFoundPos;
        }

        /// <summary>
        /// Reads whole rows: GetText(3, 5) builds the range (3, 1)-(5, -1), starting at column 1 of
        /// row 3 and running open-ended on row 5.
        /// </summary>
        public string GetText(int startRow, int endRow)
        {
            string outTextRange = string.Empty;
            try
            {
                TextPos textRange = new TextPos(this._moduleInfo, startRow, 1, endRow, -1);
                AdaptModule.GetTextRange(this._moduleClient, textRange, out outTextRange);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetText", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetText", exception);
            }
            return outTextRange;
        }

        /// <summary>
        /// Reads exactly the given range through the same adapter call as the row-based overload.
        /// </summary>
        public string GetText(TextPos textPos)
        {
            string outTextRange = string.Empty;
            try
            {
                AdaptModule.GetTextRange(this._moduleClient, textPos, out outTextRange);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "GetText", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "GetText", exception);
            }
            return outTextRange;
        }

        /// <summary>
        /// This overload and SetText(TextPos, string, ReplaceMode) fix the query mode to Try; the
        /// other two take it from the caller.
        /// </summary>
        public void SetText(TextInfo textInfo, ReplaceMode mode)
        {
            try
            {
                AdaptModule.SetTextRange(this._moduleClient, textInfo, mode, QueryMode.Try);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "SetText", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "SetText", exception);
            }
        }

        public void SetText(TextInfo textInfo, ReplaceMode replaceMode, QueryMode queryMode)
        {
            try
            {
                AdaptModule.SetTextRange(this._moduleClient, textInfo, replaceMode, queryMode);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "SetText", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "SetText", exception);
            }
        }

        /// <summary>
        /// Packs text and range into a TextInfo, then writes with QueryMode.Try; CreateProcedure
        /// uses this overload.
        /// </summary>
        public void SetText(TextPos textRange, string text, ReplaceMode mode)
        {
            try
            {
                TextInfo textInfo = new TextInfo(text, textRange);
                AdaptModule.SetTextRange(this._moduleClient, textInfo, mode, QueryMode.Try);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "SetText", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "SetText", exception);
            }
        }

        /// <summary>
        /// Same as the overload above, but the caller chooses the query mode; SetModuleType passes
        /// Force.
        /// </summary>
        public void SetText(TextPos textRange, string text, ReplaceMode mode, QueryMode queryMode)
        {
            try
            {
                TextInfo textInfo = new TextInfo(text, textRange);
                AdaptModule.SetTextRange(this._moduleClient, textInfo, mode, queryMode);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "SetText", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "SetText", exception);
            }
        }

        /// <summary>
        /// Copies text from another module, identified only by fromRange.ModuleInfo, into toRange
        /// of this module.
        /// </summary>
        public void PasteFromModule(TextPos fromRange, TextPos toRange, ReplaceMode rMode)
        {
            try
            {
                // A null fromRange fails on this property access with a NullReferenceException
                // before the explicit check is reached.
                if (fromRange.ModuleInfo == null)
                {
                    throw new NullReferenceException(" fromRange ModuleInfo is null! Cannot determine where to get the text from. ");
                }
                // Opens a temporary connection to the source module and disposes it once the paste
                // has finished.
                using (Module fromMod = new Module(fromRange.ModuleInfo))
                {
                    this.PasteFromModule(fromMod, fromRange, toRange, rMode);
                }
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "PasteCodeFromModule", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.ReThrowException(this, "PasteCodeFromModule", exception);
            }
        }

        /// <summary>
        /// Copies fromRange out of fromMod and pastes it at toRange in this module with
        /// QueryMode.Try.
        /// </summary>
        public void PasteFromModule(Module fromMod, TextPos fromRange, TextPos toRange, ReplaceMode rMode)
        {
            try
            {
                if (fromRange == null)
                {
                    throw new NullReferenceException(" fromRange is null! Cannot determine where to get the text from. ");
                }
                // Copy returns an opaque payload that must be handed unchanged to Paste.
                object copyID = CopyPasteManager.Copy(fromMod, fromRange, this);
                CopyPasteManager.Paste(this, toRange, rMode, QueryMode.Try, copyID);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "PasteCodeFromModule", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.ReThrowException(this, "PasteCodeFromModule", exception);
            }
        }

        /// <summary>
        /// Writes the contents of the adapter buffer at pastePos; CopyToBuffer fills that buffer.
        /// </summary>
        internal void PasteFromBuffer(TextPos pastePos, ReplaceMode replMode, QueryMode queryMode)
        {
            try
            {
                if (pastePos == null)
                {
                    throw new ArgumentNullException(" pastePos cannot be null! ");
                }
                // Same reference check as CopyToBuffer: only the TextPos.Empty instance is
                // rejected.
                if ((object) pastePos == (object) TextPos.Empty)
                {
                    throw new ArgumentException(" pastePos cannot be TextPos.Empty! ");
                }
                AdaptModule.PasteFromBuffer(this._moduleClient, pastePos, replMode, queryMode);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "PasteFromBuffer", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.ReThrowException(this, "PasteFromBuffer", exception);
            }
        }

        /// <summary>
        /// Returns the adapter's result of the persistent-sync request as a bool.
        /// </summary>
        public bool SyncPers()
        {
            bool boolSync = false;
            try
            {
                boolSync = AdaptModule.SyncPers(this._moduleClient);
            }
            catch (GeneralException exception)
            {
                ExceptionHelp.ReThrowException(this, "SyncPers", exception);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "SyncPers", exception);
            }
            return boolSync;
        }

        /// <summary>
        /// Reports the persistent-sync status from the adapter, except for encoded modules.
        /// </summary>
        public bool SyncPersStatus
        {
            get
            {
                bool boolSyncStatus = false;
                try
                {
                    // Encoded modules return true at once, without asking the adapter.
                    if (this.Attributes.Encoded)
                    {
                        return true;
                    }
                    boolSyncStatus = AdaptModule.GetSyncPersStatus(this._moduleClient);
                }
                catch (GeneralException exception)
                {
                    ExceptionHelp.ReThrowException(this, "SyncPersStatus", exception);
                }
                catch (Exception exception)
                {
                    ExceptionHelp.GenerateException(this, "SyncPersStatus", exception);
                }
                return boolSyncStatus;
            }
        }
    }
}
