/*
 * Tests for the script Compiler that compile C# files written into a fresh temporary folder, load
 * the result and call each script's static Run method to check what it returns. A Compiler and a
 * folder are made per test-class instance, and the folder is deleted with its contents on Dispose.
 * The checks cover caching by assembly name, name derivation, path resolution, references, debug
 * output and assembly resolution. Compiles that produce errors or warnings open a modal dialog,
 * which a UI timer drives from inside the compile call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace TalviNex.Script.Tests
{
    public class CompilerTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format makes the folder name unique, so tests running in parallel do not
        /// share script files.
        /// </summary>
        private readonly string folder = Path.Combine( Path.GetTempPath(), "tnx-" + Guid.NewGuid().ToString( "N" ) );
        private readonly Compiler compiler = new Compiler();

        public CompilerTests()
        {
            Directory.CreateDirectory( folder );
            compiler.ScriptFolder = folder;
        }

        public void Dispose()
        {
            Directory.Delete( folder, true );
        }

        private static string UniqueName()
        {
            return "S" + Guid.NewGuid().ToString( "N" );
        }

        private string Script( string file, string className, string body )
        {
            // Wraps the body in a public class whose static Run returns string, so each body must
            // end in a string return.
            File.WriteAllText( Path.Combine( folder, file ), "public class " + className + " { public static string Run() { " + body + " } }" );
            return file;
        }

        private static object Run( Assembly assembly, string className )
        {
            // Passes null as the target because Run is static; GetType returns null if the class
            // name is wrong.
            return assembly.GetType( className ).GetMethod( "Run" ).Invoke( null, null );
        }

        [Fact]
        public void CompileBuildsLoadsAndCachesByNameUntilCleared()
        {
            var files = new[] { Script( "a.cs", "A", "return \"a\";" ) };
            var name = UniqueName();
            // Output is expected in the system temp folder as the assembly name plus ".asm".
            var output = Path.Combine( Path.GetTempPath(), name + ".asm" );

            var first = compiler.Compile( files, name );
            Assert.Equal( "a", Run( first, "A" ) );
            Assert.Equal( name, first.GetName().Name );

            // Deleting the output file shows whether the second call really compiles; the file
            // must stay absent, since the cached assembly is returned.
            File.Delete( output );
            Assert.Same( first, compiler.Compile( files, name ) );
            Assert.False( File.Exists( output ) );

            // After the cache is cleared, the same name compiles again and writes the file anew.
            compiler.ClearLoadedAssemblies();
            compiler.Compile( files, name );
            Assert.True( File.Exists( output ) );
        }

        [Fact]
        public void CompileWithoutNameNamesTheAssemblyFromMd5OfJoinedFileNames()
        {
            var files = new[] { Script( "b1.cs", "B1", "return \"1\";" ), Script( "b2.cs", "B2", "return B1.Run() + \"2\";" ) };
            // The expected name is the MD5 of the file names joined with no separator, each byte
            // in "X" format without padding, so byte 0x0A gives "A", not "0A".
            var hash = MD5.Create().ComputeHash( Encoding.UTF8.GetBytes( "b1.csb2.cs" ) );

            var assembly = compiler.Compile( files );

            Assert.Equal( string.Concat( hash.Select( b => b.ToString( "X" ) ) ), assembly.GetName().Name );
            // B2 calls B1 from another file, so both files must be built into one assembly.
            Assert.Equal( "12", Run( assembly, "B2" ) );
        }

        [Fact]
        public void ScriptFolderResolvesRelativeNamesAndKeepsAbsoluteOnes()
        {
            var sub = Directory.CreateDirectory( Path.Combine( folder, "sub" ) ).FullName;
            var other = Directory.CreateDirectory( Path.Combine( folder, "other" ) ).FullName;
            File.WriteAllText( Path.Combine( sub, "rel.cs" ), "public class Rel { public static string Run() { return Abs.Run() + \"rel\"; } }" );
            File.WriteAllText( Path.Combine( other, "abs.cs" ), "public class Abs { public static string Run() { return \"abs\"; } }" );
            var cwd = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = folder;
                // The relative name is set while the current directory is the test folder;
                // restoring the directory before compiling shows the setter resolves the path at
                // once.
                compiler.ScriptFolder = "sub";
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }

            // "rel.cs" is looked up under ScriptFolder, while the absolute path to abs.cs is used
            // as given.
            var assembly = compiler.Compile( new[] { "rel.cs", Path.Combine( other, "abs.cs" ) }, UniqueName() );

            Assert.Equal( sub, compiler.ScriptFolder );
            Assert.Equal( "absrel", Run( assembly, "Rel" ) );
        }

        [Fact]
        public void AddReferencedAssemblyLetsAScriptUseItsTypes()
        {
            var files = new[] { Script( "host.cs", "UsesHost", "return SCSLib.Host.Greet(\"host.cs\");" ) };
            // Passes the location of the assembly holding SCSLib.Host, so scripts can name its
            // types.
            compiler.AddReferencedAssembly( typeof( SCSLib.Host ).Assembly.Location );

            Assert.Equal( "Hello from the host, host.cs", Run( compiler.Compile( files, UniqueName() ), "UsesHost" ) );
        }

        [Theory]
        [InlineData( true )]
        [InlineData( false )]
        public void DebuggingEnabledChoosesDebugInformationOrOptimizedCode( bool debugging )
        {
            var files = new[] { Script( "d.cs", "D", "return \"d\";" ) };
            var name = UniqueName();
            compiler.DebuggingEnabled = debugging;

            var debuggable = compiler.Compile( files, name ).GetCustomAttribute<DebuggableAttribute>();

            // Debug symbols are expected beside the output as ".asm.mdb" only when debugging is
            // on.
            Assert.Equal( debugging, File.Exists( Path.Combine( Path.GetTempPath(), name + ".asm.mdb" ) ) );
            // Debug builds should carry a DebuggableAttribute that disables JIT optimization;
            // optimized builds must not.
            Assert.Equal( debugging, debuggable != null && debuggable.IsJITOptimizerDisabled );
        }

        [Theory]
        [InlineData( "simcity5lib" )]
        [InlineData( "SimCity5LibD" )]
        [InlineData( "SCSLIBD" )]
        public void LegacyLibraryNamesResolveToSCSLib( string legacyName )
        {
            // Each legacy name, in any letter case shown, is expected to resolve to the already
            // loaded SCSLib assembly.
            Assert.Same( typeof( SCSLib.Host ).Assembly, Assembly.Load( legacyName ) );
        }

        [Fact]
        public void CachedScriptAssemblyResolvesBySimpleName()
        {
            var name = UniqueName();
            var assembly = compiler.Compile( new[] { Script( "r.cs", "R", "return \"r\";" ) }, name );

            // Assembly.Load by the simple name should return the compiled instance from the cache
            // instead of probing disk.
            Assert.Same( assembly, Assembly.Load( name ) );
        }

        /// <summary>
        /// Counts dialogs handled and other windows closed by the timer; xUnit makes a new instance
        /// per test, so they start at zero.
        /// </summary>
        private int dialogsShown, otherWindowsClosed;

        // Runs the compile on this thread while a UI timer (ticking inside the modal loops) acts once on each
        // CompileOutputForm shown and closes any other window (the MessageBox). A dialog still open after 10 s,
        // or a fourth one, is aborted, so no test hangs.
        private Assembly CompileWithDialog( string[] files, Action<CompileOutputForm> act )
        {
            var seen = new Dictionary<Form, Stopwatch>();
            // A Windows Forms timer ticks on this thread's message loop, which the modal dialog
            // keeps pumping while Compile blocks.
            var timer = new Timer { Interval = 100 };
            timer.Tick += ( s, e ) =>
            {
                // ToArray takes a copy, since closing a form changes Application.OpenForms during
                // the loop.
                foreach ( var form in Application.OpenForms.Cast<Form>().ToArray() )
                {
                    var dialog = form as CompileOutputForm;
                    if ( dialog == null )
                    {
                        otherWindowsClosed++;
                        form.Close();
                    }
                    else if ( !seen.ContainsKey( dialog ) )
                    {
                        seen[dialog] = Stopwatch.StartNew();
                        if ( ++dialogsShown <= 3 )
                        {
                            act( dialog );
                        }
                    }
                    else if ( seen[dialog].Elapsed.TotalSeconds > 10 || dialogsShown > 3 )
                    {
                        ButtonOf( dialog, DialogResult.Abort ).PerformClick();
                    }
                }
            };
            timer.Start();
            try
            {
                return compiler.Compile( files, UniqueName() );
            }
            finally
            {
                // Disposing stops the timer so it cannot act on windows in a later test.
                timer.Dispose();
            }
        }

        private static Button ButtonOf( Form dialog, DialogResult result )
        {
            // Single throws unless the dialog has exactly one button with that DialogResult.
            return dialog.Controls.OfType<Button>().Single( b => b.DialogResult == result );
        }

        [Fact]
        public void RetryCompilesAgainFromDiskAfterTheScriptIsFixed()
        {
            var files = new[] { Script( "e.cs", "E", "return undefinedName;" ) };
            string shown = null;
            bool? ignoreEnabled = null;

            var assembly = CompileWithDialog( files, dialog =>
            {
                // The dialog's only TextBox holds the compiler messages.
                shown = dialog.Controls.OfType<TextBox>().Single().Text;
                ignoreEnabled = ButtonOf( dialog, DialogResult.Ignore ).Enabled;
                // The script is fixed on disk before Retry is pressed, so the retry must read the
                // file again.
                Script( "e.cs", "E", "return \"fixed\";" );
                ButtonOf( dialog, DialogResult.Retry ).PerformClick();
            } );

            // One dialog means the retried compile succeeded without showing another.
            Assert.Equal( 1, dialogsShown );
            Assert.Contains( "undefinedName", shown );
            // Ignore is expected to be disabled while errors are listed.
            Assert.False( ignoreEnabled );
            Assert.Equal( "fixed", Run( assembly, "E" ) );
        }

        [Fact]
        public void IgnoreReturnsTheAssemblyBuiltWithWarnings()
        {
            // The unused local yields a warning, not an error, so the dialog appears with Ignore
            // available.
            var files = new[] { Script( "w.cs", "W", "int unused = 1; return \"warned\";" ) };

            var assembly = CompileWithDialog( files, dialog => ButtonOf( dialog, DialogResult.Ignore ).PerformClick() );

            Assert.Equal( 1, dialogsShown );
            Assert.Equal( "warned", Run( assembly, "W" ) );
        }

        [Theory]
        [InlineData( true )]
        [InlineData( false )]
        public void AbortOrClosingTheDialogFailsTheCompile( bool pressAbort )
        {
            // Returning an int from a string method is a compile error, so the dialog appears.
            var files = new[] { Script( "x.cs", "X", "return 42;" ) };

            var ex = Assert.Throws<Exception>( () => CompileWithDialog( files, dialog =>
            {
                if ( pressAbort )
                {
                    ButtonOf( dialog, DialogResult.Abort ).PerformClick();
                }
                else
                {
                    dialog.Close();
                }
            } ) );

            Assert.Equal( "Script compile failed.", ex.Message );
            Assert.Equal( 1, dialogsShown );
            // After Abort or Close, exactly one other window appears and the timer closes it
            // before the exception reaches the test.
            Assert.Equal( 1, otherWindowsClosed );
        }
    }
}
