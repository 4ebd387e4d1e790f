/*
 * Module-level attribute carrying one integer Version, which is set only through its constructor.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed partial class RefSafetyRulesAttribute : Attribute
{
    public readonly int Version;

    public RefSafetyRulesAttribute(int a)
        => Version = a;
}
