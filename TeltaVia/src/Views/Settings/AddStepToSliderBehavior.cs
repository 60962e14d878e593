/*
 * Snaps a Slider's value to multiples of Step through a ValueChanged handler added on attach and
 * removed on detach; a true DataError at attach leaves the slider unsnapped.
 */
using System;
using Xamarin.Forms;

namespace TeltaVia.Views.Settings
{
    public class AddStepToSliderBehavior : Behavior<Slider>
    {
        public static readonly BindableProperty StepProperty =
            BindableProperty.Create(nameof(Step), typeof(double?), typeof(AddStepToSliderBehavior), default(double?));

        public double? Step
        {
            get => (double?)GetValue(StepProperty);
            set => SetValue(StepProperty, value);
        }

        public static readonly BindableProperty DataErrorProperty =
          BindableProperty.Create(nameof(DataError), typeof(bool?), typeof(AddStepToSliderBehavior), default(bool?));

        public bool? DataError
        {
            get => (bool?)GetValue(DataErrorProperty);
            set => SetValue(DataErrorProperty, value);
        }

        protected override void OnAttachedTo(Slider slider)
        {
            base.OnAttachedTo(slider);
            // Detaching runs the same test, so the add and the remove match only while DataError
            // keeps its value between the two calls.
            if (DataError == true) return;
            slider.ValueChanged += SliderOnValueChanged;
        }

        private void SliderOnValueChanged(object sender, ValueChangedEventArgs valueChangedEventArgs)
        {
            if (!(sender is Slider slider)) return;
            if (Step == null) return;
            // Zero pins the slider at 0 rather than dividing by zero.
            if (Step == 0) { slider.Value = 0; return; }
            // Step 0.5 and NewValue 1.3 give 2.6, rounded to 3, so Value becomes 1.5; the event
            // raised by that set maps 1.5 to itself.
            var newStep = valueChangedEventArgs.NewValue / Step;
            var rem = Math.Round((double)newStep);
            slider.Value = (double)(rem * Step);
        }

        protected override void OnDetachingFrom(Slider slider)
        {
            base.OnDetachingFrom(slider);
            if (DataError == true) return;
            slider.ValueChanged -= SliderOnValueChanged;
        }
    }
}
