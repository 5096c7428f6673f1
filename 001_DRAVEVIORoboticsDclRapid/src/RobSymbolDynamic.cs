using System;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// Dynamic properties of a RAPID symbol.
	/// </summary>
	public class RobSymbolDynamic
	{
		#region variables	
		private string _name;
		private string _url;
		private SymbolType _type;
		private string _nameOfDataType;
		private string _urlOfDataType;
		// used for symboltype specific attributes.
		private object _prop1;
		private object _prop2;
		private object _prop3;
		private object _prop4;
		private object _prop5;
		private object _prop6;
		private object _prop7;
		private object _prop8;
		private object _prop9;
		private object _prop10;
		#endregion

		//********************
		/// <summary>
		/// Default constructor
		/// </summary>
		//********************
		public RobSymbolDynamic(){}

		/// <summary>
		/// Constructor that populates the name, url and type of the symbol.
		/// </summary>
		/// <param name="name">The name of the symbol.</param>
		/// <param name="url">The url of the symbol.</param>
		/// <param name="type">The symbol type.</param>
		//***********************
		public RobSymbolDynamic( string name, string url, SymbolType type )
		{
			_name = name;
			_url = url;
			_type = type;
		}

		//***********************
		internal RobSymbolDynamic( Adapt.RobSymbolProperties properties )
		{
			try
			{
				// Copies the native strings into managed ones; a zero pointer gives null.
				_name = Marshal.PtrToStringUni( properties.namePtr );
				_url = Marshal.PtrToStringUni( properties.urlPtr );
				_nameOfDataType = Marshal.PtrToStringUni( properties.dataTypePtr );
				_urlOfDataType = Marshal.PtrToStringUni( properties.dataTypeUrlPtr );
				_type = (SymbolType) properties.symbolType;
				_prop1 = properties.prop1;
				_prop2 = properties.prop2;
				_prop3 = properties.prop3;
				_prop4 = properties.prop4;
				_prop5 = properties.prop5;
				_prop6 = properties.prop6;
				_prop7 = properties.prop7;
				_prop8 = properties.prop8;
				_prop9 = properties.prop9;
				_prop10 = properties.prop10;

				// If entity is constant/variable/persistent replace
				// prop4 with a dimension array
				if( _type == SymbolType.Variable || _type == SymbolType.Constant || _type == SymbolType.Persistent )
				{
					// array dimension
					int noOfDims = (int) _prop3;
					// A zero count yields an empty array; a negative count throws and goes to the
					// exception handler.
					int[] dim = new int[noOfDims];
					if( noOfDims > 0 )
					{
						// set dims
						dim[0] = properties.dim1;
						if( noOfDims > 1 )
						{
							dim[1] = properties.dim2;
							if( noOfDims > 2 )
							{
								// set dims
								dim[2] = properties.dim3;
							}
						}
					}
					// reset _prop4 with array.
					_prop4 = dim;
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException( this, "RobSymbolDynamic", e );
			}
		}
		//**************

		#region PROPERTIES

		//***********************
		public string Name
		{
			get
			{
				return _name;
			}
		}

		//***********************
		public string Url
		{
			get
			{
				return _url;
			}
		}

		//***********************
		public SymbolType Type
		{
			get
			{
				return _type;
			}
		}

		//***********************
		public string NameOfDataType
		{
			get
			{
				return _nameOfDataType;
			}
		}

		//***********************
		public string UrlOfDataType
		{
			get
			{
				return _urlOfDataType;
			}
		}

		//***********************
		public object Prop1
		{
			get
			{
				return _prop1;
			}
		}

		//***********************
		public object Prop2
		{
			get
			{
				return _prop2;
			}
		}

		//***********************
		public object Prop3
		{
			get
			{
				return _prop3;
			}
		}

		//***********************
		public object Prop4
		{
			get
			{
				return _prop4;
			}
		}

		//***********************
		public object Prop5
		{
			get
			{
				return _prop5;
			}
		}

		//***********************
		public object Prop6
		{
			get
			{
				return _prop6;
			}
		}

		//***********************
		public object Prop7
		{
			get
			{
				return _prop7;
			}
		}

		//***********************
		public object Prop8
		{
			get
			{
				return _prop8;
			}
		}

		//***********************
		public object Prop9
		{
			get
			{
				return _prop9;
			}
		}

		//***********************
		public object Prop10
		{
			get
			{
				return _prop10;
			}
		}
		#endregion		

		// Utility functions
		//------------------

		//***********************
		/// <summary>
		/// Returns the dimension of the robot symbol.
		/// </summary>
		/// <param name="robSymbol">The robot symbol to get the dimension from. This symbol must be of type parameter, constant, variable or persistent.</param>
		/// <returns>The dimension of the robot symbol.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="robSymbol"/> is null.</exception>
		/// <exception cref="ArgumentException">The robot symbol is of type other than parameter, constant, variable or persistent.</exception>
		public static int GetDimension( RobSymbolDynamic robSymbol )
		{
			if( robSymbol == null )
			{
				throw new ArgumentNullException( "robSymbol", "RobSymbolDynamic.GetDimension" );
			}
			
			// -1 marks the case where no dimension applies; any type other than the four listed
			// ends in ArgumentException.
			int dim = -1;
			try
			{
				switch( robSymbol.Type)
				{
					case SymbolType.Parameter:
						// Cast and check if array.
						dim = (int)robSymbol.Prop4;
						break;						
					case SymbolType.Constant:						
					case SymbolType.Variable:	
					case SymbolType.Persistent:
						// Cast and check if array.
						dim = (int)robSymbol.Prop3;
						break;
					default:
						break;
				}
			}
			catch( Exception e )
			{
				ExceptionHelp.GenerateException( "Dcl.rapid/Symbol.cs", "GetDimension", e );
			}
			if( dim == -1 )
			{
				throw new ArgumentException( "robSymbol", "RobSymbolDynamic.GetDimension" );
			}
			return dim;
		}
	}
}
