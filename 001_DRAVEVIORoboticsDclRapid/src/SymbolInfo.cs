using System;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// A class containing the name, url and type of a RAPID symbol.
    /// </summary>
    /// <seealso cref="Rapid.SymbolType" />
    public class SymbolInfo
    {
        private string _name;
        private SymbolType _type;
        private string _url;

        /// <summary>
        /// The name of the RAPID symbol.
        /// </summary>
        /// <returns>The name of the RAPID symbol.</returns>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// The RAPID symbol type.
        /// </summary>
        /// <returns>The RAPID symbol type.</returns>
        /// <seealso cref="Rapid.SymbolType" />
        public SymbolType Type
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// The RAPID symbol URL.
        /// </summary>
        /// <returns>The RAPID symbol url.</returns>
        public string Url
        {
            get
            {
                return _url;
            }
        }

        /// <summary>
        /// The symbol URL is the part of the url internal to RAPID.
        /// </summary>
        /// <returns>The RAPID symbol URL.</returns>
        public string SymbolUrl
        {
            get
            {
                // Strips the controller prefix and its slash; a url without that prefix is
                // returned unchanged.
                return _url.Replace( DclBase.ControllerUrl + "/", "" );
            }
        }

        /// <summary>
        /// Returns the module URL in whose scope the current symbol appear.
        /// </summary>
        /// <returns>The RAPID module URL.</returns>
        public string ModuleUrl
        {
            get
            {
                try
                {
                    // Same prefix stripping as SymbolUrl; the module part ends at the third slash
                    // of the relative url.
                    string url      = _url.Replace( DclBase.ControllerUrl + "/", "" );
                    return GetUrl( url, 3 );
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_ModuleUrl", e);
                }
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Returns the task URL in whose scope the current symbol appear, if any.
        /// </summary>
        /// <returns>The RAPID task URL.</returns>
        public string TaskUrl
        {
            get
            {
                try
                {
                    string url      = _url.Replace( DclBase.ControllerUrl + "/", "" );
                    // The task part ends at the second slash of the relative url.
                    return GetUrl( url, 2 );
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_TaskUrl", e);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
		/// <param name="name">The name of the RAPID symbol.</param>
		/// <param name="url">The url (controller) of the RAPID symbol.</param>
		/// <returns>Nothing.</returns>
		public SymbolInfo( string name, string url )
		{
			_name = name;
			_type = SymbolType.NoSymbol;
			_url = url;
		}

        /// <summary>
        /// Constructor, but specifies the symbol type.
        /// </summary>
		/// <param name="name">The name of the RAPID symbol.</param>
		/// <param name="url">The url (controller) of the RAPID symbol.</param>
		/// <param name="type">The type of the RAPID symbol.</param>
		/// <returns>Nothing.</returns>
		/// <seealso cref="Rapid.SymbolType" />
        public SymbolInfo( string name, string url, SymbolType type )
		{
			_name = name;
			_type = type;
			_url = url;
		}

        /// <summary>
        /// Constructor
        /// </summary>
		/// <param name="symbolInfo">The symbol information instance (name, url and type) to copy from.</param>
		/// <returns>Nothing.</returns>
        public SymbolInfo( SymbolInfo symbolInfo )
		{
			_name = symbolInfo.Name;
			_type = symbolInfo.Type;
            _url = symbolInfo.Url;
		}

        /// <summary>
        /// Returns the controller url plus blockUrl cut just before its nLevel-th slash; for
        /// "a/b/c/d" with level 2 it cuts at the slash after b, giving "a/b". The search starts at
        /// index 1, so a slash at index 0 is never counted.
        /// </summary>
        string GetUrl( string blockUrl, int nLevel )
        {
            int nNoOfLevels = 0;
            int nPos = 0;
            bool found = false;

            // Find the 'nLevel' occurrance of '/' in blockUrl. (e.g. number 2 '/')
            // If '/' not found than leave
            do
            {
                // IndexOf returns -1 when no further slash exists, which ends the loop with found
                // still false.
                if( ( nPos = blockUrl.IndexOf( '/', nPos + 1 ) ) == -1 )
                    break;
                nNoOfLevels++;
                if( nNoOfLevels == nLevel )
                    found = true;
            }
            while ( found == false );

            // Too few slashes for the requested level means the url is malformed for this lookup.
            if( found == false )
                throw new ArgumentOutOfRangeException( "Block URL is not valid" );

            // generate an url from the original with the cut made after the 'nLevel' "/"
            return DclBase.ControllerUrl + '/' + blockUrl.Substring( 0, nPos );
        }
    }
}
