using System; 
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl; 
using DRAVEVIO.Robotics.Dcl.Rapid; 

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
	/// A structure containing information needed for certain search operations 
	/// </summary>
    public struct SearchPropertiesLimited
    {
        /// <summary>
		/// The types of symbols to include in the search.
		/// </summary>
        /// <seealso cref="SymbolType" />
        public SymbolType Types;

        /// <summary>
        /// The search method to apply when completing a certain search 
        /// </summary>
        /// <seealso cref="SymbolSearchMethod" />
        public SymbolSearchMethod Method;

        /// <summary>
        /// The columns to include when viewing the search results 
        /// </summary>
        /// <seealso cref="SymbolSearchOutput" />
        public SymbolSearchOutput Output;

        /// <summary>
        /// The line of interest in the search 
        /// </summary>
        public uint Line;

        /// <summary>
        /// The column of interest in the search 
        /// </summary>
        public uint Column;

        /// <summary>
        /// The routine nesting level at which interest in the search begins. This notion is used in some search types. Not meaningful for globally visible symbols. 
        /// </summary>
        public int StackFrame;

        /// <summary>
        /// Enables recursion 
        /// </summary>
        public bool Recursive;

        /// <summary>
        /// Searches for symbols used in RAPID code such as macros, variables etc. The combination Used=True and SearchType.VariablesInLine is not permitted 
        /// </summary>
        public bool OnlyUsed;

        /// <summary>
        /// If enabled, aliased symbol names are identical the base symbol names. Can be used in declaration search scenarios 
        /// </summary>
        public bool AliasEqualToBase;

        /// <summary>
        /// If enabled, the search is declaration type context sensitive. Can be used in lower case to upper case or upper case to lower case conversion search scenarios 
        /// </summary>
        public bool EqualInReferenceContext;

        /// <summary>
        /// If enabled, read-only symbols are included in the search 
        /// </summary>
        public bool ReadOnly;

        /// <summary>
        /// If enabled, read-write symbols are included in the search 
        /// </summary>
        public bool ReadWrite;

        /// <summary>
        /// If enabled loop variables are included in the search 
        /// </summary>
        public bool LoopVariable;

        /// <summary>
        /// If enabled built-in symbols are included in the search 
        /// </summary>
        public bool Builtin;

        /// <summary>
        /// If enabled installed symbols are included in the search 
        /// </summary>
        public bool Installed;

        /// <summary>
        /// If enabled local symbols are included in the search 
        /// </summary>
        public bool LocalVisibility;

        /// <summary>
        /// If enabled global symbols are included in the search 
        /// </summary>
        public bool GlobalVisibility;

        /// <summary>
		/// Resets all the properties stored in the structure SearchPropertiesLimited.
		/// </summary>
        /// <param name="searchProperties">Search properties of Symbol.</param>
        /// <returns>Nothing.</returns>
        public static void ResetSearchProperties(out SearchPropertiesLimited searchProperties)
        {
            // An out parameter must be definitely assigned before return, so every field is set
            // here; the defaults match Reset, so keep the two lists in step.
            searchProperties.Method = SymbolSearchMethod.Block;
            searchProperties.Line = 0;
            searchProperties.Column = 0;
            searchProperties.StackFrame = 0;
            searchProperties.Recursive = true;
            searchProperties.OnlyUsed = false;
            searchProperties.AliasEqualToBase = false;
            searchProperties.EqualInReferenceContext = true;
            searchProperties.ReadOnly = true;
            searchProperties.ReadWrite = true;
            searchProperties.LoopVariable = false;
            searchProperties.Builtin = true;
            searchProperties.Installed = true;
            searchProperties.LocalVisibility = true;
            searchProperties.GlobalVisibility = true;
            searchProperties.Output = SymbolSearchOutput.All;
            // NoSymbol means no symbol types are selected; callers must set Types before
            // searching.
            searchProperties.Types = SymbolType.NoSymbol;
        }

        /// <summary>
		/// Resets all the properties stored in the structure SearchPropertiesLimited.
		/// </summary>
        /// <returns>Nothing.</returns>
        public void Reset()
        {
            // Same defaults as ResetSearchProperties; a field added to the struct must be reset in
            // both places.
            Method = SymbolSearchMethod.Block;
            Line = 0;
            Column = 0;
            StackFrame = 0;
            Recursive = true;
            OnlyUsed = false;
            AliasEqualToBase = false;
            EqualInReferenceContext = true;
            ReadOnly = true;
            ReadWrite = true;
            LoopVariable = false;
            Builtin = true;
            Installed = true;
            LocalVisibility = true;
            GlobalVisibility = true;
            Output = SymbolSearchOutput.All;
            Types = SymbolType.NoSymbol;
        }
    }
}

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// Wraps one RAPID routine of a module, reading its details from the module on each property
    /// call.
    /// </summary>
    public class Routine : DclBase, IDisposable
    {
        #region variables
        RoutineInfo _routineInfo;
        string _dataType = string.Empty;
        TextPos _textPos;
        Module _module;
        #endregion

        #region properties
        /// <summary>
        /// Retrieves the name of the RAPID Routine.
        /// </summary>
        /// <returns>The name of the RAPID Routine.</returns>
        public string Name
        {
            get
            {
                // Every getter follows one pattern: GeneralException is passed on through
                // ReThrowException, any other exception is wrapped by GenerateException, and the
                // fallback return is reached only if neither helper throws.
                try
                {
                    return _routineInfo.Name;
                }
                catch (GeneralException exc)
                {
                    ExceptionHelp.ReThrowException(this, "get_Name", exc);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_Name", e);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns a class containing the symbol properties of the routine, i.e. its symbol type, data type, storage method, etc.
        /// </summary>
        /// <returns>The symbol properties.</returns>
        /// <seealso cref="Rapid.SymbolData" />
        public SymbolData Properties
        {
            get
            {
                try
                {
                    // Asks the module afresh on every read, so the result reflects the current
                    // program rather than a cached value.
                    return _module.GetSymbolProperties(RoutineInfo.SymbolUrl);
                }
                catch (GeneralException exc)
                {
                    ExceptionHelp.ReThrowException(this, "get_Properties", exc);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_Properties", e);
                }
                // Reached only if the exception helpers return; callers may then see null.
                return null;
            }
        }


        /// <summary>
        /// Returns an array containing the parameters of the routine. Each element in the array is of type SymbolInfo.
        /// </summary>
        /// <returns>List of routine parameters.</returns>
        public SymbolInfo[] RoutineParameters
        {
            get
            {
                try
                {
                    // Uses the symbol url, the url with the controller prefix removed, which is
                    // what the module expects.
                    return _module.GetRoutineParameters(RoutineInfo.SymbolUrl);
                }
                catch (GeneralException exc)
                {
                    ExceptionHelp.ReThrowException(this, "get_RoutineParameters", exc);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_RoutineParameters", e);
                }
                // Empty array rather than null on the fallback path, so callers can always
                // iterate.
                return new SymbolInfo[0];
            }
        }


        /// <summary>
        /// Returns the name, symbol url, type and url of a certain instance of a certain routine.
        /// </summary>
        /// <returns>Routine information.</returns>
        public RoutineInfo RoutineInfo
        {
            get
            {
                try
                {
                    // Returns a copy so callers cannot change the routine info held by this
                    // object.
                    return new RoutineInfo(_routineInfo);
                }
                catch (GeneralException exc)
                {
                    ExceptionHelp.ReThrowException(this, "get_RoutineInfo", exc);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_RoutineInfo", e);
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the type of the routine.
        /// </summary>
        /// <returns>Type of routine.</returns>
        /// <seealso cref="Rapid.SymbolType" />
        public SymbolType Type
        {
            get
            {
                try
                {
                    return _routineInfo.Type;
                }
                catch (GeneralException exc)
                {
                    ExceptionHelp.ReThrowException(this, "get_Type", exc);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_Type", e);
                }
                return SymbolType.NoSymbol;
            }
        }


        /// <summary>
        /// Returns the module of the routine.
        /// </summary>
        /// <returns>The module of the routine.</returns>
        /// <seealso cref="Rapid.ModuleInfo" />
        public ModuleInfo ModuleInfo
        {
            get
            {
                try
                {
                    return _routineInfo.ModuleInfo;
                }
                catch (GeneralException exc)
                {
                    ExceptionHelp.ReThrowException(this, "get_ModuleInfo", exc);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_ModuleInfo", e);
                }
                return null;
            }
        }

        /// <summary>
        /// Retrieves the data type of the RAPID Routine.
        /// </summary>
        /// <returns>The data type of the RAPID Routine.</returns>
        /// <example>
        /// <code>       
        ///  Routine routine = new Routine(routineInfo, module);
        ///  Console.WriteLine("  Name:    {0}", routine.Name);
        ///  Console.WriteLine("    (Data Type: {0})", routine.DataType);
        /// </code>
        /// </example>
        public string DataType
        {
            get
            {
                try
                {
                    // Reads Properties, so each call asks the module; a null Properties ends in
                    // the generic exception path.
                    return Properties.DataType;
                }
                catch (GeneralException exc)
                {
                    ExceptionHelp.ReThrowException(this, "get_DataType", exc);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_DataType", e);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Retrieves the Position in the File of the RAPID Routine.
        /// </summary>
        /// <returns>The Position in the File of the RAPID Routine.</returns>
        public TextPos TextPos 
        {
            get
            {
                try
                {
                    // Set once in the constructor from the declaration position; never refreshed
                    // afterwards.
                    return _textPos;
                }
                catch (GeneralException exc)
                {
                    ExceptionHelp.ReThrowException(this, "get_TextPos", exc);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_TextPos", e);
                }
                return null;
            }
        }
        #endregion
            
        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="routineInfo">Routine information.</param>  
        /// <param name="module">Module.</param>  
        public Routine(RoutineInfo routineInfo, Module module)
        {
            try
            {
                // Both fields are stored before the lookup, so they are set even if finding the
                // declaration fails.
                _routineInfo = routineInfo;
                _module = module;

                // find position of the routine declaration in the file
                TextPos textPosEnd = new TextPos(0,0,0,0);   
                // Needs a module able to resolve the symbol url; a failure here is reported
                // through the exception helpers.
                module.GetSymbolDeclaration(_routineInfo.SymbolUrl, out _textPos, out textPosEnd);
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "Routine", exc);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Routine", e);
            }
        }
        #endregion
        
        //The Following functions contain the Dispose Paradigm.
        /// <summary>
		/// Dispose.
		/// </summary>
		/// <param name="disposing">Specifies whether we are disposing the object.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Guards against disposing twice; the base Dispose runs in finally so it is
                // reached even if cleanup throws.
                if (!this.IsDisposed)
                {
                    try
                    {
                    }
                    finally
                    {
                        base.Dispose(disposing);
                    }
                }
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "Dispose", exc);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Dispose", e);
            }
        }

        /// <summary>
		/// Dispose.
		/// </summary>
        void IDisposable.Dispose()
        {
            // Explicit interface implementation; routes to the base Dispose, which is expected to
            // call Dispose(bool).
            base.Dispose();
        }
    }
}
