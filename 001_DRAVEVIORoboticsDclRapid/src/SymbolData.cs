using System;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// Class containing the symbol properties of a RAPID symbol, i.e. its symbol type, data type, storage method, etc. 
	/// </summary>
	/// <seealso cref="Module.GetSymbolProperties" />
	public class SymbolData
	{
		/// <summary>
		/// The RAPID data type of the symbol.
		/// </summary>
		public string DataType;

		/// <summary>
		/// The RAPID data type URI.
		/// </summary>
		public string DataTypeUrl;

		/// <summary>
		/// The RAPID symbol type.
		/// </summary>
		public SymbolType SymbolType;

		/// <summary>
		/// The outer dimension of a symbol, i.e. the number of dimensions.
		/// </summary>
		public int Dimension;

		/// <summary>
		/// The dimension of each array.
		/// </summary>
		public int[]	InnerDimension = new int[3];

		/// <summary>
		/// Specifies whether this particular symbol is a local symbol (true) or a global symbol (false). 
		/// </summary>
		public bool Local;

		/// <summary>
		/// Specifies whether this symbol may or may not be omitted, if it is a routine parameter (Required = false).
		/// </summary>
		public bool Required;

		/// <summary>
		/// The position of a routine parameter symbol in the parameter list. Equals -1 if the symbol is not a routine parameter.
		/// </summary>
		public int ParameterNumber;

		/// <summary>
		/// Position of an alternative routine parameter symbol in the parameter list. Equals -1 if the symbol is not a routine parameter or if there is no alternative.
		/// </summary>
		public int AlternativeParameterNumber;

		/// <summary>
		/// If the symbol is a routine parameter, this field indicates how the value of the parameter is transferred.
		/// </summary>
		/// <seealso cref="SymbolTransferMode" />
		public SymbolTransferMode Mode;

		/// <summary>
		/// If the symbol is a routine parameter, this field indicates in which kind of memory the parameter value is stored.
		/// </summary>
		/// <seealso cref="SymbolStorage" />
		public SymbolStorage Storage;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SymbolData()
		{
		}


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="data">An existing SymbolData object</param>
		/// <returns>Nothing.</returns>
		public SymbolData( SymbolData data )
		{
			try
			{
				DataType = data.DataType;
				DataTypeUrl = data.DataTypeUrl;
				SymbolType = data.SymbolType;
				Dimension = data.Dimension;
				// Copies only the first Dimension sizes; a Dimension above three fails on the
				// index and goes to the exception handler.
				for( int i=0; i< Dimension; i++ )
					InnerDimension[i] = data.InnerDimension[i];
				Local = data.Local;
				Required = data.Required;
				ParameterNumber = data.ParameterNumber;
				AlternativeParameterNumber = data.AlternativeParameterNumber;
				Mode = data.Mode;
				Storage = data.Storage;
			}
			catch(GeneralException exc)
			{
				ExceptionHelp.ReThrowException(this, "SymbolData", exc);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException( this, "SymbolData", e);
			}
		}
	}
}
