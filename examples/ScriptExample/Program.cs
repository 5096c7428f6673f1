using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TalviNex.Script;

namespace ScriptExample
{
    /// <summary>
    /// Compiles the script files named on the command line (default: the sample Hello.cs beside this
    /// program) and prints what the public static Run() of the compiled scripts returns. Scripts may use
    /// the host library SCSLib. A script with errors or warnings opens the compile output dialog.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main( string[] args )
        {
            var files = args.Length > 0 ? args : new[] { Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Hello.cs" ) };

            var compiler = new Compiler();
            compiler.AddReferencedAssembly( typeof( SCSLib.Host ).Assembly.Location );
            Assembly assembly;
            try
            {
                assembly = compiler.Compile( files );
            }
            catch ( Exception ex )
            {
                Console.Error.WriteLine( ex.Message );
                return 1;
            }

            var run = assembly.GetTypes().Select( t => t.GetMethod( "Run", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null ) ).FirstOrDefault( m => m != null );
            if ( run == null )
            {
                Console.Error.WriteLine( "The scripts have no public static Run()." );
                return 1;
            }
            Console.WriteLine( "{0} ({1}): {2}", run.DeclaringType.Name, assembly.GetName().Name, run.Invoke( null, null ) );
            return 0;
        }
    }
}
