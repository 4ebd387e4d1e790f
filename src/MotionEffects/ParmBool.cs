/*
 * A labeled boolean parameter that raises ValueChanged or IsEnabledChanged only when the value
 * actually differs. It is stored as invariant-culture "True" or "False".
 */
using System;

namespace ZenriVel.Sequence.MotionEffects
{
    public class ParmBool : IParm
    {
        private bool value;
        private bool enabled = true;
        public ParmBool(string label)
        {
            Label = label;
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

        public bool Value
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

        public bool UsesAudio => false;

        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// The field is written directly, so loading from a string raises no ValueChanged. Text
        /// that bool.TryParse rejects leaves the value unchanged.
        /// </summary>
        public void FromString(string stringValue)
        {
            if (bool.TryParse(stringValue, out var result))
            {
                value = result;
            }
        }
    }
}
