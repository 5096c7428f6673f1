// Sample script for ScriptExample, compiled at run time; it calls the host library SCSLib.
public static class Hello
{
    public static string Run()
    {
        return SCSLib.Host.Greet( "Hello.cs" );
    }
}
