namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>
	/// Defines if the regain start request occurred outside the position range (cursor active) or
	/// inside the position range (cursor not active). ModPosExternalAxis.Always and ModPosExternalAxis.OnlyIfActive
	/// are alias names when applied to an external axis, meaning External axis is always used and
	/// External axis is only used if it's active, respectively
	/// </summary>
	public enum ModPosExternalAxis {
		/// <summary>Always</summary>
		Always,
		/// <summary>OnlyIfActive</summary>
		OnlyIfActive
	}

	/// <summary>
	/// Rapid module attributes for like e.g. "SysMod", "Encoded" etc.
	/// This enumeration defines a flag which is to be used when retreiving a particulary flag.
	/// 
	/// These flags are decsribed in detail in the 3HAC028784-001.pdf, chapter 116, though without a cut/paste
	/// function into VS <b>not</b> included in thid pdf.
	/// </summary>
	public enum ModuleAttributeType
	{
		/// <summary>
		/// Bit values, so several attributes can be combined; test a single one with &amp;.
		/// </summary>
		None = 0,
		SystemModule = 1,
		Encoded = 2,
		NoView = 4,
		NoStepIn = 8,
		ViewOnly = 16,
		ReadOnly = 32
	}

	/// <summary>
	/// Defines a type of module
	/// </summary>
	public enum ModuleType
	{
		/// <summary>Unknowwn</summary>
		Unknown = 0,
		/// <summary>Program</summary>
		Program = 1,
		/// <summary>System</summary>
		System = 2,
		/// <summary>Dynamic</summary>
		Dynamic = 3,
		/// <summary>Dynamic system</summary>
		DynamicSystem = 4
	}

	/// <summary>
	/// Describes an object placement.
	///
	/// When using the API for insersion of RAPID scripts, the ObjectDestination parameter determines were
	/// a new object or a code snippet/script piece is to be inserted.
	/// 
	/// Example:
	/// 
	/// in a PROC routine:
	/// 
	/// 'PROC sampleProc ()' // Outer: placement of the object is before the routine 'sampleProc'
	/// '    nVar := 100;'   // Inner: placement of the object is before this statement
	/// 
	/// 'PROC sampleProc ()' // Outer2: placement of the object is after the routine 'sampleProc'
	/// '    nVar := 100;'   // Inner: placement of the object is after this statement
	/// 
	/// </summary>
	public enum ObjectDestination : int
	{
		/// <summary>Inner</summary>
		Inner = 0,
		/// <summary>Outer</summary>
		Outer,
		/// <summary>Outer2</summary>
		Outer2,
		/// <summary>Before</summary>
		Before,
		/// <summary>After</summary>
		After,
		/// <summary>Statement</summary>
		Statement,
		/// <summary>InnerStatement</summary>
		InnerStatement
	}

	/// <summary>
	/// Rapid object expression types.
	/// </summary>
	public enum ObjectExpType : int
	{
		/// <summary>No expression</summary>
		None = 0,
		/// <summary>Literal</summary>
		Literal,
		/// <summary>Literal aggregate</summary>
		LiteralAggregate,
		/// <summary>Aggregate</summary>
		Aggregate,
		/// <summary>Entire</summary>
		Entire,
		/// <summary>Component</summary>
		Component,
		/// <summary>Element</summary>
		Element,
		/// <summary>Function</summary>
		Function,
		/// <summary>Expression</summary>
		Expression
	}

	/// <summary>
	/// Different object types.
	/// </summary>
	/// <remarks>
	/// IMPORTANT!!! Any addition to this enum must be evaluated in SetStatementList,
	/// ParseFromString and AnalyseObject, since these methods might need modification for correct usage.
	/// E.g., expression objects may not be parsed directly without some thought - some
	/// consideration must be applied.
	/// </remarks>
	public enum ObjectType : int
	{
		/// <summary>No object</summary>
		NoObject = 0,
		/// <summary>Placeholder</summary>
		PlaceHolder,
		/// <summary>End</summary>
		End,
		/// <summary>Module</summary>
		Module,
		/// <summary>Declaration constant</summary>
		ConstantDeclaration,
		/// <summary>Declaration variable</summary>
		VariableDeclaration,
		/// <summary>Declaration persistent variable</summary>
		PersistentDeclaration,
		/// <summary>Declaration function</summary>
		FunctionDeclaration,
		/// <summary>Declaration procedure</summary>
		ProcedureDeclaration,
		/// <summary>Declaration trap</summary>
		TrapDeclaration,
		/// <summary>Declaration required parameter</summary>
		RequiredParameter,
		/// <summary>Declaration optional parameter</summary>
		OptionalParameter,
		/// <summary>Declaration alternative parameter</summary>
		AlternativeParameter,
		/// <summary>LabelStatement</summary>
		LabelStatement,
		/// <summary>Statement return</summary>
		ReturnStatement,
		/// <summary>Statement raise</summary>
		RaiseStatement,
		/// <summary>Statement retry</summary>
		RetryStatement,
		/// <summary>Statement trynext</summary>
		TrynextStatement,
		/// <summary>Statement connect</summary>
		ConnectStatement,
		/// <summary>Statement exit</summary>
		ExitStatement,
		/// <summary>Statement goto</summary>
		GotoStatement,
		/// <summary>Statement assignment</summary>
		AssignmentStatement,
		/// <summary>Statement if</summary>
		IfStatement,
		/// <summary>Statement compact if</summary>
		CompactIfStatement,
		/// <summary>Statement while</summary>
		WhileStatement,
		/// <summary>Statement for</summary>
		ForStatement,
		/// <summary>Statement test</summary>
		TestStatement,
		/// <summary>Procedural call</summary>
		ProcedureCallStatement,
		/// <summary>Elseif statement part</summary>
		ElseifStatementPart,
		/// <summary>Case statement part</summary>
		CaseStatementPart,
		/// <summary>Required argument</summary>
		RequiredArgument,
		/// <summary>Optional argument</summary>
		OptionalArgument,
		/// <summary>Constant expression</summary>
		ConstantExpression,
		/// <summary>Expression</summary>
		Expression,
		/// <summary>Literal expression</summary>
		LiteralExpression,
		/// <summary>Data object reference</summary>
		DataObjectReference,
		/// <summary>Object name</summary>
		ObjectName,
		/// <summary>Object name reference</summary>
		ObjectNameReference,
		/// <summary>Value type</summary>
		ValueType,
		/// <summary>Data type</summary>
		DataType,
		/// <summary>Array dimensions</summary>
		ArrayDimmensions,
		/// <summary>Comment</summary>
		Comment,
		/// <summary>Procedure evaluate and call</summary>
		ProcedureEvaluateAndCall,
		/// <summary>Alias</summary>
		AliasTypeDeclaration,
		/// <summary>Record</summary>
		RecordDeclaration,
		/// <summary>Record component</summary>
		RecordComponentDeclaration,
	}

	/// <summary>
	/// Defines part of a Pcp instruction.
	/// </summary>
	public enum PCPInstructionStatus : int
	{
		/// <summary>Specifies the next instruction to be executed.</summary>
		NextToExecute = 0,
		/// <summary>Specifies that this instruction is in progress.</summary>
		InProgress
	}

	/// <summary>
	/// Used for picklists to tell value type.
	/// </summary>
	public enum PickListKey : int
	{
		/// <summary>Program flow.</summary>
		ProgramFlow = 10,
		/// <summary>Various.</summary>
		Various = 20,
		/// <summary>Motion settings.</summary>
		MotionSettings = 30,
		/// <summary>Motion and process.</summary>
		MotionAndProcess = 40,
		/// <summary>Input/output.</summary>
		IO = 50,
		/// <summary>Communication.</summary>
		Communicate = 60,
		/// <summary>Interrupts.</summary>
		Interrupts = 70,
		/// <summary>Error recovery.</summary>
		ErrorRecovery = 80,
		/// <summary>System and time.</summary>
		SystemAndTime = 90,
		/// <summary>Mathematics.</summary>
		Mathematics = 100,
		/// <summary>MotionSettingsAdvanced.</summary>
		MotionSettingsAdvanced = 200,
		/// <summary>MotionAdvanced.</summary>
		MotionAdvanced = 210,
		/// <summary>External computer.</summary>
		ExternalComputer = 220,
		/// <summary>MultiTasking.</summary>
		MultiTasking = 230,
		/// <summary>RAPIDsupport</summary>
		RAPIDsupport = 380,
		/// <summary>Service</summary>
		Service = 390,
		/// <summary>PosAndOrientFunctions</summary>
		PosAndOrientFunctions = 400,
		/// <summary>PoseAndFrameFunctions</summary>
		PoseAndFrameFunctions = 410,
		/// <summary>RobtargetFunctions</summary>
		RobtargetFunctions = 420,
		/// <summary>StringFunctions</summary>
		StringFunctions = 430
	}

	/// <summary>
	/// Defines type of a picklist into the RAPID/Common-T1/Diagnostics/Picklist.cfg file
	/// </summary>
	public enum PickListType : int
	{
		/// <summary>Common.</summary>
		PickListCommon = 1,
		/// <summary>Program flow.</summary>
		PickListProgFlow,
		/// <summary>Various.</summary>
		PickListVarious,
		/// <summary>Settings.</summary>
		PickListSettings,
		/// <summary>Motion.</summary>
		PickListMotion,
		/// <summary>I/O.</summary>
		PickListIo,
		/// <summary>Communicate.</summary>
		PickListCommunicate,
		/// <summary>Interrupt.</summary>
		PickListInterrupt,
		/// <summary>Error.</summary>
		PickListError,
		/// <summary>System.</summary>
		PickListSystem,
		/// <summary>Math.</summary>
		PickListMath,
		/// <summary>Mc1.</summary>
		PickListMc1,
		/// <summary>Mc2.</summary>
		PickListMc2,
		/// <summary>Mc3.</summary>
		PickListMc3,
		/// <summary>MotionSettingsAdvanced.</summary>
		PickListMotionSetAdvance,
		/// <summary>MotionAdvanced.</summary>
		PickListMotionAdvance,
		/// <summary>ExtComp.</summary>
		PickListExtComp,
		/// <summary>Multitasking.</summary>
		PickListMultitasking,
		/// <summary>RapidSupport.</summary>
		PickListRapidSupport,
		/// <summary>Service.</summary>
		PickListCalibAndService
	}
} // DRAVEVIO.Robotics.Dcl.Rapid
