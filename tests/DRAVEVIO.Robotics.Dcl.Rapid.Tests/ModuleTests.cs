/*
 * These are integration tests against a controller reached through Rapid. The constructor writes
 * Source as GTest.mod into the controller's HOME folder, loads it into T_ROB1 and opens a Module
 * on it. Dispose deletes every module whose name starts with GTest, which also removes the GTestB
 * and GTestRo modules some tests load. Expected rows and columns refer to the numbered lines of
 * Source, so changing Source shifts most assertions. Errors are checked by comparing the HResult
 * of the thrown exception with three named status codes. The shared Controller collection makes
 * xUnit run these tests one after another with the other tests in that collection.
 */
using System;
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
    /// The module-level work through <see cref="Module"/> (and CopyPasteManager, Routine, Symbol,
    /// Instruction, TargetData) against the controller stand-in. Each test loads its own module GTest
    /// into T_ROB1 and deletes it again.
    /// </summary>
    [Collection("Controller")]
    public class ModuleTests : IDisposable
    {
        /// <summary>
        /// The constants hold the status codes compared with exception HResults. unchecked lets
        /// these high-bit values be stored in an int.
        /// </summary>
        private const int NotFound = unchecked((int)0xC0049000);
        private const int ModuleError = unchecked((int)0xC004FFFE);
        private const int SyntaxError = unchecked((int)0xC004900D);

        /// <summary>
        /// Rows and columns count from 1. For example, count on row 7 spans columns 11 to 15, and
        /// its initial 0 sits at column 18. Row 12, the MoveL line, is the longest line at 86
        /// characters.
        /// </summary>
        internal const string Source =
            "MODULE GTest(NOSTEPIN)\n" +                                                               // 1
            "  RECORD part\n    num id;\n    string label;\n  ENDRECORD\n" +                              // 2-5
            "  CONST robtarget p10:=[[100,0,500],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];\n" +     // 6
            "  VAR num count:=0;\n  PERS bool flag:=TRUE;\n\n" +                                          // 7-9
            "  PROC main()\n" +                                                                         // 10
            "    MoveJ p10,v1000,z50,tool0;\n" +                                                        // 11
            "    MoveL [[200,0,500],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]],v200,fine,tool0;\n" + // 12
            "    IF count > 2 THEN\n      count := 0;\n    ELSE\n      Incr count;\n    ENDIF\n" +          // 13-17
            "    FOR i FROM 1 TO 3 DO\n      TPWrite \"Step\";\n    ENDFOR\n" +                           // 18-20
            "    TEST count\n    CASE 1:\n      WaitTime 1;\n    DEFAULT:\n      Decr count;\n    ENDTEST\n" + // 21-26
            "  ENDPROC\n\n" +                                                                           // 27-28
            "  FUNC num Twice(num x, num y)\n    RETURN x * 2;\n  ENDFUNC\n\n" +                               // 29-32
            "  TRAP OnStop\n    count := 0;\n  ENDTRAP\n" +                                             // 33-35
            "ENDMODULE\n";                                                                              // 36

        /// <summary>
        /// xUnit creates a new instance for each test, so these fields are built afresh for every
        /// test and released in Dispose.
        /// </summary>
        private readonly Rapid _rapid = new Rapid();
        private readonly Task _task = new Task(new TaskInfo("T_ROB1"));
        private readonly Module _module;
        private readonly ModuleInfo _info;

        public ModuleTests()
        {
            // Load asserts an OK build status before the Module is opened on the returned info.
            _info = Load("GTest", Source);
            _module = new Module(_info);
        }

        public void Dispose()
        {
            // The Module is disposed before the modules are deleted. Tests that already deleted
            // GTest leave nothing of that name to match.
            _module.Dispose();
            foreach (ModuleInfo mi in _task.Modules.Where(m => m.Name.StartsWith("GTest")))
                _task.DeleteModule(mi.Name);
            _task.Dispose();
            _rapid.Dispose();
        }

        // Writes a module file under the stand-in's ctrl: folder and loads it into T_ROB1.
        private ModuleInfo Load(string name, string text)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "controller", "HOME");
            // WriteAllText overwrites an earlier file of the same name, so each load reads the
            // text the test just wrote.
            File.WriteAllText(Path.Combine(dir, name + ".mod"), text);
            Assert.Equal(BuildStatusType.OK, _task.LoadModule(name + ".mod", LoadMode.Add));
            // Single throws unless exactly one module of that name is now in the task.
            return _task.Modules.Single(m => m.Name == name);
        }

        private TextPos Pos(int sr, int sc, int er, int ec)
        {
            // Positions made here are bound to GTest's ModuleInfo. An end of -1 leaves the range
            // open to the end.
            return new TextPos(_info, sr, sc, er, ec);
        }

        private static int HResult(Action action)
        {
            // ThrowsAny accepts any exception type, so only the HResult is checked.
            return Assert.ThrowsAny<Exception>(action).HResult;
        }

        [Fact]
        public void OpenModule_ReadsItsInformation()
        {
            Assert.Equal("GTest", _module.Name);
            Assert.Equal(ModuleType.Program, _module.Type);
            Assert.True(_module.Attributes.NoStepIn);
            Assert.False(_module.Attributes.ReadOnly || _module.Attributes.SystemModule);
            Assert.True(_info.IsNoStepIn);
            Assert.False(_info.IsReadOnly);
            // A freshly opened module has no edits. RowCount 36 is the last numbered line of
            // Source, and 86 is the length of row 12.
            Assert.Equal(0, _module.ChangeCount);
            Assert.Equal(36, _module.RowCount);
            Assert.Equal(86, _module.MaxLineLength);
            Assert.EndsWith("GTest.mod", _module.FileName);
            Assert.Equal(new[] { "main:Procedure", "Twice:Function", "OnStop:Trap" },
                _module.Routines.Select(r => r.Name + ":" + r.Type).ToArray());
            Assert.True(Module.Exists(_rapid, _module));
            // Opening a module the task does not hold fails in the constructor with NotFound.
            Assert.Equal(NotFound, HResult(() => new Module(new ModuleInfo("NoSuchModule", _task.Info))));
            // A Module opened before its module is deleted stays usable as an object, and Exists
            // then reports false for it.
            using (Module gone = new Module(_info))
            {
                _task.DeleteModule("GTest");
                Assert.False(Module.Exists(_rapid, gone));
            }
        }

        [Fact]
        public void EditText_ChangesTheSharedTextAndRaisesProgramChange()
        {
            var changes = new System.Collections.Concurrent.BlockingCollection<Task.ProgramArgs>();
            _task.ProgramChange += (s, e) => changes.Add(e);
            // Trailing newlines are trimmed on both sides, so only the content is compared.
            Assert.Equal(Source.TrimEnd('\n'), _module.Text.TrimEnd('\n'));
            Assert.Equal("  VAR num count:=0;\n  PERS bool flag:=TRUE;", _module.GetText(7, 8).TrimEnd('\n'));
            Assert.Equal("count", _module.GetText(Pos(7, 11, 7, 15)));

            // The three edits run in order. First, the 0 at row 7, column 18 is replaced by 5.
            // Next, a line is inserted before row 7, which pushes count to row 8. Last, the third
            // edit inserts after the end of row 8 (column -1), so b becomes row 9. Each edit adds
            // one to ChangeCount.
            _module.SetText(Pos(7, 18, 7, 18), "5", ReplaceMode.ReplaceText);
            _module.SetText(new TextInfo("  VAR num a:=1;\n", Pos(7, 1, 7, 1)), ReplaceMode.InsertBefore);
            _module.SetText(Pos(8, 1, 8, -1), "\n  VAR num b:=2;", ReplaceMode.InsertAfter, QueryMode.Try);
            Assert.Equal("  VAR num a:=1;\n  VAR num count:=5;\n  VAR num b:=2;", _module.GetText(7, 9).TrimEnd('\n'));
            Assert.Equal(3, _module.ChangeCount);
            Task.ProgramArgs first;
            // The event is waited for up to 5 seconds because it arrives on another thread. The
            // first event reports a module change in GTest starting at row 7, the row of the first
            // insertion.
            Assert.True(changes.TryTake(out first, 5000));
            Assert.Equal(Task.ProgramChangeType.Module, first.Type);
            Assert.Equal("GTest", first.ChangeInfo.Name.Trim());
            Assert.Equal(7, first.ChangeInfo.NewExtension.StartRow);

            // a second client of the same module sees the edit
            using (Module other = new Module(_info))
                Assert.Contains("VAR num b:=2;", other.Text);

            // The two inserted lines moved PROC main from row 10 to row 12. The match starts at
            // column 3, after the indent, and its end comes back as -1.
            TextPos found = _module.SearchText(Pos(1, 1, -1, -1), "PROC main");
            Assert.Equal(new[] { 12, 3, -1, -1 }, new[] { found.StartRow, found.StartColumn, found.EndRow, found.EndColumn });
            // At row 12, column 8, inside the name main, the token position has equal start and
            // end columns.
            TextPos token = _module.GetToken(12, 8);
            Assert.Equal(token.StartColumn, token.EndColumn);

            // Row 29 is now main's ENDPROC, the old row 27 plus the two inserted lines.
            _module.CreateProcedure(Pos(29, 1, 29, -1), "Extra");
            Assert.Equal("Extra", _module.GetRoutine("Extra").Name);
            // Setting SystemModule rewrites the header, placing SYSMODULE ahead of the existing
            // NOSTEPIN.
            _module.SetModuleType(ModuleAttributeType.SystemModule, "GTest");
            Assert.StartsWith("MODULE GTest(SYSMODULE,NOSTEPIN)\n", _module.Text);
            Assert.True(_module.Attributes.SystemModule);

            // Rows 13 and 14 now hold MoveJ and MoveL. The range starts at column 5, after the
            // indent, and ends at column 86, the end of the MoveL line.
            TextPos statements = _module.GetStatementsRange(13, 8, 14, 8);
            Assert.Equal(new[] { 13, 5, 14, 86 }, new[] { statements.StartRow, statements.StartColumn, statements.EndRow, statements.EndColumn });
            Assert.False(_module.SyncPers());
            Assert.True(_module.SyncPersStatus);
        }

        [Fact]
        public void EditText_RefusesSyntaxErrorsOnTryAndReadOnlyModules()
        {
            // Replacing MoveJ with IF breaks row 11, so the default query mode refuses it with
            // SyntaxError and does not count a change. QueryMode.Force on row 30 goes through, so
            // ChangeCount is 1.
            Assert.Equal(SyntaxError, HResult(() => _module.SetText(Pos(11, 5, 11, 9), "IF", ReplaceMode.ReplaceText)));
            _module.SetText(Pos(30, 5, 30, 10), "RETURN", ReplaceMode.ReplaceText, QueryMode.Force);
            Assert.Equal(1, _module.ChangeCount);
            // GTestRo is declared READONLY, so even a one-character insert fails with ModuleError
            // and ChangeCount stays 0.
            using (Module ro = new Module(Load("GTestRo", "MODULE GTestRo(READONLY)\nENDMODULE\n")))
            {
                Assert.True(ro.Attributes.ReadOnly);
                Assert.Equal(ModuleError, HResult(() => ro.SetText(new TextPos(ro.Info, 1, 1, 1, 1), "!", ReplaceMode.InsertBefore)));
                Assert.Equal(0, ro.ChangeCount);
            }
        }

        [Fact]
        public void Structure_ObjectsStatementsAndChildren()
        {
            // Row 14, column 8 lies in count := 0; inside the IF. The statement spans columns 7 to
            // 17 and, as the only statement of the THEN branch, is both first and last.
            ObjectInfo stmt = _module.GetStatement(Pos(14, 8, 14, 8));
            Assert.Equal(ObjectType.AssignmentStatement, stmt.Type);
            Assert.Equal(new[] { 14, 7, 14, 17 }, new[] { stmt.Position.StartRow, stmt.Position.StartColumn, stmt.Position.EndRow, stmt.Position.EndColumn });
            Assert.True(stmt.First && stmt.Last);
            // The IF is main's third statement after MoveJ and MoveL, so Index counts from 1 here,
            // and it is neither first nor last.
            ObjectInfo ifStmt = _module.GetStatement(Pos(13, 6, 13, 6));
            Assert.Equal(ObjectType.IfStatement, ifStmt.Type);
            Assert.Equal(3, ifStmt.Index);
            Assert.False(ifStmt.First || ifStmt.Last);
            // Inner gives the smallest object at the position. Here that is the operand count
            // (type num) at row 13, column 9, the literal 2 at column 16, and the name MoveJ on
            // row 11.
            ObjectInfo operand = _module.GetObject(Pos(13, 9, 13, 9), ObjectDestination.Inner);
            Assert.Equal(new[] { "count", "num" }, new[] { _module.GetText(operand.Position), operand.DataType });
            Assert.Equal("2", _module.GetText(_module.GetObject(Pos(13, 16, 13, 16), ObjectDestination.Inner).Position));
            ObjectInfo name = _module.GetObject(Pos(11, 6, 11, 6), ObjectDestination.Inner);
            Assert.Equal("MoveJ", _module.GetText(name.Position));
            // Row 9 is the blank line before PROC main, so there is no statement there and the
            // call throws.
            Assert.ThrowsAny<Exception>(() => _module.GetObject(Pos(9, 1, 9, 1), ObjectDestination.Statement));

            // A range covering the whole module yields the module subtype. Its name part reads
            // GTest, data declarations start at row 6 and routines at row 10.
            var module = Assert.IsType<ObjectChildrenModule>(_module.GetObjectChildren(Pos(1, 1, 36, 9)));
            Assert.Equal("GTest", _module.GetText(module.GetName()));
            Assert.Equal(6, module.GetDataDeclarationList().StartRow);
            Assert.Equal(10, module.GetRoutineDeclarationList().StartRow);
            // The subtype returned depends on the object at the position. main, its IF, FOR and
            // TEST statements each expose their own parts, such as the IF's expression count > 2
            // and ELSE branch starting at row 16.
            var proc = Assert.IsType<ObjectChildrenProcDecl>(_module.GetObjectChildren(_module.ProcedureExtension("main")));
            Assert.Equal("main", _module.GetText(proc.GetName()));
            Assert.Equal(11, proc.GetStatements().StartRow);
            var ifc = Assert.IsType<ObjectChildrenIfStatement>(_module.GetObjectChildren(ifStmt.Position));
            Assert.Equal("count > 2", _module.GetText(ifc.GetExpression()));
            Assert.Equal(16, ifc.GetElseStatement().StartRow);
            var forc = Assert.IsType<ObjectChildrenForStatement>(_module.GetObjectChildren(_module.GetStatement(Pos(18, 5, 18, 5)).Position));
            Assert.Equal("i", _module.GetText(forc.GetName()));
            Assert.Equal("3", _module.GetText(forc.GetToExpression()));
            // For the TEST statement, GetStatements starts at row 25, the Decr under DEFAULT, not
            // the WaitTime under CASE 1 on row 23.
            var test = Assert.IsType<ObjectChildrenTestStatement>(_module.GetObjectChildren(_module.GetStatement(Pos(21, 5, 21, 5)).Position));
            Assert.Equal("count", _module.GetText(test.GetExpression()));
            Assert.Equal(25, test.GetStatements().StartRow);
            TextPos recordDecl, value;
            // The record's declaration range is fed back in to get its children. Its component
            // list starts at row 3, the line after RECORD part.
            _module.GetSymbolDeclaration("RAPID/T_ROB1/GTest/part", out recordDecl, out value);
            var record = Assert.IsType<ObjectChildrenRecordDecl>(_module.GetObjectChildren(recordDecl));
            Assert.Equal("part", _module.GetText(record.GetName()));
            Assert.Equal(3, record.GetRecordComponentList().StartRow);

            TextPos list;
            // The statement list of main covers rows 11 to 26, from MoveJ through ENDTEST.
            _module.GetObjectListExt(DclBase.ControllerUrl + "/RAPID/T_ROB1/GTest/main", RobObjectListType.Statements, out list);
            Assert.Equal(11, list.StartRow);
            Assert.Equal(26, list.EndRow);
        }

        [Fact]
        public void Structure_SymbolsRoutinesAndParameters()
        {
            // Row 11, column 12 falls on p10 in the MoveJ line and resolves to the module-level
            // constant. The blank row 9 returns NoSymbol instead of throwing.
            SymbolInfo p10 = _module.GetSymbol(Pos(11, 12, 11, 12));
            Assert.Equal(SymbolType.Constant, p10.Type);
            Assert.Equal("RAPID/T_ROB1/GTest/p10", p10.SymbolUrl);
            Assert.Equal(SymbolType.NoSymbol, _module.GetSymbol(Pos(9, 1, 9, 1)).Type);
            // By position, the containing routine is returned. Row 30 is inside Twice, while row 7
            // is outside any routine and gives an empty name. By name, a missing routine gives
            // null.
            SymbolInfo routine = _module.GetRoutine(Pos(30, 8, 30, 8));
            Assert.Equal("Twice", routine.Name);
            Assert.Equal(SymbolType.Function, routine.Type);
            Assert.Equal(string.Empty, _module.GetRoutine(Pos(7, 3, 7, 3)).Name);
            Assert.Equal(SymbolType.Function, _module.GetFunction("Twice").Type);
            Assert.Null(_module.GetRoutine("NoSuchRoutine"));

            TextPos decl, value;
            // The declaration starts on row 6, and the value range covers the initial robtarget
            // literal. An unknown symbol URL fails with NotFound.
            _module.GetSymbolDeclaration(p10.SymbolUrl, out decl, out value);
            Assert.Equal(6, decl.StartRow);
            Assert.StartsWith("[[100,0,500]", _module.GetText(value));
            // A position inside Twice gives an extension starting at row 29, and main's extension
            // ends at its ENDPROC on row 27.
            Assert.Equal(new[] { 29, 27 }, new[] { _module.ProcedureExtension(Pos(30, 5, 30, 5)).StartRow, _module.ProcedureExtension("main").EndRow });
            Assert.Equal(NotFound, HResult(() => _module.GetSymbolDeclaration("RAPID/T_ROB1/GTest/nothing", out decl, out value)));

            // The MoveJ call has four arguments: p10, v1000, z50 and tool0. The argument number of
            // the array's second entry maps back to the text v1000.
            ArgumentInfo[] args = _module.GetRoutineArguments(Pos(11, 5, 11, 5));
            Assert.Equal(4, args.Length);
            Assert.Equal("v1000", _module.GetText(_module.GetTextPosFromArgumentNr(Pos(11, 5, 11, 5), args[1].ArgumentNumber)));
            // GetRoutineParameters returns y before x, while GetRoutineInstrParameters further
            // down lists x then y.
            Assert.Equal(new[] { "y", "x" }, _module.GetRoutineParameters("RAPID/T_ROB1/GTest/Twice").Select(p => p.Name).ToArray());
            Assert.Equal(new[] { "id", "label" }, _module.GetRecordComponents("RAPID/T_ROB1/GTest/part").Select(p => p.Name).ToArray());
            SymbolData count = _module.GetSymbolProperties("RAPID/T_ROB1/GTest/count");
            Assert.Equal("num", count.DataType);
            Assert.Equal(SymbolType.Variable, count.SymbolType);

            // Routine and Symbol wrap a URL-built info together with the open Module. Twice is a
            // num function declared at row 29 with two parameters, and part is a record with two
            // components.
            Routine twice = new Routine(RoutineInfo.CreateFromUrl(_info.Url + "/Twice"), _module);
            Assert.Equal(SymbolType.Function, twice.Type);
            Assert.Equal("num", twice.DataType);
            Assert.Equal(29, twice.TextPos.StartRow);
            Assert.Equal(2, twice.RoutineParameters.Length);
            Symbol part = new Symbol(new SymbolInfo("part", "RAPID/T_ROB1/GTest/part", SymbolType.Record), _module);
            Assert.Equal(2, part.RecordComponents.Length);
            Assert.Equal(SymbolType.Record, part.Properties.SymbolType);
        }

        [Fact]
        public void CopyPaste_BetweenAndWithinModules()
        {
            // The returned id marks this copy, and IsMyCopyInTheBuffer confirms the shared buffer
            // still holds it.
            object id = CopyPasteManager.Copy(_module, Pos(7, 1, 7, 20), "tester");
            Assert.True(CopyPasteManager.IsMyCopyInTheBuffer(id));
            using (Module target = new Module(Load("GTestB", "MODULE GTestB\nENDMODULE\n")))
            {
                // Pasting before row 2 of GTestB puts the copied declaration between the header
                // and ENDMODULE.
                CopyPasteManager.Paste(target, new TextPos(target.Info, 2, 1, 2, 1), ReplaceMode.InsertBefore, QueryMode.Try, id);
                Assert.Equal("MODULE GTestB\n  VAR num count:=0;\nENDMODULE", target.Text.TrimEnd('\n'));
                // PasteFromModule takes the text straight from another Module's range. Here the
                // PERS line of row 8 goes to row 3 of GTestB.
                target.PasteFromModule(_module, Pos(8, 1, 8, 24), new TextPos(target.Info, 3, 1, 3, 1), ReplaceMode.InsertBefore);
                Assert.Equal("  PERS bool flag:=TRUE;", target.GetText(3, 3).TrimEnd('\n'));
            }
            // The same-module overload copies row 8 over row 7, so the PERS line replaces count's
            // declaration.
            _module.PasteFromModule(Pos(8, 1, 8, -1), Pos(7, 1, 7, -1), ReplaceMode.ReplaceText);
            Assert.Equal("  PERS bool flag:=TRUE;", _module.GetText(7, 7).TrimEnd('\n'));

            // the copy made before the last ones is stale: refused, and the buffer is reset
            Assert.False(CopyPasteManager.IsMyCopyInTheBuffer(id));
            Assert.ThrowsAny<Exception>(() => CopyPasteManager.Paste(_module, Pos(9, 1, 9, 1), ReplaceMode.InsertBefore, QueryMode.Try, id));
        }

        [Fact]
        public void SearchSymbols_ByTypeKindAndRegex()
        {
            // The range is open-ended and covers the whole module. The num search finds the
            // variable count and the num function Twice, and the routine and regex results are
            // sorted before comparing because no order is asserted.
            TextPos all = Pos(1, 1, -1, -1);
            SymbolInfo[] nums = _module.SearchSymbolByDataType(all, "num", SymbolSearchMethod.Block, _info.Url, false);
            Assert.Equal(new[] { "count", "Twice" }, nums.Select(s => s.Name).ToArray());
            SymbolInfo[] routines = _module.SearchSymbolBySymbolTypes(all, SymbolType.Routine, SymbolSearchMethod.Block, _info.Url, false);
            Assert.Equal(new[] { "main", "OnStop", "Twice" }, routines.Select(s => s.Name).OrderBy(n => n).ToArray());
            SymbolInfo[] byName = _module.SearchSymbolsByRegularExpression(all, "^(p10|flag)$", SymbolSearchMethod.Block, _info.Url, false);
            Assert.Equal(new[] { "flag", "p10" }, byName.Select(s => s.Name).OrderBy(n => n).ToArray());
            // The data type and the name pattern must both match, which leaves only p10.
            SymbolInfo[] both = _module.SearchSymbolsByDataTypeAndRegularExpression(all, "robtarget", "p.*", SymbolSearchMethod.Block, _info.Url, false);
            Assert.Equal("RAPID/T_ROB1/GTest/p10", both.Single().SymbolUrl);
            // A module URL that does not exist fails with NotFound.
            Assert.Equal(NotFound, HResult(() => _module.SearchSymbolByDataType(all, "num", SymbolSearchMethod.Block, "RAPID/T_ROB1/NoModule", false)));
        }

        [Fact]
        public void Templates_AndInstructionEditing()
        {
            // Templates are generated at the MoveJ position on row 11, and missing arguments show
            // up as <EXP>.
            TextPos at = Pos(11, 5, 11, 5);
            TextCollection moveL = _module.GenerateInstructionTemplate("MoveL", at);
            Assert.Contains("MoveL <EXP>", moveL[0].Text);
            int selected;
            TextCollection picked = _module.GenerateInstructionTemplate(new PickListInstruction("MoveJ", "MoveJ", 0, 0, false), at, out selected);
            Assert.StartsWith("MoveJ", picked[0].Text);
            Assert.NotEmpty(_module.GenerateInstructionTemplate("WaitTime", 0, 0, at)[0].Text);
            RapidRulesArgument[] rules = _module.GenerateInstruction("MoveL", 0, 0, at);
            Assert.Contains(rules, r => r.DataType == "robtarget");
            Assert.Contains("num", _module.GenerateDataTypeTemplate("num", at));
            Assert.NotEmpty(_module.GetPreferableDataTypes("MoveL", "ToPoint"));
            // An unknown data type makes template generation fail with ModuleError.
            Assert.Equal(ModuleError, HResult(() => _module.GenerateDataTypeTemplate("nosuchtype", at)));

            InstructionParameter[] instrParams = _module.GetRoutineInstrParameters("RAPID/T_ROB1/GTest/Twice");
            Assert.Equal(new[] { "x:num", "y:num" }, instrParams.Select(p => p.Name + ":" + p.DataType).ToArray());
            // y is Twice's second parameter, so its argument number is 2, and it is required with
            // type num.
            InstructionParameter y = _module.ToInstructionParameter(new SymbolInfo("y", "RAPID/T_ROB1/GTest/Twice/y", SymbolType.Parameter));
            Assert.Equal(new object[] { 2, true, "num" }, new object[] { y.ArgumentNr, y.Required, y.DataType });

            // An Instruction is bound to a position: row 11 gives MoveJ and row 12 gives MoveL.
            // MoveJ's robtarget parameter holds p10, and argument 2 resolves to the symbol v1000.
            Instruction instruction = new Instruction(_info.Url, at, _module);
            Assert.Equal("MoveL", new Instruction(_info.Url, Pos(12, 5, 12, 5), _module).GetInstructionName());
            Assert.Equal("MoveJ", instruction.GetInstructionName());
            InstructionParameter toPoint = instruction.GetInstructionParameters().First(p => p.DataType == "robtarget");
            Assert.Equal("p10", toPoint.Value);
            Assert.Equal(11, instruction.GetInstructionNamePosition().StartRow);
            SymbolInfo speed = null;
            instruction.GetTextPosFromArgumentNr(_info.Url, at, 2, ref speed);
            Assert.Equal("v1000", speed.Name);

            // A copy built from the instruction's information gets one alternative, MoveJ to
            // MoveL. After SetInstructionInfo switches it to MoveL, which no
            // OriginalInstructionName lists, HasMoveTypeAlternative is false.
            Instruction edited = new Instruction(new InstructionInfo(instruction.InstructionInformation), _module);
            edited.InitMoveTypeAlternatives(new[] { new Instruction.AltMoveTypeData { OriginalInstructionName = "MoveJ", AltInstructionName = "MoveL", AltTypeLabel = "Linear" } });
            Assert.Equal("MoveL", edited.MoveTypeAltInstructionName());
            edited.SetInstructionInfo("MoveL", edited.GetInstructionParameters());
            Assert.False(edited.HasMoveTypeAlternative);
        }

        /// <summary>
        /// A complete robtarget is Valid. One whose rotation part has three numbers is Invalid and
        /// names rot as the failing component. 4 2 + does not parse as a num and gives SyntaxError
        /// with no component.
        /// </summary>
        [Theory]
        [InlineData("robtarget", "[[1,2,3],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]", ValidationStatus.Valid, "")]
        [InlineData("robtarget", "[[1,2,3],[1,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]", ValidationStatus.Invalid, "rot")]
        [InlineData("num", "4 2 +", ValidationStatus.SyntaxError, "")]
        public void ValidateData_ReportsValidInvalidAndSyntaxError(string type, string value, ValidationStatus expected, string component)
        {
            string comp;
            Assert.Equal(expected, _module.ValidateData(type, value, out comp));
            Assert.Equal(component, comp);
        }

        [Fact]
        public void ModPos_ModifyOffsetRestoreAndCommit()
        {
            // main holds modifiable positions, while rows 7 to 8 hold none. Targets come back in
            // text order: the named p10 first, then the MoveL literal, listed under the name *.
            TextPos main = _module.ProcedureExtension("main");
            Assert.True(_module.ContainsModPosObjects(main));
            Assert.False(_module.ContainsModPosObjects(Pos(7, 1, 8, -1)));
            TargetCollection targets = _module.ModPossible(main);
            Assert.Equal(new[] { "p10", "*" }, new[] { targets[0].Name, targets[1].Name });
            Assert.Equal("RAPID/T_ROB1/GTest/p10", targets[0].SymbolUrl);

            // The current robot position string is written into p10's declaration on row 6.
            // GetOriginalValue still gives the old literal until CommitToCurrent makes the new
            // value the original.
            string robot = _task.GetRobTargetString();
            using (TargetData named = new TargetData(targets[0]))
            using (TargetData literal = new TargetData(targets[1]))
            {
                named.ModifyPosition(ModPosExternalAxis.Always, false);
                Assert.Contains(":=" + robot + ";", _module.GetText(6, 6));
                string original = string.Empty;
                named.GetOriginalValue(ref original);
                Assert.StartsWith("[[100,0,500]", original);
                named.CommitToCurrent();
                named.GetOriginalValue(ref original);
                Assert.Equal(robot, original);

                string line = _module.GetText(12, 12);
                // The offset is added to the literal's translation: [200,0,500] plus (10, 0, -5.5)
                // gives [210,0,494.5]. RestoreToOriginal brings back the exact row 12 text saved
                // before.
                literal.OffsetRobTarget(new Pos { X = 10, Y = 0, Z = -5.5 }, new Pos(), new ExtJoint(), default(CoordinateSystemType));
                Assert.StartsWith("    MoveL [[210,0,494.5],[0,0,1,0]", _module.GetText(12, 12));
                literal.RestoreToOriginal();
                Assert.Equal(line, _module.GetText(12, 12));
            }
            // Row 7, columns 3 to 5 point at VAR rather than a target, so the modify fails with
            // NotFound. In the READONLY module, modifying pRo (row 2, columns 19 to 21) fails with
            // ModuleError, and the text keeps its value.
            Assert.Equal(NotFound, HResult(() => new TargetData(new TargetInfo("*", _info.Url, Pos(7, 3, 7, 5))).ModifyPosition(false)));
            ModuleInfo ro = Load("GTestRo", "MODULE GTestRo(READONLY)\n  CONST robtarget pRo:=[[1,2,3],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];\nENDMODULE\n");
            Assert.Equal(ModuleError, HResult(() => new TargetData(new TargetInfo("pRo", ro.Url, new TextPos(ro, 2, 19, 2, 21))).ModifyPosition(false)));
            using (Module module = new Module(ro))
                Assert.Contains("pRo:=[[1,2,3]", module.Text);
        }
    }
}
