namespace System.Runtime.CompilerServices;

/// <summary>
/// Indicates that the compiler has emitted null reference information for the containing type or method.
/// </summary>
[AttributeUsage(AttributeTargets.Class
                | AttributeTargets.Struct
                | AttributeTargets.Method
| AttributeTargets.Interface
| AttributeTargets.Delegate,
    Inherited = false,
    AllowMultiple = false)]
internal sealed partial class NullableContextAttribute : Attribute
{
    public readonly byte Flag;

    /// <summary>
    /// Initializes with the given flag.
    /// </summary>
    public NullableContextAttribute(byte a) =>
        Flag = a;
}
