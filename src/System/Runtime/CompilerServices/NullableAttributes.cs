/*
 * Attribute holding one byte flag per position in a NullableFlags array. The single-byte
 * constructor wraps its argument in a one-element array, and the array constructor stores the
 * given array as is.
 */
namespace System.Runtime.CompilerServices
{
    using System;

    [AttributeUsage(AttributeTargets.Class
    | AttributeTargets.Property
    | AttributeTargets.Field
    | AttributeTargets.Event
    | AttributeTargets.Parameter
    | AttributeTargets.ReturnValue
    | AttributeTargets.GenericParameter,
        Inherited = false,
        AllowMultiple = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Initializes with the given flag.
        /// </summary>
        public NullableAttribute(byte a) =>
            NullableFlags = new byte[] { a };

        /// <summary>
        /// Initializes with the given flags.
        /// </summary>
        public NullableAttribute(byte[] a) =>
            NullableFlags = a;
    }
}
