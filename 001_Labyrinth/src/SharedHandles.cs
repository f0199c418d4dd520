/// <summary>
/// Two static Camera slots reachable from anywhere in the program.
/// </summary>
public sealed class SharedHandles
{
    public static Camera primaryHandle;
    public static Camera secondaryHandle;
}
