namespace Oblatix.ManicTime.Shared.ProductivityAndCategories;

/// <summary>
/// A productivity category assigned to a user.
/// </summary>
public sealed record Assignment(int User, string Category);
