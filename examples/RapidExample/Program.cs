/*
 * Main keeps one Rapid instance alive across three steps run in order, and it is disposed after
 * them. First the execution state, tasks and task panel are printed. Next, handlers are attached,
 * the program is started and stopped, and the handlers are detached. Last, a module is loaded into
 * T_ROB1, the program pointer is placed on one of its routines and one step is run. The module is
 * then opened, read and edited, and finally deleted. Task and Module objects are obtained by name
 * through static calls, not from the Rapid instance.
 */
using System;
using System.Threading;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace RapidExample
{
    /// <summary>
    /// Connects to the controller (the stand-in beside the program), lists its tasks and task panel,
    /// follows the execution events while it starts and stops the program, and disconnects.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            // The using block disposes Rapid after LoadAndStep. If any step throws, the later
            // steps are skipped, but Rapid is still disposed.
            using (Rapid rapid = new Rapid())
            {
                ListTasks(rapid);
                RunAndStop(rapid);
                LoadAndStep(rapid);
            }
            return 0;
        }

        private static void ListTasks(Rapid rapid)
        {
            Console.WriteLine("Execution: {0}, cycle: {1}", rapid.Execution, rapid.ExecutionCycle);
            foreach (TaskInfo info in rapid.Tasks)
                Console.WriteLine("Task {0} ({1})", info.Name, info.Type);
            foreach (Rapid.TaskPanelItem item in rapid.GetTaskPanel())
                Console.WriteLine("Panel {0}: {1}, motion {2}", item.Name, item.State, item.Motion);
        }

        private static void RunAndStop(Rapid rapid)
        {
            // The handlers are kept in locals so that the same delegate instances can be removed
            // at the end. Removing a newly written lambda would not unsubscribe anything.
            Rapid.ExecutionChangeHandler onChange = (s, e) =>
                Console.WriteLine("Event: {0} {1} in {2}", e.ExecutionEvent, e.ExecutionEventInfo, e.TaskName);
            Rapid.ExecutionStatusChangeHandler onStatus = (s, e) => Console.WriteLine("Event: status {0}", e.Status);
            rapid.ExecutionChange += onChange;
            rapid.ExecutionStatusChange += onStatus;

            // Continuous mode keeps the program running until the Stop below. The task states are
            // printed once while it runs and once after it stops.
            rapid.Start(RegainMode.Continue, StartCheck.None, RobUseTSPState.RobUseTSPState_NormalTasks,
                        ExecutionMode.Continous);
            PrintTaskStates(rapid);
            rapid.Stop(StopMode.Instruction);
            PrintTaskStates(rapid);
            // The wait comes before the handlers are removed. Detaching them right after Stop
            // could drop events still on their way.
            Thread.Sleep(500);   // the events arrive on the event server's thread

            rapid.ExecutionChange -= onChange;
            rapid.ExecutionStatusChange -= onStatus;
        }

        private static void PrintTaskStates(Rapid rapid)
        {
            Console.WriteLine("Execution: {0}", rapid.Execution);
            // Each task's execution state is read through a task reference looked up by name, not
            // from the TaskInfo.
            foreach (TaskInfo info in rapid.Tasks)
                Console.WriteLine("  {0}: {1}", info.Name, Rapid.GetTaskReference(info.Name).ExecutionState);
        }

        // Loads the module that ships with the example (copied to ctrl:Conveyor.mod), lists the task's
        // modules, puts the program pointer on the new routine and steps once.
        private static void LoadAndStep(Rapid rapid)
        {
            // LoadModule gets only the file name, and the printed value is the status it returns.
            Task task = Rapid.GetTaskReference("T_ROB1");
            Console.WriteLine("Load Conveyor.mod: {0}", task.LoadModule("Conveyor.mod", LoadMode.Add));
            foreach (ModuleInfo module in task.Modules)
                Console.WriteLine("Module {0} ({1})", module.Name, module.Type);
            // The routine is addressed by module and routine name, so FeedPart must be declared in
            // a module named Conveyor.
            task.SetPCPToRoutine(new RoutineInfo("FeedPart", new ModuleInfo("Conveyor", task.Info)));
            PrintPointer(task);
            // StepOver mode runs a single step from the pointer set above, so the second
            // PrintPointer shows where that step left it.
            rapid.Start(RegainMode.Continue, StartCheck.None, RobUseTSPState.RobUseTSPState_NormalTasks,
                        ExecutionMode.StepOver);
            PrintPointer(task);
            ShowModule(task);
            // The module is deleted by its module name, not its file name, which removes what
            // LoadModule added.
            task.DeleteModule("Conveyor");
        }

        // Opens the loaded module: its routines, one inserted line, its first lines and its variables.
        private static void ShowModule(Task task)
        {
            // The Module is opened from name and task info and disposed at the end of this block,
            // before LoadAndStep deletes the module.
            using (Module module = new Module(new ModuleInfo("Conveyor", task.Info)))
            {
                foreach (RoutineInfo routine in module.Routines)
                    Console.WriteLine("Routine {0} ({1})", routine.Name, routine.Type);
                module.SetText(new TextPos(module.Info, 2, 1, 2, 1), "  VAR num nSpeed:=100;\n", ReplaceMode.InsertBefore);
                Console.WriteLine(module.GetText(1, 3).TrimEnd());
                // An end row and column of -1 leave the range open to the module's end, so the
                // search covers the whole module.
                foreach (SymbolInfo symbol in module.SearchSymbolBySymbolTypes(new TextPos(1, 1, -1, -1),
                             SymbolType.Variable, SymbolSearchMethod.Block, module.Info.Url, false))
                    Console.WriteLine("Symbol {0} ({1}): {2}", symbol.Name, symbol.Type, symbol.SymbolUrl);
            }
        }

        private static void PrintPointer(Task task)
        {
            // The pointer is read once, and its module, routine and start position are printed
            // from that single value.
            ProgramPointer pp = task.ProgramPointer;
            Console.WriteLine("PP: {0}/{1} at row {2}, column {3}", pp.Module.Name, pp.Routine.Name,
                              pp.Position.StartRow, pp.Position.StartColumn);
        }
    }
}
