using System.Reflection;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Shared.Mediator;

/// <summary>
/// The UI request types of the loaded assemblies, by type name.
/// </summary>
public class RequestTypeCache
{
    /// <summary>
    /// Built once, on first lookup, so assemblies loaded after that are not seen. Keys are
    /// Type.Name without namespace.
    /// </summary>
    private readonly Lazy<Dictionary<string, Type>> _types = new(() => AppDomain.CurrentDomain.GetAssemblies()
        .Where(a => !a.IsDynamic)
        .SelectMany(GetLoadableTypes)
        .Where(a => a.GetCustomAttribute<UiRequestAttribute>(false) != null)
        .GroupBy(a => a.Name)
        .ToDictionary(a => a.Key, a => a.First()));

    public Type? GetType(string requestName)
    {
        return _types.Value.GetValueOrDefault(requestName);
    }

    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            // Types that failed to load are null in this array and are dropped.
            return ex.Types.OfType<Type>();
        }
    }
}
