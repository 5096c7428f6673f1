using System;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	//=================================================================================
	// Enums
	//=================================================================================

	/// <summary>
	/// Build staus type
	/// </summary>
	public enum BuildStatusType : int
	{
		/// <summary>
		/// Values follow from the implicit numbering, so SyntaxErrors = 1 and SemanticErrors = 2;
		/// inserting a member shifts the later ones.
		/// </summary>
		OK = 0,
		SyntaxErrors,
		SemanticErrors
	};

	/// <summary>
	/// Defines a type of execution event.
	/// </summary>
	public enum ExecutionEvent : int
	{
		///<summary>On start event</summary>
		Start = 0,
		///<summary>On Stop event</summary>
		Stop,
		///<summary>On regain start event</summary>
		RegainStart,
		///<summary>On regain stop event</summary>
		RegainStop,
		///<summary>Unknown event</summary>
		Unknown
	};

	/// <summary>
	/// Event info describing on or off specified task or event info.
	/// </summary>
	public enum ExecutionEventInfo : int
	{
		///<summary>Not initialized.</summary>
		Undefined = 0,
		///<summary>On start event.</summary>
		Start,
		/// <summary>
		/// The values are set by position from Undefined = 0; any reorder changes the numbers of
		/// all later members.
		/// </summary>
		Start_Restart,
		Start_EventRoutine,
		///<summary>Produced by instruction: STOP.</summary>
		Stop_Instr,
		///<summary>Produced by option: Stop-RAPID cycle or Stop-RAPID instruction.</summary>
		Stop_Exit,
		Stop_Ready,
		Stop_UserRoutineReady,
		///<summary>Produced by option: Step/Step in,Step over,Step out,Here,Syntax check.</summary>
		Stop_Step,
		///<summary>Produced by option: Put program pointer.</summary>
		Stop_Break,
		/// <summary>
		/// This bare Stop sits between Stop_Break and Stop_Error, so its number is 9.
		/// </summary>
		Stop,
		///<summary>Produced by a syntax check with error as option.</summary>
		Stop_Error,
		///<summary>Produced by option: Beginning</summary>
		Stop_AtBeginning,
		///<summary>Produced by option: Forward,Back.</summary>
		Stop_AtStructure,
		Stop_EventRoutineReady,
		///<summary>Produced when a task has entered a new motion mode.</summary>
		Stop_Motion,
		RegainStop_Ready
	};	

	/// <summary>
	/// Execution mode
	/// </summary>
	public enum ExecutionMode : int
	{
		/// <summary>
		/// Numbering starts at 1, so default(ExecutionMode), which is 0, is not a named member;
		/// Undefined is 8.
		/// </summary>
		Continous = 1,
		StepIn,
		StepOver,
		StepOut,
		StepBack,
		StepLast,
		StepMotion,
		Undefined,
	}

	/// <summary>
	/// Describes the execution state of an object.
	/// This enum is used to indicate the execution state of a specified Rapid object.
	/// </summary>
	public enum ExecutionState : int
	{
		/// <summary>Ready</summary>
		Ready = 0,
		/// <summary>Stopped</summary>
		Stopped,
		/// <summary>Started</summary>
		Started,
		/// <summary>Uninitiated</summary>
		UnInitiated
	}

	/// <summary>
	/// Defines what execution status the object is in.
	/// This enum is in use when a plugin is to be notified of the execution state
	/// of a specified Rapid object.
	/// </summary>
	public enum ExecutionStatus
	{
		/// <summary>Task is running.</summary>
		Running = 1,
		/// <summary>Task has stopped running.</summary>
		Stopped
	}

	/// <summary>
	/// Tells what to do once WaitEntered is reported back: Start = 0, Continue = 1, Stop = 2.
	/// </summary>
	public enum HoldToRunCommand : int
	{
		//<summary>Start the program as soon as WaitEntered is reported back.</summary>
		Start = 0,
		//<summary>Continue the program when WaitEntered is reported back.</summary>
		Continue,
		//<summary>Cancel when WaitEntered is reported back.</summary>
		Stop
	}

	/// <summary>
	/// Used to catch the start event i.e. a program has been initialized.
	/// </summary>
	public enum HoldToRunEvent : int
	{
		/// <summary>
		/// WaitEntered = 0 is also the default value, so a field that was never set reads as
		/// WaitEntered, not Unknown.
		/// </summary>
		WaitEntered = 0,
		WaitLeft,
		//<summary>Not initialized.</summary>
		Unknown
	}

	/// <summary>
	/// Defines how a RAPID program, file or module shall be loaded into the contollers memory.
	/// </summary>
	public enum LoadMode
	{
		/// <summary>Specifies that the loaded code shall be appended to the existing program.</summary>
		Add = 0,
		/// <summary>Specifies that the code to be loaded shall replace existing code</summary>
		Replace
	}

	/// <summary>
	/// Defines a type of a symbol.
	/// 
	/// A symbol can be a variable, routine, a type or other identifier defined in a RAPID program like datasets.
	/// 
	/// All members are aggregated to mask out specific areas in the RAPID namespace.
	/// </summary>
	[Flags]
	public enum SymbolType : int
	{
		/// <summary>
		/// No symbol, the text line is not an entity i.e. it is a comment or a prefix.
		/// </summary>
		NoSymbol = 0,
		/// <summary>Atomic type symbol includes num, bool, string and triggdata.</summary>
		Atomic = 1,
		/// <summary>Recoord type symbol.</summary>
		Record = Atomic << 1,
		/// <summary>Alike type symbol.</summary>
		Alias = Record << 1,
		/// <summary>Component type symbol.</summary>
		RecordComponent = Alias << 1,
		/// <summary>Constant variable.</summary>
		Constant = RecordComponent << 1,
		/// <summary>Variable.</summary>
		Variable = Constant << 1,
		/// <summary>Persistent variable.</summary>
		Persistent = Variable << 1,
		/// <summary>Parameter variable.</summary>
		Parameter = Persistent << 1,
		/// <summary>Label.</summary>
		Label = Parameter << 1,
		/// <summary>For.</summary>
		For = Label << 1,
		/// <summary>Function.</summary>
		Function = For << 1,
		/// <summary>Procedure.</summary>
		Procedure = Function << 1,
		/// <summary>Trap.</summary>
		Trap = Procedure << 1,
		/// <summary>Module.</summary>
		Module = Trap << 1,
		/// <summary>Task.</summary>
		Task = Module << 1,
		/// <summary>
		/// Mask which selects all routine types, such as functions, procedures and traps.
		/// </summary>
		Routine = Function + Procedure + Trap
	};

	/// <summary>
	/// Defines the type of repositioning of a motion pointer.
	/// There are two ways for positioning,
	/// the first is Auto which will use the way of increasing the current motion pointer
	/// when possible by searching forward in the RAPID source code,
	/// the second way is Star which will search from the stating point of the RAPID source code.
	/// </summary>
	public enum PositionNamingRule : int
	{
		/// <summary>-1</summary>
		UnKnown = -1,
		/// <summary>0</summary>
		Auto,
		/// <summary>* Use searching forward in the Rapid source code.</summary>
		Star,
		/// <summary>Search from the starting point of the Rapid source code.</summary>
		Next
	}

	/// <summary>
	/// Query mode. Permanent or transient.
	/// </summary>
	public enum QueryMode : int
	{
		/// <summary>Temporary query.</summary>
		Try = 0,
		/// <summary>Permanent query. Calling this method starts a live value query session.</summary>
		Force
	}
	
	/// <summary>
	/// Different object types found in the Rapid files on the robot.
	/// </summary>
	public enum RapidObjectType : int
	{
		/// <summary>Task object</summary>
		TaskObject = 0,
		/// <summary>Program object</summary>
		ProgramObject,
		/// <summary>Module object</summary>
		ModuleObject,
		/// <summary>Routine object</summary>
		RoutineObject,
		/// <summary>Program pointer object</summary>
		ProgramPointerObject,
		/// <summary>Symbol object</summary>
		SymbolObject
	} //enum RapidObjectType

	/// <summary>
	/// Regain mode indicates for instance whether to perform a step operation
	/// when regaining control or if the regaining operation shall be skipped.
	/// </summary>
	public enum RegainMode
	{
		/// <summary>Clear info flags and return control to controller while continuing program cycle.</summary>
		Continue = 0,
		/// <summary>Clear info flags and step once and return control to controller.</summary>
		Regain = 1,
		/// <summary>Clear info flags and return control to controller.</summary>
		Clear = 2
	}

	/// <summary>
	/// Tells where new text goes with respect to the referenced object: replace the section, insert
	/// before it, or insert after it.
	/// </summary>
	public enum ReplaceMode
	{
		/// <summary>Replace implies that the script section following a list reference value shall be replaced</summary>
		ReplaceText = 0,
		/// <summary>Insert implies that new text should be inserted before the specified object.</summary>
		InsertBefore,
		/// <summary>Insert implies that new text should be inserted after the specified object.</summary>
		InsertAfter
	}

	/// <summary>
	/// Describes the task execution level.
	/// </summary>
	public enum RobExecutionLevel : int
	{
		/// <summary>No level</summary>
		None = -1,
		/// <summary>Within a normal module</summary>
		Normal,
		/// <summary>Within a trap</summary>
		Trap,
		/// <summary>Within a user</summary>
		User
	}

	/// <summary>
	/// Type of execution
	/// </summary>
	public enum RobExecutionType : int
	{
		///<summary>None yet</summary>
		None = 0,
		///<summary>Normal execution</summary>
		Normal,
		///<summary>Interrupted execution</summary>
		Interrupt,
		///<summary>External interrupt execution</summary>
		ExternalInterrupt,
		///<summary>User routine execution</summary>
		UserRoutine,
		///<summary>Event routine execution</summary>
		EventRoutine
	}

	/// <summary>
	/// The named members run from Undefined = 0 to NoPosition = 4.
	/// </summary>
	public enum RobJointState
	{
		///<summary>Joint state is undefined</summary>
		Undefined = 0,
		///<summary>Joint is not active.</summary>
		NotActive,
		///<summary>Joint has axis type "Rotating".</summary>
		Rotating,
		///<summary>Joint has axis type "Linear".</summary>
		Linear,
		///<summary>Joint has axis type "No position".</summary>
		NoPosition
	}

	/// <summary>
	/// Defines lists used by Rapid within the RobIn class.
	/// </summary>
	public enum RobObjectListType
	{
		/// <summary>Statements.</summary>
		Statements = 1,
		/// <summary>BackwardStatementCollection.</summary>
		BackwardStatements,
		/// <summary>Errorstatements.</summary>
		ErrorStatements,
		/// <summary>Undo statements.</summary>
		UndoStateMents,
		/// <summary>Type declarations.</summary>
		TypeDecls,
		/// <summary>Data declatations.</summary>
		DataDecls,
		/// <summary>Parameter declarations.</summary>
		ParameterDecls,
		/// <summary>Routine declarations.</summary>
		RoutineDecls,
		/// <summary>Attributes.</summary>
		Attributes
	}

	/// <summary>
	/// Two-state setting: Disabled = 0, Enabled = 1.
	/// </summary>
	public enum RobStopAtBreakpoint
	{
		/// <summary>Never stop at breakpoints.</summary>
		RobStopAtBreakpoint_Disabled = 0,
		/// <summary>Always stop in breakpoints.</summary>
		RobStopAtBreakpoint_Enabled
	}

	/// <summary>
	/// Specifies the state of the TSP server.
	/// </summary>
	public enum RobUseTSPState
	{
		/// <summary>
		/// NormalTasks = 0 and AllTasks = 1.
		/// </summary>
		RobUseTSPState_NormalTasks = 0,
		RobUseTSPState_AllTasks
	}

	/// <summary>
	/// Defines when a task shall be started.
	/// </summary>
	public enum StartCheck : int
	{
		/// <summary>Specifies that task start shall not be checked in any way.</summary>
		None = 0,
		/// <summary>Specifies that task start shall be checked by analyzing the program call chain.</summary>
		CallChain
	}

	/// <summary>
	/// Specifies the result of a task start query.
	/// </summary>
	public enum StartResult
	{
		/// <summary>Ok, task can be started.</summary>
		Ok = 0,
		/// <summary>Task has to be regained.</summary>
		RegainRequest,
		/// <summary>Task shall be regained, unfinished loggings must be cleared.</summary>
		RegainRequestNoClear,
		/// <summary>Error, target entry point not found.</summary>
		Error,
		/// <summary>The specified path does not lead to a task.</summary>
		PathRemain,
		/// <summary>
		/// Task must be regained, entry point has been found but is not a valid entry point.
		/// </summary>
		IllegalEntryPoint
	}

	/// <summary>
	/// Tells where execution stops: at the next cycle, at the next instruction, or as soon as
	/// possible.
	/// </summary>
	public enum StopMode : int
	{
		///<summary>Stops at start of next iteration.</summary>
		Cycle = 0,
		///<summary>Stop at next instruction executed.</summary>
		Instruction,
		///<summary>Stops execution soon as possible.</summary>
		Stop
	}

	/// <summary>
	/// Undefined = -1 sits below Loaded = 0, so the default value 0 means Loaded, not Undefined.
	/// </summary>
	public enum SymbolStorage
	{
		/// <summary>Undefined object storage type.</summary>
		Undefined = -1,
		/// <summary>Loaded object storage type.</summary>
		Loaded = 0,
		/// <summary>Loadrunloaded object storage type (very specific format).</summary>
		Installed = Loaded + 1,
		/// <summary>Builtin object storage type.</summary>
		Builtin
	}

	/// <summary>
	/// Defines how a RAPID variable value is to be transferred during a call to a RAPID routine.
	/// </summary>
	[Flags]
	public enum SymbolTransferMode : int
	{
		/// <summary>No transfer mode.</summary>
		None = 0,
		/// <summary>Input parameter.</summary>
		In = 1,
		/// <summary>Variable parameter.</summary>
		Var = 2,
		/// <summary>Persistent parameter.</summary>
		Pers = 4,
		/// <summary>InOut parameter.</summary>
		InOut = 8,
		/// <summary>Reference parameter.</summary>
		Ref = 16
	}

	/// <summary>
	/// Defines the mask in the binary tree while searching on a symbol in a RAPID program.
	/// <para>
	/// To find all symbols which belongs to the system (including builtin symbols) use this:
	/// symbolSearchProperties.SearchMask = (int)(SymbolSearchMask.System + SymbolSearchMask.SystemRecord + SymbolSearchMask.SystemRoutine);
	/// </para>
	/// <para>
	/// Masking with 255 makes complete search.
	/// </para>
	/// </summary>
	[Flags]
	public enum SymbolSearchBlockType : int
	{
		/// <summary>System block.</summary>
		System = 1,
		/// <summary>System record block.</summary>
		SystemRecord = 2,
		/// <summary>System routine block.</summary>
		SystemRoutine = 4,
		/// <summary>Task block.</summary>
		Task = 8,
		/// <summary>Module block.</summary>
		Module = 16,		
		/// <summary>Module record block.</summary>
		ModuleRecord = 32,
		/// <summary>Module routine block.</summary>
		ModuleRoutine = 64,
		/// <summary>For block.</summary>
		For = 128,
		/// <summary>All blocks.</summary>
		All = System + SystemRecord + SystemRoutine + Task + Module + ModuleRecord + ModuleRoutine + For
	}

	/// <summary>
	/// Starts at 1: Block = 1, Scope = 2, Stack = 3.
	/// </summary>
	public enum SymbolSearchMethod : int
	{
		/// <summary>Builtin method.</summary>
		Block = 1,
		/// <summary>Builtin method.</summary>
		Scope,
		/// <summary>Builtin method.</summary>
		Stack
	}

	/// <summary>
	/// Builtin search value which defines props.
	/// </summary>
	public enum SymbolSearchOutput : int
	{
		/// <summary>Output switch off.</summary>
		None = 0,
		/// <summary>Builtin output switch.</summary>
		Name = 1,
		/// <summary>Builtin output switch.</summary>
		URL = 3,	// url + name
		/// <summary>Builtin output switch.</summary>
		NoProps = 7,	// url + name + seperator
		/// <summary>Builtin output switch.</summary>
		PropsOnly = 12,	// seperator + props
		/// <summary>Builtin output switch.</summary>
		Props = 13,	// url + name + props
		/// <summary>Builtin output switch.</summary>
		All = 15	// url + name + seperator + props
	}

	/// <summary>
	/// Motion synchronization state of a task.
	/// </summary>
	public enum TaskMotionState
	{
		/// <summary>Syncronized.</summary>
		Synchronized = 1,
		/// <summary>Not Syncronized</summary>
		NotSynchronized
	}

	/// <summary>
	/// NA means the actual selection state is not known.
	/// </summary>
	public enum TaskSelectionState
	{
		/// <summary>Task on</summary>
		On = 0,
		/// <summary>Task off</summary>
		Off,
		/// <summary>De facto state unknown</summary>
		NA
	}

	/// <summary>
	/// Describes the task state.
	/// </summary>
	public enum TaskState : int
	{
		/// <summary>Empty</summary>
		Empty = 0,
		/// <summary>Loaded</summary>
		Loaded,
		/// <summary>Linked</summary>
		Linked,
		/// <summary>Initiated</summary>
		Initiated
	}

	/// <summary>
	/// Safety level of a Rapid task.
	/// A task with the least strict level which indicates lowest safety will implicitly
	/// set all other task to the same level.
	/// I.e. if one task is tagged with level NoSafety, all other tasks with stricter safety
	/// levels will be tagged with the same safety level.
	/// </summary>
	public enum TaskTrustLevel
	{
		/// <summary>Fail at system failure.</summary>
		SysFail = 0,
		/// <summary>Halt at system halt.</summary>
		SysHalt,
		/// <summary>Always halt at halt.</summary>
		SysStop,
		/// <summary>No halt at the specified instruction.</summary>
		NoSafety
	}

	/// <summary>
	/// Describes how a Rapid task is to be managed between execution invocations.
	/// </summary>
	public enum TaskType
	{
		/// <summary>Specifies a normal task which will automatically be managed.</summary>
		Normal = 0,
		/// <summary>Specifies a completly static task which will not be unloaded.</summary>
		Static,
		/// <summary>Specifies a semi static task.</summary>
		SemiStatic
	}

	/// <summary>
	/// Result
	/// </summary>
	public enum ValidIdentifierResult
	{
		/// <summary>
		/// Empty = 0 is also the default value, so a result that was never set reads as Empty, not
		/// OK.
		/// </summary>
		Empty = 0,
		ToManyChar,
		InvalidChar,
		OK,
	} // enum ValidIdentifierResult

	/// <summary>
	/// Valid = 0 is the default value, so a status field that was never assigned reads as Valid.
	/// </summary>
	public enum ValidationStatus : int
	{
		/// <summary>Valid data.</summary>
		Valid = 0,
		/// <summary>Invalid data.</summary>
		Invalid,
		/// <summary>Syntax error in data.</summary>
		SyntaxError,
		/// <summary>Unknown validation prorcess.</summary>
		Unknown
	}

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
} // namespace DRAVEVIO.Robotics.Dcl.Rapid
