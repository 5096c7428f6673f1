using System;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// Routine information represent a RAPID routine.
    /// </summary>
    /// <seealso cref="Routine" />
    public class RoutineInfo : SymbolInfo
    {
        SymbolType _routineType;
        ModuleInfo _moduleInfo;

        /// <summary>
        /// Constructor.
        /// </summary>
		/// <param name="name">The name of the routine.</param>
		/// <param name="moduleInfo">The module information.</param>
        public RoutineInfo(string name, ModuleInfo moduleInfo)
            : base(name, moduleInfo.Url + "/" + name)
		{
            _moduleInfo = moduleInfo;
            // This constructor always marks the routine with the generic Routine type;
            // CreateFromUrl refines it afterwards.
            _routineType = SymbolType.Routine;
		}

        /// <summary>
        /// Constructor.
        /// </summary>
		/// <param name="name">The name of the routine.</param>
		/// <param name="moduleInfo">The module information.</param>
		/// <param name="symbolType">RAPID symbol type (for ex SymbolType.Routine, SymbolType.Procedure,...).</param>
		/// <seealso cref="Rapid.SymbolType" />
        public RoutineInfo(string name, ModuleInfo moduleInfo, SymbolType symbolType)
            : base(name, moduleInfo.Url + "/" + name)
        {
            _moduleInfo = moduleInfo;
            _routineType = symbolType;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
		/// <param name="routineInfo">Existing RoutineInfo instance.</param>
        public RoutineInfo(RoutineInfo routineInfo)
            : base(routineInfo.Name, routineInfo.Url)
        {
            try
            {
                // Deep copies the module info so the copy shares no state with the source.
                _moduleInfo = new ModuleInfo(routineInfo.ModuleInfo);
                _routineType = routineInfo.Type;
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
        /// Creates routine information from a url.
        /// </summary>
		/// <param name="url">The url (controller) where the RAPID symbol is located.</param>
		/// <returns>The routine information.</returns>
        public static RoutineInfo CreateFromUrl( string url )
        {
            RoutineInfo routineInfo = null;
            try
            {
                // Accepts a url with exactly the three relative levels; otherwise the first
                // segment after index 0 is treated as a root prefix and removed once before
                // checking again.
                if( Rapid.CheckRelativeUrlLevel( url, 3 ) == false )
                {
                    int nFirstSlash = url.IndexOf( '/', 1 );
                    string sRootUrl = url.Substring( 0, nFirstSlash + 1 );
                    url = url.Substring(sRootUrl.Length);
                    if (Rapid.CheckRelativeUrlLevel(url, 3) == false)
                    {
                        throw new ArgumentOutOfRangeException("Specified Url is invalid");
                    }
                }

                // The last three slashes separate task, module and routine; the level check above
                // ensures they exist.
                int nLastSlash = url.LastIndexOf( '/' );					// Slot Routine
                int nSecondLastSlash = url.LastIndexOf( '/', nLastSlash-1);	// Slot Module
                int nThirdLastSlash = url.LastIndexOf( '/', nSecondLastSlash-1);	// Slot Task

                TaskInfo taskInfo = new TaskInfo( url.Substring(nThirdLastSlash +1, nSecondLastSlash-nThirdLastSlash-1));
                ModuleInfo modInfo = new ModuleInfo( url.Substring(nSecondLastSlash +1, nLastSlash - nSecondLastSlash -1), taskInfo );
                string sName = url.Substring( nLastSlash + 1);
                routineInfo = new RoutineInfo( sName, modInfo );

                // A temporary Module reads the real symbol type, since the constructor above only
                // set Routine; it is disposed right after.
                using (Module module = new Module(modInfo))
                {
                    // We need to find the SymbolType for the Routine
                    SymbolData data = module.GetSymbolProperties(routineInfo.SymbolUrl);
                    routineInfo.Type = data.SymbolType;
                }
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException("Routine", "CreateFromUrl", exc, "Url: ", url);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("Routine", "CreateFromUrl", e, "Url: ", url);
            }
            return routineInfo;
        }

        /// <summary>
        /// The RAPID symbol type.
        /// </summary>
        /// <returns>The RAPID symbol type.</returns>
        /// <seealso cref="Rapid.SymbolType" />
        public new SymbolType Type
        {
            get
            {
                return _routineType;
            }
            set
            {
                _routineType = value;
            }
        }

        /// <summary>
        /// Retrieves the module the routine belongs to. 
        /// </summary>
        /// <returns>The RAPID module.</returns>
        public ModuleInfo ModuleInfo
        {
            get
            {
                try
                {
                    // Hands out a copy so the stored module info cannot be changed through this
                    // property.
                    return new ModuleInfo(_moduleInfo);
                }
                catch (GeneralException exc)
                {
                    ExceptionHelp.ReThrowException(this, "ModuleInfo", exc);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "ModuleInfo", e);
                }
                return null;
            }
        }
    }
}
