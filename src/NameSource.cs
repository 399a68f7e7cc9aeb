/// <summary>
/// Returns a name looked up in StringLookup by a fixed numeric ID.
/// </summary>
internal class NameSource
{
    public string GetName()
    {
        return StringLookup.GetString(35921);
    }
}
