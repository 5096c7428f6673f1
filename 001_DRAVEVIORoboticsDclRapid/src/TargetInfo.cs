using System;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// Class specifying the name and the url of a robot target. 
	/// </summary>
	/// <seealso cref="TargetData" />
	public class TargetInfo
	{
		#region Variables			
		string _name;
		string _url;
		TextPos _textRange;
		string _symbolUrl;
		#endregion

		#region properties
		/// <summary>
		/// The text range of the robot target.
		/// </summary>
		public TextPos TextRange
		{
			get
			{
				return _textRange;
			}
		}

		/// <summary>
		/// Retrieves the name of the robot target
		/// </summary>
		/// <returns>The name of the robot target</returns>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		/// <summary>
		/// Retrieves the url (controller) of the robot target.
		/// </summary>
		/// <returns>The url (controller) of the rapid symbol.</returns>
		public string Url
		{
			get
			{
				return _url;
			}
			set
			{
				_url = value;
			}
		}

		/// <summary>
		/// Retrieves the symbol url.
		/// </summary>
		/// <returns>The RAPID target symbol url.</returns>
		public string SymbolUrl
		{
			get
			{
				try
				{
					//Do we have a text range and a symbol url was not provided/set in this case. In that case we need to find the symbol url.
					if( _symbolUrl == string.Empty && _textRange != null )
					{
						// The temporary Module is disposed after the lookup.
						using( Module module = new Module( _textRange.ModuleInfo ) )
						{
							SymbolInfo symbolInfo = module.GetSymbol( _textRange );                            
							_symbolUrl = symbolInfo.SymbolUrl;
						}
					}
					return _symbolUrl;
				}
				catch( GeneralException exc)
				{
					ExceptionHelp.ReThrowException(this, "get SymbolUrl", exc);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException( this, "get SymbolUrl", e);
				}
				return string.Empty;
			}
		}
		#endregion

		#region constructor
		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="Name">Name of target to be adjusted.</param>
		/// <param name="Url">The url of the robot target.</param>
        /// <param name="textRange">The textrange of the  target.</param>
        public TargetInfo( string Name, string Url, TextPos textRange )
		{
			_name = Name;
			_url = Url;
            _textRange = textRange;
			// Empty string marks the symbol url as not yet known, so SymbolUrl will resolve it
			// from the text range.
			_symbolUrl = string.Empty;
		}

		/// <summary>
		/// Constructor that populates everything.
		/// </summary>
		/// <param name="Name">Name of target to be adjusted.</param>
		/// <param name="Url">The url of the robot target.</param>
        /// <param name="textRange">The textrange of the  target.</param>
		/// <param name="symbolUrl">The symbol url of the robot target.</param>
        public TargetInfo( string Name, string Url, TextPos textRange, string symbolUrl )
		{
			_name = Name;
			_url = Url;
            _textRange = textRange;
			// A non-empty value here stops SymbolUrl from ever resolving it from the text range.
			_symbolUrl = symbolUrl;
		}
		#endregion
	}
}
