using System;
using System.Runtime.InteropServices;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
internal abstract class Adapt
{
	/// <summary>
	/// Field order and sequential layout must match the native record that MarshalSymbolProperties
	/// reads, because PtrToStructure copies the fields by position.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct SymbolProperties
	{
		public IntPtr dataTypePtr;
		public IntPtr dataTypeUrlPtr;
		public int symbolType;
		public int dimension;
		public int local;
		public int required;
		public int number;
		public int altnumber;
		public int mode;
		public int storage;
		public int dim1;
		public int dim2;
		public int dim3;
		/// <summary>
		/// C# structs of this era cannot declare a parameterless constructor, so the unused
		/// argument lets callers get a zeroed value in which storage alone starts at -1.
		/// </summary>
		public SymbolProperties(int dummy)
		{
		    dataTypePtr = new IntPtr();
		    dataTypeUrlPtr = new IntPtr();
			symbolType = dimension = local = required = number = altnumber = mode = 0;
			storage = -1;
			dim1 = dim2 = dim3 = 0;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct SymbolObject
	{
		public IntPtr urlPtr;
		public IntPtr namePtr;
		public int	type;
		public SymbolObject(int dummy)
		{
			urlPtr = new IntPtr();
			namePtr = new IntPtr();
			type = 0;
		}
	}

	//
	// RAPID SYMBOL STRUCTURE
	//
	[StructLayout(LayoutKind.Sequential)]
	internal struct RobSymbolProperties
	{
		public IntPtr	  namePtr;
		public IntPtr	  urlPtr;
		public int        symbolType;
		public IntPtr     dataTypeUrlPtr;
		public IntPtr	  dataTypePtr;
		public Int32	  prop1;
		public Int32	  prop2;
		public Int32	  prop3;
		public Int32	  prop4;
		public Int32	  prop5;
		public Int32	  prop6;
		public Int32	  prop7;
		public Int32	  prop8;
		public Int32	  prop9;
		public Int32	  prop10;
		public Int32	  dim1;
		public Int32	  dim2;
		public Int32	  dim3;
		public RobSymbolProperties(int dummy)
		{
            namePtr = new IntPtr();
          	urlPtr = new IntPtr();
            dataTypePtr = new IntPtr();
            dataTypeUrlPtr = new IntPtr();
            dim1 = dim2 = dim3 = 0;
            symbolType= prop1 = prop2 = prop3 = prop4 = prop5 = prop6 = prop7 = prop8 = prop9 = prop10 = 0;
		}
	}

#region DLL Import Definitions

	[DllImport("AdaptRapidTask.dll")]
	internal static extern void FreeString(IntPtr str);

#endregion

	/// <summary>
	/// With only a private constructor the class is never instantiated and is used through its
	/// static members.
	/// </summary>
	private Adapt() {}

#region Static methods

	public static bool IsError(uint status)
	{
		// Only the top bit decides: 0x80000000 and above are errors, anything below is success.
		return status >> 31 == 1;
	}

	public static bool IsError(int status)
	{
		// The same top bit as the uint overload; the shift is unsigned, so a negative status is an
		// error.
		return (uint)status >> 31 == 1;
	}

	public static bool Succeeded(uint status)
	{
		return status >> 31 == 0;
	}

	public static bool Succeeded(int status)
	{
		// Here the shift is signed, so a negative status yields -1 rather than 1, and the
		// comparison with 0 still reports failure.
		return status >> 31 == 0;
	}

	/// <summary>
	/// Walks a native array of SymbolObject records and builds one SymbolInfo per record, reading
	/// both strings as UTF-16.
	/// </summary>
	internal static SymbolInfo[] MarshalSymbols(IntPtr symbolStart, int nCount, int nSize)
	{
		SymbolInfo[] symbols = new SymbolInfo[nCount];

		try
		{
			// With a zero pointer and a positive count, the array is still returned with nCount
			// entries, all null.
			if ((nCount > 0) && (symbolStart != IntPtr.Zero))
			{
				IntPtr nextStart = symbolStart;

				for (int i = 0; i < nCount; ++i)
				{
					SymbolObject sym = (SymbolObject)Marshal.PtrToStructure(nextStart, typeof(SymbolObject));
					string url = Marshal.PtrToStringUni(sym.urlPtr);
					string name = Marshal.PtrToStringUni(sym.namePtr);
					symbols[i] = new SymbolInfo(name, url, (SymbolType)sym.type);

					// The stride is the caller's nSize, not Marshal.SizeOf, so the native element
					// size governs; for example, a start of 0x1000 with nSize 24 gives 0x1018
					// next. Int64 keeps 64-bit addresses from truncating.
					Int64 address = (Int64)nextStart;
					address += nSize;
					nextStart = new IntPtr(address);
				}
			}
		}
		catch (Exception e)
		{
			// If this call returns, entries past the failed one stay null.
			DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("Dcl.rapid/Adapt.cs", "MarshalSymbols",e);
		}

		return symbols;
	}

	/// <summary>
	/// Copies the native record field by field; local and required become true for any non-zero
	/// value.
	/// </summary>
	internal static SymbolData MarshalSymbolProperties(IntPtr properties)
	{
		SymbolData propObj = null;

		try
		{
			propObj = new SymbolData();
			SymbolProperties propStruct = (SymbolProperties)Marshal.PtrToStructure(properties, typeof(SymbolProperties));
			propObj.DataType = Marshal.PtrToStringUni(propStruct.dataTypePtr);
			propObj.DataTypeUrl = Marshal.PtrToStringUni(propStruct.dataTypeUrlPtr);
			propObj.SymbolType = (SymbolType)propStruct.symbolType;
			propObj.Dimension = propStruct.dimension;
			propObj.Local = Convert.ToBoolean(propStruct.local);
			propObj.Required = Convert.ToBoolean(propStruct.required);
			propObj.ParameterNumber = propStruct.number;
			propObj.AlternativeParameterNumber = propStruct.altnumber;
			propObj.Mode = (SymbolTransferMode)propStruct.mode;
			propObj.Storage = (SymbolStorage)propStruct.storage;
			// Only as many inner sizes as Dimension says are copied, at most three: with Dimension
			// 2, dim1 and dim2 are taken and dim3 is ignored.
			if (propObj.Dimension > 0)
			{
				propObj.InnerDimension[0] = propStruct.dim1;
				if (propObj.Dimension > 1)
				{
					propObj.InnerDimension[1] = propStruct.dim2;
					if (propObj.Dimension > 2)
					{
						propObj.InnerDimension[2] = propStruct.dim3;
					}
				}
			}
			
		}
		catch (Exception e)
		{
			DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("Dcl.rapid/Adapt.cs", "MarshalSymbolProperties",e);
		}
		
		return propObj;
	}

	/// <summary>
	/// Same stride walk as MarshalSymbols, but each record goes whole to the RobSymbolDynamic
	/// constructor.
	/// </summary>
	internal static RobSymbolDynamic[] MarshalRobSymbolDynamic(IntPtr symbolArrayPtr, int symbolArrayLenght, int robSymbolSize)
	{
		RobSymbolDynamic[] symbolInfos = null;

		try
		{
			if ((symbolArrayLenght > 0) && (symbolArrayPtr != IntPtr.Zero))
			{
				symbolInfos = new RobSymbolDynamic[symbolArrayLenght];

				IntPtr nextStart = symbolArrayPtr;

				for (int i = 0; i < symbolArrayLenght; ++i)
				{
					RobSymbolProperties robSymbol = (RobSymbolProperties) Marshal.PtrToStructure(nextStart, typeof(RobSymbolProperties));
					symbolInfos[i] = new RobSymbolDynamic(robSymbol);
					
					Int64 address = (Int64)nextStart;
					address += robSymbolSize;
					nextStart = new IntPtr(address);
				}
			}
			else
			{
				// An empty array, not null, is returned for a zero count or a zero pointer, so
				// callers can iterate without a null check.
				symbolInfos = new RobSymbolDynamic[0];
			}
		}
		catch (Exception e)
		{
			DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("Dcl.rapid/Adapt.cs", "MarshalRobSymbolDynamic",e);
		}
		
		return symbolInfos;
	}


   	internal static RobSymbolDynamic MarshalRobSymbolDynamic(IntPtr symbolPtr)
    {
        RobSymbolDynamic symbolInfo = null;
		
		try
		{
            // This default instance is what is returned if reading the record fails and
            // GenerateException returns.
            symbolInfo = new RobSymbolDynamic();
          
			RobSymbolProperties robSymbol = (RobSymbolProperties) Marshal.PtrToStructure(symbolPtr, typeof(RobSymbolProperties));
			symbolInfo = new RobSymbolDynamic(robSymbol);
        }
		catch (Exception e)
		{
			DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException("Dcl.rapid/Adapt.cs", "MarshalRobSymbolDynamic",e);
		}

        return symbolInfo;
    }
   
#endregion

}    
}
