namespace Microsoft.CodeAnalysis;

/// <summary>
/// An empty marker attribute; its presence is all that matters.
/// </summary>
sealed partial class EmbeddedAttribute : Attribute { }
