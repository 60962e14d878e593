/*
 * Holds a slider's range and value in bindable properties and applies them to the slider once,
 * after all four have changed at least once. Property changes on the behavior only raise flags.
 * When the last flag rises, SetSliderValues writes the bounds in an order that keeps the minimum
 * below the maximum. If DataError is true, it disables the slider instead, and later changes are
 * ignored.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace TeltaVia.Views.Settings
{
    public class FixSliderValuesBindingBehavior : Behavior<Slider>
    {
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double?), typeof(FixSliderValuesBindingBehavior));
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double?), typeof(FixSliderValuesBindingBehavior));
        public static readonly BindableProperty DoubleValueProperty = BindableProperty.Create(nameof(DoubleValue), typeof(double?), typeof(FixSliderValuesBindingBehavior));
        public static readonly BindableProperty DataErrorProperty = BindableProperty.Create(nameof(DataError), typeof(bool?), typeof(FixSliderValuesBindingBehavior));

        /// <summary>
        /// Each flag records that the matching bindable property has changed at least once; none is
        /// ever cleared.
        /// </summary>
        private bool _minimumPropertyChanged;
        private bool _maximumPropertyChanged;
        private bool _valuePropertyChanged;
        private bool _dataErrorPropertyChanged;
        /// <summary>
        /// Set once the values are applied, so later changes, including those SetSliderValues
        /// itself raises, never apply them again.
        /// </summary>
        private bool _sliderBindingFixed;

        public double? Minimum
        {
            get => (double?)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }
        public double? Maximum
        {
            get => (double?)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }
        public double? DoubleValue
        {
            get => (double?)GetValue(DoubleValueProperty);
            set => SetValue(DoubleValueProperty, value);
        }
        public bool? DataError
        {
            get => (bool?)GetValue(DataErrorProperty);
            set => SetValue(DataErrorProperty, value);
        }

        private Slider AssociatedObject { get; set; }

        protected override void OnAttachedTo(Slider slider)
        {
            base.OnAttachedTo(slider);
            AssociatedObject = slider;
            // Bound values for Minimum, Maximum, DoubleValue and DataError arrive through the
            // behavior's own PropertyChanged event.
            PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case nameof(Minimum):
                    _minimumPropertyChanged = true;
                    break;
                case nameof(Maximum):
                    _maximumPropertyChanged = true;
                    break;
                case nameof(DoubleValue):
                    _valuePropertyChanged = true;
                    break;
                case nameof(DataError):
                    _dataErrorPropertyChanged = true;
                    break;
            }

            if (_minimumPropertyChanged && _maximumPropertyChanged && _valuePropertyChanged && _dataErrorPropertyChanged && !_sliderBindingFixed)
            {
                // Set before the call because SetSliderValues may assign DataError, Minimum or
                // Maximum, which re-enters this handler.
                _sliderBindingFixed = true;
                SetSliderValues();
            }
        }

        private void SetSliderValues()
        {
            DataError ??= false;
            if (DataError.Value)
            {
                SetSliderBadValues();
                return;
            }

            // A missing bound falls back to the slider's current one, written back into the
            // behavior's property.
            Minimum ??= AssociatedObject.Minimum;
            Maximum ??= AssociatedObject.Maximum;

            // A negative minimum is set first, since it lies below any non-negative current
            // maximum; otherwise the maximum goes first so it exceeds the current minimum. With
            // the slider at 0..1, a range of 5..20 sets Maximum 20 before Minimum 5, which would
            // otherwise sit above the old maximum of 1.
            if (Minimum < 0)
            {
                AssociatedObject.Minimum = Minimum.Value;
                AssociatedObject.Value = Minimum.Value;
                AssociatedObject.Maximum = Maximum.Value;
                AssociatedObject.Value = DoubleValue ?? 0;
            }
            else
            {
                AssociatedObject.Maximum = Maximum.Value;
                AssociatedObject.Value = Maximum.Value;
                AssociatedObject.Minimum = Minimum.Value;
                AssociatedObject.Value = DoubleValue ?? 0;
            }
        }

        private void SetSliderBadValues()
        {
            // On a data error the slider cannot be moved and shows a placeholder 0..1 range at 0.
            AssociatedObject.IsEnabled = false;
            AssociatedObject.Minimum = 0;
            AssociatedObject.Maximum = 1;
            AssociatedObject.Value = 0;
        }

        protected override void OnDetachingFrom(Slider slider)
        {
            base.OnDetachingFrom(slider);
            AssociatedObject = null;
            PropertyChanged -= OnPropertyChanged;
        }
    }
}
