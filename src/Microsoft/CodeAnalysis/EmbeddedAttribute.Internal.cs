using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Marker attribute declared locally so code can reference it by this name.
    /// </summary>
    internal sealed partial class EmbeddedAttribute : Attribute
    {
    }
}
