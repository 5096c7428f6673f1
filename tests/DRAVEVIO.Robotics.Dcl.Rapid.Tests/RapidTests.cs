/*
 * Exercises controller-wide program work through one Rapid instance per test: starting and
 * stopping execution, resetting program pointers, the execution cycle, hold-to-run, the task
 * panel, symbol searches and modifying positions. Small helpers wrap the repeated calls. Start
 * fixes everything but the execution mode. WriteConfig opens a Cfg for each write under the MMC
 * configuration branch. Props builds a reset search filter for the given symbol types. The
 * constructor reads Tasks before any test body runs, which is what lets the static TaskOf lookups
 * work, and Dispose stops execution unless the test already disposed the Rapid. Controller errors
 * are checked through the HResult carried by GeneralException.
 */
using System;
using System.Linq;
using System.Threading;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Rapid.Tests
{
    /// <summary>
    /// The controller-wide RAPID work through <see cref="Rapid"/> against the controller stand-in
    /// (tasks T_ROB1, T_ROB2 with a TCP robot each and the static T_BACK). Each test leaves the
    /// controller as it found it: execution stopped, selections, cycle and configuration restored.
    /// </summary>
    [Collection("Controller")]
    public class RapidTests : IDisposable
    {
        /// <summary>
        /// Code expected in GeneralException.HResult whenever a task, block, module, symbol or
        /// routine name does not resolve. The literal is above int.MaxValue when read as unsigned,
        /// hence unchecked.
        /// </summary>
        private const int NotFound = unchecked((int)0xC0049000);
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// Rapid, which Dispose releases afterwards.
        /// </summary>
        private readonly Rapid _rapid = new Rapid();

        public RapidTests()
        {
            Assert.NotEmpty(_rapid.Tasks);   // GetTaskReference answers once the tasks were listed
        }

        /// <summary>
        /// The IsDisposed check lets a test that disposed _rapid itself, as the Connect test does,
        /// reach Dispose without a Stop. In every other case execution is stopped, so the next test
        /// begins on a stopped controller even when an assert failed while tasks were running.
        /// </summary>
        public void Dispose()
        {
            if (!_rapid.IsDisposed)
                _rapid.Stop(StopMode.Stop);
            _rapid.Dispose();
        }

        /// <summary>
        /// Regain mode, start check and task set never vary across these tests; only the execution
        /// mode does. The returned StartResult is what tests assert on, while some failures come as
        /// exceptions instead.
        /// </summary>
        private StartResult Start(ExecutionMode mode)
        {
            return _rapid.Start(RegainMode.Continue, StartCheck.None, RobUseTSPState.RobUseTSPState_NormalTasks, mode);
        }

        /// <summary>
        /// Static lookup by task name. It answers only after some Rapid has listed its Tasks, which
        /// the constructor guarantees.
        /// </summary>
        private static Task TaskOf(string name)
        {
            return Rapid.GetTaskReference(name);
        }

        /// <summary>
        /// For example, the path PROD_PERMISSION/EXECMODE/permission becomes ControllerUrl followed
        /// by /CONFIG/MMC/PROD_PERMISSION/EXECMODE/permission.
        /// </summary>
        private static string ConfigUrl(string path)
        {
            return DclBase.ControllerUrl + "/CONFIG/MMC/" + path;
        }

        /// <summary>
        /// A Cfg is opened and disposed for each single write, so no configuration session outlives
        /// the call.
        /// </summary>
        private static void WriteConfig(string path, string value)
        {
            using (Cfg.Cfg cfg = new Cfg.Cfg())
                cfg.WriteData(ConfigUrl(path), value);
        }

        /// <summary>
        /// Reset comes before Types so that every other filter field starts from its reset value;
        /// callers differ only in the symbol types.
        /// </summary>
        private static SearchPropertiesLimited Props(SymbolType types)
        {
            SearchPropertiesLimited props = new SearchPropertiesLimited();
            props.Reset();
            props.Types = types;
            return props;
        }

        [Fact]
        public void Connect_AnswersFromTheModel_AndASecondRapidWorksAfterDispose()
        {
            int total = 0, used = 0;
            // Both values are filled through ref. For the assert to hold, used must lie between 1
            // and total: some program is loaded and it fits in the memory.
            _rapid.GetProgramMemory(ref total, ref used);
            Assert.Equal(ExecutionStatus.Stopped, _rapid.Execution);
            Assert.InRange(used, 1, total);

            // The first Rapid is disposed before a second is created, showing that a fresh
            // connection still answers. The class Dispose later sees IsDisposed and skips its
            // Stop.
            _rapid.Dispose();
            using (Rapid second = new Rapid())
            {
                Assert.Equal(ExecutionStatus.Stopped, second.Execution);
                // Three tasks: T_ROB1, T_ROB2 and T_BACK.
                Assert.Equal(3, second.Tasks.Length);
            }
        }

        [Fact]
        public void Start_Continuous_RunsTheSelectedTasksUntilStop()
        {
            // Continous is the enum member's own spelling. A continuous start runs the selected
            // task T_ROB1, while the static T_BACK is not reported as Started.
            Assert.Equal(StartResult.Ok, Start(ExecutionMode.Continous));
            Assert.Equal(ExecutionStatus.Running, _rapid.Execution);
            Assert.Equal(ExecutionState.Started, TaskOf("T_ROB1").ExecutionState);
            Assert.NotEqual(ExecutionState.Started, TaskOf("T_BACK").ExecutionState);

            // After StopMode.Instruction, Execution reads Stopped at once and T_ROB2 reports
            // Stopped as well.
            _rapid.Stop(StopMode.Instruction);
            Assert.Equal(ExecutionStatus.Stopped, _rapid.Execution);
            Assert.Equal(ExecutionState.Stopped, TaskOf("T_ROB2").ExecutionState);
        }

        [Fact]
        public void Start_StepOver_MovesEachProgramPointerToTheNextStatement_AndResetPCPReturnsIt()
        {
            // The reset puts the pointer at the entry statement, so first is a known baseline
            // rather than whatever row an earlier test left.
            _rapid.ResetPCP();
            int first = TaskOf("T_ROB1").ProgramPointer.Position.StartRow;

            // A StepOver start runs one statement and stops again, so Execution is already Stopped
            // when Start returns. If first is row 7, T_ROB1's pointer then sits on row 8.
            Assert.Equal(StartResult.Ok, Start(ExecutionMode.StepOver));
            Assert.Equal(ExecutionStatus.Stopped, _rapid.Execution);
            Assert.Equal(first + 1, TaskOf("T_ROB1").ProgramPointer.Position.StartRow);
            // T_ROB2 steps as well but stays inside main.
            Assert.Equal("main", TaskOf("T_ROB2").ProgramPointer.Routine.Name);

            // ResetPCP takes T_ROB1 back to the baseline row.
            _rapid.ResetPCP();
            Assert.Equal(first, TaskOf("T_ROB1").ProgramPointer.Position.StartRow);
        }

        [Theory]
        [InlineData("RW", false)]
        [InlineData("R", true)]
        public void ExecutionCycle_OnceInAuto_FollowsThePermission(string permission, bool refused)
        {
            // The theory runs twice. With RW the ONCE cycle is accepted. With R the setter throws
            // GeneralException with the given HResult, and the cycle keeps the value saved here.
            ExecutionCycle before = _rapid.ExecutionCycle;
            WriteConfig("PROD_PERMISSION/EXECMODE/permission", permission);
            try
            {
                if (refused)
                    Assert.Equal(unchecked((int)0x80131509),
                                 Assert.Throws<GeneralException>(() => _rapid.ExecutionCycle = ExecutionCycle.ONCE).HResult);
                else
                    _rapid.ExecutionCycle = ExecutionCycle.ONCE;
                // The refused flag picks the expected cycle for each case: the earlier value when
                // refused, ONCE when accepted.
                Assert.Equal(refused ? before : ExecutionCycle.ONCE, _rapid.ExecutionCycle);
            }
            finally
            {
                // The permission goes back to RW before the cycle is restored. In the R case,
                // restoring the cycle first would be refused just like the setter above.
                WriteConfig("PROD_PERMISSION/EXECMODE/permission", "RW");
                _rapid.ExecutionCycle = before;
            }
        }

        [Fact]
        public void ExecutionCycleChanged_AloneReportsTheNewCycle()
        {
            ExecutionCycle before = _rapid.ExecutionCycle;
            using (ManualResetEvent once = new ManualResetEvent(false))
            {
                // The handler filters on ONCE, so an event for any other cycle does not release
                // the wait. WaitOne gives the event up to five seconds instead of checking right
                // after the setter.
                Rapid.ExecutionCycleEventHandler onCycle = (s, e) => { if (e.Cycle == ExecutionCycle.ONCE) once.Set(); };
                _rapid.ExecutionCycleChanged += onCycle;
                try
                {
                    _rapid.ExecutionCycle = ExecutionCycle.ONCE;
                    Assert.True(once.WaitOne(5000));
                }
                finally
                {
                    // The handler is removed before the cycle is restored and before the using
                    // block disposes once, so the restore's event never reaches a disposed wait
                    // handle.
                    _rapid.ExecutionCycleChanged -= onCycle;
                    _rapid.ExecutionCycle = before;
                }
            }
        }

        [Fact]
        public void Start_WithABadEntryPoint_GivesIllegalEntryPoint()
        {
            Task task = TaskOf("T_ROB2");
            // T_ROB2 gets an entry point with no such routine. ResetPCP then throws NotFound,
            // whereas Start reports IllegalEntryPoint as a result rather than throwing, and
            // execution stays stopped.
            task.EntryPoint = "no_such_routine";
            try
            {
                Assert.Equal(NotFound, Assert.Throws<GeneralException>(() => _rapid.ResetPCP()).HResult);
                Assert.Equal(StartResult.IllegalEntryPoint, Start(ExecutionMode.Continous));
                Assert.Equal(ExecutionStatus.Stopped, _rapid.Execution);
            }
            finally
            {
                // Restores main as the entry point and resets the pointer, so later tests find
                // T_ROB2 at its usual start.
                task.EntryPoint = "main";
                _rapid.ResetPCP();
            }
        }

        [Fact]
        public void Execution_Events_ArriveAfterStartAndStop_AndEndWithTheLastHandler()
        {
            // There is one wait handle per event kind. Each handler sets its handle only for the
            // event it looks for, so WaitAll succeeds only once all four have been seen.
            var status = new ManualResetEvent(false);
            var change = new ManualResetEvent(false);
            var state = new ManualResetEvent(false);
            var cycle = new ManualResetEvent(false);
            // The args captured by the handlers are inspected only after WaitAll has succeeded, by
            // which point the matching handler has run.
            Rapid.ExecutionArgs started = null;
            Rapid.ExecutionStateArgs running = null;
            Rapid.ExecutionStatusChangeHandler onStatus = (s, e) => { if (e.Status == ExecutionStatus.Stopped) status.Set(); };
            Rapid.ExecutionChangeHandler onChange = (s, e) =>
            {
                if (e.TaskName == "T_ROB1" && e.ExecutionEvent == ExecutionEvent.Start) { started = e; change.Set(); }
            };
            // NumberOfExecutingTasks of 2 matches the moment both normal tasks run. The args still
            // list all three tasks, in the order T_ROB1, T_ROB2, T_BACK.
            Rapid.RapidExecutionStateChangeHandler onState = (s, e) => { if (e.NumberOfExecutingTasks == 2) { running = e; state.Set(); } };
            Rapid.ExecutionCycleEventHandler onCycle = (s, e) => { if (e.Cycle == ExecutionCycle.ONCE) cycle.Set(); };
            ExecutionCycle before = _rapid.ExecutionCycle;
            _rapid.ExecutionStatusChange += onStatus;
            _rapid.ExecutionChange += onChange;
            _rapid.ExecutionStateChange += onState;
            _rapid.ExecutionCycleChanged += onCycle;
            try
            {
                // Start and stop give the status, change and state events, and setting ONCE gives
                // the cycle event. The Stopped status counts because it follows the start, even
                // though the controller was already stopped before subscribing.
                Start(ExecutionMode.Continous);
                _rapid.Stop(StopMode.Instruction);
                _rapid.ExecutionCycle = ExecutionCycle.ONCE;
                Assert.True(WaitHandle.WaitAll(new WaitHandle[] { status, change, state, cycle }, 5000));
                Assert.Equal(ExecutionEventInfo.Start, started.ExecutionEventInfo);
                Assert.Equal(new[] { "T_ROB1", "T_ROB2", "T_BACK" }, running.Task.Select(t => t.Name));
            }
            finally
            {
                _rapid.ExecutionStatusChange -= onStatus;
                _rapid.ExecutionChange -= onChange;
                _rapid.ExecutionStateChange -= onState;
                _rapid.ExecutionCycleChanged -= onCycle;
                _rapid.ExecutionCycle = before;
            }
            // With every handler removed, a fresh start and stop must not set the reset status
            // handle within 300 ms. Once the last handler is gone, nothing is delivered any more.
            status.Reset();
            Start(ExecutionMode.Continous);
            _rapid.Stop(StopMode.Instruction);
            Assert.False(status.WaitOne(300));
        }

        [Fact]
        public void HoldToRun_RaisesWaitEnteredAndWaitLeft()
        {
            // BlockingCollection keeps events in arrival order, and each TryTake waits up to five
            // seconds. The test therefore checks order as well as content: WaitEntered for Start,
            // then WaitLeft for Stop.
            var events = new System.Collections.Concurrent.BlockingCollection<HoldToRunEvent>();
            Rapid.HoldToRunChangeHandler handler = (s, e) => events.Add(e.HoldToRunEvent);
            _rapid.HoldToRunChange += handler;
            try
            {
                _rapid.HoldToRun = HoldToRunCommand.Start;
                _rapid.HoldToRun = HoldToRunCommand.Stop;
                HoldToRunEvent first, second;
                Assert.True(events.TryTake(out first, 5000));
                Assert.True(events.TryTake(out second, 5000));
                Assert.Equal(new[] { HoldToRunEvent.WaitEntered, HoldToRunEvent.WaitLeft }, new[] { first, second });
            }
            finally
            {
                _rapid.HoldToRunChange -= handler;
            }
        }

        [Fact]
        public void TaskPanel_DeselectedTaskRaisesTheEventAndDoesNotStart()
        {
            bool changeAllowed;
            // The out flag tells whether selections may be changed. Each item is formatted as
            // Name:State:Motion; for example, T_BACK shows state NA and no motion.
            Rapid.TaskPanelItem[] panel = _rapid.GetTaskPanel(out changeAllowed);
            Assert.True(changeAllowed);
            Assert.Equal(new[] { "T_ROB1:On:True", "T_ROB2:On:True", "T_BACK:NA:False" },
                         panel.Select(p => p.Name + ":" + p.State + ":" + p.Motion));

            var changed = new ManualResetEvent(false);
            Rapid.TaskPanelEventHandler handler = (s, e) => changed.Set();
            _rapid.TaskPanelChanged += handler;
            try
            {
                // Deselecting T_ROB2 raises TaskPanelChanged. Index 1 of the panel is T_ROB2 in
                // the order asserted above, and it then reads Off.
                _rapid.SetTaskSelectionState("T_ROB2", TaskSelectionState.Off);
                Assert.True(changed.WaitOne(5000));
                Assert.Equal(TaskSelectionState.Off, _rapid.GetTaskPanel()[1].State);
                // With T_ROB2 deselected, a continuous start runs T_ROB1 only.
                Start(ExecutionMode.Continous);
                Assert.Equal(ExecutionState.Started, TaskOf("T_ROB1").ExecutionState);
                Assert.NotEqual(ExecutionState.Started, TaskOf("T_ROB2").ExecutionState);
            }
            finally
            {
                // Execution is stopped and the handler removed before T_ROB2 is selected again,
                // restoring the usual state: stopped, with both normal tasks On.
                _rapid.Stop(StopMode.Stop);
                _rapid.TaskPanelChanged -= handler;
                _rapid.SetTaskSelectionState("T_ROB2", TaskSelectionState.On);
            }
        }

        [Fact]
        public void Panel_Errors_SurfaceAsGeneralExceptionWithTheControllerCode()
        {
            // An unknown task name in a selection change throws NotFound.
            Assert.Equal(NotFound, Assert.Throws<GeneralException>(
                () => _rapid.SetTaskSelectionState("T_NONE", TaskSelectionState.Off)).HResult);

            // With both normal tasks off and T_BACK not selectable, nothing is left to start.
            // Start then throws this code instead of returning a StartResult, unlike the bad entry
            // point case.
            _rapid.SetTaskSelectionState("T_ROB1", TaskSelectionState.Off);
            _rapid.SetTaskSelectionState("T_ROB2", TaskSelectionState.Off);
            try
            {
                Assert.Equal(unchecked((int)0xC004FFFE),
                             Assert.Throws<GeneralException>(() => Start(ExecutionMode.Continous)).HResult);
            }
            finally
            {
                _rapid.SetTaskSelectionState("T_ROB1", TaskSelectionState.On);
                _rapid.SetTaskSelectionState("T_ROB2", TaskSelectionState.On);
            }
        }

        [Fact]
        public void Tasks_AreSortedWithTheirTypes_AndGiveTaskReferences()
        {
            // Tasks come in this fixed order with their types, Normal or Static. GetTaskReference
            // returns the task whose Name matches the one asked for.
            Assert.Equal(new[] { "T_ROB1:Normal", "T_ROB2:Normal", "T_BACK:Static" },
                         _rapid.Tasks.Select(t => t.Name + ":" + t.Type));
            Assert.Equal("T_ROB2", Rapid.GetTaskReference("T_ROB2").Name);
        }

        [Fact]
        public void PositionNamingRule_IsKeptInTheConfiguration()
        {
            // The rule set here is read back through PositionNameRule. The finally sets Auto, the
            // value the other tests expect.
            _rapid.SetPositionNamingRule(PositionNamingRule.Star);
            try
            {
                Assert.Equal(PositionNamingRule.Star, _rapid.PositionNameRule);
            }
            finally
            {
                _rapid.SetPositionNamingRule(PositionNamingRule.Auto);
            }
        }

        [Fact]
        public void SearchSymbols_FilterByDataTypeSymbolTypeAndName()
        {
            // block is a full URL with the controller prefix, yet the Url that comes back is
            // relative and starts at RAPID.
            string block = DclBase.ControllerUrl + "/RAPID/T_ROB1";
            // The search filters on constants of data type robtarget whose name matches pH.*.
            // Single requires exactly one match.
            SymbolInfo home = _rapid.SearchSymbols(Props(SymbolType.Constant), "robtarget", "pH.*", block).Single();
            Assert.Equal("RAPID/T_ROB1/MainModule/pHome", home.Url);

            // The positional overload searches the MainModule block for procedures with empty type
            // and name filters. It returns main, then Pick.
            SymbolInfo[] routines = _rapid.SearchSymbols(SymbolSearchMethod.Block, new TextPos(0, 0, 0, 0), "RAPID/T_ROB1/MainModule",
                                                         "", "", SymbolType.Procedure, false);
            Assert.Equal(new[] { "main", "Pick" }, routines.Select(s => s.Name));
        }

        [Fact]
        public void SearchSymbolsNOfItems_CountsWhatTheSearchFinds()
        {
            // Covers variables, persistents and constants together. The count from
            // SearchSymbolsNOfItems must equal the length of a full search over RAPID, and a null
            // block gives the same number.
            SearchPropertiesLimited props = Props(SymbolType.Variable | SymbolType.Persistent | SymbolType.Constant);
            int count = _rapid.SearchSymbolsNOfItems(props, "", "RAPID");
            Assert.Equal(_rapid.SearchSymbols(props, "", "", "RAPID").Length, count);
            Assert.Equal(count, _rapid.SearchSymbols(props, "", "", null).Length);   // no block: all of them
            Assert.True(count >= 8);
        }

        [Fact]
        public void SearchSymbolsAndGetProperties_GiveTypeAndDataType()
        {
            // Searches T_ROB2 for variables of data type part with an empty name filter. Single
            // requires exactly one, curPart, whose dimension is reported as 0.
            RobSymbolDynamic part = _rapid.SearchSymbolsAndGetProperties(Props(SymbolType.Variable), "part", "", "RAPID/T_ROB2").Single();
            Assert.Equal("curPart", part.Name);
            Assert.Equal("part", part.NameOfDataType);
            Assert.Equal(0, RobSymbolDynamic.GetDimension(part));
        }

        [Fact]
        public void Search_InAnUnknownBlock_IsNotFound()
        {
            // An unknown task in the block path throws NotFound rather than returning an empty
            // array.
            Assert.Equal(NotFound, Assert.Throws<GeneralException>(
                () => _rapid.SearchSymbols(Props(SymbolType.NoSymbol), "", "", "RAPID/T_NONE")).HResult);
        }

        [Fact]
        public void SymbolProperties_AndRobSymbolDynamic_DescribeDeclaredData()
        {
            // For a declared num variable, GetSymbolProperties gives its symbol type and data
            // type. For an undeclared name it throws NotFound, while RobSymbolExist answers false
            // for the same URL without throwing.
            SymbolData count = _rapid.GetSymbolProperties("RAPID/T_ROB1/MainModule/nCount");
            Assert.Equal(SymbolType.Variable, count.SymbolType);
            Assert.Equal("num", count.DataType);

            // A module is addressed by task and module name alone, with no further segment; Prop1
            // carries its kind.
            RobSymbolDynamic user = _rapid.GetRobSymbolDynamic("RAPID/T_ROB1/user");
            Assert.Equal(SymbolType.Module, user.Type);
            Assert.Equal(1, (int)user.Prop1);   // system module

            Assert.True(_rapid.RobSymbolExist("RAPID/T_ROB1/MainModule/pPick"));
            Assert.False(_rapid.RobSymbolExist("RAPID/T_ROB1/MainModule/pNone"));
            Assert.Equal(NotFound, Assert.Throws<GeneralException>(
                () => _rapid.GetSymbolProperties("RAPID/T_ROB1/MainModule/pNone")).HResult);
        }

        [Fact]
        public void RecordComponents_AndDatatypeInfo_OfAUserRecord()
        {
            // part is a record type declared in T_ROB2's Station module. GetRecordComponetsEx
            // lists its components in the order id, label.
            string url = "RAPID/T_ROB2/Station/part";
            Assert.Equal("id,label", string.Join(",", _rapid.GetRecordComponetsEx(url).Select(c => c.Name)));
            // GetDatatypeInfo is static and needs no Rapid instance, like GetTaskReference.
            Assert.Equal(SymbolType.Record, Rapid.GetDatatypeInfo(url).Type);
        }

        [Fact]
        public void ModifyAllPositions_WritesTheCurrentPosition_AndIsRefusedWhileRunning()
        {
            // Four modifiable positions: three in T_ROB1, then one in T_ROB2.
            PositionCollection positions = _rapid.GetAllModPossible();
            Assert.Equal(new[] { "T_ROB1", "T_ROB1", "T_ROB1", "T_ROB2" }, positions.Select(p => p.ModuleInfo.TaskInfo.Name));

            Start(ExecutionMode.Continous);
            // While tasks run, the call throws ModPosException carrying the reason and the task
            // T_ROB1. Execution is stopped again before the real modification below.
            ModPosException refused = Assert.Throws<ModPosException>(() => _rapid.ModifyAllPositions(ModPosExternalAxis.Always));
            Assert.Equal(ModPosException.ProblemReason.ProgramRunning, refused.Reason);
            Assert.Equal("T_ROB1", refused.TaskName);
            _rapid.Stop(StopMode.Stop);

            using (Module main = new Module(new ModuleInfo("MainModule", new TaskInfo("T_ROB1"))))
            {
                // The module text is captured before any change, so the finally can write it back
                // with SetText in Force mode.
                string original = main.Text;
                // Every modifiable position takes the current robot translation [500,0,600]: the
                // named pPick as well as the inline target of MoveL.
                _rapid.ModifyAllPositions(ModPosExternalAxis.Always);
                try
                {
                    Assert.Contains("pPick:=[[500,0,600],", main.Text);
                    Assert.Contains("MoveL [[500,0,600],", main.Text);
                    // a read-only module is refused as every other edit is, and keeps its text
                    string ro = "MODULE TRo(READONLY)\n  PROC p()\n    MoveL [[1,2,3],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]],v200,z10,tool0;\n  ENDPROC\nENDMODULE\n";
                    // The file has to be in this HOME folder under the base directory before
                    // LoadModule is called with the bare name TRo.mod.
                    System.IO.File.WriteAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "controller", "HOME", "TRo.mod"), ro);
                    TaskOf("T_ROB1").LoadModule("TRo.mod", LoadMode.Add);
                    // Once a read-only module is loaded, the whole ModifyAllPositions call is
                    // refused with this code, and TRo's text stays exactly as written.
                    Assert.Equal(unchecked((int)0xC004FFFE), Assert.Throws<GeneralException>(() => _rapid.ModifyAllPositions(ModPosExternalAxis.Always)).HResult);
                    using (Module module = new Module(new ModuleInfo("TRo", new TaskInfo("T_ROB1"))))
                        Assert.Equal(ro, module.Text);
                }
                finally
                {
                    main.SetText(new TextInfo(original, new TextPos(1, 1, -1, -1)), ReplaceMode.ReplaceText, QueryMode.Force);
                    // TRo is deleted only if it was actually loaded, so an earlier failure in the
                    // try does not add a second error here.
                    if (TaskOf("T_ROB1").Modules.Any(m => m.Name == "TRo")) TaskOf("T_ROB1").DeleteModule("TRo");
                }
            }
        }
    }
}
