/*
 * Wraps one controller task behind an integer client handle that the constructor gets from
 * AdaptTask.Connect; nearly every member passes that handle to a static AdaptTask call. Failures
 * go through a common pattern: GeneralException goes to ExceptionHelp.ReThrowException, any other
 * exception to ExceptionHelp.GenerateException, and the value after the catch blocks is returned
 * only if the helper returns. The task id, the task properties, the mechanical units and the last
 * module list are cached in fields. The five events are backed lazily by DataSubscription objects
 * on an EventServer: the first handler added subscribes, removing the last one unsubscribes, and
 * the private On* callbacks unpack the message data into the nested argument types. Dispose undoes
 * the subscriptions, disposes the browser and event server, then disconnects the handle.
 */
using System;
using System.IO;
using System.Text;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Internal;
using DRAVEVIO.Robotics.Dcl.EventLog;
using System.Collections;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// A class for performing operations on a Rapid Task.
    /// </summary>
    public class Task : DclBase, IDisposable
    {
        /// <summary>
        /// Represents the method that will handle the PCPChange event
        /// of a <see cref="Task"/>.
        /// </summary>
        /// <param name="args">
        /// An object that contains the event data.
        /// </param>
        /// <seealso cref="System.EventHandler">.NET.EventArg</seealso>
        /// <seealso cref="Task"/>
        public delegate void PCPChangeHandler(object sender, PCPArgs args);

        /// <summary>
        /// Represents the method that will handle the ExecutionStateChange event
        /// of a <see cref="Task"/>.
        /// </summary>
        /// <param name="args">
        /// An object that contains the event data.
        /// </param>
        /// <seealso cref="System.EventHandler">.NET.EventArg</seealso>
        /// <seealso cref="Task"/>
        public delegate void ExecutionStateChangeHandler(object sender, ExecutionStateArgs args);

        /// <summary>
        /// Represents the method that will handle the MotionPointerChange event
        /// of a <see cref="Task"/>.
        /// </summary>
        /// <param name="args">
        /// An object that contains the event data.
        /// </param>
        /// <seealso cref="System.EventHandler">.NET.EventArg</seealso>
        /// <seealso cref="Task"/>
        public delegate void MotionPointerChangeHandler(object sender, PCPArgs args);

        /// <summary>
        /// Represents the method that will handle the ProgramChange event
        /// of a <see cref="Task"/>.
        /// </summary>
        /// <param name="args">
        /// An object that contains the event data.
        /// </param>
        /// <seealso cref="System.EventHandler">.NET.EventArg</seealso>
        /// <seealso cref="Task"/>
        public delegate void ProgramChangeHandler(object sender, ProgramArgs args);

        /// <summary>
        /// Subscriptions feeding the five events. Each is created when the first handler of its
        /// event is added, set to null when the last handler is removed, and unsubscribed in
        /// Dispose if it is still non-null. The callbacks named in their constructors are
        /// OnPCPChange, OnExecutionStateChange, OnProgramChange, OnMotionPPChange and
        /// OnBuildStatus.
        /// </summary>
        private DataSubscription _pcpSubscription;
        private DataSubscription _execStateSubscription;
        private DataSubscription _programSubscription;
        private DataSubscription _motionPPSubscription;
        private DataSubscription _buildStatusSubscription;

        /// <summary>
        /// Lock objects for the PCPChange, MotionPointerChange and ProgramChange handler lists.
        /// Both the add/remove accessors and the matching callbacks take the same lock, so a
        /// callback's null check and a subscribe or unsubscribe do not interleave.
        /// </summary>
        private object _lockProgramEvent;
        private object _lockPCPChangeEvent;
        private object _lockMPChangeEvent;
        /// <summary>
        /// Connection handle from AdaptTask.Connect. It is -1 until Connect writes it, and Dispose
        /// calls Disconnect only when it is not -1.
        /// </summary>
        private int _taskClient;
        /// <summary>
        /// Task description used to build ModuleInfo objects and as the URL of every subscription.
        /// It is replaced only through the Info setter, and the handle opened in the constructor is
        /// not reconnected when that happens.
        /// </summary>
        private TaskInfo _taskInfo;
        /// <summary>
        /// Cached task number. -1 means it has not been read yet, and the Number getter fills it on
        /// first use.
        /// </summary>
        private int _taskId;
        /// <summary>
        /// Browser used by GetModules to list the task's children. It is created on demand and
        /// disposed in Dispose.
        /// </summary>
        private ObjectBrowser _objectBrowser;
        /// <summary>
        /// Created lazily by the EventServer property the first time an event handler is added,
        /// then disposed in Dispose after the subscriptions are removed.
        /// </summary>
        private EventServer _eventServer;

        /// <summary>
        /// Multicast handler lists. A null value means the event has no subscribers and, after a
        /// remove, no live subscription either.
        /// </summary>
        private PCPChangeHandler _pcpHandler;
        private ExecutionStateChangeHandler _execStateHandler;
        private ProgramChangeHandler _programHandler;
        private MotionPointerChangeHandler _motionPPHandler;
        private EventHandler _buildStatusHandler;

        /// <summary>
        /// Last module list read by GetModules. ProgramExist and Modules overwrite it on every
        /// call, and ModuleExist searches it right after ProgramExist has refreshed it.
        /// </summary>
        private ModuleInfo[] _moduleInfoArray;
        /// <summary>
        /// Mechanical unit names derived from _mechUnitInfo. Both are filled once by GetMechUnits
        /// and are not refreshed afterwards in this class.
        /// </summary>
        private string[] _mechUnitsArray;
        private List<MechXInfo> _mechUnitInfo;
        /// <summary>
        /// Helps storing task type value.
        /// </summary>
        private TaskType _type;
        /// <summary>
        /// Help storing task safelevel.
        /// </summary>
        private TaskTrustLevel _level = TaskTrustLevel.NoSafety;
        /// <summary>
        /// Helps storing if this is a motionTask.
        /// </summary>
        private bool _motion;
        /// <summary>
        /// If task properties read.
        /// </summary>
        private bool _propertiesRead;

        #region public classes
        /// <summary>
        /// Event data for PCPChange and MotionPointerChange: a text position, the routine at that
        /// position, the execution type and a tick value. OnMotionPPChange sends
        /// RobExecutionType.None, and it sends a null position and routine when the message status
        /// is negative.
        /// </summary>
        public class PCPArgs : DclEventArgs
        {
            /// <summary>
            /// The RapidTask execution type of the program.
            /// </summary>
            private RobExecutionType _robExeType;
            private TextPos _pcpPos;
            private RoutineInfo _routineInfo;
            /// <summary>
            /// Tick from the event message. It stays 0 when the public constructor is used, which
            /// is also the case for the negative-status motion pointer notification.
            /// </summary>
            private uint _tick;

            /// <summary>
            /// Public constructor; it leaves the tick at 0 because no message tick is available to
            /// outside callers.
            /// </summary>
            public PCPArgs(TextPos pcpPos, RoutineInfo routineInfo, RobExecutionType robExeType, DateTime time)
                : base(time)
            {
                _robExeType = robExeType;
                _pcpPos = pcpPos;
                _routineInfo = routineInfo;

                _tick = 0;
            }

            /// <summary>
            /// Internal constructor used by the callbacks. It chains to the public constructor,
            /// which sets the tick to 0, and then overwrites it with the message's tick.
            /// </summary>
            internal PCPArgs(TextPos pcpPos, RoutineInfo routineInfo, RobExecutionType robExeType, DateTime time, uint tick)
                :this(pcpPos, routineInfo, robExeType, time)
            {
                _tick = tick;
            }

            /// <summary>
            /// Returns the execution type for the program.
            /// </summary>
            public RobExecutionType Type
            {
                get { return _robExeType; }
            }

            public TextPos PCPPos
            {
                get { return _pcpPos; }
            }

            public RoutineInfo Routine
            {
                get { return _routineInfo; }
            }

            public uint Tick
            {
                get { return _tick; }
            }
        }

        /// <summary>
        /// Event data for ExecutionStateChange, carrying the state unpacked from the subscription
        /// message together with the message time.
        /// </summary>
        public class ExecutionStateArgs : DclEventArgs
        {
            private ExecutionState _execState;

            public ExecutionStateArgs(ExecutionState execState, DateTime time)
                : base(time)
            {
                _execState = execState;
            }

            /// <summary>
            /// Returns the execution state of the task.
            /// </summary>
            public ExecutionState ExecutionState
            {
                get { return _execState; }
            }
        }

        /// <summary>
        /// Module name with the previous and new text extents reported by a program change. For
        /// structural and program-load changes Name holds the task name read from the message and
        /// both extents are null. The default value of this struct, which ProgramArgs(DateTime)
        /// leaves in place, has a null name and null extents.
        /// </summary>
        public struct RapidModuleChangeInfo
        {
            private string _name;
            private TextPos _prevExt;
            private TextPos _newExt;

            public RapidModuleChangeInfo(string name, TextPos tpExtPrev, TextPos tpExtNew)
            {
                _name = name;
                _prevExt = tpExtPrev;
                _newExt = tpExtNew;
            }

            public string Name
            {
                get { return _name; }
            }

            public TextPos PrevExtension
            {
                get { return _prevExt; }
            }

            public TextPos NewExtension
            {
                get { return _newExt; }
            }
        }

        /// <summary>
        /// Event data for ProgramChange. The time-only constructor produces type Unknown with a
        /// default ChangeInfo, and ParseProgramChangeData uses it whenever the message cannot be
        /// mapped.
        /// </summary>
        public class ProgramArgs : DclEventArgs
        {
            private ProgramChangeType _type;
            private RapidModuleChangeInfo _changeInfo;

            public ProgramArgs(DateTime time) : base(time)
            {
                _type = ProgramChangeType.Unknown;
            }

            public ProgramArgs(RapidModuleChangeInfo changeInfo, ProgramChangeType type, DateTime time)
                : base(time)
            {
                _type = type;
                _changeInfo = changeInfo;
            }

            public ProgramChangeType Type
            {
                get { return _type; }
            }

            public RapidModuleChangeInfo ChangeInfo
            {
                get { return _changeInfo; }
            }
        }

        /// <summary>
        /// Change kinds produced by ParseProgramChangeData. The "-Type" keywords module, struc and
        /// prog map to Module, TaskStructural and ProgramLoad. Any other keyword, empty data or a
        /// parse failure gives Unknown.
        /// </summary>
        public enum ProgramChangeType
        {
            Unknown = -1,
            Module = 1,
            TaskStructural = 2,
            ProgramLoad = 3,
        }

        /// <summary>
        /// Build result passed to BuildStatus subscribers. It derives from EventMessage rather than
        /// DclEventArgs, and its base part is always a Report in the System domain with code 0, so
        /// only Status and the time vary.
        /// </summary>
        internal class BuildStatusArgs : EventMessage
        {
            private BuildStatusType _status;

            public BuildStatusArgs(BuildStatusType status, DateTime time )
                : base(EventType.Report, EventLog.DomainType.System, 0, time)
            {
                _status = status;
            }

            public BuildStatusType Status
            {
                get { return _status; }
            }
        }
        #endregion public classes

        /// <summary>
        /// Sentinels and locks are set before Connect runs. If Connect throws before writing the
        /// handle, _taskClient stays -1 and Dispose skips Disconnect. Connect takes the URL from
        /// the argument and ClientID from the base class.
        /// </summary>
        public Task(TaskInfo taskInfo)
            : base()
        {
            try
            {
                _taskClient = -1;
                _taskId = -1;
                _lockProgramEvent = new object();
                _lockPCPChangeEvent = new object();
                _lockMPChangeEvent = new object();
                _taskInfo = new TaskInfo(taskInfo);
                AdaptTask.Connect(taskInfo.Url, out _taskClient, ClientID);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Task", ex);
            }
            catch (Exception ex)// system 
            {
                ExceptionHelp.GenerateException(this, "Task", ex);
            }
        }

        /// <summary>
        /// Cleanup order: the object browser is disposed first; then each non-null subscription is
        /// unsubscribed before the event server itself is disposed, because Unsubscribe is called
        /// on that server; finally the controller handle is disconnected. The IsDisposed check from
        /// the base class makes a repeat call do nothing, and the finally block calls base.Dispose
        /// even if an unsubscribe or Disconnect throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Check if already disposed.
                if (!IsDisposed)
                {
                    try
                    {
                        if (disposing)
                        {
                            // Dispose managed objects.
                            // Will unregister all events from events.
                            if (_objectBrowser != null)
                            {
                                _objectBrowser.Dispose();
                                _objectBrowser = null;
                            }
                            if (_eventServer != null)
                            {
                                if (_pcpSubscription != null)
                                {
                                    _eventServer.Unsubscribe(_pcpSubscription);
                                    _pcpSubscription = null;
                                }
                                if (_execStateSubscription != null)
                                {
                                    _eventServer.Unsubscribe(_execStateSubscription);
                                    _execStateSubscription = null;
                                }
                                if (_programSubscription != null)
                                {
                                    _eventServer.Unsubscribe(_programSubscription);
                                    _programSubscription = null;
                                }
                                if (_motionPPSubscription != null)
                                {
                                    _eventServer.Unsubscribe(_motionPPSubscription);
                                    _motionPPSubscription = null;
                                }
                                if (_buildStatusSubscription != null)
                                {
                                    _eventServer.Unsubscribe(_buildStatusSubscription);
                                    _buildStatusSubscription = null;
                                }
                                _eventServer.Dispose();
                                _eventServer = null;
                            }
                        }
                        // Dispose unmanaged objects.
                        if (_taskClient != -1)
                        {
                            // The handle is released on both the disposing and the finalizer
                            // paths, because it is an external resource rather than a managed
                            // object.
                            AdaptTask.Disconnect(_taskClient);
                        }
                    }
                    finally
                    {
                        base.Dispose(disposing);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Task", ex);
            }
        }

        /// <summary>
        /// The getter returns a new TaskInfo built from the stored one, not the stored instance.
        /// The setter stores a new TaskInfo built from the value. A changed URL affects later
        /// ModuleInfo objects and later subscriptions, but not the handle that is already
        /// connected.
        /// </summary>
        public TaskInfo Info
        {
            get
            {
                try
                {
                    return new TaskInfo(_taskInfo);
                }
                catch (Exception ex)
                { // system or dcl - throw as it is
                    ExceptionHelp.GenerateException(this, "get_TaskInfo", ex);
                }
                return null;
            }
            set
            {
                try
                {
                    _taskInfo = new TaskInfo(value);
                }
                catch (Exception ex)
                { // system or dcl - throw as it is
                    ExceptionHelp.GenerateException(this, "set_TaskInfo", ex);
                }
            }
        }

        /// <summary>
        /// Reads through Info, so each call constructs a new TaskInfo just to return its Name.
        /// </summary>
        public string Name
        {
            get
            {
                try
                {
                    return Info.Name;
                }
                catch (Exception ex)
                { // system or dcl - throw as it is
                    ExceptionHelp.GenerateException(this, "get_Name", ex);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Lazy read of the task number. After a successful read the value is cached for the
        /// lifetime of the object. If the read fails and the helper returns, -1 is returned and the
        /// next call tries again.
        /// </summary>
        public int Number
        {
            get
            {
                try
                {
                    if (_taskId < 0)
                    {
                        _taskId = AdaptTask.GetTaskId(_taskClient);
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_Number", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_Number", ex);
                }
                return _taskId;
            }
        }

        /// <summary>
        /// Queried live on every call with no caching. TaskState.Empty is returned only if the
        /// failure helper returns.
        /// </summary>
        public TaskState State
        {
            get
            {
                try
                {
                    return AdaptTask.GetTaskState(_taskClient);
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_State", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_State", ex);
                }
                return TaskState.Empty;
            }
        }

        /// <summary>
        /// Read and write go straight to the controller through the handle; nothing is cached
        /// locally.
        /// </summary>
        public string ProgramName
        {
            get
            {
                try
                {
                    return AdaptTask.GetProgramName(_taskClient);
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_ProgramName", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_ProgramName", ex);
                }
                return string.Empty;
            }
            set
            {
                try
                {
                    AdaptTask.SetProgramName(_taskClient, value);
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "set_ProgramName", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "set_ProgramName", ex);
                }
            }
        }

        /// <summary>
        /// Live query. ExecutionState.UnInitiated is the value returned after a failure whose
        /// helper returns.
        /// </summary>
        public ExecutionState ExecutionState
        {
            get
            {
                try
                {
                    return AdaptTask.GetExecutionState(_taskClient);
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_ExecutionState", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_ExecutionState", ex);
                }
                return ExecutionState.UnInitiated;
            }
        }

        public TaskMotionState MotionState
        {
            get
            {
                try
                {
                    // Live synchronization state of the motion task. The fallback below applies
                    // only when the helper returns after an error.
                    return AdaptTask.GetMotionTaskSynchronizedState(_taskClient);
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_MotionState", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_MotionState", ex);
                }
                // must return this to make mechunit working ok, this status is not needed by mechunit state
                return TaskMotionState.NotSynchronized;
            }
        }

        public TaskMotionState MotionPointerState
        {
            get
            {
                try
                {
                    // Same pattern as MotionState, but queries the motion pointer's
                    // synchronization state.
                    return AdaptTask.GetMotionPointerSynchronizedState(_taskClient);
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_MotionPointerState", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_MotionPointerState", ex);
                }
                // must return this to make mechunit working ok, this status is not needed by mechunit state
                return TaskMotionState.NotSynchronized;
            }
        }

        /// <summary>
        /// Builds the pointer from the raw values returned by GetPCPPosition: a ModuleInfo tied to
        /// this task, a TextPos for the start and end row and column, and a RoutineInfo always
        /// typed as Procedure, whatever the routine's actual kind. Callers must handle a null
        /// result.
        /// </summary>
        public ProgramPointer ProgramPointer
        {
            get
            {
                ProgramPointer program = null;
                try
                {
                    string moduleName, routineName;
                    int stRow, stCol, endRow, endCol;
                    uint id;
                    RobExecutionType executionType;

                    AdaptTask.GetPCPPosition(_taskClient, out stRow, out stCol, out endRow, out endCol, out moduleName, out routineName, out executionType, out id);
                    ModuleInfo module = new ModuleInfo(moduleName, _taskInfo);
                    TextPos textPos = new TextPos(module, stRow, stCol, endRow, endCol);
                    RoutineInfo routine = new RoutineInfo(routineName, module, SymbolType.Procedure);
                    program = new ProgramPointer(textPos, routine, id, executionType);
                }
                catch (GeneralException ex)
                {
                    // These three controller codes are not reported; the getter returns null
                    // instead of throwing. Any other GeneralException goes to ReThrowException.
                    if (ex.HResult != -1073445883 &&
                        ex.HResult != -1073442783 &&
                        ex.HResult != -1073442809)
                    {
                        ExceptionHelp.ReThrowException(this, "get_ProgramPointer", ex);
                    }
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_ProgramPointer", ex);
                }
                // do not throw exception if module url is not correct
                return program;
            }
        }

        /// <summary>
        /// Built the same way as ProgramPointer, from GetMotionPointer, but without an execution
        /// type. Returns null when one of the two listed codes occurs.
        /// </summary>
        public MotionPointer MotionPointer
        {
            get
            {
                MotionPointer motion = null;
                try
                {
                    string moduleName, routineName;
                    int stRow, stCol, endRow, endCol;
                    uint id;

                    AdaptTask.GetMotionPointer(_taskClient, out stRow, out stCol, out endRow, out endCol, out moduleName, out routineName, out id);
                    ModuleInfo module = new ModuleInfo(moduleName, _taskInfo);
                    TextPos textPos = new TextPos(module, stRow, stCol, endRow, endCol);
                    RoutineInfo routine = new RoutineInfo(routineName, module, SymbolType.Procedure);
                    motion = new MotionPointer(textPos, routine, id);
                }
                catch (GeneralException ex)
                {
                    // Only two codes are suppressed here. The third code accepted by
                    // ProgramPointer is passed on to ReThrowException by this getter.
                    if (ex.HResult != -1073445883 &&
                        ex.HResult != -1073442783)
                    {
                        ExceptionHelp.ReThrowException(this, "get_MotionPointer", ex);
                    }
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_MotionPointer", ex);
                }
                // do not throw exception if module url is not correct
                return motion;
            }
        }

        public string ProductionEntryPoint
        {
            get
            {
                try
                {
                    // Live read. An empty string is returned only when the failure helper returns.
                    return AdaptTask.GetProductionEntryPoint(_taskClient);
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_EntryPoint", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_EntryPoint", ex);
                }
                return string.Empty;
            }
        }

        public string EntryPoint
        {
            get
            {
                try
                {
                    // The setter passes the value through unchanged; no validation happens on this
                    // side.
                    return AdaptTask.GetEntryPoint(_taskClient);
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_EntryPoint", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_EntryPoint", ex);
                }
                return string.Empty;
            }
            set
            {
                try
                {
                    AdaptTask.SetEntryPoint(_taskClient, value);
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "set_EntryPoint", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "set_EntryPoint", ex);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one module of type Program is found. For example, modules
        /// [System, Program] give true at index 1, while [System, DynamicSystem] give false. As a
        /// side effect every call re-reads the module list into _moduleInfoArray, which ModuleExist
        /// relies on.
        /// </summary>
        public bool ProgramExist
        {
            get
            {
                try
                {
                    _moduleInfoArray = GetModules();
                    for (int i = 0; i < _moduleInfoArray.Length; i++)
                    {
                        if (_moduleInfoArray[i].Type == ModuleType.Program) return true;
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_ProgramExist", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_ProgramExist", ex);
                }
                return false;
            }
        }

        /// <summary>
        /// This method is exactly the same as
        /// Task.GetRobTarget(string tool, string workobject)
        /// but with empty values for active tool and active work object.
        /// </summary>
        /// <returns>DRAVEVIO.Robotics.Controllers.RapidDomain.RobTarget</returns>
        public RobTarget GetRobTarget()
        {
            try
            {
                // Empty tool and work object strings are passed to the two-argument overload,
                // which hands them unchanged to the controller.
                return GetRobTarget(string.Empty, string.Empty);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this,
                    "GetRobTarget", ex, " Using active jogging settings ");
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this,
                    "GetRobTarget", ex, " Using active jogging settings ");
            }
            return RobTarget.Empty;
        }

        /// <summary>
        /// Reads the current robtarget of the active mechanical unit.
        /// Tool and workobject specified by user.
        /// </summary>
        /// <returns>DRAVEVIO.Robotics.Controllers.RapidDomain.RobTarget</returns>
        public RobTarget GetRobTarget(string tool, string workobject)
        {
            try
            {
                // The RobTarget is filled by parsing the string from GetRobTargetString. A string
                // that FillFromString cannot parse surfaces through the catch blocks like any
                // other failure.
                RobTarget robTargetOut = new RobTarget();
                robTargetOut.FillFromString(GetRobTargetString(tool, workobject));
                return robTargetOut;
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this,
                    "GetRobTarget", ex, " Using active jogging settings ");
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this,
                    "GetRobTarget", ex, " Using active jogging settings ");
            }
            return RobTarget.Empty;
        }

        /// <summary>
        /// This method is exactly the same as
        /// Task.GetRobTargetString(string tool, string workobject)
        /// but with empty values for active tool and active work object.
        /// </summary>
        /// <returns>The robtarget as a string.</returns>
        public string GetRobTargetString()
        {
            try
            {
                // Same delegation as the parameterless GetRobTarget, but returns the raw string
                // instead of parsing it.
                return GetRobTargetString(string.Empty, string.Empty);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this,
                    "GetRobTarget", ex, " Using active jogging settings ");
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this,
                    "GetRobTarget", ex, " Using active jogging settings ");
            }
            return string.Empty;
        }


        public string GetRobTargetString(string tool, string workobject)
        {
            try
            {
                // Motion reads the cached task properties, reading them once if needed. The
                // InvalidOperationException thrown for a non-motion task is caught by the general
                // catch below and passed to GenerateException with the task name in its message.
                if(!Motion) throw new InvalidOperationException(
                    String.Format(" Task '{0}' is not a motiontask. ", Name));
                return AdaptTask.GetRobTargetEx(_taskClient, tool, workobject);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "GetRobTarget", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "GetRobTarget", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the current jointtarget of the active mechanical unit.
        /// </summary>
        public JointTarget GetJointTarget()
        {
            try
            {
                // The joint target is parsed from GetJointTargetString, so the motion-task check
                // there also applies here.
                JointTarget jointTarget = new JointTarget();
                jointTarget.FillFromString(GetJointTargetString());
                return jointTarget;
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "GetJointTarget", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "GetJointTarget", ex);
            }
            return JointTarget.Empty;
        }

        /// <summary>
        /// Reads the current jointtarget of the active mechanical unit.
        /// </summary>
        public string GetJointTargetString()
        {
            try
            {
                // Same guard as GetRobTargetString; only motion tasks can report a joint target.
                if(!Motion) throw new InvalidOperationException(
                    String.Format(" Task '{0}' is not a motiontask. ", Name));
                return AdaptTask.GetJointTarget(_taskClient);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "GetJointTarget", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "GetJointTarget", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns nothing itself. The caller's array and the axes count go to
        /// AdaptTask.GetExternalJointState, so any result can come back only through that array.
        /// The call is made only for motion tasks.
        /// </summary>
        public void GetExternalAxisJointState(int axes, RobJointState[] robJointState)
        {
            try
            {
                if(!Motion) throw new InvalidOperationException(
                    String.Format(" Task '{0}' is not a motiontask. ", Name));
                AdaptTask.GetExternalJointState(_taskClient, axes, robJointState);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "GetExternalAxisJointState", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "GetExternalAxisJointState", ex);
            }
        }

        public void SetPCPToPosition(TextPos programPointerPosition)
        {
            try
            {
                // The TextPos goes to the controller as given, with no check that its module
                // belongs to this task.
                AdaptTask.SetPCPToPosition(_taskClient, programPointerPosition);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "SetPCPToPosition", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "SetPCPToPosition", ex);
            }
        }

        /// <summary>
        /// Set the PCP to the beginning of a routine.
        /// </summary>
        public void SetPCPToRoutine(RoutineInfo routineInfo)
        {
            try
            {
                // Only the routine's Name is sent; its module is not part of the request.
                // SetPCPToRoutineByUrl sends the URL instead.
                AdaptTask.SetPCPToRoutine(_taskClient, routineInfo.Name);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "SetPCPToRoutine", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "SetPCPToRoutine", ex);
            }
        }

        public void SetPCPToRoutineByUrl(RoutineInfo routineInfo)
        {
            // Declared outside the try block so both catch blocks can add it to the error text; it
            // is still empty if the failure happens before it is assigned.
            string rapidUrl = string.Empty;
            try
            {
                // Only the part of the URL from the first "RAPID" onward is sent. For example,
                // ".../RAPID/T_ROB1/Mod/main" becomes "RAPID/T_ROB1/Mod/main". Without "RAPID",
                // IndexOf returns -1, Substring throws, and rapidUrl is still empty in the error
                // text.
                rapidUrl = routineInfo.Url.Substring(routineInfo.Url.IndexOf("RAPID"));
                AdaptTask.SetPCPToRoutineByUrl(_taskClient, rapidUrl);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "SetPCPToRoutineByUrl", ex, "Url: ", rapidUrl);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "SetPCPToRoutineByUrl", ex, "Url: ", rapidUrl);
            }
        }

        /// <summary>
        /// This will kill  any procedures running in the task, reset the pointer to the start of the specified main routine and reset project variables.
        /// The Task must be in state ready for this to work
        /// </summary>
        /// <param name="routineInfo">Specifies which routine that will run at user level in the task.</param>
        public void SetToRoutineAtUserLevel(RoutineInfo routineInfo)
        {
            try
            {
                // Only Name is taken from routineInfo, the same as the string overload below.
                AdaptTask.SetToRoutineAtUserLevel(_taskClient, routineInfo.Name);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "SetToRoutineAtUserLevel", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "SetToRoutineAtUserLevel", ex);
            }
        }

        /// <summary>
        /// This will kill  any procedures running in the task, reset the pointer to the start of the specified main routine and reset project variables.
        /// The Task must be in state ready for this to work.
        /// </summary>
        /// <param name="name">Specifies which routine that will run at user level in the task.</param>
        public void SetToRoutineAtUserLevel(string name)
        {
            try
            {
                AdaptTask.SetToRoutineAtUserLevel(_taskClient, name);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "SetToRoutineAtUserLevel", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "SetToRoutineAtUserLevel", ex);
            }
        }

        public PCPInstructionStatus PCPInstructionStatus
        {
            get
            {
                try
                {
                    // Live status of the instruction at the program pointer. NextToExecute is the
                    // value returned after a failure whose helper returns.
                    return AdaptTask.GetPCPInstructionStatus(_taskClient);
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_GetPCPInstructionStatus", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_GetPCPInstructionStatus", ex);
                }
                return PCPInstructionStatus.NextToExecute;
            }
        }

        /// <summary>
        /// Puts the execution level of a task to state Undef.
        /// The task must be in the ready state for this to work.
        /// </summary>
        public void AbortExecutionLevel()
        {
            try
            {
                // Forwarded directly; this class does not check the ready state that the summary
                // requires.
                AdaptTask.AbortExecutionLevel(_taskClient);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "AbortExecutionLevel", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "AbortExecutionLevel", ex);
            }
        }

        public RobExecutionType ExecutionType
        {
            get
            {
                try
                {
                    // Initialized before the call because it is passed by ref.
                    RobExecutionType executionType = RobExecutionType.None;

                    AdaptTask.GetExecutionType(_taskClient, ref executionType);
                    return executionType;
                }
                catch (GeneralException ex)
                {
                    // This code means no execution type can be reported. It is mapped to None and
                    // returned normally instead of being rethrown, and it is also one of the codes
                    // ProgramPointer suppresses.
                    if (ex.HResult == -1073442809)
                    {
                        return RobExecutionType.None;
                    }
                    ExceptionHelp.ReThrowException(this, "ExecutionType", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "ExecutionType", ex);
                }
                return RobExecutionType.None;
            }
        }

        public RobExecutionLevel ExecutionLevel
        {
            get
            {
                try
                {
                    // Live read. RobExecutionLevel.None is returned only if the helper returns
                    // after an error.
                    return AdaptTask.GetExecutionLevel(_taskClient);
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_RobExecutionLevel", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_RobExecutionLevel", ex);
                }
                return RobExecutionLevel.None;
            }
        }

        /// <summary>
        /// 
        /// <exception cref="GeneralException"/>
        /// </summary>
        public BuildStatusType LoadModule(string filePath, LoadMode loadMode)
        {
            try
            {
                // Paths that start with neither "/USB" nor "ctrl:" get "ctrl:" in front. For
                // example "HOME/a.mod" becomes "ctrl:HOME/a.mod", while "/USB/a.mod" is unchanged.
                // The single & evaluates both StartsWith calls, and a null path throws inside the
                // try block and is handled by the general catch.
                if (!filePath.StartsWith("/USB")
                    & !filePath.StartsWith("ctrl:"))
                {
                    filePath = string.Format("ctrl:{0}", filePath);
                }
                // The controller's build status is returned directly. The OK below is reached only
                // after a failure whose helper returns, so it does not show that the load
                // succeeded.
                return AdaptTask.LoadModule(_taskClient, filePath, loadMode);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "LoadModule", ex, "Path: ", filePath);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "LoadModule", ex, "Path", filePath);
            }
            return BuildStatusType.OK;
        }

        public void SaveModule(ModuleInfo moduleInfo, string savePath, string fileName)
        {
            try
            {
                // Same prefix rule as LoadModule. Only the module's Name is sent, together with
                // the directory and file name.
                if (!savePath.StartsWith("/USB")
                    & !savePath.StartsWith("ctrl:"))
                {
                    savePath = string.Format("ctrl:{0}", savePath);
                }
                AdaptTask.SaveModule(_taskClient, moduleInfo.Name, savePath, fileName);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "SaveModule", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "SaveModule", ex);
            }
        }

        public void DeleteModule(ModuleInfo moduleInfo)
        {
            try
            {
                // Deletes by the module's Name only; the string overload below makes the same
                // call.
                AdaptTask.DeleteModule(_taskClient, moduleInfo.Name);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "DeleteModule", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "DeleteModule", ex);
            }
        }

        public void DeleteModule(string name)
        {
            try
            {
                AdaptTask.DeleteModule(_taskClient, name);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "DeleteModule", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "DeleteModule", ex);
            }
        }

        public bool ModuleExist(ModuleInfo ModuleInfo)
        {
            try
            {
                // ProgramExist refreshes _moduleInfoArray before the search. A module is searched
                // for only if the task has at least one Program module. For example, in a task
                // holding only system modules the result is false even if one of them has a
                // matching Url.
                if(ProgramExist)
                {
                    for (int i = 0; i < _moduleInfoArray.Length; i++)
                    {
                        // Matches on the Url string alone; name and type are not compared.
                        if (_moduleInfoArray[i].Url == ModuleInfo.Url)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "ModuleExist", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "ModuleExist", ex);
            }
            return false;
        }

        // The stModName parameter must not contain illegal characters.
        private static string _ST_DEFAUL_MAIN_MOD =
            "MODULE {0}\n\tPROC main()\n\t\t<SMT>\n\tENDPROC\nENDMODULE";

        /// <summary>
        /// Empty names are rejected before the try block, so those ArgumentExceptions reach the
        /// caller directly, and a null name throws there as well. The method writes a one-procedure
        /// module to a temporary file, loads it into the task with LoadMode.Add, and deletes the
        /// file in finally.
        /// </summary>
        public void NewDefaultProgram(string stModName, string stFileName)
        {
            if (stModName.Length == 0)
                throw new ArgumentException("stModName");

            if (stFileName.Length == 0)
                throw new ArgumentException("stFileName");

            FileInfo fileInfo = null;
            try
            { 
                string dir = string.Empty;

                // Off Windows CE the directory is the controller's INTERNAL environment variable
                // plus a backslash. The Controller used to read it is disposed right away. On
                // Windows CE a fixed \Temp\ folder is used.
                if (Environment.OSVersion.Platform != PlatformID.WinCE)
                {
                    using (Controller controller = new Controller())
                    {
                        string internalDir = string.Empty;
                        controller.GetEnvVariable("INTERNAL", ref internalDir);
                        dir = string.Concat(internalDir, "\\");
                    }
                }
                else
                {
                    dir = @"\Temp\";
                }

                fileInfo = new FileInfo(dir + stFileName);
                // With stModName "MainMod" the text becomes "MODULE MainMod\n\tPROC
                // main()\n\t\t<SMT>\n\tENDPROC\nENDMODULE". The <SMT> marker is written literally.
                string moduleText = string.Format(_ST_DEFAUL_MAIN_MOD, stModName);    //creates the main-module
                using (FileStream strwrt = fileInfo.OpenWrite())
                {
                    // ASCII encoding produces one byte per character, so moduleText.Length equals
                    // the byte count of the buffer.
                    strwrt.Write(Encoding.ASCII.GetBytes(moduleText), 0, moduleText.Length);   //writes the file to the disk
                }
                // The local full path is passed directly, without the "ctrl:" prefixing that the
                // public LoadModule applies.
                AdaptTask.LoadModule(_taskClient, fileInfo.FullName, LoadMode.Add);     //adds the module as a MAIN module of current program
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "NewDefaultProgram", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.ReThrowException(this, "NewDefaultProgram", ex);
            }
            finally
            {
                // The temporary file is removed whether or not the load succeeded. FileInfo.Delete
                // does nothing if the file was never created.
                if (fileInfo != null)
                    fileInfo.Delete();
            }
        }

        /// <summary>
        /// Like NewDefaultProgram, but writes an empty module whose header lists the requested
        /// attributes. It also goes through a temporary file that is loaded with LoadMode.Add and
        /// then deleted.
        /// </summary>
        public void NewModule(string moduleName, string fileName, ModuleAttributeType attributes)
        {
            if (moduleName.Length == 0)
                throw new ArgumentOutOfRangeException("Name");

            if (fileName.Length == 0)
                throw new ArgumentOutOfRangeException("Name");

            FileInfo fileInfo = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("\nMODULE ");
                sb.Append(moduleName);
                // No parentheses are written when attributes is None.
                if (attributes != ModuleAttributeType.None)
                {
                    bool separate = false;
                    sb.Append("(");

                    // Fixed order of the five flags checked. Each entry is true when its bit is
                    // set in attributes, and the names below share the same indexes.
                    bool[] attrVals = new bool[5];
                    attrVals[0] = Convert.ToBoolean(attributes & ModuleAttributeType.SystemModule);
                    attrVals[1] = Convert.ToBoolean(attributes & ModuleAttributeType.NoView);
                    attrVals[2] = Convert.ToBoolean(attributes & ModuleAttributeType.NoStepIn);
                    attrVals[3] = Convert.ToBoolean(attributes & ModuleAttributeType.ViewOnly);
                    attrVals[4] = Convert.ToBoolean(attributes & ModuleAttributeType.ReadOnly);

                    string[] attrVnames = new string[5];
                    attrVnames[0] = "SYSMODULE";
                    attrVnames[1] = "NOVIEW";
                    attrVnames[2] = "NOSTEPIN";
                    attrVnames[3] = "VIEWONLY";
                    attrVnames[4] = "READONLY";

                    // The comma is written only before the second and later names. For example
                    // SystemModule|ReadOnly gives "(SYSMODULE,READONLY)" and NoView alone gives
                    // "(NOVIEW)".
                    for (int i = 0; i < 5; i++)
                    {
                        if (attrVals[i])
                        {
                            if (separate) sb.Append(",");
                            sb.Append(attrVnames[i]);
                            separate = true;
                        }
                    }

                    sb.Append(")");
                }
                // Full text for module "M1" with NoStepIn: "\nMODULE
                // M1(NOSTEPIN)\r\n\r\nENDMODULE".
                sb.Append("\r\n\r\nENDMODULE");
                string dir = string.Empty;

                if (Environment.OSVersion.Platform != PlatformID.WinCE)
                {
                    using (Controller controller = new Controller())
                    {
                        string internalDir = string.Empty;
                        controller.GetEnvVariable("INTERNAL", ref internalDir);
                        dir = string.Concat(internalDir, "\\");
                    }
                }
                else
                {
                    dir = @"\Temp\";
                }

                // Same directory choice as NewDefaultProgram; the file name is joined to it
                // without checks.
                fileInfo = new FileInfo(dir + fileName);
                //creates the main-module
                using (FileStream strwrt = fileInfo.OpenWrite())
                {
                    //writes the file to the disk
                    strwrt.Write(Encoding.ASCII.GetBytes(sb.ToString()), 0, sb.Length);
                }
                //adds the module as a MAIN module of current program
                AdaptTask.LoadModule(_taskClient, fileInfo.FullName, LoadMode.Add);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "NewModule", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "NewModule", ex);
            }
            finally
            {
                // Always removes the temporary file, even when the load threw.
                if (fileInfo != null)
                    fileInfo.Delete();
            }
        }

        /// <summary>
        /// Attributes that can be set/unset in the CreateModule method
        /// are determined by the value of the filter.
        /// 
        /// In the filter in-parameter, various attributes can be set to True if these
        /// attributes is supposed to be set for the module. The resulting attributes
        /// are returned in the filter out-parameter.
        /// </summary>
        public bool GetPossibleModuleAttributes(ModuleAttributeType filterIn, out ModuleAttributeType filterOut)
        {
            // Set before the try block so the out parameter has a value even when the call fails
            // and the helper returns.
            filterOut = ModuleAttributeType.None;
            try
            {
                return AdaptTask.GetPossibleModuleAttributes(_taskClient, filterIn, out filterOut);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "GetPossibleModuleAttributes", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "GetPossibleModuleAttributes", ex);
            }
            return false;
        }

        public PickListCategory[] PickListCategories
        {
            get
            {
                try
                {
                    // Returns the controller's category list. A failure whose helper returns gives
                    // an empty array, never null.
                    return AdaptTask.TaskGetPickListHead(_taskClient);
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_PickListCategories", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_PickListCategories", ex);
                }
                return new PickListCategory[0];
            }
        }

        public ServiceRoutineInfo[] GetServiceRoutines(bool bAll)
        {
            // Initialized to an empty array so a failure whose helper returns yields an empty
            // result rather than null.
            ServiceRoutineInfo[] serviceRoutines = new ServiceRoutineInfo[0];

            try
            {
                //Get the service routines.

                // If bAll = true, get all the routines visible on the pendant
                // If bAll = false, get only those routines that have been selected in the DCP browser, they are found in pickist category 5, only routines from the currently selected mechanical unit are selected
                serviceRoutines = AdaptTask.GetServiceRoutines(_taskClient, bAll);

            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "GetServiceRoutines", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "GetServiceRoutines", ex);
            }
            return serviceRoutines;
        }

        public PickList GetPickList(PickListCategory pickListCategory)
        {
            try
            {
                // The controller is asked only for the category's PickListCategoryID.
                return AdaptTask.TaskGetPickList(_taskClient, pickListCategory.PickListCategoryID);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "GetPickList", ex);
            }
            catch (Exception ex)
            { // system           
                ExceptionHelp.GenerateException(this, "GetPickList", ex);
            }
            return new PickList();
        }

        public void UnloadProgram()
        {
            try
            {
                // Forwarded with no state check on this side.
                AdaptTask.UnloadProgram(_taskClient);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "UnloadProgram", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "UnloadProgram", ex);
            }
        }

        /// <summary>
        /// 
        /// <exception cref="GeneralException"/>
        /// </summary>
        public BuildStatusType LoadProgram(string filePath, LoadMode loadMode, bool unloadExisting)
        {
            try
            {
                // Same "ctrl:" prefix rule as LoadModule. unloadExisting is passed through to the
                // controller unchanged.
                if (!filePath.StartsWith("/USB")
                    & !filePath.StartsWith("ctrl:"))
                {
                    filePath = string.Format("ctrl:{0}", filePath);
                }
                return AdaptTask.LoadProgram(_taskClient, filePath, loadMode, unloadExisting);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "LoadProgram", ex, "Path: ", filePath);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "LoadProgram", ex, "Path: ", filePath);
            }
            return BuildStatusType.OK;
        }

        /// <summary>
        /// 
        /// <exception cref="GeneralException"/>
        /// </summary>
        public BuildStatusType LoadS4Program(string filePath)
        {
            try
            {
                // Same path prefixing as LoadProgram; the file is handed to the controller's
                // LoadS4Program call.
                if (!filePath.StartsWith("/USB")
                    & !filePath.StartsWith("ctrl:"))
                {
                    filePath = string.Format("ctrl:{0}", filePath);
                }
                return AdaptTask.LoadS4Program(_taskClient, filePath);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "LoadS4Program", ex, "Path: ", filePath);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "LoadS4Program", ex, "Path: ", filePath);
            }
            return BuildStatusType.OK;
        }

        public void SaveProgram(string savePath)
        {
            try
            {
                // Same prefix rule; only the target path is sent, with no program name.
                if (!savePath.StartsWith("/USB")
                    & !savePath.StartsWith("ctrl:"))
                {
                    savePath = string.Format("ctrl:{0}", savePath);
                }
                AdaptTask.SaveProgram(_taskClient, savePath);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "SaveProgram", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "SaveProgram", ex);
            }
        }

        public void ResetPCP()
        {
            try
            {
                // Forwarded directly; nothing is cached here that would need to be reset.
                AdaptTask.ResetTaskPCP(_taskClient);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "ResetPCP", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "ResetPCP", ex);
            }
        }

        /// <summary>
        /// Modifies the positional value of a position data. Motion-unrelated axes
        /// related to the position will be set to the reference position rel_pos (if
        /// included), if not, they will be set to zero.
        /// </summary>
        public void ModifyPositionByUrl(string symbolUrl, bool allowDeact)
        {
            try
            {
                // Uses ModPosExternalAxis.OnlyIfActive for the external axes handling.
                ModifyPositionByUrl(symbolUrl, ModPosExternalAxis.OnlyIfActive, allowDeact);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "ModifyPositionByUrl", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "ModifyPositionByUrl", ex);
            }
        }

        /// <summary>
        /// Modifies the positional value of a position data.
        /// </summary>
        public void ModifyPositionByUrl(string symbolUrl, ModPosExternalAxis modPosExtAxis, bool allowDeact)
        {
            try
            {
                // The symbol URL appears in the error text so a failure identifies which data was
                // involved.
                AdaptTask.ModifyPositionByUrl(_taskClient, symbolUrl, modPosExtAxis, allowDeact);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "ModifyPositionByUrl", ex, "Url: ", symbolUrl);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "ModifyPositionByUrl", ex, "Url: ", symbolUrl);
            }
        }

        /// <summary>
        /// Each search method here builds a SearchPropertiesLimited the same way: Reset, then the
        /// method, the start row and column of textRange as the position, and the recursion flag.
        /// The end of the range is not used. This one filters by data type name within blockUrl.
        /// </summary>
        public SymbolInfo[] SearchSymbolByDataType(TextPos textRange, string dataType,
            SymbolSearchMethod method, string blockUrl, bool bRecursive)
        {
            try
            {
                SearchPropertiesLimited searchProp = new SearchPropertiesLimited();
                searchProp.Reset();
                searchProp.Method = method;
                searchProp.Line = (uint)textRange.StartRow;
                searchProp.Column = (uint)textRange.StartColumn;
                searchProp.Recursive = bRecursive;
                return AdaptTask.SearchSymbolsByDataType(_taskClient, searchProp, blockUrl, dataType);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbolByDataType", ex,
                    "Url: ", blockUrl, "; DataType: ", dataType);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "SearchSymbolByDataType", ex,
                    "Url: ", blockUrl, "; DataType: ", dataType);
            }
            return new SymbolInfo[0];
        }

        public SymbolInfo[] SearchSymbolBySymbolTypes(TextPos textRange, SymbolType type,
            SymbolSearchMethod method, string blockUrl, bool bRecursive)
        {
            try
            {
                SearchPropertiesLimited searchProp = new SearchPropertiesLimited();
                searchProp.Reset();
                searchProp.Method = method;
                searchProp.Line = (uint)textRange.StartRow;
                searchProp.Column = (uint)textRange.StartColumn;
                searchProp.Recursive = bRecursive;
                // Same setup as SearchSymbolByDataType, but filters by symbol type flags.
                return AdaptTask.SearchSymbolsBySymbolTypes(_taskClient, searchProp, blockUrl, type);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbolBySymbolTypes", ex,
                    "Url: ", blockUrl, "; Type: ", type.ToString());
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "SearchSymbolBySymbolTypes", ex,
                    "Url: ", blockUrl, "; Type: ", type.ToString());
            }
            return new SymbolInfo[0];
        }

        public SymbolInfo[] SearchSymbolsByRegularExpression(TextPos textRange, string regExp,
            SymbolSearchMethod method, string blockUrl, bool bRecursive)
        {
            try
            {
                SearchPropertiesLimited searchProp = new SearchPropertiesLimited();
                searchProp.Reset();
                searchProp.Method = method;
                searchProp.Line = (uint)textRange.StartRow;
                searchProp.Column = (uint)textRange.StartColumn;
                searchProp.Recursive = bRecursive;
                // Same setup, filtering by a regular expression passed to the controller as text.
                return AdaptTask.SearchSymbolsByRegularExpression(_taskClient, searchProp, blockUrl, regExp);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbolBySymbolTypes", ex,
                    "Url: ", blockUrl, "; RegExp: ", regExp);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "SearchSymbolBySymbolTypes", ex,
                    "Url: ", blockUrl, "; RegExp: ", regExp);
            }
            return new SymbolInfo[0];
        }

        public SymbolInfo[] SearchSymbolsByDataTypeAndRegularExpression(TextPos textRange, string dataType, string regExp,
            SymbolSearchMethod method, string blockUrl, bool bRecursive)
        {
            try
            {
                SearchPropertiesLimited searchProp = new SearchPropertiesLimited();
                searchProp.Reset();
                searchProp.Method = method;
                searchProp.Line = (uint)textRange.StartRow;
                searchProp.Column = (uint)textRange.StartColumn;
                searchProp.Recursive = bRecursive;
                // Same setup; data type and regular expression are both passed in one call.
                return AdaptTask.SearchSymbolsByDataTypeAndRegExp(_taskClient, searchProp, blockUrl, dataType, regExp);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbolBySymbolTypes", ex,
                    "Url: ", blockUrl, "; DataType: ", dataType, "; RegExp: ", regExp);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "SearchSymbolBySymbolTypes", ex,
                    "Url: ", blockUrl, "; DataType: ", dataType, "; RegExp: ", regExp);
            }
            return new SymbolInfo[0];
        }

        public SymbolInfo[] SearchSymbols(string blockUrl, string dataType, bool includeData,
            bool includeFunctions, SymbolSearchMethod method)
        {
            try
            {
                // If neither includeData nor includeFunctions is set, no search is made and an
                // empty array is returned.
                if (includeData || includeFunctions)
                {
                    SearchPropertiesLimited searchProp = new SearchPropertiesLimited();
                    searchProp.Reset();
                    searchProp.Method = method;
                    searchProp.Line = 0;
                    searchProp.Column = 0;
                    searchProp.Recursive = true;

                    SymbolType symboltype = SymbolType.NoSymbol;
                    if (includeData)
                    {
                        symboltype |= SymbolType.Parameter | SymbolType.Persistent | SymbolType.Variable | SymbolType.Constant;
                    }
                    if (includeFunctions)
                    {
                        symboltype |= SymbolType.Function;
                    }
                    searchProp.Types = symboltype;
                    return AdaptTask.SearchSymbols(_taskClient, searchProp, blockUrl, dataType, string.Empty, symboltype, SymbolSearchBlockType.All);
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbols", ex,
                    "Url: ", blockUrl, "; DataType: ", dataType);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "SearchSymbols", ex,
                    "Url: ", blockUrl, "; DataType: ", dataType);
            }
            return new SymbolInfo[0];
        }

        public SymbolInfo[] SearchSymbols(string url, SymbolType type, SymbolSearchMethod method)
        {
            try
            {
                // Unlike the overload above, Recursive is not set, so it keeps whatever Reset
                // gives it. The data type is passed as null.
                SearchPropertiesLimited searchProp = new SearchPropertiesLimited();
                searchProp.Reset();
                searchProp.Method = method;
                searchProp.Line = 0;
                searchProp.Column = 0;
                searchProp.Types = type;
                return AdaptTask.SearchSymbols(_taskClient, searchProp, url, null, string.Empty, type, SymbolSearchBlockType.All);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbols", ex,
                    "Url: ", url, "; Type: ", type.ToString());
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "SearchSymbols", ex,
                    "Url: ", url, "; Type: ", type.ToString());
            }
            return new SymbolInfo[0];
        }

        public TaskType Type
        {
            get
            {
                try
                {
                    // Type, TrustLevel and Motion all come from one controller read that is cached
                    // by GetTaskProperties.
                    GetTaskProperties();
                    return _type;

                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_Type", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_Type", ex);
                }
                return TaskType.Normal;
            }
        }

        public TaskTrustLevel TrustLevel
        {
            get
            {
                try
                {
                    GetTaskProperties();
                    return _level;
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_TrustLevel", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_TrustLevel", ex);
                }
                return TaskTrustLevel.NoSafety;
            }
        }

        public bool Motion
        {
            get
            {
                try
                {
                    GetTaskProperties();
                    return _motion;
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_Motion", ex);
                }
                catch (Exception ex) // system
                {
                    ExceptionHelp.GenerateException(this, "get_Motion", ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Reads type, trust level and motion flag in one call. The flag is set only after the call
        /// returns, so a failed read is retried on the next access. Until then the fields keep
        /// their initial values (for example TaskTrustLevel.NoSafety).
        /// </summary>
        private void GetTaskProperties()
        {
            try
            {
                if (!_propertiesRead)
                {
                    AdaptTask.GetTaskProperties(_taskClient, out _type, out _level, out _motion);
                    _propertiesRead = true;
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "GetTaskProperties", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "GetTaskProperties", ex);
            }
        }

        public ModuleInfo[] Modules
        {
            get
            {
                try
                {
                    // Re-reads the list on every access and returns the same array instance stored
                    // in _moduleInfoArray.
                    _moduleInfoArray = GetModules();
                    return _moduleInfoArray;
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_Modules", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_Modules", ex);
                }
                return new ModuleInfo[0];
            }
        }

        public string[] MechUnits
        {
            get
            {
                try
                {
                    // If GetMechUnits fails and the helper returns, the field may still be null
                    // and null is returned.
                    GetMechUnits();
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_MechUnits", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "get_MechUnits", ex);
                }
                return _mechUnitsArray;
            }
        }

        /// <summary>
        /// Two-stage cache. The unit list is fetched once, and the name array is built once from
        /// it. For example, units named "ROB_1" and "STN_1" give a two-element array in the same
        /// order.
        /// </summary>
        private void GetMechUnits()
        {
            if (_mechUnitInfo == null)
            {
                _mechUnitInfo = AdaptTask.GetMechUnits(_taskClient);
            }
            if (_mechUnitsArray == null)
            {
                _mechUnitsArray = new string[_mechUnitInfo.Count];
                for (int i = 0; i < _mechUnitsArray.Length; i++)
                {
                    _mechUnitsArray[i] = _mechUnitInfo[i].Name;
                }
            }
        }

        /// <summary>
        /// True if any cached mechanical unit has type TCPRobot. Every exception goes to
        /// HandleException, and false is returned if it comes back.
        /// </summary>
        internal bool HasTCPRobot
        {
            get
            {
                try
                {
                    GetMechUnits();

                    if (_mechUnitInfo != null)
                    {
                        for (int i = 0; i < _mechUnitInfo.Count; i++)
                        {
                            if (_mechUnitInfo[i].Type == MechXType.TCPRobot)
                            {
                                return true;
                            }
                        }
                    }
                }
                catch (Exception ex) // system
                {
                    ExceptionHelp.HandleException(this, "get_HasTCPRobot", ex);
                }
                return false;
            }
        }

        internal BuildError[] GetBuildErrors()
        {
            try
            {
                // Returns the controller's current error list; an empty array is returned after a
                // failure whose helper returns.
                return AdaptTask.GetErrors(_taskClient);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "GetBuildErrors", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "GetBuildErrors", ex);
            }
            return new BuildError[0];
        }

        public void Build()
        {
            try
            {
                // Forwarded directly. The outcome is reported through the BuildStatus event, which
                // OnBuildStatus raises from the "BuildCount" subscription.
                AdaptTask.Build(_taskClient);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Build", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "Build", ex);
            }
        }

        public void CommitRobTargetsToCurrent()
        {
            try
            {
                // Forwarded directly with no local state involved.
                AdaptTask.CommitToCurrent(_taskClient);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "CommitRobTargetsToCurrent", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "CommitRobTargetsToCurrent", ex);
            }
        }

        public void RestoreRobTargetsToOriginal()
        {
            try
            {
                // Counterpart of CommitRobTargetsToCurrent, also forwarded without local state.
                AdaptTask.RestoreToOriginal(_taskClient);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "RestoreRobTargetsToOriginal", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "RestoreRobTargetsToOriginal", ex);
            }
        }

        #region EventHandler
        public event PCPChangeHandler PCPChange
        {
            add
            {
                try
                {
                    // The subscription is created only for the first handler. It watches the task
                    // URL's "PPPosition" resource with the options string below, at low priority.
                    // Subscribe takes the field by ref and can replace it. If it throws,
                    // _pcpHandler stays null and the next add tries again.
                    lock (_lockPCPChangeEvent)
                    {
                        if (_pcpHandler == null)
                        {
                            // Data-subscriptions: subscribe before calling.
                            _pcpSubscription = new DataSubscription(_taskInfo.Url, "PPPosition",
                                "-PPType PP -ExLev Current -Subscribe", true,
                                OnPCPChange, 0, EventPriority.Low);
                            EventServer.Subscribe(ref _pcpSubscription);
                        }
                        // Later handlers are only added to the delegate list; no second
                        // subscription is made.
                        _pcpHandler = Delegate.Combine(_pcpHandler, value) as PCPChangeHandler;
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "add_PCPChange", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "add_PCPChange", ex);
                }
            }
            remove
            {
                try
                {
                    lock (_lockPCPChangeEvent)
                    {
                        // Removing a handler that was never added leaves the list unchanged. When
                        // the list becomes null, or already was null, the current subscription
                        // (possibly null) is passed to Unsubscribe and the field is cleared.
                        _pcpHandler = Delegate.Remove(_pcpHandler, value) as PCPChangeHandler;
                        if (_pcpHandler == null)
                        {
                            EventServer.Unsubscribe(_pcpSubscription);
                            _pcpSubscription = null;
                        }
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "remove_PCPChange", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "remove_PCPChange", ex);
                }
            }
        }

        public event MotionPointerChangeHandler MotionPointerChange
        {
            add
            {
                try
                {
                    lock (_lockMPChangeEvent)
                    {
                        // Same lazy pattern as PCPChange, but with the "MotionPP" pointer type, an
                        // extra true argument and OnMotionPPChange as the callback.
                        if (_motionPPHandler == null)
                        {
                            // Data-subscriptions: subscribe before calling.
                            _motionPPSubscription = new DataSubscription(_taskInfo.Url, "PPPosition",
                                "-PPType MotionPP -ExLev Current -Subscribe", true, OnMotionPPChange,
                                0, true, EventPriority.Low);
                            EventServer.Subscribe(ref _motionPPSubscription);
                        }
                        _motionPPHandler = Delegate.Combine(_motionPPHandler, value) as MotionPointerChangeHandler;
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "add_MotionPointerChange", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "add_MotionPointerChange", ex);
                }
            }
            remove
            {
                try
                {
                    lock (_lockMPChangeEvent)
                    {
                        // When the last handler is removed, the motion pointer subscription is
                        // released and cleared.
                        _motionPPHandler = Delegate.Remove(_motionPPHandler, value) as MotionPointerChangeHandler;
                        if (_motionPPHandler == null)
                        {
                            EventServer.Unsubscribe(_motionPPSubscription);
                            _motionPPSubscription = null;
                        }
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "remove_MotionPointerChange", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "remove_MotionPointerChange", ex);
                }
            }
        }

        public event ExecutionStateChangeHandler ExecutionStateChange
        {
            add
            {
                try
                {
                    // Subscribes to the task's "ExecutionState" resource with no options. This
                    // accessor and its remove counterpart take no lock, unlike PCPChange.
                    if (_execStateHandler == null)
                    {
                        // Data-subscriptions: subscribe before calling.
                        _execStateSubscription = new DataSubscription(_taskInfo.Url, "ExecutionState",
                            string.Empty, true, OnExecutionStateChange, 0);
                        EventServer.Subscribe(ref _execStateSubscription);
                    }
                    _execStateHandler = Delegate.Combine(_execStateHandler, value) as ExecutionStateChangeHandler;
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "add_ExecutionStateChange", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "add_ExecutionStateChange", ex);
                }
            }
            remove
            {
                try
                {
                    // Same last-handler rule as the other events: the subscription is released
                    // once the list becomes null.
                    _execStateHandler = Delegate.Remove(_execStateHandler, value) as ExecutionStateChangeHandler;
                    if (_execStateHandler == null)
                    {
                        EventServer.Unsubscribe(_execStateSubscription);
                        _execStateSubscription = null;
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "remove_ExecutionStateChange", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "remove_ExecutionStateChange", ex);
                }
            }
        }

        public event ProgramChangeHandler ProgramChange
        {
            add
            {
                try
                {
                    // Subscribes to the task's "ChangeCount" resource for the first handler.
                    // Changes to that value reach OnProgramChange, which parses the text into a
                    // ProgramArgs.
                    lock (_lockProgramEvent)
                    {
                        if (_programHandler == null)
                        {
                            // Data-subscriptions: subscribe before calling.
                            _programSubscription = new DataSubscription(_taskInfo.Url, "ChangeCount",
                                string.Empty, true, OnProgramChange, 0);
                            EventServer.Subscribe(ref _programSubscription);
                        }
                        _programHandler = Delegate.Combine(_programHandler, value) as ProgramChangeHandler;
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "add_ProgramChange", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "add_ProgramChange", ex);
                }
            }
            remove
            {
                try
                {
                    lock (_lockProgramEvent)
                    {
                        // Under the same lock that OnProgramChange uses to take its snapshot.
                        _programHandler = Delegate.Remove(_programHandler, value) as ProgramChangeHandler;
                        if (_programHandler == null)
                        {
                            EventServer.Unsubscribe(_programSubscription);
                            _programSubscription = null;
                        }
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "remove_ProgramChange", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "remove_ProgramChange", ex);
                }
            }
        }

        public event EventHandler BuildStatus
        {
            add
            {
                try
                {
                    // Watches the task's "BuildCount" with EventFilter.AnyChange. OnBuildStatus
                    // reads the build result from the message status.
                    if (_buildStatusHandler == null)
                    {
                        // Data-subscriptions: subscribe before calling.
                        _buildStatusSubscription = new DataSubscription(_taskInfo.Url, "BuildCount",
                            string.Empty, true, OnBuildStatus, 0, EventFilter.AnyChange);
                        EventServer.Subscribe(ref _buildStatusSubscription);
                    }
                    _buildStatusHandler = Delegate.Combine(_buildStatusHandler, value) as EventHandler;
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "add_BuildStatus", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "add_BuildStatus", ex);
                }
            }
            remove
            {
                try
                {
                    // No lock here either, matching the add accessor.
                    _buildStatusHandler = Delegate.Remove(_buildStatusHandler, value) as EventHandler;
                    if (_buildStatusHandler == null)
                    {
                        EventServer.Unsubscribe(_buildStatusSubscription);
                        _buildStatusSubscription = null;
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "remove_BuildStatus", ex);
                }
                catch (Exception ex)
                { // system
                    ExceptionHelp.GenerateException(this, "remove_BuildStatus", ex);
                }
            }
        }

        private void OnPCPChange(EventServerMsg eventMsg)
        {
            try
            {
                string module, routine;
                int stRow, stCol, endRow, endCol;
                RobExecutionType rexType;

                // The null check runs under the lock so that a notification arriving after the
                // last handler was removed returns early. The unpacking and the call run outside
                // the lock.
                lock (_lockPCPChangeEvent)
                {
                    if (_pcpHandler == null) { return; }
                }

                // Unlike the motion pointer callback, this version also unpacks the execution
                // type.
                AdaptTask.UnpackPCPPosition2(_taskClient, eventMsg.Data, out stRow, out stCol, out endRow,
                    out endCol, out module, out routine, out rexType);
                ModuleInfo moduleInfo = new ModuleInfo(module, _taskInfo);
                RoutineInfo routineInfo = new RoutineInfo(routine, moduleInfo);
                PCPArgs pcpArgs = new PCPArgs(new TextPos(moduleInfo, stRow, stCol, endRow, endCol),
                    routineInfo, rexType, eventMsg.Time, eventMsg.Tick);
                // The field is read again after the lock is released; if it is null by then, the
                // call is skipped.
                if (_pcpHandler != null)
                {
                    _pcpHandler(this, pcpArgs);
                }
            }
            catch (Exception ex) // system
            {
                ExceptionHelp.GenerateException(this, "OnPCPChange", ex);
            }
        }

        private void OnMotionPPChange(EventServerMsg eventMsg)
        {
            try
            {
                string module, routine;
                int stRow, stCol, endRow, endCol;

                lock (_lockMPChangeEvent)
                {
                    if (_motionPPHandler == null) { return; }
                }
                // A non-negative status carries a position to unpack. For example, a message with
                // status 0 yields a position, routine and tick, while a negative status yields
                // null position and routine with Tick 0.
                if (eventMsg.Status >= 0)
                {
                    try
                    {
                        AdaptTask.UnpackPCPPosition(_taskClient, eventMsg.Data, out stRow, out stCol, out endRow,
                            out endCol, out module, out routine);
                    }
                    catch (Exception)
                    {
                        // ignore, exception caused by added/deleted tasks
                        // task may be gone before async event is delivered
                        return;
                    }
                    ModuleInfo moduleInfo = new ModuleInfo(module, _taskInfo);
                    RoutineInfo routineInfo = new RoutineInfo(routine, moduleInfo);
                    PCPArgs mpArgs = new PCPArgs(new TextPos(moduleInfo, stRow, stCol,
                        endRow, endCol), routineInfo, RobExecutionType.None, eventMsg.Time, eventMsg.Tick);
                    // RobExecutionType.None is sent because a motion pointer message carries no
                    // execution type.
                    _motionPPHandler?.Invoke(this, mpArgs);
                }
                else
                {
                    // ports timeouted or task deactivated
                    PCPArgs mpArgs = new PCPArgs(null, null, RobExecutionType.None, eventMsg.Time);
                    _motionPPHandler?.Invoke(this, mpArgs);
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "OnMotionPPChange", ex);
            }
            catch (Exception ex) // system
            {
                ExceptionHelp.GenerateException(this, "OnMotionPPChange", ex);
            }
        }

        private void OnExecutionStateChange(EventServerMsg eventMsg)
        {
            try
            {
                // Checked without a lock. The ?.Invoke below repeats the check after unpacking.
                if (_execStateHandler == null) { return; }
                ExecutionState execState;
                // The state comes from the message data, not from a new ExecutionState query.
                AdaptTask.UnpackExecutionState(_taskClient, eventMsg.Data, out execState);
                ExecutionStateArgs execStateArgs = new ExecutionStateArgs(execState, eventMsg.Time);
                _execStateHandler?.Invoke(this, execStateArgs);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "OnExecutionStateChange", ex);
            }
            catch (Exception ex) // system
            {
                ExceptionHelp.GenerateException(this, "OnExecutionStateChange", ex);
            }
        }
        
        private void OnProgramChange(EventServerMsg eventMsg)
        {
            try
            {
                ProgramChangeHandler programHandler = null;
                Delegate[] invList = null;

                // A snapshot of the invocation list is taken under the lock, so handlers added or
                // removed during delivery do not change this round.
                lock (_lockProgramEvent)
                {
                    if (_programHandler != null)
                    {
                        programHandler = _programHandler;

                        // Get valid invokelist.
                        // Avoid exceptions due to unreferenced handlers.
                        invList = programHandler.GetInvocationList();
                    }
                    else { return; }
                }

                // Parsed once and shared by all handlers; parsing never throws, because failures
                // become an Unknown ProgramArgs.
                ProgramArgs programArgs = ParseProgramChangeData(eventMsg.Data, eventMsg.Time);

                // Send only valid handlers.
                foreach (Delegate del in invList)
                {
                    // Each handler runs in its own try block, so one that throws is traced and the
                    // remaining handlers still run.
                    try
                    {
                        ((ProgramChangeHandler)del)(this, programArgs);
                    }
                    catch (Exception ex) // system
                    {
                        ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnProgramChange", ex);
                    }
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "OnProgramChange", ex);
            }
            catch (Exception ex) // system
            {
                ExceptionHelp.GenerateException(this, "OnProgramChange", ex);
            }
        }

        /// <summary>
        /// Turns the option-style text of a change message into ProgramArgs. The text between
        /// "-Type" and "-Task", trimmed and lowercased, selects the case. Empty data, an unknown
        /// keyword or any exception (including null data or a non-numeric extent) gives type
        /// Unknown.
        /// </summary>
        private ProgramArgs ParseProgramChangeData( string data, DateTime time )
        {
            ProgramArgs retval;

            // parse data <- event says that someting has changed
            // CSEP autogenerated: "-Type module -Task T_ROB1 -Module Module1 -PrevExt 0,48,0,35 -NewExt 0,51,0,49"
            // via rapid instructions: "TASK -Type module -Task T_ROB1 -Module Module1"

            if (data != string.Empty)
            {
                try
                {
                    // For "-Type module -Task T_ROB1 -Module Mod1", "-Type" is at index 0, so
                    // endType is 5. "-Task" is at index 13, giving " module " and, after trimming
                    // and lowercasing, "module".
                    int endType = data.IndexOf("-Type") + 5;
                    string typeBuf = data.Substring(endType, data.IndexOf("-Task") - endType).Trim().ToLower();
                    string module = string.Empty;
                    int endName;

                    switch (typeBuf)
                    {
                        case "module":
                            // Check if "normal" autogenerated event.
                            int iPrevExt = data.IndexOf("-PrevCC");
                            TextPos prevExt = null, newExt = null;
                            // Without "-PrevCC", everything after "-Module" is the name: the
                            // example gives "Mod1" with both extents null.
                            if (iPrevExt < 0)
                            {
                                module = data.Substring(data.IndexOf("-Module") + 7).Trim();
                            }
                            else // iPrevExt >= 0
                            {
                                endName = data.IndexOf("-Module") + 7;
                                // With "-PrevCC", the name is the text between "-Module" and
                                // "-PrevCC". For "... -Module Mod1 -PrevCC 3 -PrevExt 0,48,0,35
                                // -NewExt 0,51,0,49" that is "Mod1".
                                module = data.Substring(endName, iPrevExt - endName).Trim();

                                string extBuf = string.Empty;
                                string[] extArr = new string[0];
                                endName = data.IndexOf("-PrevExt") + 8;
                                int endExt = data.IndexOf("-NewExt");
                                // The previous extent is read only when "-NewExt" comes after the
                                // "-PrevExt" value. In the example it gives "0,48,0,35" and
                                // TextPos(0,48,0,35).
                                if (endName > -1 && endExt > endName)
                                {
                                    extBuf = data.Substring(endName, endExt - endName).Trim();
                                    // Commas and semicolons both separate values. Exactly four
                                    // parts are required, otherwise the extent is null.
                                    extArr = extBuf.Split(",;".ToCharArray());
                                    if (extArr.Length == 4)
                                    {
                                        prevExt = new TextPos(Convert.ToInt32(extArr[0]),
                                            Convert.ToInt32(extArr[1]), Convert.ToInt32(extArr[2]),
                                            Convert.ToInt32(extArr[3]));
                                    }
                                    else
                                    {
                                        prevExt = null;
                                    }
                                }
                                else
                                {
                                    prevExt = null;
                                }
                                if (endExt > -1)
                                {
                                    // Skips the seven characters of "-NewExt" and takes the rest
                                    // of the text. In the example that is "0,51,0,49", giving
                                    // TextPos(0,51,0,49).
                                    endExt += 7;
                                    extBuf = data.Substring(endExt).Trim();
                                    extArr = extBuf.Split(",;".ToCharArray());
                                    if (extArr.Length == 4)
                                    {
                                        newExt = new TextPos(Convert.ToInt32(extArr[0]),
                                            Convert.ToInt32(extArr[1]), Convert.ToInt32(extArr[2]),
                                            Convert.ToInt32(extArr[3]));
                                    }
                                    else
                                    {
                                        newExt = null;
                                    }
                                }
                                else
                                {
                                    newExt = null;
                                }
                            }
                            retval = new ProgramArgs(new RapidModuleChangeInfo(module, prevExt, newExt), ProgramChangeType.Module, time);
                            break;
                        case "struc":
                            // For structural and program-load changes the text between "-Task" and
                            // "-CC" is read. For "-Type prog -Task T_ROB1 -CC 12", Name becomes
                            // "T_ROB1" and both extents are null.
                            endName = data.IndexOf("-Task") + 5;
                            module = data.Substring(endName, data.IndexOf("-CC") - endName).Trim();
                            retval = new ProgramArgs(new RapidModuleChangeInfo(module, null, null), ProgramChangeType.TaskStructural, time);
                            break;
                        case "prog":
                            endName = data.IndexOf("-Task") + 5;
                            module = data.Substring(endName, data.IndexOf("-CC") - endName).Trim();
                            retval = new ProgramArgs(new RapidModuleChangeInfo(module, null, null), ProgramChangeType.ProgramLoad, time);
                            break;
                        default:
                            retval = new ProgramArgs(time);
                            break;
                    }
                }
                catch (Exception ex) // system
                {
                    // The data is traced as handled, and the event still goes out with type
                    // Unknown.
                    ExceptionHelp.TraceHandledSystemExceptions(this, "OnProgramChange", ex, " Could not parse Data! ProgramChangeType will be Unknown. ");
                    retval = new ProgramArgs(time);
                }
            }
            else
            {
                retval = new ProgramArgs(time);
            }
            return retval;
        }

        private void OnBuildStatus(EventServerMsg eventMsg)
        {
            try
            {
                if (_buildStatusHandler != null)
                {
                    BuildStatusType taskBuildStatus = BuildStatusType.OK;

                    // Only the three listed status codes are mapped. Any other status keeps the
                    // initial OK.
                    switch ((ReturnCodeRobAPI)eventMsg.Status)
                    {
                        // ok
                        case ReturnCodeRobAPI.ERR_TP_BUILD_OK:
                            taskBuildStatus = BuildStatusType.OK;
                            break;
                        // syntax error
                        case ReturnCodeRobAPI.ERR_TP_BUILD_SYN_ERRORS:
                            taskBuildStatus = BuildStatusType.SyntaxErrors;
                            break;
                        // semantic errors
                        case ReturnCodeRobAPI.ERR_TP_BUILD_SEM_ERRORS:
                            taskBuildStatus = BuildStatusType.SemanticErrors;
                            break;
                    }
                    BuildStatusArgs buildStatusArgs = new BuildStatusArgs(
                        taskBuildStatus, eventMsg.Time);
                    // The field is invoked directly after the null check above. BuildStatusArgs is
                    // the argument seen by plain EventHandler subscribers.
                    _buildStatusHandler(this, buildStatusArgs);
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "OnBuildStatus", ex);
            }
            catch (Exception ex) // system
            {
                ExceptionHelp.GenerateException(this, "OnBuildStatus", ex);
            }
        }
        #endregion eventhandler

        /// <summary>
        /// Creates the browser on first use. After disposal it reports an error through
        /// GenerateException instead, and the current field, possibly null, is returned if that
        /// helper returns.
        /// </summary>
        private ObjectBrowser ObjectBrowser
        {
            get
            {
                try
                {
                    if (!IsDisposed)
                    {
                        if (_objectBrowser == null)
                        {
                            _objectBrowser = new ObjectBrowser();
                        }
                    }
                    else
                    {
                        ExceptionHelp.GenerateException(this, "get ObjectBrowser", "Object disposed");
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get ObjectBrowser", ex);
                }
                catch (Exception ex) // system
                {
                    ExceptionHelp.GenerateException(this, "get ObjectBrowser", ex);
                }
                return _objectBrowser;
            }
        }

        /// <summary>
        /// Created by the EventServer.CreateEventServer factory on first use, which is when the
        /// first event handler is added. After disposal it reports an error instead of creating a
        /// new server.
        /// </summary>
        private EventServer EventServer
        {
            get
            {
                try
                {
                    if (!IsDisposed)
                    {
                        if (_eventServer == null)
                        {
                            _eventServer = EventServer.CreateEventServer();
                        }
                    }
                    else
                    {
                        ExceptionHelp.GenerateException(this, "get EventServer", "Object disposed");
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get EventServer", ex);
                }
                catch (Exception ex) // system
                {
                    ExceptionHelp.GenerateException(this, "get EventServer", ex);
                }
                return _eventServer;
            }
        }

        /// <summary>
        /// Lists the task's children through the object browser and converts each one into a
        /// ModuleInfo with a module type. An unknown child type throws GeneralException, which the
        /// catch below sends to ReThrowException, so one unknown child fails the whole call instead
        /// of being skipped.
        /// </summary>
        private ModuleInfo[] GetModules()
        {
            try
            {
                ArrayList objectInfoList = null;

                // Ensures the field is set; the ObjectBrowser property read on the next line then
                // returns this same instance.
                if (_objectBrowser == null)
                {
                    _objectBrowser = new ObjectBrowser();
                }

                // The browser is pointed at the task's URL on every call, so its children are the
                // task's modules.
                ObjectBrowser.Url = _taskInfo.Url;
                ObjectBrowser.GetChildren(ref objectInfoList);

                ModuleInfo[] moduleInfoArray = new ModuleInfo[objectInfoList.Count];
                for (int i = 0; i < objectInfoList.Count; i++)
                {
                    RobObjectInfo objectInfo = (RobObjectInfo)objectInfoList[i];
                    ModuleType moduleType;
                    // Maps each browser object type to a module type: plain module to Program,
                    // SYSMOD to System, DYNMOD to Dynamic, DYN_SYSMOD to DynamicSystem.
                    switch ((ActiveDataProviderObjectType)objectInfo.Type)
                    {
                        case ActiveDataProviderObjectType.CAC_MODULE:
                            moduleType = ModuleType.Program;
                            break;

                        case ActiveDataProviderObjectType.CAC_MODULE_SYSMOD:
                            moduleType = ModuleType.System;
                            break;

                        case ActiveDataProviderObjectType.CAC_MODULE_DYNMOD:
                            moduleType = ModuleType.Dynamic;
                            break;

                        case ActiveDataProviderObjectType.CAC_MODULE_DYN_SYSMOD:
                            moduleType = ModuleType.DynamicSystem;
                            break;

                        default: // Unknown ModuleType 
                            throw new GeneralException(string.Format(
                                "Unkown Module type: {0},{1}", objectInfo.Url, objectInfo.Type),
                                "GetModules", this.GetType().ToString(), null);
                    }
                    // Info is read once per module, so each ModuleInfo gets its own TaskInfo built
                    // from the stored one.
                    moduleInfoArray[i] = new ModuleInfo(objectInfo.Name, Info, moduleType);
                }
                return moduleInfoArray;
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "GetModules", ex);
            }
            catch (Exception ex)
            { // system
                ExceptionHelp.GenerateException(this, "GetModules", ex);
            }
            return new ModuleInfo[0];
        }

        void IDisposable.Dispose()
        {
            // Explicit interface implementation that forwards to the base class's parameterless
            // Dispose; this class's own cleanup is in the Dispose(bool) override above.
            base.Dispose();
        }
    }
}
