using System;
using System.Collections;


namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// Responsible for interpreting an instruction expression.
	/// </summary>
	public class Instruction
	{
		// DATA
		private InstructionInfo _instrInfo;
		/// <summary>
		/// Set by GetInstructionInfo to the position of the name of the call being read.
		/// </summary>
		private TextPos	_instrNamePosition;
		private Module	_module;
		AltMoveTypeData[] _altMoveTypeDataArray;
		//
		// CONSTRUCTION
		//
		//
		// Namn:		Instruction
		//
		// Beskrivning:	Konstruktor med url och textpos
		//
		// Parameter:	url, textpos
		// output:		Inget värde returneras
		//

		public 		Instruction( string		url, 
								 TextPos	textPos,
								 Module		module )
		{
			_module = null;
			_instrInfo = null;

			try 
			{
				_module = module;
				_instrInfo = new InstructionInfo();
				// GetInstructionInfo fills this instance's field in place and returns that same object.
				_instrInfo = GetInstructionInfo( url, textPos );
			}

			catch( Exception ex ) 
			{
				ExceptionHelp.GenerateException( this, "Instruction", ex );
			}
		}

		public		Instruction( InstructionInfo instrInfo,
								 Module		module )
		{
			_module = null;
			_instrInfo = null;

			try 
			{
				_module = module;
				// The copy shares the Parameters array with the source, so changes to its elements
				// show in both.
				_instrInfo = new InstructionInfo( instrInfo );
			}

			catch( Exception ex ) 
			{
				ExceptionHelp.GenerateException( this, "Instruction", ex );
			}
		}

		//
		// Namn:		GetInstructionName
		//
		// Beskrivning:	Retunerar instruktionens namn
		//
		// Parameter:	Inget parameter
		// output:		returnerar strängvärde
		//

		public string GetInstructionName() 
		{
			string name = null;

			try 
			{
				name = _instrInfo.Name;
			}

			catch( Exception ex ) 
			{
				ExceptionHelp.GenerateException( this, "GetInstructionName", ex );
			}

			return name;
		}

		//
		// Namn:		InstructionInformation
		//
		// Beskrivning:	Retunerar hela instruktionens informations structuren
		//
		// Parameter:	Inget parameter
		// output:		returnerar sk::instrInfo
		//

		public InstructionInfo InstructionInformation
		{
			get
			{
				return _instrInfo;
			}
		}

		//
		// Namn:		GetInstructionParameters
		//
		// Beskrivning:	Retunerar strängar med alla ingående instruktionens parametrar
		//
		// Parameter:	Inga parameter
		// output:		returnerar strArr
		//

		public InstructionParameter[] GetInstructionParameters() 
		{
			InstructionParameter[] argItems = null;

			try 
			{
				argItems = _instrInfo.Parameters;
			}

			catch( Exception ex ) 
			{
				ExceptionHelp.GenerateException( this, "GetInstructionParameters", ex );
			}

			return argItems;
		}

	
		//
		// Namn:		GetInstructionInfo
		//
		// Beskrivning:	Retunerar huvuddelen av instruktionens informationsstructur
		//				som sedan används för att editeras m.h.a. ett gränssnitt.
		//
		// Parameter:	url, textpos
		// output:		returnerar instrInfo
		//

		private InstructionInfo GetInstructionInfo( string url, TextPos textPos ) 
		{
			try
			{
				int lastVisibleArgNr = -1;
				// The inner object at the given position is taken as the instruction name; its
				// symbol must be a procedure.
				ObjectInfo oi = _module.GetObject( textPos, ObjectDestination.Inner );
				_instrNamePosition = oi.Position;
				_instrInfo.Name = _module.GetText( oi.Position );
				
				// Parameters are read from the controller only when none are set yet, so an info
				// object that already holds parameters is returned without change.
				if (_instrInfo.Parameters == null)
				{
					SymbolInfo si = _module.GetSymbol(oi.Position);

					if (si.Type != SymbolType.Procedure)
					{
						throw new ArgumentOutOfRangeException("Position must specify an instruction!");
					}

					using (Rapid rapid = new Rapid())
					{
						SearchPropertiesLimited searchProp;
						SearchPropertiesLimited.ResetSearchProperties(out searchProp);
						searchProp.Types = SymbolType.Parameter;
						RobSymbolDynamic[] tempParams = rapid.SearchSymbolsAndGetProperties(searchProp,
							String.Empty, String.Empty, si.SymbolUrl);
						_instrInfo.Parameters = new InstructionParameter[tempParams.Length];

						ArgumentInfo[] currArgs = _module.GetRoutineArguments(oi.Position);

						int index = 0;
						// Parameters are taken in reverse order of the search result, and index
						// fills the array from the front.
						for (int i = tempParams.Length - 1; i >= 0; i--)
						{
							InstructionParameter instrParam = new InstructionParameter();
							instrParam.Symbol = new Symbol(new SymbolInfo(tempParams[i].Name,
								tempParams[i].Url, tempParams[i].Type), _module);
							instrParam.Name = tempParams[i].Name;
							instrParam.DataType = tempParams[i].NameOfDataType;
							instrParam.DataTypeUrl = tempParams[i].UrlOfDataType;
							instrParam.ArgumentNr = (int)tempParams[i].Prop5;

							// Prop2 equal to 1 marks a required parameter; any other value marks
							// it optional.
							if ((int)tempParams[i].Prop2 == Convert.ToInt16(true))
							{
								instrParam.Required = true;
							}
							else
							{
								instrParam.Required = false;
							}

							// Prop6 is used as the alternative number and Prop4 as the dimension;
							// only the pair of argument number and alternative number matches a
							// call argument.
							instrParam.AlternativeParNo = (int)tempParams[i].Prop6;
							instrParam.Dimension = (int)tempParams[i].Prop4;


							// Check against the arguments in the instruction call.
							for (int k = 0; k < currArgs.Length; k++)
							{
								// Take it if it's in the instruction call.
								if (currArgs[k].ArgumentNumber == instrParam.ArgumentNr &&
									currArgs[k].AlternativeArgumentNumber == instrParam.AlternativeParNo)
								{
									instrParam.Value = _module.GetText(currArgs[k].Position);
									// Opt param not visisble unless other opt params with lower number
									// exist or visible == false:
									if (!instrParam.Required)
									{
										int check = -1;
										// A switch argument that is present has no ":=", so its
										// whole length is used as the range searched for the name.
										if (instrParam.DataType == "switch" &&
											instrParam.Value.Length > 0)
										{
											check = instrParam.Value.Length;
										}
										else
										{
											// Empty if no name.
											check = instrParam.Value.IndexOf(":=");
											// When no ":=" is found, or it is at index 0, "?"
											// marks a named optional argument instead.
											if (check <= 0)
											{
												check = instrParam.Value.IndexOf("?");
											}
										}

										// A check of zero or less leaves Visible unchanged, which
										// is false for a new parameter.
										if (check > 0)
										{
											// Is param name in value of argument.
											check = instrParam.Value.ToUpperInvariant().
												IndexOf(instrParam.Name.ToUpperInvariant(), 0, check);
											if (check >= 0)
											{
												// Param name in value of argument.
                                                instrParam.Visible = true;
											}
											else
											{
												// Param name not in value of argument.
												instrParam.Visible = false;
											}
										}
									}
									else
									{
										// Required params always visible.
										instrParam.Visible = true;
									}
									instrParam.Value.ToString();
									break;
								}
							}

							// Special case, optional params not included in the
							// instruction call.
							if (instrParam.Value == null &&
								instrParam.DataType.IndexOf("switch") == -1)
							{
								// An optional argument missing from the call gets a default
								// generated by the controller, or "<EXP>".
								instrParam.Value = GetOptionalArgumentValue(
									_instrInfo.Name, instrParam.ArgumentNr,
									instrParam.AlternativeParNo,
									oi.Position,
									instrParam.Name);
							}

							// Special case, optional switch params not included in the
							// instruction call.
							if (instrParam.Value == null &&
								instrParam.DataType.IndexOf("switch") > -1)
							{
								// A switch missing from the call is shown by its name alone, for
								// example "\Conc".
								instrParam.Value = "\\" + instrParam.Name;
							}

							if (instrParam.Value != null)
							{
								// We are removing the 'Name :=' prefix if it's
								// an optional argument.
								if (!instrParam.Required)
								{
									string val = instrParam.Value;
									int assignPos;
									assignPos = val.IndexOf(":=");
									// Keeps only the text after ":=", for example "\V:=v100"
									// becomes "v100"; nothing is removed when ":=" ends the text.
									if (assignPos > 0)
									{
										if (assignPos + 2 < val.Length)
										{
											instrParam.Value = val.Substring(
												assignPos + 2, val.Length-2-assignPos);
										}
									}
									if (instrParam.Visible)
									{
										// lastVisibleArgNr holds the argument number of the last visible
										// optional parameter; it starts at -1 so the first one
										// never matches.
										if (instrParam.ArgumentNr == lastVisibleArgNr)
										{
											// Indicates that we have two equal argument numbers,
											// two parameters are therefore mutually exclusive.
											instrParam.Value = "<EXP>";
											instrParam.Visible = false;
										}
										lastVisibleArgNr = instrParam.ArgumentNr;
									}
								}
							}

							//Add to intructioninfo
							_instrInfo.Parameters[index++] = instrParam;
						}
					}
				}
			}

			catch( GeneralException gex ) 
			{
				ExceptionHelp.ReThrowException( this, "GetInstructionInfo", gex );
			}

			catch( Exception ex ) 
			{
				ExceptionHelp.GenerateException( this, "GetInstructionInfo", ex );
			}

			return _instrInfo;
		}

		/// <summary>
		/// Gets a value in those cases where the argument is optional and
		/// hasn't been specified in the instuction call.
		/// </summary>
		/// <param name="name">Name of the instruction.</param>
		/// <param name="parNo">Parameter number.</param>
		/// <param name="altNo">Alternative parameter number.</param>
		/// <param name="instrTP">Positions of the instruction call.</param>
		/// <param name="argName">The argument's name.</param>
		/// <returns>A text or a symbol name.</returns>
		private string GetOptionalArgumentValue(string name,
			int parNo,
			int altNo,
			TextPos instrTP,
			string argName)
		{
			string returnValue = String.Empty;
			try
			{
				// The position is moved up one row and made empty, at the column where the call
				// starts.
				TextPos tp = new TextPos(instrTP.ModuleInfo,
					instrTP.StartRow - 1, instrTP.StartColumn,
					instrTP.StartRow - 1, instrTP.StartColumn);
				RapidRulesArgument[] argInfos = _module.GenerateInstruction(name,
					parNo, altNo, tp);

				// "<EXP>" is returned when no generated argument has a matching number.
				returnValue = "<EXP>";
				foreach (RapidRulesArgument argInfo in argInfos)
				{
					if (argInfo.ArgumentNumber == parNo)
					{
						// A symbol name is preferred over a data value when the generated argument
						// has one.
						if (argInfo.ArgumentSymbolName != String.Empty)
						{
							returnValue = argInfo.ArgumentSymbolName;
							break;
						}
						else
						{
							returnValue = argInfo.DataValue;
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetOptionalArgumentValue", ex);
			}
			return returnValue;
		}

		/// <summary>
		/// This function attemps to get the text position that corresponds to the specified
		/// parameter.
		/// Note: Not used as part of the usual scenario.
		/// </summary>
		/// <param name="argumentNr">The parameter to be examined, where 1 is
		/// the first and so on.</param>
		/// <param name="symbolInfo">In case of a symbol, this contains info
		/// about it.</param>
		public void GetTextPosFromArgumentNr( string url, TextPos textPos,
			int argumentNr, ref SymbolInfo symbolInfo) 
		{
			Module module = null;

			try
			{
				module = new Module( 
					ModuleInfo.CreateFromUrl( url ) );

				ObjectInfo objInfo;
				TextPos tp = new TextPos(textPos.StartRow, textPos.StartColumn,
					textPos.EndRow, textPos.EndColumn);
				objInfo = module.GetObject(tp, ObjectDestination.Inner);
				tp.StartColumn = objInfo.Position.StartColumn;
				tp.EndColumn = objInfo.Position.EndColumn;
				// Each step moves to the object after the current one on the start row, so
				// argumentNr 0 gives the instruction name itself.
				for (int i = 0; i < argumentNr; i++)
				{
					objInfo = module.GetObject(tp, ObjectDestination.After);
					tp.StartColumn = objInfo.Position.StartColumn;
					tp.EndColumn = objInfo.Position.EndColumn;
				}
				symbolInfo = module.GetSymbol(objInfo.Position);

			}
			catch( Exception ex ) 
			{
				ExceptionHelp.GenerateException( this, "GetTextPosFromArgumentNr", ex );
			}
			finally
			{
				if (module != null)
				{
					// The module is created here, so it is disposed here even when the search
					// fails.
					module.Dispose();
				}
			}
		}

		//
		// Namn:		CheckIfValueIsAliteral
		//
		// Beskrivning:	Kontrollerar om det första tecknet i en sträng motsvarar [[
		//
		// Parameter:	string str
		// output:		bool
		//
		public bool CheckIfValueIsAliteral( string str ) 
		{
			try 
			{
				// Strings of fewer than two characters are never literals; this also covers the
				// empty string.
				if( str.Length > 1 ) 
				{
					str = str.Substring( 0, 2 );
					if( str.Equals( "[[" ) )
					{
						return true;
					}

					return false;
				}

				else
				{
					return false;
				}
			}

			catch( Exception ex ) 
			{
				ExceptionHelp.GenerateException( this, "CheckIfValueIsAliteral", ex );
			}

			return false;
		}

		//
		//
		// Namn:		SetInstructionInfo
		//
		// Beskrivning:	Funktions för att sätta all instructioninfo i 
		//				egenskapen instruction info
		//
		// Parameter:	string instrName, string[] instrParameters
		// output:		Inget värde returneras
		//
		public void SetInstructionInfo( string InstructionName, InstructionParameter[] Parameters )
		{
			try
			{
				_instrInfo.Name = InstructionName;
				// The array is stored as given, not copied.
				_instrInfo.Parameters = Parameters;
			}

			catch( Exception ex ) 
			{
				ExceptionHelp.GenerateException( this, "SetInstructionInfo", ex );
			}
		}

		/// <summary>
		/// Get/Set an instruction's argument information
		/// </summary>
		//
		// Namn:		Info
		//
		// Beskrivning:	Get/set an instruction's argument information
		//
		// Parameter:	Inget parameter
		// output:		Ingen output
		//
		public InstructionInfo Info
		{
			get{return _instrInfo;}
			// Setting this replaces the info of this Instruction only.
			set{_instrInfo = value;}
		}

		//
		// Namn:		InitMoveTypeAlternatives
		//
		// Beskrivning:	Initierar intern alternativdatalista.
		//				(Se pRapidSysRoutines.GetMoveTypeAlternativeList)
		//				
		// Parameter:	AltMoveTypeData[] altMoveTypeDataArray
		// output:		
		//
		public void InitMoveTypeAlternatives( AltMoveTypeData[] altMoveTypeDataArray )
		{
			_altMoveTypeDataArray = altMoveTypeDataArray;
		}

		//
		// Namn:		HasMoveTypeAlternative
		//
		// Beskrivning:	Returnerar true om det finns alternativ till aktuell förflyttningsinstruktion.
		//				Innan parametern sätts måste pRapidSysRoutines.GetMoveTypeAlternativeList anropas
		//
		// Parameter:	
		// output:		bool
		//
		public  bool  HasMoveTypeAlternative
		{
			get
			{
				bool hasAlternative = false;
				try
				{
					AltMoveTypeData altMoveTypeData = GetAltMoveTypeData();  
					if( altMoveTypeData != null ) 
					{
						hasAlternative = true;
					}
				}

				catch( Exception ex ) 
				{
					ExceptionHelp.GenerateException( this, "HasMoveTypeAlternative", ex );
				}
				return hasAlternative;
			}
		}

		//
		// Namn:		MoveTypeChangePossible
		//
		// Beskrivning:	Returnerar true om parametern NoOfPar innehåller ett värde.
		//				Innan parametern sätts måste pRapidSysRoutines.GetMoveTypeAlternativeList anropas
		//
		// Parameter:	
		// output:		bool
		//
		public  bool  MoveTypeChangePossible
		{
			get
			{
				try
				{
					AltMoveTypeData altMoveTypeData = GetAltMoveTypeData();  
					if( altMoveTypeData != null ) 
					{
						bool possible = true;
						// Zero or less means no restriction; otherwise a visible parameter with
						// that argument number blocks the change.
						if ( altMoveTypeData.AltParamRestriction > 0 )
						{
							InstructionParameter[] parameters = GetInstructionParameters();
							foreach( InstructionParameter instrParam in parameters )
							{
								if( instrParam.ArgumentNr == altMoveTypeData.AltParamRestriction && instrParam.Visible )
								{
									possible = false;
									break;
								}
							}
						}					
						// Reached only when alternative data exists; with no data the property is
						// false.
						return possible;
					}
				}

				catch( Exception ex ) 
				{
					ExceptionHelp.GenerateException( this, "Get MoveTypeChangePossible", ex );
				}

				return false;
			}
		}
			
		//
		// Namn:		MoveTypeAltText
		//
		// Beskrivning:	Returnerar text för alternativ till instruktionen.
		//				Innan parametern sätts måste pRapidSysRoutines.GetMoveTypeAlternativeList anropas
		//
		// Parameter:	
		// output:		string
		//
		public  string  MoveTypeAltText()
		{
			string altText = string.Empty;
			try
			{
				AltMoveTypeData altMoveTypeData = GetAltMoveTypeData();  
				if( altMoveTypeData != null ) 
				{
					altText = altMoveTypeData.AltTypeLabel;
				}
			}

			catch( Exception ex ) 
			{
				ExceptionHelp.GenerateException( this, "MoveTypeAltText", ex );
			}

			return altText;
		}

		//
		// Namn:		MoveTypeAltInstructionName
		//
		// Beskrivning:	Returnerar namn på alternativet till instruktionen.
		//				Innan parametern sätts måste pRapidSysRoutines.GetMoveTypeAlternativeList anropas
		//
		// Parameter:	
		// output:		string
		//
		public  string  MoveTypeAltInstructionName()
		{
			string altName = string.Empty;
			try
			{
				AltMoveTypeData altMoveTypeData = GetAltMoveTypeData();  
				if( altMoveTypeData != null ) 
				{
					altName = altMoveTypeData.AltInstructionName;
				}
			}

			catch( Exception ex ) 
			{
				ExceptionHelp.GenerateException( this, "MoveTypeAltInstructionName", ex );
			}

			return altName;
		}

		/// <summary>
		/// Returns the position of the instruction's name in its expression.
		/// </summary>
		//
		// Namn:		GetInstructionNamePosition
		//
		// Beskrivning:	Returnerar textpositionen för instruktionens namn i dess rapidexpression.
		//
		// Parameter:	
		// output:		TextPos
		//
		public TextPos GetInstructionNamePosition()
		{
			return _instrNamePosition;
		}

		//
		// Namn:		GetAltMoveTypeData
		//
		// Beskrivning:	Returnerar alternativdata för aktuell instruktion.
		//				OBS! Innan parametern sätts måste pRapidSysRoutines.GetMoveTypeAlternativeList anropas
		//
		// Parameter:	
		// output:		AltMoveTypeData
		//
		private AltMoveTypeData  GetAltMoveTypeData() 
		{
			AltMoveTypeData altMoveTypeData = null;

			try 
			{
				if( _altMoveTypeDataArray != null ) 
				{
					foreach( AltMoveTypeData loopAltData in _altMoveTypeDataArray ) 
					{
						// OriginalInstructionName is stored lower case, so the current name is
						// lowered the same way before comparing; the first match wins.
						if( loopAltData.OriginalInstructionName == Info.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture) ) 
						{
							altMoveTypeData = loopAltData;
							break;
						}
					}
				}
			}

			catch( Exception ex ) 
			{
				ExceptionHelp.GenerateException( this, "GetAltMoveTypeData", ex );
			}

			return altMoveTypeData;
		}

		/// <summary>
		/// Orders parameters by ascending argument number; parameters with equal numbers compare as
		/// equal.
		/// </summary>
		public class CompareArgIndex : System.Collections.IComparer 
		{
			int IComparer.Compare( object x, object y )
			{
				int compRes = 0;

				try 
				{
					InstructionParameter xPar = x as InstructionParameter;
					InstructionParameter yPar = y as InstructionParameter;
					// Subtraction cannot overflow for the small argument numbers in use but would
					// for values near the int limits.
					compRes = xPar.ArgumentNr - 
						yPar.ArgumentNr;
				}

                catch( Exception ex ) 
				{
					ExceptionHelp.GenerateException( this, "IComparer.Compare", ex );
				}
				return compRes;
			}
		}

		//
		// Namn:		AltMoveTypeData
		//
		// Beskrivning:	Namnrymdsklass med egenskaper för instruktioner med alternativ.
		//
		// Parameter:	
		// output:		
		//
		public class	AltMoveTypeData
		{
			private string _originalInstructionName = String.Empty;
			private string _altInstructionName = String.Empty;
			private string _altTypeLabel = String.Empty;
			private int _altParamRestriction;

			//
			// Namn:		OriginalInstructionName
			//
			// Beskrivning:	Namn på instruktionen med alternativ.
			//
			// Parameter:	
			// output:		string
			//
			public string OriginalInstructionName
			{
				get
				{
					return _originalInstructionName;
				}

				set
				{
					try 
					{
						// Stored lower case so that GetAltMoveTypeData can compare without regard
						// to case.
						_originalInstructionName = value.ToLower(System.Globalization.CultureInfo.InvariantCulture);
					}

					catch( Exception ex ) 
					{
						ExceptionHelp.GenerateException( this, "Set OriginalInstructionName", ex );
					}
				}
			}

			//
			// Namn:		AltInstructionName
			//
			// Beskrivning:	Namn på förseslagen alternativ till instruktionen.
			//
			// Parameter:	
			// output:		string
			//
			public string AltInstructionName
			{
				get
				{
					return _altInstructionName;
				}

				set
				{
					_altInstructionName = value;
				}
			}

			//
			// Namn:		AltTypeLabel
			//
			// Beskrivning:	Nedanför och till höger på de instruktionstypikoner som finns
			//				i instruktionstyp/argumenttabbarna finns en etikett som visar
			//				vilken typ av instruktion som är aktuell. Denna etikett kan
			//				vara klickbar om denna egenskaps klass har fyllt i egenskapen
			//				AltTypeAlternative. Egenskapen innehåller då aktuell instruktions alternativ.
			//	
			// Parameter:	
			// output:		string
			//
			public string AltTypeLabel
			{
				get
				{
					return _altTypeLabel;
				}

				set
				{
					_altTypeLabel = value;
				}
			}

			//
			// Namn:		AltParamRestriction
			//
			// Beskrivning:	Parametern motverkar bildandet av ogilitga instruktioner vid instruktionsbyte.
			//
			// Parameter:	
			// output:		int
			//
			public int AltParamRestriction 
			{
				get
				{
					return _altParamRestriction;
				}

				set
				{
					_altParamRestriction = value;
				}
			}
		}
	} //class Instruction

	//
	// Namn:		InstructionParameter
	//
	// Beskrivning:	Följande klass innehåller egenskaper för en instruktions argument
	//
	// Parameter:	
	// output:		
	//
	public class InstructionParameter
	{
		public string	Name;
		public string	Value;
		public bool		Required;
		public string	DataType;
		public string	DataTypeUrl;
		public int		ArgumentNr;
		public bool		Visible;
		public Symbol	Symbol;
		public int		Dimension;
		/// <summary>
		/// -1 until it is set from the parameter's alternative number.
		/// </summary>
		public int		AlternativeParNo = -1;

		public InstructionParameter()
		{
		}
		public InstructionParameter( string name,
			bool required,
			string dataType,
			string argValue,
			int argNr )
		{
			Name = name;
			Required = required;
			DataType = dataType;
			Value = argValue;
			ArgumentNr = argNr;
		}
		public InstructionParameter( string name,
			bool required,
			string dataType,
			string argValue,
			int argNr,
			string dataTypeUrl )
		{
			Name = name;
			Required = required;
			DataType = dataType;
			Value = argValue;
			ArgumentNr = argNr;
			DataTypeUrl = dataTypeUrl;
		}
		/// <summary>
		/// AlternativeParNo and Symbol are not copied, so the copy has -1 and null for them.
		/// </summary>
		public InstructionParameter(InstructionParameter instrParam)
		{
			Name = instrParam.Name;
			Required = instrParam.Required;
			Value = instrParam.Value;
			Visible = instrParam.Visible;
			DataType = instrParam.DataType;
			ArgumentNr = instrParam.ArgumentNr;
			DataTypeUrl = instrParam.DataTypeUrl;
			Dimension = instrParam.Dimension;
		}
	}

	//
	// Namn:		InstructionInfo
	//
	// Beskrivning:	Skapande av strukturen instructioninfo som sedan
	//				används som retur-argument av funktionen GetInstructionInfo
	//
	// Parameter:	
	// output:		returnerar sk::instrInfo
	//
	public class InstructionInfo
	{
		public string						Name;
		public InstructionParameter[]	Parameters;

		// CONSTRUCTION
		//
		// Namn:		InstructionInfo
		//
		// Beskrivning:	Konstruktor
		//
		// Parameter:	
		// output:		Inget värde returneras
		//
		public InstructionInfo()
		{
			Name = String.Empty;
			Parameters = null;
		}

		//
		// Namn:		InstructionInfo
		//
		// Beskrivning:	Konstruktor
		//
		// Parameter:	
		// output:		Inget värde returneras
		//
		public InstructionInfo( InstructionInfo info ) 
		{
			try 
			{
				Name = info.Name;
				// The array is shared with the source info, not copied.
				Parameters = info.Parameters;
			}
		
			catch( Exception ex ) 
			{
				ExceptionHelp.GenerateException( this, "InstructionInfo", ex );
			}
		}
	}
} //namespace DRAVEVIO.Robotics.Dcl.Rapid
