namespace Oblatix.ManicTime.Shared.Tagging;

public enum TagMode
{
    /// <summary>
    /// Imported tags are added beside the target's.
    /// </summary>
    Merge,

    /// <summary>
    /// Target tags that overlap an imported tag in time are replaced.
    /// </summary>
    Overwrite
}
