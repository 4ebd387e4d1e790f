/*
 * Holds one integer choice for an effect parameter, with a label and an optional array of display
 * items indexed by that integer. Setting Value or IsEnabled raises its change event only when the
 * new value differs, so repeated assignments stay silent.
 */
using System;

namespace ZenriVel.Sequence.MotionEffects
{
    public class ParmEnum
    {
        int value;
        bool isEnabled = true;

        public event EventHandler ValueChanged;
        public event EventHandler IsEnabledChanged;

        private readonly string label;
        private readonly object[] enums;

        public string Label { get { return label; } }

        public object[] EnumStrings => enums;

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if ( isEnabled != value )
                {
                    isEnabled = value;

                    IsEnabledChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public int Value
        {
            get
            {
                return value;
            }
            set
            {
                if ( this.value != value )
                {
                    this.value = value;

                    ValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public ParmEnum(string label, object[] values = null)
        {
            this.label = label;
            this.enums = values;
        }

        /// <summary>
        /// Compares only the stored integer. This is an overload taking int, not an override of
        /// object.Equals.
        /// </summary>
        public bool Equals(int otherValue)
        {
            return this.Value == otherValue;
        }

        public override string ToString()
        {
            string str = null;

            if (EnumStrings != null)
            {
                // With three items, a Value of 3 or −1 skips the lookup, and ToString returns an
                // empty string.
                if (Value >= 0 && Value < EnumStrings.Length)
                    str = EnumStrings[Value].ToString();
            }

            return str ?? string.Empty;
        }
    }
}
