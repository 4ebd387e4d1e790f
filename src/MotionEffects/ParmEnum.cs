/*
 * A labeled parameter holding a value of any enum type. It exposes the enum's names with
 * underscores shown as spaces, converts to and from int, and stores the value as its enum name.
 */
using System;
using System.Linq;

namespace ZenriVel.Sequence.MotionEffects
{

    public class ParmEnum<TEnum> : IParm, IParmEnum
        where TEnum : struct, IConvertible, IComparable
    {
        private TEnum value;
        private bool enabled = true;
        private object[] enumStrings;

        public ParmEnum(string label)
        {
            Label = label;
        }

        public event EventHandler? ValueChanged;

        public event EventHandler? IsEnabledChanged;

        public string Label { get; }

        /// <summary>
        /// Built on first use and cached; names follow Enum.GetNames order, and "Fade_In" becomes
        /// "Fade In".
        /// </summary>
        public object[] EnumStrings => enumStrings ??= Enum.GetNames(typeof(TEnum)).Select(s => s.Replace('_', ' ')).OfType<object>().ToArray();

        public bool IsEnabled
        {
            get => enabled;
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    IsEnabledChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public TEnum Value
        {
            get => value;
            set
            {
                if (!this.value.Equals(value))
                {
                    this.value = value;
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool UsesAudio => false;

        public int ToInt() => Convert.ToInt32(Value);
        public void FromInt(int intValue)
        {
            // Unboxing an int into TEnum works only when the enum's underlying type is int; any
            // other type throws InvalidCastException.
            Value = (TEnum)(object)intValue;
        }

        public bool Equals(TEnum otherValue) => Value.Equals(otherValue);

        public void FromString(string stringValue)
        {
            // Expects the underscore form from ToString, not the spaced display text.
            // Enum.TryParse also accepts numeric strings.
            if (Enum.TryParse(stringValue, out TEnum result))
            {
                Value = result;
            }
        }

        public override string ToString() => value.ToString() ?? string.Empty;
    }
}
