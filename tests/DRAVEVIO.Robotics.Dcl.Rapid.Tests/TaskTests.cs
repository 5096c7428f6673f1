/*
 * Exercises the per-task operations of Task on T_ROB1, T_ROB2 and T_BACK: properties and state,
 * program pointer moves and their events, module and program loading, robot position reads, pick
 * lists, service routines, position modification and symbol searches. Task references come from
 * the static Rapid.GetTaskReference after the constructor has listed Tasks. A Controller supplies
 * the INTERNAL environment variable, naming the local folder that WriteModule fills and that tasks
 * address as TEMP/. Event handlers append to lists under a lock, and WaitFor polls those lists for
 * up to five seconds. Each test undoes its changes in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Rapid.Tests
{
    /// <summary>
    /// The work of Task against the controller stand-in, as a caller does them: tasks from a Rapid,
    /// module files under the controller's ctrl: folder. Each test leaves the seeded tasks as it
    /// found them.
    /// </summary>
    public class TaskTests : IDisposable
    {
        /// <summary>
        /// The HResult for an unknown routine, position, file, tool, module or block, the same code
        /// RapidTests uses.
        /// </summary>
        private const int NotFound = unchecked((int)0xC0049000);
        private readonly Rapid _rapid = new Rapid();
        /// <summary>
        /// Looked up once per test instance. _back is the static task without motion.
        /// </summary>
        private readonly Task _rob1, _rob2, _back;
        /// <summary>
        /// The local path read from the INTERNAL environment variable. Files written here are
        /// loaded by tasks through the TEMP/ prefix.
        /// </summary>
        private readonly string _temp;

        public TaskTests()
        {
            Assert.NotEmpty(_rapid.Tasks);
            _rob1 = Rapid.GetTaskReference("T_ROB1");
            _rob2 = Rapid.GetTaskReference("T_ROB2");
            _back = Rapid.GetTaskReference("T_BACK");
            // A Controller is opened only to read the environment variable and is disposed right
            // after; GetEnvVariable fills dir through ref.
            using (Controller controller = new Controller())
            {
                string dir = string.Empty;
                controller.GetEnvVariable("INTERNAL", ref dir);
                _temp = dir;
            }
        }

        /// <summary>
        /// Only disposes. Unlike RapidTests it does not stop execution, so each test that starts
        /// tasks stops them in its own finally.
        /// </summary>
        public void Dispose()
        {
            _rapid.Dispose();
        }

        // Writes a module file into the controller's TEMP folder; returns its path as a task takes it.
        private string WriteModule(string file, string text)
        {
            // For example, file TTool.mod is written to _temp/TTool.mod and returned as
            // TEMP/TTool.mod. A loaded module then reports its FileName as ctrl:TEMP/TTool.mod.
            File.WriteAllText(Path.Combine(_temp, file), text);
            return "TEMP/" + file;
        }

        /// <summary>
        /// Polls every 20 ms for up to 5000 ms, then checks once more, so a condition that turns
        /// true right at the limit still counts. It is used wherever a list filled by event
        /// handlers is checked.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 5000)
            {
                if (condition()) return true;
                Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>
        /// Runs the action, requires a GeneralException and returns its HResult, for comparison
        /// with NotFound and the other codes.
        /// </summary>
        private static int Code(Action action)
        {
            return Assert.Throws<GeneralException>(() => action()).HResult;
        }

        /// <summary>
        /// Returns null when the task has no module of that name, which lets finally blocks delete
        /// only what was actually loaded.
        /// </summary>
        private static ModuleInfo Find(Task task, string name)
        {
            return task.Modules.FirstOrDefault(m => m.Name == name);
        }

        [Fact]
        public void StateAndProperties_ComeFromTheModel()
        {
            // T_ROB1 is task number 0: initiated, in normal execution, running program Program1
            // from entry main, with the single mechanical unit ROB_1.
            Assert.Equal("T_ROB1", _rob1.Name);
            Assert.Equal(0, _rob1.Number);
            Assert.Equal(TaskState.Initiated, _rob1.State);
            Assert.Equal(RobExecutionType.Normal, _rob1.ExecutionType);
            Assert.Equal(RobExecutionLevel.Normal, _rob1.ExecutionLevel);
            Assert.Equal(TaskMotionState.Synchronized, _rob1.MotionState);
            Assert.Equal(TaskMotionState.Synchronized, _rob1.MotionPointerState);
            Assert.Equal(TaskType.Normal, _rob1.Type);
            Assert.Equal(TaskTrustLevel.SysStop, _rob1.TrustLevel);
            Assert.True(_rob1.Motion);
            Assert.Equal(new[] { "ROB_1" }, _rob1.MechUnits);
            Assert.Equal("Program1", _rob1.ProgramName);
            Assert.Equal("main", _rob1.ProductionEntryPoint);
            Assert.Equal(PCPInstructionStatus.NextToExecute, _rob1.PCPInstructionStatus);
            Assert.True(_rob1.ProgramExist);

            // Name and entry point can be written and read back at once. Both are set back before
            // the level checks that follow.
            _rob1.ProgramName = "Renamed";
            _rob1.EntryPoint = "Pick";
            Assert.Equal("Renamed", _rob1.ProgramName);
            Assert.Equal("Pick", _rob1.EntryPoint);
            _rob1.ProgramName = "Program1";
            _rob1.EntryPoint = "main";

            // SetToRoutineAtUserLevel switches to the User level, AbortExecutionLevel leaves it
            // with level None, and ResetPCP brings back Normal.
            _rob1.SetToRoutineAtUserLevel("Pick");
            Assert.Equal(RobExecutionLevel.User, _rob1.ExecutionLevel);
            _rob1.AbortExecutionLevel();
            Assert.Equal(RobExecutionLevel.None, _rob1.ExecutionLevel);
            _rob1.ResetPCP();
            Assert.Equal(RobExecutionLevel.Normal, _rob1.ExecutionLevel);

            // T_BACK is static and Ready, with no motion and no mechanical units, so its
            // MotionPointer is null.
            Assert.Equal(ExecutionState.Ready, _back.ExecutionState);
            Assert.Equal(TaskType.Static, _back.Type);
            Assert.False(_back.Motion);
            Assert.Empty(_back.MechUnits);
            Assert.Equal(TaskMotionState.NotSynchronized, _back.MotionState);
            Assert.Null(_back.MotionPointer);
        }

        [Fact]
        public void ProgramPointer_MovesToRoutinesAndPositions_WithEvents()
        {
            ModuleInfo main = new ModuleInfo("MainModule", _rob1.Info);
            // Handlers append under a lock because WaitFor reads the same lists at the same time.
            List<Task.PCPArgs> pp = new List<Task.PCPArgs>(), mp = new List<Task.PCPArgs>();
            Task.PCPChangeHandler onPP = (s, a) => { lock (pp) pp.Add(a); };
            Task.MotionPointerChangeHandler onMP = (s, a) => { lock (mp) mp.Add(a); };
            _rob1.PCPChange += onPP;
            _rob1.MotionPointerChange += onMP;
            try
            {
                ProgramPointer start = _rob1.ProgramPointer;
                Assert.Equal("main", start.Routine.Name);
                Assert.Equal("MainModule", start.Module.Name);
                // After a reset the pointer sits in main of MainModule, on row 7.
                Assert.Equal(7, start.Position.StartRow);

                // Moving to Pick puts the program pointer in Pick and the motion pointer on row
                // 14. Both events are then expected, matched by routine name and by row.
                _rob1.SetPCPToRoutine(new RoutineInfo("Pick", main));
                Assert.Equal("Pick", _rob1.ProgramPointer.Routine.Name);
                Assert.Equal(14, _rob1.MotionPointer.Position.StartRow);
                Assert.True(WaitFor(() => { lock (pp) return pp.Any(a => a.Routine.Name == "Pick"); }));
                Assert.True(WaitFor(() => { lock (mp) return mp.Any(a => a.PCPPos.StartRow == 14); }));

                // Row 9, column 5 moves the pointer to row 9. SetPCPToRoutineByUrl to Pick then
                // gives row 14 again, the same as SetPCPToRoutine.
                _rob1.SetPCPToPosition(new TextPos(main, 9, 5, 9, 5));
                Assert.Equal(9, _rob1.ProgramPointer.Position.StartRow);
                _rob1.SetPCPToRoutineByUrl(new RoutineInfo("Pick", main));
                Assert.Equal(14, _rob1.ProgramPointer.Position.StartRow);
                // The RoutineInfo overload enters a user routine, and the pointer's Type reads
                // UserRoutine until ResetPCP returns the task to Normal.
                _rob1.SetToRoutineAtUserLevel(new RoutineInfo("main", main));
                Assert.Equal(RobExecutionType.UserRoutine, _rob1.ProgramPointer.Type);
                _rob1.ResetPCP();
                Assert.Equal(RobExecutionType.Normal, _rob1.ExecutionType);

                // A start in step mode moves the pointer to the next statement.
                _rapid.Start(RegainMode.Continue, StartCheck.None, RobUseTSPState.RobUseTSPState_NormalTasks, ExecutionMode.StepOver);
                // From the reset row 7, one step leads to row 8, and the last PCP event carries
                // that row.
                Assert.Equal(8, _rob1.ProgramPointer.Position.StartRow);
                Assert.True(WaitFor(() => { lock (pp) return pp.Last().PCPPos.StartRow == 8; }));
            }
            finally
            {
                _rob1.PCPChange -= onPP;
                _rob1.MotionPointerChange -= onMP;
                // The reset happens after the handlers are removed. The row 7 check after the
                // finally proves the pointer went back.
                _rapid.ResetPCP();
            }
            Assert.Equal(7, _rob1.ProgramPointer.Position.StartRow);
        }

        [Fact]
        public void ProgramPointer_ToAMissingRoutine_IsNotFound()
        {
            ModuleInfo main = new ModuleInfo("MainModule", _rob1.Info);
            // Both a missing routine and the position at row 1, column 1 throw NotFound. The
            // pointer is still on row 7 afterwards, so a failed move changes nothing.
            Assert.Equal(NotFound, Code(() => _rob1.SetPCPToRoutine(new RoutineInfo("NoSuch", main))));
            Assert.Equal(NotFound, Code(() => _rob1.SetPCPToPosition(new TextPos(main, 1, 1, 1, 1))));
            Assert.Equal(7, _rob1.ProgramPointer.Position.StartRow);
        }

        [Fact]
        public void ExecutionStateChange_FollowsStartAndStop()
        {
            List<ExecutionState> states = new List<ExecutionState>();
            // Collects every ExecutionState reported for T_ROB1. After one start and one stop the
            // list must be exactly Started then Stopped, with no other entries.
            Task.ExecutionStateChangeHandler handler = (s, a) => { lock (states) states.Add(a.ExecutionState); };
            _rob1.ExecutionStateChange += handler;
            try
            {
                _rapid.Start(RegainMode.Continue, StartCheck.None, RobUseTSPState.RobUseTSPState_NormalTasks, ExecutionMode.Continous);
                Assert.Equal(ExecutionState.Started, _rob1.ExecutionState);
                _rapid.Stop(StopMode.Stop);
                Assert.Equal(ExecutionState.Stopped, _rob1.ExecutionState);
                Assert.True(WaitFor(() => { lock (states) return states.SequenceEqual(new[] { ExecutionState.Started, ExecutionState.Stopped }); }));
            }
            finally
            {
                _rob1.ExecutionStateChange -= handler;
                // Stops again in case an assert failed while the task was running, and resets the
                // pointer moved by the run.
                _rapid.Stop(StopMode.Stop);
                _rapid.ResetPCP();
            }
        }

        [Fact]
        public void Modules_LoadSaveDelete_WithProgramChangeAndBuildEvents()
        {
            string path = WriteModule("TTool.mod", "MODULE TTool\n  VAR num nCalls:=0;\n  PROC Count()\n    Incr nCalls;\n  ENDPROC\nENDMODULE\n");
            List<Task.ProgramArgs> changes = new List<Task.ProgramArgs>();
            List<BuildStatusType> builds = new List<BuildStatusType>();
            Task.ProgramChangeHandler onChange = (s, a) => { lock (changes) changes.Add(a); };
            // BuildStatus is a plain EventHandler, so its args are cast to Task.BuildStatusArgs to
            // read the status.
            EventHandler onBuild = (s, a) => { lock (builds) builds.Add(((Task.BuildStatusArgs)a).Status); };
            _rob1.ProgramChange += onChange;
            _rob1.BuildStatus += onBuild;
            try
            {
                // LoadModule returns the build result directly. The new module loads as a Program
                // module, whereas user is a System module.
                Assert.Equal(BuildStatusType.OK, _rob1.LoadModule(path, LoadMode.Add));
                ModuleInfo info = Find(_rob1, "TTool");
                Assert.Equal(ModuleType.Program, info.Type);
                Assert.Equal(ModuleType.System, Find(_rob1, "user").Type);
                Assert.True(_rob1.ModuleExist(info));
                using (Module module = new Module(info))
                    Assert.Equal("ctrl:" + path, module.FileName);

                // Saves under a new file name in TEMP, then reads the file back from the local
                // folder.
                _rob1.SaveModule(info, "TEMP", "TTool2.mod");
                Assert.Contains("PROC Count()", File.ReadAllText(Path.Combine(_temp, "TTool2.mod")));
                _rob1.DeleteModule(info);
                Assert.False(_rob1.ModuleExist(info));
                // The load and the delete each raise one TaskStructural change, so two are
                // expected.
                Assert.True(WaitFor(() => { lock (changes) return changes.Count(c => c.Type == Task.ProgramChangeType.TaskStructural) == 2; }));
                Assert.Equal("T_ROB1", changes[0].ChangeInfo.Name);

                // The builds list expects exactly three statuses, in the order OK, SyntaxErrors,
                // OK. The first comes from loading TTool and the second from loading TBad.
                _rob1.LoadModule(WriteModule("TBad.mod", "MODULE TBad\n  PROC p()\n    x := ;\n  ENDPROC\nENDMODULE\n"), LoadMode.Add);
                _rob1.DeleteModule("TBad");
                _rob1.Build();
                Assert.True(WaitFor(() => { lock (builds) return builds.Count == 3; }));
                Assert.Equal(new[] { BuildStatusType.OK, BuildStatusType.SyntaxErrors, BuildStatusType.OK }, builds.ToArray());
            }
            finally
            {
                _rob1.ProgramChange -= onChange;
                _rob1.BuildStatus -= onBuild;
            }
        }

        [Fact]
        public void LoadModule_WithSyntaxError_ListsItsErrors_AndMissingFileIsNotFound()
        {
            string path = WriteModule("TBad.mod", "MODULE TBad\n  PROC p()\n    x := ;\n  ENDPROC\nENDMODULE\n");
            Assert.Equal(BuildStatusType.SyntaxErrors, _rob1.LoadModule(path, LoadMode.Add));
            try
            {
                BuildError error = _rob1.GetBuildErrors().First();
                Assert.Equal("TBad", error.Module);
                Assert.Equal(3u, error.Line);
                Assert.Equal(TaskState.Loaded, _rob1.State);
            }
            finally
            {
                // Deleting TBad clears the build errors, which is checked right after the finally.
                _rob1.DeleteModule("TBad");
            }
            Assert.Empty(_rob1.GetBuildErrors());
            // A missing file and a missing module both throw NotFound.
            Assert.Equal(NotFound, Code(() => _rob1.LoadModule("TEMP/NoSuch.mod", LoadMode.Add)));
            Assert.Equal(NotFound, Code(() => _rob1.DeleteModule("NoSuch")));
        }

        [Fact]
        public void NewModule_AndNewDefaultProgram_LoadTheirTemplates()
        {
            // The SystemModule attribute makes TNew a System module in T_ROB1. NewDefaultProgram
            // adds TMain to the static task.
            _rob1.NewModule("TNew", "TNew.mod", ModuleAttributeType.SystemModule | ModuleAttributeType.NoStepIn);
            _back.NewDefaultProgram("TMain", "TMain.mod");
            try
            {
                Assert.Equal(ModuleType.System, Find(_rob1, "TNew").Type);
                Assert.NotNull(Find(_back, "TMain"));
            }
            finally
            {
                _rob1.DeleteModule("TNew");
                _back.DeleteModule("TMain");
            }
            ModuleAttributeType possible;
            // Asking for ViewOnly, ReadOnly and Encoded together returns false, and possible holds
            // the part that can be set: ReadOnly only.
            Assert.False(_rob1.GetPossibleModuleAttributes(ModuleAttributeType.ViewOnly | ModuleAttributeType.ReadOnly | ModuleAttributeType.Encoded, out possible));
            Assert.Equal(ModuleAttributeType.ReadOnly, possible);
        }

        [Fact]
        public void Programs_SaveUnloadAndLoad()
        {
            // Program2.pgf is saved to TEMP first. The finally reloads that file, so this save is
            // what restores T_ROB2.
            _rob2.SaveProgram("TEMP");
            Assert.True(File.Exists(Path.Combine(_temp, "Program2.pgf")));
            List<Task.ProgramArgs> changes = new List<Task.ProgramArgs>();
            Task.ProgramChangeHandler onChange = (s, a) => { lock (changes) changes.Add(a); };
            _rob2.ProgramChange += onChange;
            try
            {
                // Unloading empties the task: no program, Empty state, an empty name and no
                // program pointer.
                _rob2.UnloadProgram();
                Assert.False(_rob2.ProgramExist);
                Assert.Equal(TaskState.Empty, _rob2.State);
                Assert.Equal(string.Empty, _rob2.ProgramName);
                Assert.Null(_rob2.ProgramPointer);
                // A start with a selected task that has no program is refused with RET_PROG_NOT_LOADED.
                Assert.Equal(unchecked((int)0xC004A800), Code(() => _rapid.Start(RegainMode.Continue, StartCheck.None, RobUseTSPState.RobUseTSPState_NormalTasks, ExecutionMode.Continous)));

                // One file holds two modules. LoadS4Program loads both, and the pointer lands in
                // main, which is in CellA.
                string s4 = WriteModule("Cell.prg", "MODULE CellA\n  PROC main()\n    Feed;\n  ENDPROC\nENDMODULE\nMODULE CellB\n  PROC Feed()\n  ENDPROC\nENDMODULE\n");
                Assert.Equal(BuildStatusType.OK, _rob2.LoadS4Program(s4));
                Assert.Equal(new[] { "CellA", "CellB" }, _rob2.Modules.Select(m => m.Name).ToArray());
                Assert.Equal("main", _rob2.ProgramPointer.Routine.Name);
                // With Add, CellC joins the loaded modules, and the program name becomes CellC.
                _rob2.LoadProgram(WriteModule("CellC.mod", "MODULE CellC\nENDMODULE\n"), LoadMode.Add, false);
                Assert.Equal(new[] { "CellA", "CellB", "CellC" }, _rob2.Modules.Select(m => m.Name).ToArray());
                Assert.Equal("CellC", _rob2.ProgramName);
                // Three ProgramLoad changes are expected from the program operations in this
                // block.
                Assert.True(WaitFor(() => { lock (changes) return changes.Count(c => c.Type == Task.ProgramChangeType.ProgramLoad) == 3; }));
            }
            finally
            {
                // Reloading the saved file gives back Program2 with the Station module only, as
                // checked after the finally.
                Assert.Equal(BuildStatusType.OK, _rob2.LoadProgram("TEMP/Program2.pgf", LoadMode.Add, true));
                _rob2.ProgramChange -= onChange;
            }
            Assert.Equal("Program2", _rob2.ProgramName);
            Assert.Equal(new[] { "Station" }, _rob2.Modules.Select(m => m.Name).ToArray());
        }

        [Fact]
        public void RobotPosition_OfAMotionTask_AndNotOfOthers()
        {
            // For tool0 in wobj0 the translation has X 500 and Z 600, and the string form starts
            // with [[500,0,600]. In the joint target, axis 5 reads 30.
            RobTarget target = _rob1.GetRobTarget("tool0", "wobj0");
            Assert.Equal(500, target.Trans.X);
            Assert.Equal(600, target.Trans.Z);
            Assert.StartsWith("[[500,0,600]", _rob1.GetRobTargetString());
            Assert.Equal(30, _rob1.GetJointTarget().RobAx.Rax_5);
            Assert.StartsWith("[[0,0,0,0,30,0]", _rob1.GetJointTargetString());
            RobJointState[] states = new RobJointState[6];
            // The call fills the given array for six external axes, and every entry reads
            // NoPosition.
            _rob1.GetExternalAxisJointState(6, states);
            Assert.All(states, s => Assert.Equal(RobJointState.NoPosition, s));

            // An unknown tool gives NotFound. The static T_BACK has no robot, so its position
            // calls throw a GeneralException wrapping an InvalidOperationException.
            Assert.Equal(NotFound, Code(() => _rob1.GetRobTargetString("noTool", "wobj0")));
            Assert.IsType<InvalidOperationException>(Assert.Throws<GeneralException>(() => _back.GetRobTargetString()).InnerException);
            Assert.IsType<InvalidOperationException>(Assert.Throws<GeneralException>(() => _back.GetJointTargetString()).InnerException);
        }

        [Fact]
        public void PickLists_AndServiceRoutines()
        {
            PickListCategory[] categories = _rob1.PickListCategories;
            Assert.NotEmpty(categories);
            // At least one pick list category contains the MoveJ instruction.
            Assert.Contains(categories.SelectMany(c => _rob1.GetPickList(c)), i => i.InstructionName == "MoveJ");

            // With true the list is main and Pick. With false it stays empty until a system module
            // holding Calibrate is loaded, and then that routine alone appears, with its full URL.
            Assert.Equal(new[] { "main", "Pick" }, _rob1.GetServiceRoutines(true).Select(r => r.Name).ToArray());
            Assert.Empty(_rob1.GetServiceRoutines(false));
            _rob1.LoadModule(WriteModule("TSvc.sys", "MODULE TSvc(SYSMODULE)\n  PROC Calibrate()\n  ENDPROC\nENDMODULE\n"), LoadMode.Add);
            try
            {
                ServiceRoutineInfo service = _rob1.GetServiceRoutines(false).Single();
                Assert.Equal("Calibrate", service.Name);
                Assert.Equal("RAPID/T_ROB1/TSvc/Calibrate", service.Url);
                Assert.True(service.IsServiceRoutine);
            }
            finally
            {
                _rob1.DeleteModule("TSvc");
            }
        }

        [Fact]
        public void ModifyPositionByUrl_WritesTheRobotPosition_AndRestoreUndoesIt()
        {
            ModuleInfo main = new ModuleInfo("MainModule", _rob1.Info);
            // An empty file name makes SaveModule write the module under its own name into TEMP,
            // which is this path.
            string saved = Path.Combine(_temp, "MainModule.mod");
            List<Task.ProgramArgs> changes = new List<Task.ProgramArgs>();
            Task.ProgramChangeHandler onChange = (s, a) => { lock (changes) changes.Add(a); };
            _rob1.ProgramChange += onChange;
            try
            {
                // Modifying pPick writes the current robot position [500,0,600]. Saving shows it
                // in the file, and a Module change event reports a NewExtension starting at row 3.
                _rob1.ModifyPositionByUrl("RAPID/T_ROB1/MainModule/pPick", false);
                _rob1.SaveModule(main, "TEMP", string.Empty);
                Assert.Contains("pPick:=[[500,0,600]", File.ReadAllText(saved));
                Assert.True(WaitFor(() => { lock (changes) return changes.Any(c => c.Type == Task.ProgramChangeType.Module && c.ChangeInfo.NewExtension.StartRow == 3); }));
                Assert.Equal("MainModule", changes[0].ChangeInfo.Name);

                // Restore brings back the original [600,100,400]. After CommitRobTargetsToCurrent,
                // a later restore returns to the committed value, so [500,0,600] stays.
                _rob1.RestoreRobTargetsToOriginal();
                _rob1.SaveModule(main, "TEMP", string.Empty);
                Assert.Contains("pPick:=[[600,100,400]", File.ReadAllText(saved));

                _rob1.ModifyPositionByUrl("RAPID/T_ROB1/MainModule/pPick", ModPosExternalAxis.Always, false);
                _rob1.CommitRobTargetsToCurrent();
                _rob1.RestoreRobTargetsToOriginal();
                _rob1.SaveModule(main, "TEMP", string.Empty);
                Assert.Contains("pPick:=[[500,0,600]", File.ReadAllText(saved));
                // nCount is a num, not a position, so the call throws NotFound. A robtarget in a
                // read-only module gets the refusal code instead, and its text keeps [1,2,3].
                Assert.Equal(NotFound, Code(() => _rob1.ModifyPositionByUrl("RAPID/T_ROB1/MainModule/nCount", false)));
                _rob1.LoadModule(WriteModule("TRo.mod", "MODULE TRo(READONLY)\n  CONST robtarget pRo:=[[1,2,3],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];\nENDMODULE\n"), LoadMode.Add);
                Assert.Equal(unchecked((int)0xC004FFFE), Code(() => _rob1.ModifyPositionByUrl("RAPID/T_ROB1/TRo/pRo", false)));
                using (Module ro = new Module(Find(_rob1, "TRo")))
                    Assert.Contains("pRo:=[[1,2,3]", ro.Text);
            }
            finally
            {
                _rob1.ProgramChange -= onChange;
                // Reloading MainModule from its file with Replace undoes every modification. TRo
                // is removed only if it was loaded.
                _rob1.LoadModule("T_ROB1/MainModule.mod", LoadMode.Replace);
                if (Find(_rob1, "TRo") != null) _rob1.DeleteModule("TRo");
                _rapid.ResetPCP();
            }
        }

        [Fact]
        public void SymbolSearches_FindTheDeclarationsOfTheTask()
        {
            TextPos all = new TextPos(0, 0, 0, 0);
            string task = "RAPID/T_ROB1";
            // The results are sorted by name, so each comparison ignores the order the search
            // returns.
            Func<SymbolInfo[], string[]> names = r => r.Select(s => s.Name).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "pHome", "pPick" }, names(_rob1.SearchSymbolByDataType(all, "robtarget", SymbolSearchMethod.Block, task, true)));
            Assert.Equal(new[] { "main", "Pick" }, names(_rob1.SearchSymbolBySymbolTypes(all, SymbolType.Procedure, SymbolSearchMethod.Block, task, true)));
            Assert.Equal(new[] { "reg1", "reg2" }, names(_rob1.SearchSymbolsByRegularExpression(all, "reg[0-9]", SymbolSearchMethod.Block, task, true)));
            Assert.Equal(new[] { "nCount" }, names(_rob1.SearchSymbolsByDataTypeAndRegularExpression(all, "num", "n.*", SymbolSearchMethod.Block, task, true)));
            // With data type num this overload finds nCount, reg1 and reg2.
            Assert.Equal(new[] { "nCount", "reg1", "reg2" }, names(_rob1.SearchSymbols(task, "num", true, false, SymbolSearchMethod.Block)));
            // SymbolUrl gives the full path from RAPID. An unknown module in the block throws
            // NotFound.
            SymbolInfo pick = _rob1.SearchSymbols(task + "/MainModule", SymbolType.Procedure, SymbolSearchMethod.Block).Single(s => s.Name == "Pick");
            Assert.Equal("RAPID/T_ROB1/MainModule/Pick", pick.SymbolUrl);
            Assert.Equal(NotFound, Code(() => _rob1.SearchSymbols("RAPID/T_ROB1/NoSuch", SymbolType.Procedure, SymbolSearchMethod.Block)));
        }
    }
}
