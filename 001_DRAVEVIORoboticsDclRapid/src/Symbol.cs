using System;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// The Symbol class provide access to RAPID symbol properties of a symbol
	/// defined within a module.
	/// </summary>
	public class Symbol
	{
		#region Variables
		SymbolInfo _symbolInfo;
		Module _module;
		#endregion

		#region Properties		
		/// <summary>
		/// Retrieves the symbol info for this symbol.
		/// </summary>
		/// <returns>The symbol info for this symbol.</returns>
		/// <seealso cref="Rapid.SymbolInfo" />
		public SymbolInfo Info
		{
			get
			{
				return _symbolInfo;
			}
		}

		/// <summary>
		/// Retrieves the routine parameters for the symbol.
		/// </summary>
		/// <returns>The routine parameters for the symbol.</returns>
		/// <exception cref="InvalidOperationException">The symbol must be a routine.</exception>
		/// <seealso cref="Rapid.SymbolInfo" />
        public SymbolInfo[] RoutineParameters
        {
            get
            {
                SymbolInfo[] symbolPar= new SymbolInfo[0];
                bool bIsRoutine = true;

                try
                {
                    // Assignment inside the test: the flag records whether the type has the
                    // Routine bit, and the lookup runs only then.
                    if( bIsRoutine = Convert.ToBoolean( _symbolInfo.Type & SymbolType.Routine ) )
                        symbolPar = _module.GetRoutineParameters( _symbolInfo.Url );
                }
                catch (GeneralException exc)
                {
                    ExceptionHelp.ReThrowException(this, "get_RoutineParameters", exc);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_RoutineParameters", e);
                }

                // Reached with the flag still true if the lookup threw and the helpers returned;
                // then an empty array is returned.
                if( bIsRoutine == true )
                    return symbolPar;
                throw new InvalidOperationException( "Symbol must be a routine (function, procedure or trap)");
            }
        }

		/// <summary>
		/// Retrieves the record components for the symbol if the symbol is of type record.
		/// </summary>
		/// <returns>The record components for the symbol.</returns>
		/// <exception cref="InvalidOperationException">The symbol must be of type Record.</exception>
		/// <seealso cref="Rapid.SymbolInfo" />
		public SymbolInfo[] RecordComponents
		{
			get
			{
				SymbolInfo[] recSymbols = new SymbolInfo[0];
                bool bIsRecord = true;

				try
				{
                    // Same pattern as RoutineParameters, using the Record bit.
                    if( bIsRecord = Convert.ToBoolean( _symbolInfo.Type & SymbolType.Record ) )
                        recSymbols = _module.GetRecordComponents( _symbolInfo.Url );
				}
				catch (GeneralException exc)
				{
					ExceptionHelp.ReThrowException(this, "get_RecordComponents", exc);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "get_RecordComponents", e);
				}

                if (bIsRecord == true)
                    return recSymbols;
                throw new InvalidOperationException( "Symbol must be of type record" );
			}
		}

		/// <summary>
		/// Retrieves the symbol properties for the symbol.
		/// </summary>
		/// <returns>The symbol properties for the symbol.</returns>
		/// <seealso cref="Rapid.SymbolData" />
		public SymbolData Properties
		{
			get
			{
				try
				{
					return _module.GetSymbolProperties( _symbolInfo.Url );
				}
				catch(GeneralException exc)
				{
					ExceptionHelp.ReThrowException(this, "Properties", exc);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException( this, "Properties", e);
				}				
				return null;	
			}
		}
		#endregion

		#region constructor
		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="symbolInfo">The symbol info.</param>
		/// <param name="module">The module.</param>
		/// <seealso cref="Rapid.SymbolInfo" />
		/// <seealso cref="Module" />
		public Symbol(SymbolInfo symbolInfo, Module module)
		{
			try
			{
				_module = module;
				// Copies the info so later changes to the caller's instance do not affect this
				// symbol.
				_symbolInfo = new SymbolInfo(symbolInfo);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException( this, "Symbol", e);
			}
		}
		#endregion
	}
}
