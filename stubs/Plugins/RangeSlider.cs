// Stand-in for the Xamarin.RangeSlider package: a slider with a lower and an upper thumb.
using System;
using Xamarin.Forms;
using Xamarin.RangeSlider.Common;

namespace Xamarin.RangeSlider.Common
{
    public enum Thumb { Lower, Upper }
}

namespace Xamarin.RangeSlider.Forms
{
    /// <summary>
    /// Two thumbs between MinimumValue and MaximumValue. Setting the values from code stores them as given; a drag
    /// (Slide) clamps them to the range, snaps them to StepValue and raises DragCompleted when the thumbs are let go.
    /// </summary>
    public class RangeSlider : View
    {
        public static readonly BindableProperty LowerValueProperty = Create(nameof(LowerValue), typeof(float), 0f);
        public static readonly BindableProperty UpperValueProperty = Create(nameof(UpperValue), typeof(float), 100f);
        public static readonly BindableProperty MinimumValueProperty = Create(nameof(MinimumValue), typeof(float), 0f);
        public static readonly BindableProperty MaximumValueProperty = Create(nameof(MaximumValue), typeof(float), 100f);
        public static readonly BindableProperty StepValueProperty = Create(nameof(StepValue), typeof(float), 0f);
        public static readonly BindableProperty StepValueContinuouslyProperty = Create(nameof(StepValueContinuously), typeof(bool), false);
        public static readonly BindableProperty LowerValueVisibleProperty = Create(nameof(LowerValueVisible), typeof(bool), true);
        public static readonly BindableProperty MinThumbHiddenProperty = Create(nameof(MinThumbHidden), typeof(bool), false);
        public static readonly BindableProperty MaxThumbHiddenProperty = Create(nameof(MaxThumbHidden), typeof(bool), false);

        static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(RangeSlider), defaultValue);

        public float LowerValue { get => (float)GetValue(LowerValueProperty); set => SetValue(LowerValueProperty, value); }
        public float UpperValue { get => (float)GetValue(UpperValueProperty); set => SetValue(UpperValueProperty, value); }
        public float MinimumValue { get => (float)GetValue(MinimumValueProperty); set => SetValue(MinimumValueProperty, value); }
        public float MaximumValue { get => (float)GetValue(MaximumValueProperty); set => SetValue(MaximumValueProperty, value); }
        /// <summary>The values the thumbs snap to are MinimumValue + k * StepValue; 0 means no snapping.</summary>
        public float StepValue { get => (float)GetValue(StepValueProperty); set => SetValue(StepValueProperty, value); }
        /// <summary>Snap while dragging, not only when the thumbs are let go.</summary>
        public bool StepValueContinuously { get => (bool)GetValue(StepValueContinuouslyProperty); set => SetValue(StepValueContinuouslyProperty, value); }
        /// <summary>Whether the lower thumb's value label is shown.</summary>
        public bool LowerValueVisible { get => (bool)GetValue(LowerValueVisibleProperty); set => SetValue(LowerValueVisibleProperty, value); }
        /// <summary>The lower thumb is hidden and cannot be dragged.</summary>
        public bool MinThumbHidden { get => (bool)GetValue(MinThumbHiddenProperty); set => SetValue(MinThumbHiddenProperty, value); }
        /// <summary>The upper thumb is hidden and cannot be dragged.</summary>
        public bool MaxThumbHidden { get => (bool)GetValue(MaxThumbHiddenProperty); set => SetValue(MaxThumbHiddenProperty, value); }

        /// <summary>The text shown for a thumb's value; null shows the number.</summary>
        public Func<Thumb, float, string> FormatLabel { get; set; }

        public event EventHandler DragCompleted;

        /// <summary>The label text for a thumb, through FormatLabel.</summary>
        public string Label(Thumb thumb)
        {
            float value = thumb == Thumb.Lower ? LowerValue : UpperValue;
            return FormatLabel?.Invoke(thumb, value) ?? value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Drags the visible thumbs to lower and upper and lets go: the values end clamped and snapped, then DragCompleted.</summary>
        public void Slide(float lower, float upper)
        {
            Move(lower, upper, StepValueContinuously);
            Move(lower, upper, true);
            DragCompleted?.Invoke(this, EventArgs.Empty);
        }

        void Move(float lower, float upper, bool snap)
        {
            float min = Math.Min(MinimumValue, MaximumValue), max = Math.Max(MinimumValue, MaximumValue);
            float Fit(float v)
            {
                v = Math.Min(Math.Max(v, min), max);
                if (snap && StepValue > 0)
                    v = Math.Min(min + (float)Math.Round((v - min) / StepValue) * StepValue, max);
                return v;
            }
            float l = MinThumbHidden ? LowerValue : Fit(lower), u = MaxThumbHidden ? UpperValue : Fit(upper);
            if (l > u) { if (MinThumbHidden) u = l; else l = u; } // a thumb cannot pass the other
            LowerValue = l;
            UpperValue = u;
        }
    }
}
