using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.CodeDom.Compiler;
using System.IO;
using System.Diagnostics;
using System.CodeDom;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Reflection;

namespace TalviNex.Script
{
    public class Compiler : IDisposable
    {
        private bool debuggingEnabled;
        private CodeDomProvider provider = new Microsoft.CSharp.CSharpCodeProvider();
        private Dictionary<string, Assembly> loadedAssemblies = new Dictionary<string, Assembly>();
        private List<string> referencedAssemblies = new List<string>();
        private string scriptRootFolder = Environment.CurrentDirectory;
        private MD5 md5 = new MD5CryptoServiceProvider();

        public Compiler()
        {

            // Each Compiler instance adds its own handler to the current AppDomain. Dispose removes
            // it.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(this.OnAssemblyResolve);

        }

        public void Dispose()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(this.OnAssemblyResolve);
        }

        /// <summary>
        /// assembly resolution hook. cached assemblies are returned first; the old
        /// simcity5lib/simcity5libd names and the SCSLibd name are mapped to SCSLib.
        /// </summary>
        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {

            var parsedName = args.Name.Split( new char[] { ',' } );
            if ( parsedName.Length == 0 )
            {
                return ( null );
            }

            Assembly resolvedAssembly = null;
            // Only the simple name before the first comma is matched. This hits the cache because
            // the output file is named after assemblyName, so the compiled assembly's simple name
            // equals the key.
            if (this.loadedAssemblies.TryGetValue(parsedName[0], out resolvedAssembly))
            {
                return (resolvedAssembly);
            }

            var asmName = parsedName[0].ToLowerInvariant();
            // These names are compared after lowercasing, so any casing of the old names resolves
            // to SCSLib.
            if ( asmName == "simcity5lib" ) 
            {
                return ( Assembly.Load( "SCSLib" ) );
            }
            else if (asmName == "simcity5libd")
            {
                return (Assembly.Load("SCSLib"));
            }
            else if ( asmName == "scslibd" )
            {
                return ( Assembly.Load( "SCSLib" ) );
            }

            return ( null );
        }


        public bool DebuggingEnabled
        {
            get
            {
                return ( debuggingEnabled );
            }
            set
            {
                debuggingEnabled = value;
            }
        }

        public string ScriptFolder
        {
            get
            {
                return ( scriptRootFolder ); 
            }
            set
            {
                // A relative path is resolved against the current directory at the time of
                // setting.
                scriptRootFolder = Path.GetFullPath( value );
            }
        }

        /// <summary>
        /// Add the specified external assembly name to the referenced list.
        /// </summary>
        /// <param name="assemblyName"></param>
        public void AddReferencedAssembly( string assemblyName )
        {
            // Names differing only in case are added once; the name keeps its case for the compiler.
            if ( !referencedAssemblies.Contains( assemblyName, StringComparer.OrdinalIgnoreCase ) )
            {
                referencedAssemblies.Add( assemblyName );
            }
        }

        /// <summary>
        /// Clear the map of cached assemblies.
        /// </summary>
        public void ClearLoadedAssemblies()
        {
            loadedAssemblies.Clear();
        }

        /// <summary>
        /// Compile the specified files and return a content assembly. Takes an explicit assemblyName.
        /// </summary>
        public Assembly Compile(string[] fileNames, string assemblyName)
        {
            try
            {
                Assembly assembly = null;

                // The cache is keyed by assemblyName alone. A repeated name returns the cached
                // assembly even if the source files have changed since. Call ClearLoadedAssemblies
                // to force a rebuild.
                if (!loadedAssemblies.TryGetValue(assemblyName, out assembly))
                {
                    BuildAssembly(fileNames, assemblyName, out assembly);
                }

                return (assembly);

            }
            catch (Exception ex)
            {
                // The message is shown to the user before rethrowing, so callers still see the
                // exception.
                MessageBox.Show(ex.Message);
                throw (ex);
            }
        }

        /// <summary>
        /// Same as Compile, except that the assemblyName is calculated by combining all file names into one string, then computing an md5 hash of that string.
        /// </summary>
        public Assembly Compile(string[] fileNames)
        {
            return ( Compile( fileNames, ComputeAssemblyName( fileNames ) ) );
        }

        /// <summary>
        /// Compute the assembly name as an md5 hash of the string produced by concatenating all input filenames.
        /// </summary>
        private string ComputeAssemblyName(string[] fileNames)
        {
            string nameString = "";
            foreach ( string f in fileNames )
            {
                // Names are joined in order with no separator, so the same files given in a
                // different order hash to a different name.
                nameString += f;
            }

            var bytes = Encoding.UTF8.GetBytes(nameString);
            var hash = md5.ComputeHash(bytes);
            var theName = "";
            foreach ( var byt in hash )
            {
                // Each of the 16 hash bytes is written as hex without padding. For example, 0x0A
                // becomes "A" and 0xFF becomes "FF", so the name is 16 to 32 characters long.
                theName += byt.ToString("X");
            }
            return ( theName );
        }

        /// <summary>
        /// Builds the assembly for this script and caches it.
        /// </summary>
        private void BuildAssembly(string[] fileNames, string assemblyName, out Assembly assembly)
        {
            var parameters = new CompilerParameters();
            var sourceFiles = new List<string>();

            parameters.GenerateExecutable = false;
            // The output goes to the temp folder as a file rather than into memory, and
            // CompiledAssembly loads it from there.
            parameters.OutputAssembly = Path.Combine(Path.GetTempPath(), assemblyName + ".asm");
            parameters.GenerateInMemory = false;

            if (debuggingEnabled)
            {
                parameters.IncludeDebugInformation = true;
            }
            else
            {
                parameters.IncludeDebugInformation = false;
                // Optimization is applied only when debugging is off, since optimized code is
                // harder to step through.
                parameters.CompilerOptions = "/optimize";
            }
            
            foreach (var refAsm in this.referencedAssemblies)
            {
                parameters.ReferencedAssemblies.Add(refAsm);
            }

            foreach ( var fileName in fileNames )
            {
                // Path.Combine keeps an absolute file name as is. Relative names are taken under
                // the script folder.
                sourceFiles.Add( Path.Combine( this.scriptRootFolder, fileName ) );
            }
            
            // compile until it succeeds, the user ignores warnings, or aborts
            bool deciding = true;
            CompilerResults results = null;
            while (deciding)
            {
                // A fresh collection is made on every pass, so each retry gets its own temp files.
                // Passing true keeps those files after compiling.
                parameters.TempFiles = new TempFileCollection(Path.GetTempPath(), true);
                // Each retry compiles again from the files on disk, so source edited while the
                // dialog is open is picked up.
                results = provider.CompileAssemblyFromFile(parameters, sourceFiles.ToArray());

                if (results.Errors.HasErrors || results.Errors.HasWarnings)
                {
                    var dialog = new CompileOutputForm();
                    dialog.Output = results.Output;
                    // Ignore is offered only when the output holds warnings alone. With any error,
                    // the user can only retry or abort, so an assembly with errors is never
                    // returned.
                    dialog.CanIgnore = !(results.Errors.HasErrors);
                    
                    // we also want to echo this to the output window, not just the output form
                    Trace.WriteLine("Begin script errors:--------------------");
                    for (var i = 0; i < results.Output.Count; ++i)
                    {
                        Trace.WriteLine(results.Output[i]);
                    }
                    Trace.WriteLine("End script errors:----------------------");

                    var result = dialog.ShowDialog();
                    dialog.Dispose();
                    if (DialogResult.Abort == result)
                    {
                        throw (new Exception("Script compile failed."));
                    }
                    else if (DialogResult.Ignore == result)
                    {
                        deciding = false;
                    }
                }
                else
                {
                    deciding = false;
                }
            }

            assembly = results.CompiledAssembly;

            // cache this assembly
            this.loadedAssemblies[assemblyName] = assembly;

        }

    }
}
