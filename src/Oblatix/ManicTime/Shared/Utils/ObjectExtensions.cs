namespace Oblatix.ManicTime.Shared.Utils;

public static class ObjectExtensions
{
    public static T ThrowIfNull<T>(this T? value) where T : class
    {
        // Example: a missing ServerUser throws with "ServerUser is missing."
        return value ?? throw new InvalidOperationException($"{typeof(T).Name} is missing.");
    }
}
