using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Text.RegularExpressions;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Internal;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// Public class of Rapid .
    /// The Rapid class has methods to control execution of a robot program, set execution mode, get program information etc.
    /// It is also an entry to search symbols, manipulate positions  and it generates events due to changes in execution state etc.
    /// For detailed information about all events, please see the event list. 
    /// </summary>
    public class Rapid : DclBase, IDisposable
    {
        private static DataSubscription _holdToRunSubscription = null;
        private static DataSubscription _execSubscription = null;
        private static DataSubscription _taskPanelSubscription = null;
        private static DataSubscription _executionCycleSubscription = null;
        private static DataSubscription _exeStatusSubscription = null;
        private static DataSubscription _exeStateSubscription = null;
    
        private static StaticDelegate<ExecutionChangeHandler> _execHandler = null;
        private static StaticDelegate<HoldToRunChangeHandler> _holdToRunHandler = null;
        private static StaticDelegate<TaskPanelEventHandler> _taskPanelHandler = null;
        private static StaticDelegate<ExecutionCycleEventHandler> _executionCycleHandler = null;
        private static StaticDelegate<ExecutionStatusChangeHandler> _exeStatusHandler = null;
        private static StaticDelegate<RapidExecutionStateChangeHandler> _exeStateHandler = null;
    
        private static int _noOfInstances = 0;
        private static object _lockRefCountObj = new object();
        private static object _lockExec = new object();
        private static object _lockHoldToRunHandler = new object();
        private static object _lockTaskPanelHandler = new object();
        private static EventServer _eventServer = null;
        private                int _rapidClient = -1;
        private             ObjectBrowser _objectBrowser = null;
        private                    string RapidDomainUrl = null;
        private static    int _subRapidClient = -1;
        private static PositionNamingRule _posNameRule = PositionNamingRule.UnKnown;
        private static Hashtable _dataTypeInfos = null;  
        private static TaskInfo[] _taskInfos = null; 
        private static Hashtable _taskReferences = null;  
        /// <summary>        
        /// The Rapid class is the <strong>main entrance class</strong> to Rapid services.
        /// All services offered are public non-static methods of the Rapid class.
        /// </summary>
        public Rapid()
        {
            try
            {
                lock (_lockRefCountObj)
                {
                    _noOfInstances++;
                    RapidDomainUrl = Url + "/RAPID";
                    // Each instance holds its own client for commands. Execution events share a
                    // separate static client opened by the event adders.
                    AdaptRapid.Connect(RapidDomainUrl, out _rapidClient, ClientID);
                    // A null event server marks the first instance since the last full teardown.
                    // Only then are the shared event server, the default execution mode and the
                    // cached cycle set up.
                    if (null == _eventServer) //first instance of Rapid
                    {
                        _eventServer = EventServer.CreateEventServer();
                        // This assigns a process-wide default, so every new first instance resets
                        // the mode to StepIn.
                        Rapid.ExecutionMode = DRAVEVIO.Robotics.Dcl.Rapid.ExecutionMode.StepIn;
                        int cycle = 0;
                        AdaptRapid.GetCycle(_rapidClient, out cycle);
                        // This seeds the shared cycle cache. The getter and the cycle event keep
                        // it current afterwards.
                        _exeCycles = (ExecutionCycle)cycle;
                    }
                }                           
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "Rapid", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Rapid", e);
            }
        }
       protected override void Dispose(bool disposing)
       { 
           try
           {
               if(!IsDisposed)
               {
                   try
                   {
                       lock (_lockRefCountObj)
                       {
                           _noOfInstances--;                           
                           // Only the last live instance tears down the shared static state:
                           // handlers, subscriptions, the event server and the cached tasks.
                           // Earlier instances release only their own client and browser.
                           if(0 >= _noOfInstances) // last instance of Rapid
                           {
                               // Clamps the count at zero so that unbalanced disposes cannot drive
                               // it negative and delay teardown for a later instance.
                               _noOfInstances = 0;
                               //let servers clean up DataSubscription automatically
                               lock(_lockExec)
                               {
                                   // Handlers are nulled before UnsubscribeExecEvents is called.
                                   // That method disconnects the shared subscription client only
                                   // when all four handlers are null.
                                   _executionCycleHandler = null;
                                   _execHandler = null;
                                   _exeStatusHandler = null;
                                   _exeStateHandler = null;
                                   if( _executionCycleSubscription != null)
                                   {
                                       UnsubscribeExecEvents(_executionCycleSubscription);
                                   }
                                   _executionCycleSubscription = null;
                                   if( _execSubscription != null)
                                   {
                                       UnsubscribeExecEvents(_execSubscription);
                                   }
                                   _execSubscription = null;
                                   if( _exeStatusSubscription != null)
                                   {
                                       UnsubscribeExecEvents(_exeStatusSubscription);
                                   }
                                   _exeStatusSubscription = null;
                                   if( _exeStateSubscription != null)
                                   {
                                       UnsubscribeExecEvents(_exeStateSubscription);
                                   }
                                   _exeStateSubscription = null;
                               }                           
                               lock(_lockHoldToRunHandler)
                               {
                                    if(_eventServer != null && _holdToRunSubscription != null)
                                    {
                                        _eventServer.Unsubscribe(_holdToRunSubscription);
                                    }
                                    _holdToRunSubscription = null;
                                    _holdToRunHandler = null;
                               }
                               lock(_lockTaskPanelHandler)
                               {
                                    if(_eventServer != null && _taskPanelSubscription != null)
                                    {
                                        _eventServer.Unsubscribe(_taskPanelSubscription);
                                    }
                                    _taskPanelSubscription = null;
                                    _taskPanelHandler = null;
                               }           
                               
                               if(_eventServer != null)
                               {
                                   _eventServer.Dispose();
                               }
                               _eventServer = null;
                               if (_taskReferences != null)
                               {
                                   lock (_taskReferences.SyncRoot)
                                   {
                                       foreach (Task task in _taskReferences.Values)
                                       {
                                           task.Dispose();
                                       } 
                                       _taskReferences.Clear();
                                       _taskReferences = null;
                                   }
                               }
                               if (_taskInfos != null)
                               {
                                   _taskInfos = null;
                               }
                           }                           
                       }  //lock (_lockRefCountObj)
                       if (disposing)
                       {
                           if(null != _objectBrowser)
                           {
                               _objectBrowser.Dispose();
                           }
                           _objectBrowser = null;
                       }
                       if(_rapidClient != -1 && _rapidClient != -2)
                       {
                           AdaptRapid.Disconnect(_rapidClient);
                       }
                       // -2 marks this instance's client as already disconnected, so a second
                       // Dispose does not disconnect it again. -1 means the connect never produced
                       // a client.
                       _rapidClient = -2;
                   }
                   finally
                   {
                       // Call base class implementation.
                       base.Dispose(disposing);    
                   }   
               }        
           }
           catch (GeneralException e)
           {
               ExceptionHelp.ReThrowException(this, "Dispose", e);
           }
           catch (Exception e)
           {
               ExceptionHelp.GenerateException(this, "Dispose", e);
           }
       }

        /// <summary>
        /// Gets the object browser.
        /// </summary>
        /// <value>
        /// The object browser.
        /// </value>
        private ObjectBrowser ObjectBrowser
        {
            get
            {
                try
                {
                    // The browser is created on first use and only while the instance is not
                    // disposed. Access after dispose throws.
                    if (false == IsDisposed)
                    {
                       if (null == _objectBrowser)
                       {
                           _objectBrowser = new ObjectBrowser();
                       }
                    }
                    else
                    {
                        ExceptionHelp.GenerateException(this, "get ObjectBrowser", "Object disposed");
                    }
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "get ObjectBrowser", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get ObjectBrowser", e);
                }
                return _objectBrowser;
            }
        }      

        #region TaskPanel

        /// <summary>
        /// Represents the method that will handle the Task panel changed event of a <see cref="Task"/>.
        /// Two standard arguments will be sent to all event handlers:
        /// The first argument is the event sender,
        /// the second argument is always an actual <see cref="TaskPanelEventArgs"/>.
        /// </summary> 
        public delegate void TaskPanelEventHandler(object sender, TaskPanelEventArgs args);

        /// <summary>
        /// Event which occurs when selection or motion state is changed on a task.
        /// </summary>
        /// <values>Event has no value</values>
        /// <remarks>The underlying server for this event is event server</remarks>
        public event TaskPanelEventHandler TaskPanelChanged
        {
            add
            {
                try
                {
                    lock (_lockTaskPanelHandler)
                    {
                        // With no event server (after the last instance is disposed) the handler
                        // is dropped without an error.
                        if (null != _eventServer)
                        {
                            // The first subscriber creates the single shared server subscription.
                            // Later subscribers, from any Rapid instance, only join the static
                            // handler list.
                            if (_taskPanelHandler == null)
                            {
                                _taskPanelSubscription = new DataSubscription(RapidDomainUrl, "TaskPanelSub", string.Empty, true, OnTaskPanelChanged, int.MaxValue, EventFilter.CHANGE);
                                _eventServer.Subscribe(ref _taskPanelSubscription);
                                _taskPanelHandler = new StaticDelegate<TaskPanelEventHandler>();
                            }
                            _taskPanelHandler.Add(this, value);
                        }
                    }                                
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "add TaskPanelChanged", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "add TaskPanelChanged", e);
                }
            }
            remove
            {
                try
                {
                    lock (_lockTaskPanelHandler)
                    {
                        if (_taskPanelHandler != null)
                        {
                            _taskPanelHandler.Remove(this, value);
                            if (_taskPanelHandler.Size == 0)
                            {
                                _taskPanelHandler = null;
                            }
                        }
                        // The subscription is released as soon as no handlers remain, so the
                        // server stops sending events nobody receives.
                        if (_taskPanelHandler == null)
                        {
                            if (null != _eventServer && null != _taskPanelSubscription)
                            {
                                _eventServer.Unsubscribe(_taskPanelSubscription);
                            }
                            _taskPanelSubscription = null;
                        }
                    }        
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "remove TaskPanelChanged", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "remove TaskPanelChanged", e);
                }
            }
        }       

        private static void OnTaskPanelChanged(EventServerMsg eventMsg)
        {
            try
            {
                // A stray event that arrives after the last handler was removed also cleans up the
                // subscription here.
                lock (_lockTaskPanelHandler)
                {
                     if (null == _taskPanelHandler || 0 == _taskPanelHandler.Size)
                     {
                         if (null != _eventServer && null != _taskPanelSubscription)
                         {
                             _eventServer.Unsubscribe(_taskPanelSubscription);
                         }
                         _taskPanelSubscription = null;
                         _taskPanelHandler = null;
                     }
                }
                if (_taskPanelHandler == null)
                {
                    return;
                }
                Delegate[] list = null;
                // The invocation list is copied under the lock and the handlers are called outside
                // it. A handler can then add or remove subscribers without deadlocking, and one
                // failing handler does not stop the rest.
                lock (_lockTaskPanelHandler)
                {
                    if (_taskPanelHandler != null)
                    {
                        list = _taskPanelHandler.GetInvocationList();
                    }
                }
                if (null != list)
                {
                    foreach (Delegate f in list)
                    {
                        TaskPanelEventHandler h = (TaskPanelEventHandler)f;
                        try
                        {
                            // The sender is always null, because the handler list is static and
                            // shared by all instances.
                            h(null, new TaskPanelEventArgs());
                        }
                        catch (Exception ex)
                        {
                            ExceptionHelp.HandleException("Dcl.Rapid/Rapid.cs", "OnTaskPanelChanged", ex);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException("Dcl.Rapid/Rapid.cs", "OnTaskPanelChanged", e);
            }
        }
        
        ///<summary>
        ///This Class defines a Rapid Task Panel Event.
        ///Contains properties pertaining to the task panel event occured.   
        ///</summary> 
        public class TaskPanelEventArgs : DclEventArgs
        {
            ///<summary>
            ///The constructor of  TaskPanelEventArgs .
            /// </summary>                               
            public TaskPanelEventArgs()
            {
            }
        }

        /// <summary>
        /// Defines an item of the task panel.
        /// </summary>
        public class TaskPanelItem
        {
            /// <summary>
            /// The name of the task.
            /// </summary>
            public string Name;
            /// <summary>
            /// The selection state of the task.
            /// </summary>
            public TaskSelectionState State;
            /// <summary>
            /// Whether the task is a motion task.
            /// </summary>
            public bool Motion;
            /// <summary>
            /// The constructor of TaskPanelItem.
            /// </summary>
            public TaskPanelItem()
            {
            }
        }

        #endregion //TaskPanel

        #region ExecutionCycle

        /// <summary>
        /// Represents the method that will handle the execution cycle changed event of a <see cref="Rapid"/>.
        /// Two standard arguments will be sent to all event handlers:
        /// The first argument is the event sender,
        /// the second argument is always an actual <see cref="ExecutionArgs"/>.
        /// </summary> 
        /// <remarks>Threads, Events and Exceptions: Thread, due to server containing the first event server</remarks>
        public delegate void ExecutionCycleEventHandler(object sender, ExecutionCycleEventArgs args);
        ///<summary>
        ///Defines execution mode cycle changed event.
        ///Occurs when execution cycle changed. 
        ///</summary>
        public event ExecutionCycleEventHandler ExecutionCycleChanged
        {
            add
            {
                try
                {
                    lock (_lockExec)
                    {
                        if (null != _eventServer)
                        {
                            if (_executionCycleHandler == null)
                            {
                                if (_subRapidClient < 0)
                                {
                                    RapidDomainUrl = Url + "/RAPID";
                                    AdaptRapid.Connect(RapidDomainUrl, out _subRapidClient, ClientID);
                                }
                                // The cycle is read from the controller before the subscription
                                // exists. While the subscription is live, the getter returns the
                                // cache without asking the controller.
                                _exeCycles = ExecutionCycle;  // get it from the EC
                                // This subscription, unlike the others, uses a 500 value, the
                                // CHANGING filter and low priority. Its messages are unpacked
                                // through the shared subscription client.
                                _executionCycleSubscription = new DataSubscription(RapidDomainUrl, "Cycle", string.Empty, true, OnExecutionCycleChanged, 500, EventFilter.CHANGING, EventPriority.Low);
                                _eventServer.Subscribe(ref _executionCycleSubscription);
                                _executionCycleHandler = new StaticDelegate<ExecutionCycleEventHandler>();
                            }
                            _executionCycleHandler.Add(this, value);
                        }
                    }
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "add ExecutionCycleChanged", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "add ExecutionCycleChanged", e);
                }
            }
            remove
            {
                try
                {
                    lock (_lockExec)
                    {
                        if (_executionCycleHandler != null)
                        {
                            _executionCycleHandler.Remove(this, value);
                            if (_executionCycleHandler.Size == 0)
                            {
                                _executionCycleHandler = null;
                            }
                        }
                        if (_executionCycleHandler == null)
                        {
                            if(null != _eventServer && _executionCycleSubscription != null)
                            {
                                UnsubscribeExecEvents(_executionCycleSubscription);
                            }
                            _executionCycleSubscription = null;
                        }
                    }
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "remove ExecutionCycleChanged", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "remove ExecutionCycleChanged", e);
                }
            }
        }               

        private static void OnExecutionCycleChanged(EventServerMsg eventMsg)
        {
            try
            {
                lock (_lockExec)
                {
                    if (_executionCycleHandler == null || 0 == _executionCycleHandler.Size)
                    {
                        _executionCycleHandler = null;
                        if(_eventServer != null && _executionCycleSubscription != null)
                        {
                            UnsubscribeExecEvents(_executionCycleSubscription);
                        }
                        _executionCycleSubscription = null;
                    }
                }
                // -2 is outside the enum values and serves as a placeholder until the message is
                // unpacked.
                ExecutionCycle cycle = (ExecutionCycle)(-2);
                // Unpacking needs the shared subscription client, opened by the adder.
                if (eventMsg.Data != string.Empty && _subRapidClient > 0)
                {
                    AdaptRapid.UnpackExecutionCycleEvent(_subRapidClient, eventMsg.Data, out cycle);
                    // The cache is updated even when no handler remains, so later getter calls
                    // still see the latest cycle.
                    _exeCycles = cycle;  // update cache                   
                   
                    ExecutionCycleEventArgs args = 
                        new ExecutionCycleEventArgs(cycle, 
                                                eventMsg.Time);
                    if (_executionCycleHandler == null)
                    {
                        return;
                    }
                    Delegate[] list = null;
                    lock (_lockExec)
                    {
                        if (_executionCycleHandler != null)
                        {
                            list = _executionCycleHandler.GetInvocationList();
                        }
                    }
                    if (null != list)
                    {
                        foreach (Delegate f in list)
                        {
                            ExecutionCycleEventHandler h = (ExecutionCycleEventHandler)f;
                            try
                            {
                                h(null, args);
                            }
                            catch (Exception e)
                            {
                                ExceptionHelp.HandleException("Dcl.Rapid/Rapid.cs", "OnExecutionCycleChanged", e);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException("Dcl.Rapid/Rapid.cs", "OnExecutionCycleChanged", e);
            }
        }
        
        ///<summary>
        ///This Class defines the event args for Rapid execution cycle changed event.
        ///Contains properties pertaining to the event occured.      
        ///</summary> 
        public class ExecutionCycleEventArgs : DclEventArgs
        {
            /// <summary>
            /// The changed execution cycle.
            /// </summary>
            public ExecutionCycle Cycle;

            /// <summary>
            /// The constructor of  ExecutionCycleEventArgs.
            /// </summary>
            /// <param name="cycle">The changed execution cycle</param>
            /// <param name="time">The time the event occured.</param>
            public ExecutionCycleEventArgs(ExecutionCycle cycle, DateTime time)
                : base(time)
            {
                Cycle = cycle;
            }
        }

        #endregion //ExecutionCycle

        #region ExecutionStateChange
        ///<summary>
        ///Defines Rapid execution state change event with more detailed info than ExecutionChange. 
        ///Includes number of executing tasks and all task states.
        ///Occurs when Rapid execution state changed. 
        ///</summary>
        public event RapidExecutionStateChangeHandler ExecutionStateChange
        {
            add
            {
                try
                {
                    lock (_lockExec)
                    {
                        if(null != _eventServer)
                        {
                            if (_exeStateHandler == null)  
                            {
                                // The shared subscription client is opened once, by whichever
                                // execution event is subscribed first, and is reused by all
                                // execution event handlers.
                                if (_subRapidClient < 0)
                                {
                                    RapidDomainUrl = Url + "/RAPID";
                                    AdaptRapid.Connect(RapidDomainUrl, out _subRapidClient, ClientID);
                                }
                                // 0 and CHANGE are passed to the server unchanged. The payload
                                // format is the "name,state;" list parsed in
                                // OnExecutionStateChange.
                                _exeStateSubscription = new DataSubscription(RapidDomainUrl, "ExecStateChange2", string.Empty, true, OnExecutionStateChange, 0, EventFilter.CHANGE);
                                _eventServer.Subscribe(ref _exeStateSubscription);
                                _exeStateHandler = new StaticDelegate<RapidExecutionStateChangeHandler>();
                            }
                            _exeStateHandler.Add(this, value);
                        }
                    }
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "add ExecutionStateChange", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "add ExecutionStateChange", e);
                }
            }
            remove
            {
                try
                {
                    lock (_lockExec)
                    {
                        if (_exeStateHandler != null)
                        {
                            _exeStateHandler.Remove(this, value);
                            if (_exeStateHandler.Size == 0)
                            {
                                _exeStateHandler = null;
                            }
                        }                
                        if (_exeStateHandler == null)
                        {
                            if(null != _exeStateSubscription)
                            {
                                UnsubscribeExecEvents(_exeStateSubscription);
                            }
                            _exeStateSubscription = null;
                        }
                    }
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "remove ExecutionStatusChange", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "remove ExecutionStatusChange", e);
                }
            }
        }

        private static void OnExecutionStateChange(EventServerMsg eventMsg)
        {
            try
            {
                lock (_lockExec)
                {
                    if (_exeStateHandler == null || 0 == _exeStateHandler.Size)
                    {
                        _exeStateHandler = null;
                        if(null != _exeStateSubscription)
                        {
                            UnsubscribeExecEvents(_exeStateSubscription);
                        }
                        _exeStateSubscription = null;
                    }
                }
                // A message is dropped when no handler remains or the shared client has already
                // been disconnected.
                if (_exeStateHandler == null || _subRapidClient < 0)
                {
                    return;
                }             
                // Each entry is expected as "name,state", separated by ';'. A trailing ';' leaves
                // an empty last element, so it is left out of the count. Example:
                // "T_ROB1,2;T_ROB2,4;" gives two tasks, one of them started, and
                // NumberOfExecutingTasks is 1.
                if (eventMsg.Data != string.Empty)                                
                {
                    string[] entries = eventMsg.Data.Split(new char[] {';'}) ;
                    int iCommaPos = 0;
                    int numberOfExecutingTasks = 0;
                    int iLength = 0;
                    if (eventMsg.Data.EndsWith(";"))
                    {
                        iLength = entries.Length - 1;
                    }
                    else
                    {
                        iLength = entries.Length;
                    }
                    
                    TaskExecutionState[] taskArray = new TaskExecutionState[iLength];
                    for (int i = 0; i < iLength; i++)
                    {
                        TaskExecutionState taskState = new TaskExecutionState();
                        taskState.State = ExecutionState.Stopped;
                        string stTaskName = string.Empty;
                        // Entries shorter than three characters, or with no comma after the first
                        // character, keep an empty name and the Stopped state. Only the single
                        // character after the comma is read as the state code.
                        if (entries[i].Length >= 3)
                        {
                            iCommaPos = entries[i].IndexOf(',');
                            if (iCommaPos > 0 )
                            {
                                switch (entries[i][iCommaPos+1])
                                {
                                    case '0':
                                        taskState.State = ExecutionState.UnInitiated;
                                        break;
                                    case '1':
                                        taskState.State = ExecutionState.Ready;
                                        break;
                                    case '2':
                                        taskState.State = ExecutionState.Started;
                                        // Only code '2' counts toward NumberOfExecutingTasks.
                                        // Unknown codes are traced and reported as Stopped.
                                        numberOfExecutingTasks++;
                                        break;
                                    case '4':
                                        taskState.State = ExecutionState.Stopped;
                                        break;
                                    default:
                                        taskState.State = ExecutionState.Stopped;
                                        NetTrace.Write("[Dcl.Rapid] Invalid execution state: '{0}'\n",entries[i][iCommaPos+1]);
                                        break;
                                }
                                // The name is everything before the first comma, so a name cannot
                                // itself contain a comma.
                                stTaskName = entries[i].Substring(0,iCommaPos);
                            }
                        }
                        taskState.Name = stTaskName;
                        taskArray[i] = taskState;
                    }
                    ExecutionStateArgs args =
                        new ExecutionStateArgs(taskArray, numberOfExecutingTasks,
                                                eventMsg.Time);
                                           
                    Delegate[] list = null;
                    lock (_lockExec)
                    {
                        if (_exeStateHandler != null)
                        {
                            list = _exeStateHandler.GetInvocationList();
                        }
                    }
                    if (list != null)
                    {
                        foreach (Delegate f in list)
                        {
                            RapidExecutionStateChangeHandler h = (RapidExecutionStateChangeHandler)f;
                            try
                            {
                                h(null, args);
                            }
                            catch (Exception e)
                            {
                                ExceptionHelp.HandleException("Dcl.Rapid/Rapid.cs", "OnExecutionStateChange", e);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException("Dcl.Rapid/Rapid.cs", "OnExecutionStateChange", e);
            }
        }
        /// <summary>
        /// Represents the method that will handle the execution change event of a <see cref="Rapid"/>.
        /// Two standard arguments will be sent to all event handlers:
        /// The first argument is the event sender,
        /// the second argument is always an actual 
        /// <see cref="TaskExecutionState"/>.
        /// </summary>
        public delegate void RapidExecutionStateChangeHandler(object sender, ExecutionStateArgs args);

        /// <summary>
        /// Defines Rapid state info.
        /// </summary>
        public class TaskExecutionState
        {
            /// <summary>
            /// The url name of the RAPID task
            /// </summary>
            public string Name;
            /// <summary>
            /// The execution state of the RAPID task 
            /// </summary>
            public ExecutionState State;
            /// <summary>
            /// The constructor of TaskExecutionState
            /// </summary>
            public TaskExecutionState()
            {
                Name = string.Empty;
                State = ExecutionState.Stopped;
            }
        }
        /// <summary>
        /// The execution state of Rapid
        /// </summary>
        public class ExecutionStateArgs : DclEventArgs
        {
            /// <summary>
            /// The state of all Rapid tasks.
            /// </summary>
            public TaskExecutionState[] Task;
            /// <summary>
            /// The number of Rapid tasks in started state. 
            /// </summary>
            public int NumberOfExecutingTasks; 
            /// <summary>
            /// The constructor of ExecutionStateArgs.
            /// </summary>
            /// <param name="task">An array of all Rapid tasks.</param>          
            /// <param name="count">The number of Rapid tasks in started state.</param>
            /// <param name="time">The time the event occured.</param>
            public ExecutionStateArgs(TaskExecutionState[] task, int count, DateTime time)
                : base(time)
            {
                Task = task;
                NumberOfExecutingTasks = count;
            }
        }
        #endregion //ExecutionStateChange

        #region ExecutionStatus
        /// <summary>
        /// Represents the method that will handle the execution status change event of a <see cref="Rapid"/>.
        /// Two standard arguments will be sent to all event handlers:
        /// The first argument is the event sender,
        /// the second argument is always an actual 
        /// <see cref="ExecutionStatusArgs"/>.
        /// </summary>
        public delegate void ExecutionStatusChangeHandler(object sender, ExecutionStatusArgs args);
        ///<summary>
        ///Defines Rapid execution status change event. 
        ///Includes any change in execution activity, i.e. from stop to start.
        ///Occurs when Rapid execution status changed. 
        ///</summary>
        public event ExecutionStatusChangeHandler ExecutionStatusChange
        {
            add
            {
                try
                {
                    lock (_lockExec)
                    {
                        if(null != _eventServer)
                        {
                            if (_exeStatusHandler == null)  
                            {
                                if (_subRapidClient < 0)
                                {
                                    RapidDomainUrl = Url + "/RAPID";
                                    AdaptRapid.Connect(RapidDomainUrl, out _subRapidClient, ClientID);
                                }
                                _exeStatusSubscription = new DataSubscription(RapidDomainUrl, "CycleOnSub", string.Empty, true, OnExecutionStatusChange, int.MaxValue, EventFilter.CHANGE);
                                _eventServer.Subscribe( ref _exeStatusSubscription);
                                _exeStatusHandler = new StaticDelegate<ExecutionStatusChangeHandler>();
                            }
                            _exeStatusHandler.Add(this, value);
                        }
                    }
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "add ExecutionStatusChange", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "add ExecutionStatusChange", e);
                }
            }
            remove
            {
                try
                {
                    lock (_lockExec)
                    {
                        if (_exeStatusHandler != null)
                        {
                            _exeStatusHandler.Remove(this, value);
                            if (_exeStatusHandler.Size == 0)
                            {
                                _exeStatusHandler = null;
                            }
                        }                                
                        if (_exeStatusHandler == null)
                        {
                            if(null != _exeStatusSubscription)
                            {
                                UnsubscribeExecEvents(_exeStatusSubscription);
                            }
                            _exeStatusSubscription = null;
                        }
                    }
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "remove ExecutionStatusChange", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "remove ExecutionStatusChange", e);
                }
            }
        }

        private static void OnExecutionStatusChange(EventServerMsg eventMsg)
        {
            try
            {
                lock (_lockExec)
                {
                     if (_exeStatusHandler == null || 0 == _exeStatusHandler.Size)
                     {                        
                         _exeStatusHandler = null;
                         if(_exeStatusSubscription != null)
                         {
                             UnsubscribeExecEvents(_exeStatusSubscription);
                         }
                         _exeStatusSubscription = null;
                     }
                }
                if (_exeStatusHandler == null || _subRapidClient < 0)
                {
                    return;
                }

                ExecutionStatus status = ExecutionStatus.Stopped;
                if (eventMsg.Data != string.Empty)
                {
                    // An empty payload raises no event. Status defaults to Stopped only until it
                    // is unpacked.
                    AdaptRapid.UnpackExecutionStatusEvent(_subRapidClient, eventMsg.Data, out status);
                   
                    ExecutionStatusArgs args =
                        new ExecutionStatusArgs(status, 
                                                eventMsg.Time);
                    Delegate[] list = null;
                    lock (_lockExec)
                    {
                        if (_exeStatusHandler != null)
                        {
                            list = _exeStatusHandler.GetInvocationList();
                        }
                    }
                    if (list != null)
                    {
                        foreach (Delegate f in list)
                        {
                            ExecutionStatusChangeHandler h = (ExecutionStatusChangeHandler)f;
                            try
                            {
                                h(null, args);
                            }
                            catch (Exception e)
                            {
                                ExceptionHelp.HandleException("Dcl.Rapid/Rapid.cs", "OnExecutionStatusChange", e);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException("Dcl.Rapid/Rapid.cs", "OnExecutionStatusChange", e);
            }
        }

        ///<summary>
        ///This Class defines the event args for Rapid execution status changed event.
        ///Contains properties pertaining to the event occured.      
        ///</summary> 
        public class ExecutionStatusArgs : DclEventArgs
        {
            /// <summary>
            /// The changed execution status.
            /// </summary>
            public ExecutionStatus Status;

            /// <summary>
            /// The constructor of  ExecutionStatusArgs.
            /// </summary>
            /// <param name="status">The changed execution status</param>
            /// <param name="time">The time the event occured.</param>
            public ExecutionStatusArgs(ExecutionStatus status, DateTime time)
                : base(time)
            {
                Status = status;
            }
        }
        #endregion //ExecutionStatus

        #region ExecutionChange
        /// <summary>
        /// Represents the method that will handle the execution change event of a <see cref="Rapid"/>.
        /// Two standard arguments will be sent to all event handlers:
        /// The first argument is the event sender,
        /// the second argument is always an actual 
        /// <see cref="ExecutionArgs"/>.
        /// </summary>
        public delegate void ExecutionChangeHandler(object sender, ExecutionArgs args);

        ///<summary>
        ///Defines Rapid execution change event. 
        ///This will be most useful if there are multiple RAPID tasks.
        ///Occurs when Rapid execution changed. 
        ///</summary>
        public event ExecutionChangeHandler ExecutionChange
        {
            add
            {
                try
                {
                    lock (_lockExec)
                    {
                        if(null != _eventServer)
                        {
                            if (_execHandler == null)  
                            {
                                if (_subRapidClient < 0)
                                {
                                    RapidDomainUrl = Url + "/RAPID";
                                    AdaptRapid.Connect(RapidDomainUrl, out _subRapidClient, ClientID);
                                }
                                _execSubscription = new DataSubscription(RapidDomainUrl, "ExecStateSub", string.Empty, true, OnExecutionChange, int.MaxValue, EventFilter.CHANGE);
                                _eventServer.Subscribe(ref _execSubscription);
                                _execHandler = new StaticDelegate<ExecutionChangeHandler>();
                            }
                            _execHandler.Add(this, value);
                        }
                    }
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "add ExecutionChange", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "add ExecutionChange", e);
                }
            }
            remove
            {
                try
                {
                    lock (_lockExec)
                    {
                        if (_execHandler != null)
                        {
                            _execHandler.Remove(this, value);
                            if (_execHandler.Size == 0)
                            {
                                _execHandler = null;
                            }
                        }                                
                        if (_execHandler == null)
                        {
                            if(null != _execSubscription)
                            {
                                UnsubscribeExecEvents(_execSubscription);
                            }
                            _execSubscription = null;
                        }
                    }
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "remove ExecutionChange", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "remove ExecutionChange", e);
                }
            }
        }

        private static void OnExecutionChange(EventServerMsg eventMsg)
        {
            try
            {
                lock (_lockExec)
                {
                    if (_execHandler == null || 0 == _execHandler.Size)
                    {
                        _execHandler = null;
                        if(_execSubscription != null)
                        {
                            UnsubscribeExecEvents(_execSubscription);
                        }
                        _execSubscription = null;
                    }
                }
                if (_execHandler == null || _subRapidClient < 0)
                {
                    return;
                }

                ExecutionEvent evt = ExecutionEvent.Unknown;
                ExecutionEventInfo evtInfo = ExecutionEventInfo.Undefined;
                // This test compares against "" while the others use string.Empty. For string
                // equality the two are the same.
                if (eventMsg.Data != "")
                {
                    string name = string.Empty;
                    // Task name, event and event info all come from one unpack call on the shared
                    // subscription client.
                    AdaptRapid.UnpackExecutionEvent(_subRapidClient, eventMsg.Data, out name, out evt, out evtInfo);
                    ExecutionArgs args = 
                        new ExecutionArgs(evt, evtInfo, name, 
                                                eventMsg.Time);

                    Delegate[] list = null;
                    lock (_lockExec)
                    {
                        if (_execHandler != null)
                        {
                            list = _execHandler.GetInvocationList();
                        }
                    }
                    if (list != null)
                    {
                        foreach (Delegate f in list)
                        {
                            ExecutionChangeHandler h = (ExecutionChangeHandler)f;
                            try
                            {
                                h(null, args);
                            }
                            catch (Exception e)
                            {
                                ExceptionHelp.HandleException("Dcl.Rapid/Rapid.cs", "OnExecutionChange", e);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException("Dcl.Rapid/Rapid.cs", "OnExecutionChange", e);
            }
        }

        /// <summary>
        /// Unsubscribes an execution event subscription and disconnects the
        /// subscription client when no execution handlers remain.
        /// </summary>
        /// <param name="subscription">The subscription to remove.</param>
        private static void UnsubscribeExecEvents(DataSubscription subscription)
        {
            try
            {
                if (null != subscription)
                {
                    if (null != _eventServer)
                    {
                        _eventServer.Unsubscribe(subscription);
                    }
                    // The shared subscription client is closed only when all four
                    // execution-related handler lists are null. Callers must null their own
                    // handler before calling this method, or the client stays connected.
                    if (_subRapidClient >= 0 && _execHandler == null && _exeStatusHandler == null && _exeStateHandler == null && _executionCycleHandler == null)
                    {
                        AdaptRapid.Disconnect(_subRapidClient);
                        // Resetting to -1 makes the next execution event add reconnect, since
                        // those adders test for a value below zero.
                        _subRapidClient = -1;
                    }
                }
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException("Dcl.Rapid/Rapid.cs", "Unsubscribe", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("Dcl.Rapid/Rapid.cs", "Unsubscribe", e);
            }
        }

        /// <summary>
        ///This Class defines the event args for Rapid execution change.
        ///Contains properties pertaining to the RAPID task causing the event.      
        /// </summary> 
        public class ExecutionArgs : DclEventArgs
        {
            private ExecutionEvent _evt;
            private ExecutionEventInfo _evtInfo;
            private string _name;

            /// <summary>
            /// The constructor of  ExecutionArgs.
            /// </summary>
            /// <param name="evt">The execution event of the changed RAPID task </param>
            /// <param name="evtInfo">Additional information about the changed RAPID task </param>
            /// <param name="name">The url name of the changed RAPID task</param>
            /// <param name="time">The time the event occured.</param>
            public ExecutionArgs(ExecutionEvent evt, ExecutionEventInfo evtInfo, string name, DateTime time) : base (time)
            {
                _evt = evt;
                _evtInfo = evtInfo;
                _name = name;
            }

            /// <summary>
            /// The execution event.
            /// </summary>
            public ExecutionEvent ExecutionEvent
            {
                get
                {
                    return _evt;
                }
            }

            /// <summary>
            /// The additional execution event info.
            /// </summary>
            public ExecutionEventInfo ExecutionEventInfo
            {
                get
                {
                    return _evtInfo;
                }
            }

            /// <summary>
            /// The name of the affected task.
            /// </summary>
            public string TaskName
            {
                get
                {
                    return _name;
                }
            }
        }
        #endregion //ExecutionChange

        #region HoldToRun
        /// <summary>
        /// Represents the method that will handle the hold to run change event of a <see cref="Rapid"/>.
        /// Two standard arguments will be sent to all event handlers:
        /// The first argument is the event sender,
        /// the second argument is always an actual 
        /// <see cref="HoldToRunArgs"/>.
        /// </summary>
        public delegate void HoldToRunChangeHandler(object sender, HoldToRunArgs args);

        /// <summary>
        /// Sends a hold to run command.
        /// </summary>
        /// <value>
        /// The hold to run command.
        /// </value>
        public HoldToRunCommand HoldToRun
        {
            set
            {
                try
                {
                    AdaptRapid.HoldToRunCommand(_rapidClient, value);
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "set_HoldToRun", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "set_HoldToRun", e);
                }
            }
        }

        /// <summary>
        /// Event which occurs when a change in hold to run activity occurs.
        /// </summary>
        /// <values>Event has no value</values>
        /// <remarks>The underlying server for this event is event server</remarks>
        public event HoldToRunChangeHandler HoldToRunChange
        {
            add
            {
                try
                {
                    lock (_lockHoldToRunHandler)
                    {
                        if (null != _eventServer)
                        {
                            if (_holdToRunHandler == null)
                            {
                                // Hold-to-run and task panel events use their own locks. They do
                                // not use the shared subscription client, so UnsubscribeExecEvents
                                // is never called for them.
                                _holdToRunSubscription = new DataSubscription(RapidDomainUrl, "HdTRSub", string.Empty, true, OnHoldToRunChange, int.MaxValue, EventFilter.CHANGE);
                                _eventServer.Subscribe(ref _holdToRunSubscription);
                                _holdToRunHandler = new StaticDelegate<HoldToRunChangeHandler>();
                            }
                            _holdToRunHandler.Add(this, value);
                        }
                    }                                
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "add HoldToRunChange", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "add HoldToRunChange", e);
                }
            }
            remove
            {
                try
                {
                    lock (_lockHoldToRunHandler)
                    {
                        if (_holdToRunHandler != null)
                        {
                            _holdToRunHandler.Remove(this, value);
                            if (_holdToRunHandler.Size == 0)
                            {
                                _holdToRunHandler = null;
                            }
                        }
                        if (_holdToRunHandler == null)
                        {
                            if (null != _eventServer && null != _holdToRunSubscription)
                            {
                                _eventServer.Unsubscribe(_holdToRunSubscription);
                            }
                            _holdToRunSubscription = null;
                        }
                    }        
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "remove HoldToRunChange", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "remove HoldToRunChange", e);
                }
            }
        }       

        /// <summary>
        /// Handles the OnHoldToRunChange event.
        /// </summary>
        /// <param name="eventMsg">The event message.</param>
        private static void OnHoldToRunChange(EventServerMsg eventMsg)
        {
            try
            {
                lock (_lockHoldToRunHandler)
                {
                     if (null == _holdToRunHandler || 0 == _holdToRunHandler.Size)
                     {
                         if (null != _holdToRunSubscription && null != _eventServer)
                         {
                             _eventServer.Unsubscribe(_holdToRunSubscription);
                         }
                         _holdToRunSubscription = null;
                         _holdToRunHandler = null;
                     }
                }
                if (_holdToRunHandler != null && eventMsg != null)
                {
					string data;
                    // Only payloads that begin with this prefix and contain WaitEntered or
                    // WaitLeft reach the handlers. WaitEntered is tested first, so a payload
                    // holding both counts as WaitEntered.
                    String eventPrefix = "-HdTREvent ";
					data = eventMsg.Data;
					if (null != data)
					{
		                if (data.StartsWith(eventPrefix))
		                {
				            HoldToRunEvent evt = HoldToRunEvent.Unknown;
		                    if (data.IndexOf("WaitEntered") >= 0) 
		                    {
				                evt = HoldToRunEvent.WaitEntered;
		                    }
		                    else if (data.IndexOf("WaitLeft") >= 0) 
		                    {
				                evt = HoldToRunEvent.WaitLeft;
		                    }
                            if (evt != HoldToRunEvent.Unknown)
                            {
                                HoldToRunArgs args = new HoldToRunArgs(evt, eventMsg.Time);
                                Delegate[] list = null;
                                lock (_lockHoldToRunHandler)
                                {
                                    if (null != _holdToRunHandler)
                                    {
                                        list = _holdToRunHandler.GetInvocationList();
                                    }
                                }
                                if (null != list)
                                {
                                    foreach (Delegate f in list)
                                    {
                                        HoldToRunChangeHandler h = (HoldToRunChangeHandler)f;
                                        try
                                        {
                                            h(null, args);
                                        }
                                        catch (Exception ex)
                                        {
                                            ExceptionHelp.HandleException("Dcl.Rapid/Rapid.cs", "OnHoldToRunChange", ex);
                                        }
                                    }
                                }
                            }
		                }
					}
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException("Dcl.Rapid/Rapid.cs", "OnHoldToRunChange", e);
            }
        }

        /// <summary>
        ///This Class defines a Rapid Hold To Run Event.
        ///Contains properties pertaining to the hold to run event occured.   
        ///</summary> 
        public class HoldToRunArgs : DclEventArgs
        {
            private HoldToRunEvent _evt;

            /// <summary>
            /// The constructor of  HoldToRunArgs .
            /// </summary>
            /// <param name="evt">The hold to run event</param>
            /// <param name="time">The time the event occured.</param>
            public HoldToRunArgs(HoldToRunEvent evt, DateTime time)
                : base(time)
            {
                _evt = evt;
            }

            /// <summary>
            /// The RapidHoldToRun event.
            /// </summary>
        public HoldToRunEvent HoldToRunEvent
            {
                get
                {
                    return _evt;
                }
            }
        }
        #endregion //HoldToRun

        #region Symbol

        /// <summary>
        /// Returns information about a record component.
        /// </summary>
        /// <param name="Url">The url of the record component.</param>
        /// <returns>Properties of the record component</returns>
        public SymbolData GetSymbolProperties(string Url)
        {
            SymbolData symbolInfoData = null;
            try
            {
                AdaptRapid.GetSymbolProperties(_rapidClient, Url, out symbolInfoData);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetSymbolProperties", e, "URL: ", Url);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetSymbolProperties", e, "URL: ", Url);
            }
            return symbolInfoData;
        }
        #endregion //Symbol
       
        #region symbols

        /// <summary>
        /// GetRobSymbolDynamic
        /// </summary> 
        /// <param name="Url">The url of the symbol</param>
        /// <returns></returns>
        public RobSymbolDynamic GetRobSymbolDynamic(string Url)
        {
            RobSymbolDynamic robSymbolDynamic = null;
            try
            {
                AdaptRapid.GetRobSymbolDynamic(_rapidClient, Url, out robSymbolDynamic);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetRobSymbolDynamic", e, "URL: ", Url);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetRobSymbolDynamic", e, "URL: ", Url);
            }
            return robSymbolDynamic;
        }
        /// <summary>
        /// Checks existens of a symbol in the current task.
        /// </summary> 
        /// <param name="url">The url of the symbol</param>
        /// <returns>Whether or not the given url contains a valid symbol</returns>
        public bool RobSymbolExist(string url)
        {
            bool exist = false;
            try
            {
                // The lookup result is not used. Only whether the lookup throws matters.
                GetRobSymbolDynamic(url);
                exist = true;
            }
            catch (GeneralException ge)
            {
                // Only this one HResult is read as "no such symbol" and gives false. Any other
                // GeneralException is passed on.
                if (ge.HResult == unchecked((int)0xC0049000))
                {
                    exist = false;
                }
                else
                {
                    ExceptionHelp.ReThrowException(this, "RobSymbolExist", ge);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "RobSymbolExist", e);
            }
            return exist;
        }
        #endregion


        #region Execution


        private static ExecutionMode _exeMode;
        /// <summary>
        /// Gets the controller execution mode.
        /// <see cref="ExecutionMode"/>
        /// </summary>
        /// <value>
        /// The execmode
        /// </value>
        public static ExecutionMode ExecutionMode
        {
            get { return _exeMode;}
            set{_exeMode = value;} 
        }

        internal static ExecutionCycle _exeCycles; 

        /// <summary>
        /// Gets or sets the execution cycle.
        /// </summary>
        /// <see cref="ExecutionCycle"/>
        /// <value>
        /// The
        /// </value>
        /// <remarks>
        /// Setting a value will throw an exception if the execution mode
        /// is Auto and the controller mode is also auto
        /// </remarks>
        public ExecutionCycle ExecutionCycle
        {
            get
            {
                try
                {
                    // While the cycle event is subscribed, the event keeps the cache current, so
                    // no round trip to the controller is needed.
                    if (null == _executionCycleSubscription) //update only if not subscriped
                    {
                        int cycle = 0;
                        AdaptRapid.GetCycle(_rapidClient, out cycle);
                        _exeCycles = (ExecutionCycle)cycle;                                          
                    }
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "get ExecutionCycle", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get ExecutionCycle", e);
                }
                return _exeCycles;
            }
            set
            {
                try
                {
                    // A redundant set is skipped only while subscribed. Without a subscription the
                    // cache may be stale, so the value is always written.
                    if (null != _executionCycleSubscription && _exeCycles == value) // no update
                    {
                        return;
                    }   
                    // Only ONCE is gated. In auto mode with a restricted execution-mode
                    // permission, VerifyCycleModeAllowed throws and the cycle is not changed.
                    if (value == ExecutionCycle.ONCE)  // increased risk for MOC
                    {
                        VerifyCycleModeAllowed();
                    }               
                    AdaptRapid.SetCycle(_rapidClient, (int)value);
                    // The cache is updated only after the controller accepted the write.
                    _exeCycles = value; // update cache
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "set ExecutionCycle", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "set ExecutionCycle", e);
                }
            }
        }
        
        /// <summary>
        /// Gets the all task by TSP state.
        /// </summary>
        /// <value>
        /// All task by TSP state.
        /// </value>
        public ExecutionStatus Execution
        {
            get
            {
                try
                {
                        return AdaptRapid.GetExecutionStatus(_rapidClient);
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "get_Execution", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_Execution", e);
                }
                return ExecutionStatus.Stopped;
            }
        }

        /// <summary>
        /// Starts the specified execution.
        /// </summary>
        /// <param name="regainMode">Type of the regain mode</param>     
        /// <param name="check">Type of start check</param>        
        /// <param name="mode">Execution Mode</param>
        /// <param name="AllTasksByTSP"> AllTasksByTSP</param>
        /// <returns>info about how the start was performed</returns>
        public StartResult Start(RegainMode regainMode, StartCheck check, RobUseTSPState AllTasksByTSP,ExecutionMode mode)
        {
            try
            {
                // The cycle read here goes through the property, so it may query the controller.
                // It is checked again on every start, not only when it is set.
                if (ExecutionCycle == ExecutionCycle.ONCE)
                {
                    VerifyCycleModeAllowed();
                }
                // The cycle is read a second time for the start call. It may differ from the value
                // just checked if it changed in between.
                return AdaptRapid.Start(_rapidClient, regainMode, mode, (int)ExecutionCycle, check, AllTasksByTSP);
           }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "Start", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Start", e);
            }
            // Reached only if the exception helpers return instead of throwing.
            return StartResult.Error;
        }

       /// <summary>
        /// Stops this instance.
        /// </summary>
        /// <param name="stopMode">The mode to stop in.</param>
        public void Stop(StopMode stopMode)
        {
            try
            {
                AdaptRapid.Stop(_rapidClient, stopMode,RobUseTSPState.RobUseTSPState_NormalTasks);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "Stop", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Stop", e);
            }
        }

        /// <summary>
        /// Stops the specified stop mode.
        /// </summary>
        /// <param name="stopMode">The stop mode.</param>
        /// <param name="AllTasksByTSP">if set to <c>true</c> [all tasks by TSP].</param>
        public void Stop(StopMode stopMode, RobUseTSPState AllTasksByTSP)
        {
            try
            {
                AdaptRapid.Stop(_rapidClient, stopMode, AllTasksByTSP);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "Stop", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Stop", e);
            }
        }

        /// <summary>
        /// Resets the PCP.
        /// </summary>
        public void ResetPCP()
        {
            try
            {
                AdaptRapid.ResetPCP(_rapidClient);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "ResetPCP", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ResetPCP", e);
            }
        }

        #region TaskPanel
        /// <summary> 
        /// Sets the state.
        /// </summary>
        /// <param name="name">The task name.</param>
        /// <param name="state">The state to set.</param>
        public void SetTaskSelectionState(string name, TaskSelectionState state)
        {
            try
            {
                AdaptRapid.SetTaskSelectionState(_rapidClient,name, state);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "SetTaskSelectionState", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "SetTaskSelectionState", e);
            }
        }

        //Gets the task panel items.
        /// <summary>
        /// Returns a collection of task names
        /// </summary>
        /// <remarks>No exceptions are thrown when the task to user mapping allows the user to modify the task panel.</remarks>
        public TaskPanelItem[] GetTaskPanel()
        {
            TaskPanelItem[] taskPanelItems = null;
            bool userModificationAllowed = false;   
            try
            {
                taskPanelItems = GetTaskPanel(out userModificationAllowed);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetTaskPanel", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetTaskPanel", e);
            }
            return taskPanelItems;
        }

        /// <summary>        
        /// Gets the task panel items.
        /// </summary>
        /// <param name="bUserChangeAllowed">if set to <c>true</c> [allow change].</param>
        /// <returns></returns>
        public TaskPanelItem[] GetTaskPanel(out bool bUserChangeAllowed)
        {
            TaskPanelItem[] taskPanelItems = null;
            bUserChangeAllowed = false;
            try
            {
                AdaptRapid.GetTaskPanelItems(_rapidClient, out taskPanelItems, out bUserChangeAllowed);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetTaskPanel", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetTaskPanel", e);
            }
            return taskPanelItems;
        }
        #endregion //TaskPanel
        #endregion //Execution

        #region GetProgramMemory
        /// <summary>
        /// Gets the program memory available and in use.
        /// </summary>
        /// <param name="refTotal">the total amount of program memory from config.</param>
        /// <param name="refUsed">the amount of program memory in use.</param>
        public void GetProgramMemory(ref int refTotal, ref int refUsed)
        {
            uint total = 0;
            uint used = 0;
            try
            {
                AdaptRapid.GetProgramMemory(_rapidClient, ref total, ref used);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetProgramMemory", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetProgramMemory", e);
            }
            // Unsigned values above int.MaxValue become negative after this cast. If the call
            // failed, both outputs are 0.
            refTotal = (int)total;
            refUsed = (int)used;
        }
        #endregion //GetProgramMemory

        #region Symbol Search
      
        /// <summary>
        /// Searches symbols that match the given parameters.
        /// </summary>
        /// <param name="properties">Search properties.</param>
        /// <remarks>all parameters are optional. To narrow
        /// the search result the values must reflect this narrowing.
        ///  RAPID program symbol. The search method to be used.</remarks>   
        /// <param name="dataType">The symbol data type.</param>
        /// <remarks>symbol must be of this type to be returned.</remarks> 
        /// <param name="regExp">Regular expression.</param>
        /// <remarks>Search symbol name with this expression.</remarks>
        /// <param name="blockUrl">Url for the block/module to search for symbols.</param>
        /// <remarks>Can represent a module or a procedure/function</remarks>
        /// <returns>Symbol search result items.</returns>
        /// <seealso cref="SearchMethod"/>
        public SymbolInfo[] SearchSymbols(SearchPropertiesLimited properties, string dataType, string regExp, string blockUrl)
        {
            SymbolInfo[] symbolInfo = new SymbolInfo[0];
            try
            {
                AdaptRapid.SearchSymbols(_rapidClient, properties, dataType, regExp, AdjustBlockUrl(blockUrl), SymbolSearchBlockType.All, out symbolInfo);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbols", e, SearchSymAndGetPropParamString(dataType, regExp, blockUrl));
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "SearchSymbols", e, SearchSymAndGetPropParamString(dataType, regExp, blockUrl));
            }
            return symbolInfo;
        }
        
        /// <summary>
        /// Searches symbols that match the given parameters.
        /// </summary>
        /// <param name="properties">Search properties.</param>
        /// <remarks>all parameters are optional. To narrow
        /// the search result the values must reflect this narrowing.
        ///  RAPID program symbol. The search method to be used.</remarks>   
        /// <param name="dataType">The symbol data type.</param>
        /// <remarks>symbol must be of this type to be returned.</remarks> 
        /// <param name="regExp">Regular expression.</param>
        /// <remarks>Search symbol name with this expression.</remarks>
        /// <param name="blockUrl">Url for the block/module to search for symbols.</param>
        /// <remarks>can represent a module or a procedure/function</remarks>
        /// <returns>RobSymbolDynamic.</returns>
        /// <seealso cref="SearchMethod"/>
        public RobSymbolDynamic[] SearchSymbolsAndGetProperties(SearchPropertiesLimited properties, string dataType, string regExp, string blockUrl)
        {
            RobSymbolDynamic[] robSymbolDynamic = new RobSymbolDynamic[0];
            try
            {
                AdaptRapid.SearchSymbols(_rapidClient, properties, dataType, regExp, AdjustBlockUrl(blockUrl), out robSymbolDynamic);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbolsAndGetProperties", e, SearchSymAndGetPropParamString(dataType, regExp, blockUrl));
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "SearchSymbolsAndGetProperties", e, SearchSymAndGetPropParamString(dataType, regExp, blockUrl));
            }
            return robSymbolDynamic;
        }
        private string SearchSymAndGetPropParamString(string dataType, string regExp, string blockUrl)
        {
            string paramString = string.Empty;
            try
            {
                if (null != dataType)
                {
                    paramString = String.Format("\ndataType: '{0}'\n",dataType);
                }
                else
                {
                    paramString = "\ndataType: 'null'\n";
                }
                if (null != regExp)
                {
                    paramString = String.Format("{0}regExp: '{1}'\n",paramString,regExp);
                }
                else
                {
                    // When a value is null, a leading comma is added that the non-null branches do
                    // not add. The string is used only for exception text.
                    paramString = String.Format("{0},regExp: 'null'\n", paramString);
                }
                if (null != blockUrl)
                {
                    paramString = String.Format("{0}blockUrl: '{1}'\n", paramString,blockUrl);
                }
                else
                {
                    paramString = String.Format("{0},blockUrl: 'null'\n", paramString);
                }
            }
            catch(Exception e)
            {
                paramString=" Failed to compose param string for SearchSymbolsAndGetProperties. ";
                ExceptionHelp.TraceHandledSystemExceptions(this, "SearchSymAndGetPropParamString", e, paramString);
            }
            return paramString;
        }

        /// <summary>
        /// Gets the record components ex.
        /// </summary>
        /// <param name="stUrlOfDataType">The URL of data type.</param>
        /// <returns></returns>
        public RobSymbolDynamic[] GetRecordComponetsEx(string stUrlOfDataType)
        {
            RobSymbolDynamic[] data = new RobSymbolDynamic[0];
            try
            {
                AdaptRapid.GetRecordComponentsEx(_rapidClient, stUrlOfDataType, out data);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetRecordComponets2", e, "URL: ", stUrlOfDataType);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetRecordComponets2", e, "URL: ", stUrlOfDataType);
            }
            return data;
        }
        
        /// <summary>
        /// Searches the symbols and gets the number of items.
        /// </summary>
        /// <param name="properties">Search properties.</param>
        /// <remarks>all parameters are optional. To narrow
        /// the search result the values must reflect this narrowing.
        ///  RAPID program symbol. The search method to be used.</remarks>           
        /// <param name="dataType">The symbol data type.</param>
        /// <remarks>symbol must be of this type to be returned.</remarks> 
        /// <param name="blockUrl">Url for the block/module to search for symbols.</param>
        /// <remarks>can represent a module or a procedure/function</remarks>
        /// <returns>Number of symbols matching the given parameters.</returns>
        /// <seealso cref="SearchMethod"/>
        public int SearchSymbolsNOfItems(SearchPropertiesLimited properties, string dataType, string blockUrl)
        {
            int numberOfItems = 0;
            try
            {
                numberOfItems = SearchSymbolsNOfItems(properties, dataType, blockUrl, string.Empty);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbolsNOfItems", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "SearchSymbolsNOfItems", e);
            }
            return numberOfItems;
        }
        

        /// <summary>
        /// Searches the symbols  items.
        /// </summary>
        /// <param name="properties">Search properties.</param>
        /// <remarks>all parameters are optional. To narrow
        /// the search result the values must reflect this narrowing.
        ///  RAPID program symbol. The search method to be used.</remarks>           
        /// <param name="dataType">The symbol data type.</param>
        /// <remarks>symbol must be of this type to be returned.</remarks> 
        /// <param name="blockUrl">Url for the block/module to search for symbols.</param>
        /// <remarks>can represent a module or a procedure/function</remarks>
        /// <param name="regExp">Regular expression.</param>
        /// <remarks>Search symbol name with this expression.</remarks>
        /// <returns>Number of symbols matching the given parameters.</returns>
        /// <seealso cref="SearchMethod"/>
        public int SearchSymbolsNOfItems(SearchPropertiesLimited properties, string dataType, string blockUrl, string regExp)
        {
            int numberOfItems = 0;
            try
            {               
                numberOfItems = SearchSymbolsNOfItems(properties, dataType, blockUrl, regExp, SymbolSearchBlockType.All);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbolsNOfItems", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "SearchSymbolsNOfItems", e);
            }
            return numberOfItems;
        }

        /// <summary>
        /// Searches the symbols  items.
        /// </summary>
        /// <param name="properties">Search properties.</param>
        /// <remarks>all parameters are optional. To narrow
        /// the search result the values must reflect this narrowing.
        ///  RAPID program symbol. The search method to be used.</remarks>           
        /// <param name="dataType">The symbol data type.</param>
        /// <remarks>symbol must be of this type to be returned.</remarks> 
        /// <param name="blockUrl">Url for the block/module to search for symbols.</param>
        /// <remarks>can represent a module or a procedure/function</remarks>
        /// <param name="regExp">Regular expression.</param>
        /// <remarks>Search symbol name with this expression.</remarks>
        /// <param name="blockType">Scope to search in</param>
        /// <returns>Number of symbols matching the given parameters.</returns>
        /// <seealso cref="SearchMethod"/>
        public int SearchSymbolsNOfItems(SearchPropertiesLimited properties, string dataType, string blockUrl, string regExp, SymbolSearchBlockType blockType)
        {
            int numberOfItems = 0;
            try
            {
                AdaptRapid.SearchSymbols(_rapidClient, properties, dataType, regExp, AdjustBlockUrl(blockUrl), blockType, out numberOfItems);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbolsNOfItems", e, SearchSymAndGetPropParamString(dataType, regExp, blockUrl));
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "SearchSymbolsNOfItems", e, SearchSymAndGetPropParamString(dataType, regExp, blockUrl));
            }
            return numberOfItems;
        }

        /// <summary>
        /// Searches the symbols.
        /// </summary>
        /// <param name="method">Search method.</param>
        /// <remarks>Search symbol name with this method. Narrows the search
        /// result.</remarks>
        /// <param name="pos">The symbol Position.</param>
        /// <remarks>The position of the symbol being made a change in</remarks>
        /// <param name="blockUrl">Url for the block/module to search for symbols.</param>
        /// <remarks>can represent a module or a procedure/function</remarks>
        /// <param name="dataType">The symbol data type.</param>
        /// <remarks>symbol must be of this type to be returned.</remarks> 
        /// <param name="regExp">Regular expression.</param>
        /// <remarks>Search symbol name with this expression.</remarks>
        /// <param name="type">SymbolType</param>
        /// <remarks>Sy</remarks>
        /// <param name="bRecursive">Indicates if the original block should be included in the search</param>
        /// <returns></returns> 
        /// <seealso cref="SearchMethod"/>
        /// <seealso cref="TextPos"/>
        public SymbolInfo[] SearchSymbols(SymbolSearchMethod method, TextPos pos, string blockUrl, string dataType, string regExp, SymbolType type, bool bRecursive)
        {
            SymbolInfo[] symbolInfo = new SymbolInfo[0];
            try
            {
                SearchPropertiesLimited properties = new SearchPropertiesLimited();
                properties.Reset();
                properties.Method = method;
                properties.Line = (uint)pos.StartRow;
                properties.Column = (uint)pos.StartColumn;
                properties.Recursive = bRecursive;
                properties.Types = type;
        
                AdaptRapid.SearchSymbols(_rapidClient, properties, dataType, regExp, AdjustBlockUrl(blockUrl), SymbolSearchBlockType.All, out symbolInfo);         
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbols", e, SearchSymAndGetPropParamString(dataType, regExp, blockUrl));
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "SearchSymbols", e, SearchSymAndGetPropParamString(dataType, regExp, blockUrl));
            }
            return symbolInfo;
        }

        /// <summary>
        /// Searches the symbols.
        /// </summary>
        /// <param name="method">Search method.</param>
        /// <remarks>Search symbol name with this method. Narrows the search
        /// result.</remarks>
        /// <param name="output">The output to search.</param>
        /// <remarks>The output of the first search step. The output of a search source
        /// <param name="pos">The symbol Position.</param>
        /// <remarks>The position of the symbol being made a change in</remarks>
        /// <param name="blockUrl">Url for the block/module to search for symbols.</param>
        /// <remarks>can represent a module or a procedure/function</remarks>
        /// <param name="dataType">The symbol data type.</param>
        /// <remarks>symbol must be of this type to be returned.</remarks> 
        /// <param name="regExp">Regular expression.</param>
        /// <remarks>Search symbol name with this expression.</remarks>
        /// <param name="type">Symbol Type</param>
        /// <remarks>Sy</remarks>
        /// <param name="bRecursive">Indicates if the original block should be included in the search</param>
        /// <returns></returns> 
        /// <seealso cref="SearchMethod"/>
        /// <seealso cref="TextPos"/>
        public SymbolInfo[] SearchSymbols(SymbolSearchMethod method, SymbolSearchOutput output, TextPos pos, string blockUrl, string dataType, string regExp, SymbolType type, bool bRecursive)
        {
            SymbolInfo[] symbolInfo = new SymbolInfo[0];
            try
            {
                SearchPropertiesLimited properties = new SearchPropertiesLimited();
                properties.Reset();
                properties.Method = method;
                properties.Output = output;
                properties.Line = (uint)pos.StartRow;
                properties.Column = (uint)pos.StartColumn;
                properties.Recursive = bRecursive;
                properties.Types = type;

                AdaptRapid.SearchSymbols(_rapidClient, properties, dataType, regExp, AdjustBlockUrl(blockUrl), SymbolSearchBlockType.All, out symbolInfo);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "SearchSymbols", e, SearchSymAndGetPropParamString(dataType, regExp, blockUrl));
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "SearchSymbols", e, SearchSymAndGetPropParamString(dataType, regExp, blockUrl));
            }
            return symbolInfo;
        }
        #endregion //symbols

        #region position naming
        private PositionNamingRule GetPositionNamingRule()
        {
            PositionNamingRule namingRule = PositionNamingRule.UnKnown;
            try
            {
                AdaptRapid.GetPositionNamingRule(_rapidClient, out namingRule);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetPositionNamingRule", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetPositionNamingRule", e);
            }
            return namingRule;
        }

        /// <summary>
        /// Sets the position naming rule.
        /// </summary>
        /// <param name="rule">The rule.</param>
        public void SetPositionNamingRule(PositionNamingRule rule)
        {
            try
            {
                AdaptRapid.SetPositionNamingRule(_rapidClient, rule);
                _posNameRule = rule;
            }
            catch (GeneralException e)
            {
                // A failed set is not reported to the caller. The cached rule falls back to Auto
                // so that later reads have a defined value.
                _posNameRule = PositionNamingRule.Auto; //set it to automatic if failed to set the rule
                ExceptionHelp.HandleException(this, "SetPositionNamingRule", e, "Default rule was set to Auto!");
            }
            catch (Exception e)
            {
                _posNameRule = PositionNamingRule.Auto; //set it to automatic if failed to set the rule
                ExceptionHelp.HandleException(this, "SetPositionNamingRule", e, "Default rule was set to Auto!");
            }
        }

        /// <summary>
        /// Gets the position naming rule.
        /// </summary>
        /// <value>
        /// The Naming Rule
        /// </value>
        public PositionNamingRule PositionNameRule
        {
            get
            {
                try
                {
                    // UnKnown means "not read yet". The controller is asked once, and the answer
                    // is cached for the whole process until a set changes it.
                    if(PositionNamingRule.UnKnown == _posNameRule)
                    {
                        _posNameRule = GetPositionNamingRule();
                    }
                }
                catch (GeneralException e)
                {
                    _posNameRule = PositionNamingRule.Auto; //set it to automatic if failed to get the rule
                    ExceptionHelp.HandleException(this, "PositionNameRule", e, "Default rule set to Auto!");
                }
                catch (Exception e)
                {
                    _posNameRule = PositionNamingRule.Auto; //set it to automatic if failed to get the rule
                    ExceptionHelp.HandleException(this, "PositionNameRule", e, "Default rule set to Auto!");
                }
                return _posNameRule;
            }
        }
        #endregion

        #region Modify
        /// <summary>
        /// Gets all possible position modifications.
        /// </summary>
        /// <returns>A collection of url strings for all possible position modifications</returns>
        public PositionCollection GetAllModPossible()
        {
            PositionCollection posCollect = null; 
            try
            {	
				AdaptRapid.GetAllModPossible(_rapidClient, out posCollect);
		    }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "GetAllModPossible", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "GetAllModPossible", e);
            }
            return posCollect;
        }

        /// <summary>
        /// Modifies all modifiable positions.
        /// </summary>
        /// <param name="modPosExtAxis">The external axis modify option</param>
        public void ModifyAllPositions(ModPosExternalAxis modPosExtAxis)
        {
            try
            {
				AdaptRapid.ModifyAllPositions(_rapidClient, modPosExtAxis);				
		    }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "ModifyAllPositions", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ModifyAllPositions", e);
            }
        }
        #endregion //Modify

        /// <summary>
        /// Gets the Task informations.
        /// </summary>
        /// <value>
        /// The Task informations.
        /// </value>
        public TaskInfo[] Tasks
        {
            get
            {
                try
                {
                    // Tasks are listed once per process and cached until the last Rapid instance
                    // is disposed. A task added on the controller later will not appear.
                    if (_taskInfos == null)
                    {
                        ObjectBrowser.Url = RapidDomainUrl;
                        ArrayList taskChildren = null;
                        ObjectBrowser.GetChildren(ref taskChildren);
                        if (taskChildren != null)
                        {
                            TaskInfo ti;
                            List<TaskInfo> taskInfos = new List<TaskInfo>(taskChildren.Count);
                            TaskType tt;
                            // The reference table is rebuilt together with the info list. Every
                            // listed task has a Task object under its name, which GetTaskReference
                            // looks up.
                            _taskReferences = new Hashtable(taskChildren.Count);
							for (int i = 0; i < taskChildren.Count; i++)
                            {
                                RobObjectInfo roi = (RobObjectInfo)taskChildren[i];
                                switch (roi.Type)
                                {
                                    case RobObjectInfoType.RobObjInfoTypeTask:
                                    case RobObjectInfoType.RobObjInfoTypeTaskCollection:
                                       tt = TaskType.Normal;
                                        break;
                                    case RobObjectInfoType.RobObjInfoTypeStaticTask:
                                        tt = TaskType.Static;
                                        break;
                                    case RobObjectInfoType.RobObjInfoTypeSemiStaticTask:
                                        tt = TaskType.SemiStatic;
                                        break;
                                    default:
                                        // An unexpected child type aborts the whole listing, so no
                                        // partial task list is cached.
                                        throw new GeneralException(string.Format("Unkown Task type: {0},{1}", roi.Url, roi.Type), "Get Tasks", GetType().ToString());
                                }
                                ti = new TaskInfo(roi.Name);
                                ti.Type = tt;
                                taskInfos.Add(ti);

								lock(_taskReferences.SyncRoot)
								{
									_taskReferences.Add(ti.Name, new Task(ti));
								}
                            }
                            // The list is sorted after all references are added. The sort order
                            // comes from TaskInfo's own comparison.
                            taskInfos.Sort();
                            _taskInfos = taskInfos.ToArray();                          
                        }
                        else
                        {
                            // An empty result is returned without being cached, so the next call
                            // asks the controller again.
                            return new TaskInfo[0];
                        }
                    }
                }
                catch (GeneralException e)
                {
                    ExceptionHelp.ReThrowException(this, "get_Tasks", e);
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "get_Tasks", e);
                }
                return _taskInfos;
            }
        }

        /// <summary>
        /// Gets a reference to a Task object.
        /// </summary>
        /// <param name="sTaskName">name of task</param>
        /// <returns>reference to the task.
        /// <see langword="null"/> if referenced task does not exist.
        /// </returns>
        public static Task GetTaskReference(string sTaskName)
        {
            Task referencedTask = null;
            try
            {
                // Returns null until Tasks has been read at least once, because the table is
                // filled only there.
                if (_taskReferences != null && _taskReferences.Contains(sTaskName))
                {
                    referencedTask = (Task)_taskReferences[sTaskName];
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.ReThrowException("Rapid", "GetTaskReference", e);
            }
            return referencedTask;
        }

		#region static methods
        internal static string AdjustBlockUrl(string blockUrl)
        {
            string adjustedUrl = blockUrl;
            try
            {
                // Full controller URLs are trimmed to start at "RAPID". Relative URLs pass through
                // unchanged. Example: a URL containing the controller URL followed by
                // "/RAPID/T_ROB1/Module1" becomes "RAPID/T_ROB1/Module1". A null URL passes through
                // and searches all blocks.
                if (blockUrl != null && blockUrl.IndexOf(ControllerUrl) != -1)
                {
                    int idx = blockUrl.IndexOf("RAPID");
                    if (idx != -1)
                    {
                        adjustedUrl = blockUrl.Substring(idx);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("Rapid", "AdjustBlockUrl", e);
            }
            return adjustedUrl;
        }

        /// <summary>
        /// The level is the count of '/' characters, and the URL must start with '/'. Example:
        /// "/RAPID/T_ROB1" is level 2. A URL without a leading '/' is always false.
        /// </summary>
        internal static bool CheckUrlLevel(string Url, int level)
        {
            try
            {
                int slashCount = 0;
                int pos = Url.IndexOf('/', 0);
                if (0 != pos) // ^ "/../
                {
                    return false; // root is missing
                }
                else
                {
                    do // found the root -> count '/'
                    {
                        slashCount++;
                        pos = Url.IndexOf('/', pos + 1);
                    }
                    while (pos != -1);
                    return (slashCount == level);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("Rapid", "CheckUrlLevel", e);
            }
            return false;
        }

        /// <summary>
        /// Verify the relative url whether is under the specifal levels
        /// </summary>
        /// <param name="Url">relative url</param>
        /// <param name="level">special level</param>
        internal static bool CheckRelativeUrlLevel(string Url, int level)
        {
            try
            {
                // The count starts at -1, so a URL with no '/' is level 0. Example:
                // "T_ROB1/Module1" is level 1. Any URL that contains the controller URL is
                // rejected as not relative.
                int slashCount = -1;
                int pos = -1;
                {
                    do // found the root -> count '/'
                    {
                        slashCount++;
                        pos = Url.IndexOf('/', pos + 1);
                        if ((Url.IndexOf(ControllerUrl)) > -1)
                        {
                            return false;
                        }
                    }
                    while (pos != -1);
                    return (slashCount == level);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("Rapid", "CheckRelativeUrlLevel", e);
            }
            return false;
        }

        // The words in the string must be sorted. (If not some of the
        // reserved words may be unrecognized.)
        private static readonly string[] RESERVED_WORDS = {
            "ALIAS",     "AND",      "BACKWARD", "CASE",    "CONNECT",
            "CONST",     "DEFAULT",  "DIV",      "DO",      "ELSE",
            "ELSEIF",    "ENDFOR",   "ENDFUNC",  "ENDIF",   "ENDMODULE",
            "ENDPROC",   "ENDRECORD","ENDTEST",  "ENDTRAP", "ENDWHILE",
            "ERROR",     "EXIT",     "FALSE",    "FOR",     "FROM",
            "FUNC",      "GOTO",     "IF",       "INOUT",   "LOCAL",
            "MOD",       "MODULE",   "NOSTEPIN", "NOT",     "NOVIEW",
            "OR",        "PERS",     "PROC",     "RAISE",   "READONLY",
            "RECORD",    "RETRY",    "RETURN",   "STEP",    "SYSMODULE",
            "TEST",      "THEN",     "TO",       "TRAP",    "TRUE",
            "TRYNEXT",   "VAR",      "VIEWONLY", "WHILE",   "WITH",  "XOR"
        };

        /// <summary>
        /// A Rapid Resevered Word.
        /// </summary>
        /// <param name="word">The word.</param>
        /// <returns>
        ///   <c>True</c> if it is.
        /// </returns>
        public static bool IsReservedWord(string word)
        {
            try
            {
                // Matching ignores case, because the input is upper-cased before the exact-string
                // compare. A linear scan is used, so the sort order of the list is not relied on
                // here.
                word = word.ToUpperInvariant();

                int len = RESERVED_WORDS.Length;
                for (int i = 0; i < len; i++)
                {
                    if (RESERVED_WORDS[i] == word)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("Rapid", "IsReservedWord", e);
            }

            return false;
        }

        /// <summary>
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static ValidIdentifierResult IsValidIdentifier(string name)
        {
            try
            {
                // skip if empty
                if (name == string.Empty)
                {
                    return ValidIdentifierResult.Empty;
                }

                // too many characters for an RapidIdentifier
                if (name.Length > 32)
                {
                    return ValidIdentifierResult.ToManyChar;
                }

                // check that first char is letter an rest is a[a-Z", "0-9,"_"] 
                // in order to fullfill Rapid identifier rules
                Match match = Regex.Match(name, "[a-zA-Z][a-zA-Z0-9_]*");

                if (match.Value != name)
                {
                    return ValidIdentifierResult.InvalidChar;
                }

                return ValidIdentifierResult.OK;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("Rapid", "IsValidIdentifier", e);
            }
            return ValidIdentifierResult.Empty;
        }

        /// <summary>
        /// Gets the datatype info.
        /// </summary>
        /// <param name="datatypeUrl">The datatype url.</param>
        /// <returns></returns>
        public static RobSymbolDynamic GetDatatypeInfo(string datatypeUrl)
        {
            RobSymbolDynamic rsd = null;
            try
            {
                if (datatypeUrl == null)
                {
                    throw new ArgumentNullException(" Parameter datatypeUrl is null! ");
                }
                if (datatypeUrl == string.Empty)
                {
                    throw new ArgumentException(" Parameter datatypeUrl is empty! ");
                }
                // The cache is static and not cleared on dispose. Only alias, atomic and record
                // types are stored, and other symbol kinds return null. Misses are never cached,
                // so every miss queries again.
                if (_dataTypeInfos == null)
                {
                    _dataTypeInfos = new Hashtable();
                }
                if (_dataTypeInfos.Contains(datatypeUrl))
                {
                    rsd = (RobSymbolDynamic) _dataTypeInfos[datatypeUrl];
                }
                else
                {
                    // A temporary Rapid instance is created and disposed for the lookup. If it is
                    // the only live instance, this sets up and then tears down the shared static
                    // state.
                    using (Rapid rapid = new DRAVEVIO.Robotics.Dcl.Rapid.Rapid())
                    {
                        rsd = rapid.GetRobSymbolDynamic(datatypeUrl);
                    }
                    if (rsd != null)
                    {
                        if (rsd.Type == SymbolType.Alias || rsd.Type == SymbolType.Atomic || rsd.Type == SymbolType.Record)
                        {
                            _dataTypeInfos.Add(datatypeUrl, rsd);
                        }
                        else
                        {
                            rsd = null;
                        }
                    }
                }
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException("Rapid.cs", "GetDatatypeInfo", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("Rapid.cs", "GetDatatypeInfo", e);
            }
            return rsd;
        }
        #endregion //static methods

        private void VerifyCycleModeAllowed()
        {
            try
            {
                using (Controller controller = new Controller())
                {
                    // The permission is read only in auto operating mode. Outside auto, ONCE is
                    // always allowed.
                    if (controller.OperatingMode == Controller.OperatingModeType.Auto)
                    {
                        string permissionUrl = ControllerUrl +
                                               "/CONFIG/MMC/PROD_PERMISSION/EXECMODE/permission";
                        string permissionValue = string.Empty;
                        using (DRAVEVIO.Robotics.Dcl.Cfg.Cfg cfg = new DRAVEVIO.Robotics.Dcl.Cfg.Cfg())
                        {
                            cfg.ReadData(permissionUrl, ref permissionValue);
                        }
                        if (permissionValue == "R") //restricted in auto
                        {
                            throw new GeneralException(unchecked((int)0x80131509), "VerifyCycleModeAllowed", ToString(), "Permission denied due to restricted in auto");
                        }
                    }
                }
            }
            catch (GeneralException e)
            {
               // This one HResult from the mode or config read is ignored, so the cycle change
               // goes ahead. All other errors, including the permission denial, are passed on.
               if(e.HResult!= unchecked((int) 0xC004A405) )
               {              
                   ExceptionHelp.ReThrowException(this, "VerifyCycleModeAllowed", e);
               }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "VerifyCycleModeAllowed", e);
            }
        }

        /// <summary>
        /// The explicit interface method goes straight to the base Dispose. The using blocks in
        /// this file rely on it reaching the override above.
        /// </summary>
        void IDisposable.Dispose()
        {
            base.Dispose();
        }
    }
}
