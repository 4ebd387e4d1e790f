/*
 * A labeled decimal parameter whose range, decimal places and increment are fixed at construction.
 * Changes to the value or to the enabled state raise events only when the value differs. It
 * round-trips through invariant-culture text.
 */
using System;
using System.Globalization;

namespace ZenriVel.Sequence.MotionEffects
{
    public class ParmDecimal : IParm
    {
        private decimal value;
        private bool enabled = true;

        public ParmDecimal(string label, decimal minValue, decimal maxValue, int decimalPlaces = 0, decimal increment = 1)
        {
            Label = label;
            MaxValue = maxValue;
            MinValue = minValue;
            DecimalPlaces = decimalPlaces;
            Increment = increment;
        }

        public event EventHandler? ValueChanged;

        public event EventHandler? IsEnabledChanged;

        public string Label { get; }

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


        /// <summary>
        /// The setter stores any value as given; nothing here compares it with MinValue or MaxValue
        /// or rounds it to DecimalPlaces.
        /// </summary>
        public decimal Value
        {
            get => value;
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public int DecimalPlaces { get; }
        public decimal MaxValue { get; }
        public decimal MinValue { get; }
        public decimal Increment { get; }

        public bool UsesAudio => false;

        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Parsing uses the invariant culture, so "1.5" is read as one and a half whatever the user
        /// locale. A failed parse leaves the value unchanged, and a successful one goes through the
        /// setter and may raise ValueChanged.
        /// </summary>
        public void FromString(string s)
        {
            if (decimal.TryParse(s, CultureInfo.InvariantCulture, out var result))
            {
                Value = result;
            }
        }
    }
}
