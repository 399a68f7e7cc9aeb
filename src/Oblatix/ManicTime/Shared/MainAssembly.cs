using System.Reflection;

namespace Oblatix.ManicTime.Shared;

public static class MainAssembly
{
    /// <summary>
    /// The server's own assembly.
    /// </summary>
    public static Assembly Current => typeof(MainAssembly).Assembly;
}
