/*
 * These tests call the library without any controller connection. They cover reserved-word and
 * identifier checks, status-code checks, parsing of controller URLs into TaskInfo, ModuleInfo and
 * SymbolInfo, TextPos range checks, and ObjectChildren built from a hand-filled child structure.
 * Failures across these APIs arrive as GeneralException with the real cause in InnerException, and
 * most of the failure tests assert that cause. Every expected URL is built from the same
 * controller prefix, so the expected values follow whatever that prefix is.
 */
using System;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Rapid.Tests
{
    /// <summary>
    /// The library logic that runs without a controller: identifier rules, URL rules, text
    /// positions and the evaluation of object child positions.
    /// </summary>
    public class ManagedLogicTests
    {
        /// <summary>
        /// Every absolute URL below is this prefix plus a /RAPID/... path.
        /// </summary>
        private static readonly string Ctrl = DclBase.ControllerUrl;

        /// <summary>
        /// A lower-case endproc is still reserved, which shows the check ignores case. MoveJ, an
        /// instruction name, is not reserved.
        /// </summary>
        [Theory]
        [InlineData("endproc", true)]
        [InlineData("MoveJ", false)]
        public void IsReservedWord_IgnoresCase(string word, bool reserved)
        {
            Assert.Equal(reserved, Rapid.IsReservedWord(word));
        }

        [Fact]
        public void IsError_IntStatusWithTheTopBitIsAnError()
        {
            // unchecked is needed because 0xC0049000 exceeds int.MaxValue. The cast keeps the bit
            // pattern, which gives a negative int that counts as an error, while 0 does not.
            Assert.True(Adapt.IsError(unchecked((int)0xC0049000)));
            Assert.False(Adapt.IsError(0));
        }

        /// <summary>
        /// The cases are: an empty string, a 33-character name, a leading digit, a non-ASCII
        /// letter, and letters with digit and underscore, which pass.
        /// </summary>
        [Theory]
        [InlineData("", ValidIdentifierResult.Empty)]
        [InlineData("a23456789012345678901234567890123", ValidIdentifierResult.ToManyChar)]
        [InlineData("1reg", ValidIdentifierResult.InvalidChar)]
        [InlineData("nö", ValidIdentifierResult.InvalidChar)]
        [InlineData("reg_1", ValidIdentifierResult.OK)]
        public void IsValidIdentifier_GivesEachResultKind(string name, ValidIdentifierResult expected)
        {
            Assert.Equal(expected, Rapid.IsValidIdentifier(name));
        }

        [Fact]
        public void NullWordsRaiseGeneralException()
        {
            // Null input is also wrapped. The NullReferenceException raised inside becomes the
            // InnerException of a GeneralException, so callers only need to catch
            // GeneralException.
            Assert.IsType<NullReferenceException>(
                Assert.Throws<GeneralException>(() => Rapid.IsReservedWord(null)).InnerException);
            Assert.IsType<NullReferenceException>(
                Assert.Throws<GeneralException>(() => Rapid.IsValidIdentifier(null)).InnerException);
        }

        [Theory]
        [InlineData("/RAPID/T_ROB1")]
        [InlineData("/RAPID/T_ROB1/MainModule")]
        public void TaskInfo_CreateFromUrl_TakesTheTaskSegment(string relUrl)
        {
            // A URL at task level or deeper yields the task. Url keeps the prefix and the task
            // segment and drops the deeper MainModule segment.
            TaskInfo info = TaskInfo.CreateFromUrl(Ctrl + relUrl);
            Assert.Equal("T_ROB1", info.Name);
            Assert.Equal(Ctrl + "/RAPID/T_ROB1", info.Url);
        }

        [Fact]
        public void ModuleInfo_CreateFromUrl_SplitsTaskAndModule()
        {
            ModuleInfo info = ModuleInfo.CreateFromUrl(Ctrl + "/RAPID/T_ROB1/MainModule");
            Assert.Equal("MainModule", info.Name);
            Assert.Equal("T_ROB1", info.TaskInfo.Name);
            Assert.Equal(Ctrl + "/RAPID/T_ROB1/MainModule", info.Url);
        }

        [Fact]
        public void CreateFromUrl_RejectsOtherLevels()
        {
            // A URL one level too short fails with ArgumentOutOfRangeException inside
            // GeneralException. /RAPID alone has no task segment, and a task URL has no module
            // segment.
            GeneralException e = Assert.Throws<GeneralException>(() => TaskInfo.CreateFromUrl(Ctrl + "/RAPID"));
            Assert.IsType<ArgumentOutOfRangeException>(e.InnerException);
            e = Assert.Throws<GeneralException>(() => ModuleInfo.CreateFromUrl(Ctrl + "/RAPID/T_ROB1"));
            Assert.IsType<ArgumentOutOfRangeException>(e.InnerException);
        }

        [Fact]
        public void SymbolInfo_SplitsItsUrl()
        {
            // SymbolUrl drops the controller prefix and the leading slash. ModuleUrl and TaskUrl
            // keep the prefix and cut trailing segments, so .../MainModule/reg1 gives
            // .../MainModule and .../T_ROB1.
            SymbolInfo symbol = new SymbolInfo("reg1", Ctrl + "/RAPID/T_ROB1/MainModule/reg1", SymbolType.Variable);
            Assert.Equal("RAPID/T_ROB1/MainModule/reg1", symbol.SymbolUrl);
            Assert.Equal(Ctrl + "/RAPID/T_ROB1/MainModule", symbol.ModuleUrl);
            Assert.Equal(Ctrl + "/RAPID/T_ROB1", symbol.TaskUrl);

            // This symbol's URL ends at the task and has no module segment, so reading ModuleUrl
            // throws.
            SymbolInfo task = new SymbolInfo("T_ROB1", Ctrl + "/RAPID/T_ROB1");
            Assert.IsType<ArgumentOutOfRangeException>(
                Assert.Throws<GeneralException>(() => task.ModuleUrl).InnerException);
        }

        [Theory]
        [InlineData(2, 4, 5, 10)]
        [InlineData(7, 3, -1, -1)]
        public void TextPos_AcceptsRangesInOrderOrOpenEnded(int sr, int sc, int er, int ec)
        {
            // Ends of -1 mark an open range. They are stored as given and pass the order check
            // even when the start is 7, 3.
            TextPos pos = new TextPos(sr, sc, er, ec);
            Assert.Equal(new[] { sr, sc, er, ec }, new[] { pos.StartRow, pos.StartColumn, pos.EndRow, pos.EndColumn });
        }

        [Theory]
        [InlineData(7, 0, 5, 0, "EndRow")]
        [InlineData(3, 9, 3, 4, "EndColumn")]
        public void TextPos_RejectsReversedRanges(int sr, int sc, int er, int ec, string part)
        {
            // A range that ends before it starts is rejected. Row 7 to row 5 fails on EndRow, and
            // row 3 from column 9 to column 4 fails on EndColumn. The message names the failing
            // field.
            GeneralException e = Assert.Throws<GeneralException>(() => new TextPos(sr, sc, er, ec));
            Assert.IsType<ArgumentOutOfRangeException>(e.InnerException);
            Assert.Contains(part, e.Message);
        }

        /// <summary>
        /// Builds the ObjectChildren of a variable declaration in T_ROB1's MainModule, filling only
        /// P3, which GetName reads. All other child parts keep their default values.
        /// </summary>
        private static ObjectChildren Declaration(int sr, int sc, int er, int ec)
        {
            ModuleInfo module = new ModuleInfo("MainModule", new TaskInfo("T_ROB1"), ModuleType.Program);
            AdaptModule.RobObjectChildren children = new AdaptModule.RobObjectChildren();
            children.P3.startLine = sr;
            children.P3.startCol = sc;
            children.P3.endLine = er;
            children.P3.endCol = ec;
            return new ObjectChildren(ObjectType.VariableDeclaration, module, children);
        }

        /// <summary>
        /// Three cases count as an absent part: all zeros, an end row before the start row, and an
        /// end column before the start column on the same row. In each, GetName returns the shared
        /// TextPos.Empty instance itself, as Assert.Same checks.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 0, 0)]
        [InlineData(5, 2, 4, 8)]
        [InlineData(4, 6, 4, 5)]
        public void ObjectChildren_AbsentPartIsEmpty(int sr, int sc, int er, int ec)
        {
            Assert.Same(TextPos.Empty, Declaration(sr, sc, er, ec).GetName());
        }

        [Fact]
        public void ObjectChildren_GivesThePartSpanInItsModule()
        {
            // The returned TextPos carries the module the ObjectChildren was built for, so its
            // ModuleInfo.Url ends in /RAPID/T_ROB1/MainModule.
            TextPos name = Declaration(4, 8, 4, 12).GetName();
            Assert.Equal(new[] { 4, 8, 4, 12 }, new[] { name.StartRow, name.StartColumn, name.EndRow, name.EndColumn });
            Assert.Equal(Ctrl + "/RAPID/T_ROB1/MainModule", name.ModuleInfo.Url);
        }

        [Fact]
        public void ObjectChildren_PartOfAnotherKindThrows()
        {
            // A variable declaration has no Statements part. Asking for one throws
            // InvalidOperationException wrapped in GeneralException, and the message names the
            // part and the object type.
            GeneralException e = Assert.Throws<GeneralException>(() => Declaration(4, 8, 4, 12).GetStatements());
            Assert.IsType<InvalidOperationException>(e.InnerException);
            Assert.Equal("Statements is not a part of VariableDeclaration", e.Message);
        }
    }
}
