// A plain stand-in of the host program's library SCSLib, which cannot be had. It only gives scripts
// compiled against the legacy library names one small type to call.
namespace SCSLib
{
    public static class Host
    {
        /// <summary>
        /// The greeting the host gives a script of the given name.
        /// </summary>
        public static string Greet( string scriptName )
        {
            return ( "Hello from the host, " + scriptName );
        }
    }
}
