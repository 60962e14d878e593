/*
 * Builds a two-thumb range slider from an AbsoluteLayout holding a track, a highlight between the
 * thumbs, two Frame thumbs and a value label above each. Dragging a thumb converts the pan
 * distance into a value, snaps it to the step, and clamps it between the range edge and the other
 * thumb. Setting LowerValue or UpperValue then lays everything out again and raises the matching
 * event. UpdateLayout is where positions are computed; it runs on value, range, format and size
 * changes, and before the layout has a width it only refreshes the label text.
 */
using System;
using Xamarin.Forms;

namespace TeltaVia.Views.Controls.RangeSlider
{
    /// <summary>
    /// Slider with two thumbs that pick a range between MinimumValue and MaximumValue in steps of
    /// StepValue. Each thumb carries a label with its value formatted by ValueLabelStringFormat.
    /// LowerValueChanged and UpperValueChanged follow every change of the two values.
    /// </summary>
    public class RangeSlider : ContentView
    {
        /// <summary>
        /// Sizes in device-independent units; the control's height is LabelHeight + ThumbSize = 48.
        /// </summary>
        private const double ThumbSize = 28;
        private const double LabelHeight = 20;
        private const double TrackHeight = 4;

        public static readonly BindableProperty MinimumValueProperty = BindableProperty.Create(
            nameof(MinimumValue), typeof(double), typeof(RangeSlider), 0d, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty MaximumValueProperty = BindableProperty.Create(
            nameof(MaximumValue), typeof(double), typeof(RangeSlider), 1d, propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// TwoWay, so drag results flow back to the bound source. The callback lays out first and
        /// then raises LowerValueChanged, so handlers see the updated label text.
        /// </summary>
        public static readonly BindableProperty LowerValueProperty = BindableProperty.Create(
            nameof(LowerValue), typeof(double), typeof(RangeSlider), 0d, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var slider = (RangeSlider)bindable;
                slider.UpdateLayout();
                slider.LowerValueChanged?.Invoke(slider, EventArgs.Empty);
            });

        public static readonly BindableProperty UpperValueProperty = BindableProperty.Create(
            nameof(UpperValue), typeof(double), typeof(RangeSlider), 1d, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var slider = (RangeSlider)bindable;
                slider.UpdateLayout();
                slider.UpperValueChanged?.Invoke(slider, EventArgs.Empty);
            });

        /// <summary>
        /// There is no change callback, so a new step takes effect only from the next drag and does
        /// not re-snap the current values.
        /// </summary>
        public static readonly BindableProperty StepValueProperty = BindableProperty.Create(
            nameof(StepValue), typeof(double), typeof(RangeSlider), 0d);

        /// <summary>
        /// Applied directly to the child view, without a relayout.
        /// </summary>
        public static readonly BindableProperty LowerValueLabelStyleProperty = BindableProperty.Create(
            nameof(LowerValueLabelStyle), typeof(Style), typeof(RangeSlider), null,
            propertyChanged: (bindable, oldValue, newValue) => ((RangeSlider)bindable)._lowerLabel.Style = (Style)newValue);

        public static readonly BindableProperty UpperValueLabelStyleProperty = BindableProperty.Create(
            nameof(UpperValueLabelStyle), typeof(Style), typeof(RangeSlider), null,
            propertyChanged: (bindable, oldValue, newValue) => ((RangeSlider)bindable)._upperLabel.Style = (Style)newValue);

        public static readonly BindableProperty TrackHighlightColorProperty = BindableProperty.Create(
            nameof(TrackHighlightColor), typeof(Color), typeof(RangeSlider), Color.Accent,
            propertyChanged: (bindable, oldValue, newValue) => ((RangeSlider)bindable)._trackHighlight.Color = (Color)newValue);

        /// <summary>
        /// The default "{0:F0}" shows no decimals, so 7.6 displays as "8".
        /// </summary>
        public static readonly BindableProperty ValueLabelStringFormatProperty = BindableProperty.Create(
            nameof(ValueLabelStringFormat), typeof(string), typeof(RangeSlider), "{0:F0}", propertyChanged: OnLayoutPropertyChanged);

        private readonly AbsoluteLayout _layout;
        private readonly BoxView _track;
        private readonly BoxView _trackHighlight;
        private readonly View _lowerThumb;
        private readonly View _upperThumb;
        private readonly Label _lowerLabel;
        private readonly Label _upperLabel;
        /// <summary>
        /// The dragged thumb's value when the pan began. TotalX is cumulative from the start, so
        /// each Running update is computed from this base rather than from the current, already
        /// snapped value, and snapping errors do not add up.
        /// </summary>
        private double _panStartValue;

        public event EventHandler LowerValueChanged;

        public event EventHandler UpperValueChanged;

        public RangeSlider()
        {
            _track = new BoxView { Color = Color.LightGray };
            // Takes the default TrackHighlightColor here, because the property callback fires only
            // on a change.
            _trackHighlight = new BoxView { Color = TrackHighlightColor };
            _lowerLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            _upperLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            _lowerThumb = CreateThumb(isLower: true);
            _upperThumb = CreateThumb(isLower: false);

            // Children draw in this order, so the thumbs are added last and appear above the track
            // and labels.
            _layout = new AbsoluteLayout
            {
                HeightRequest = LabelHeight + ThumbSize,
                Children = { _track, _trackHighlight, _lowerLabel, _upperLabel, _lowerThumb, _upperThumb }
            };
            // Positions depend on the layout width, so each size change reruns UpdateLayout; the
            // first size change is what first places the thumbs.
            _layout.SizeChanged += (sender, e) => UpdateLayout();
            Content = _layout;
        }

        public double MinimumValue
        {
            get => (double)GetValue(MinimumValueProperty);
            set => SetValue(MinimumValueProperty, value);
        }

        public double MaximumValue
        {
            get => (double)GetValue(MaximumValueProperty);
            set => SetValue(MaximumValueProperty, value);
        }

        public double LowerValue
        {
            get => (double)GetValue(LowerValueProperty);
            set => SetValue(LowerValueProperty, value);
        }

        public double UpperValue
        {
            get => (double)GetValue(UpperValueProperty);
            set => SetValue(UpperValueProperty, value);
        }

        /// <summary>
        /// 0 lets the thumbs move freely; otherwise values snap to multiples of the step from
        /// MinimumValue.
        /// </summary>
        public double StepValue
        {
            get => (double)GetValue(StepValueProperty);
            set => SetValue(StepValueProperty, value);
        }

        public Style LowerValueLabelStyle
        {
            get => (Style)GetValue(LowerValueLabelStyleProperty);
            set => SetValue(LowerValueLabelStyleProperty, value);
        }

        public Style UpperValueLabelStyle
        {
            get => (Style)GetValue(UpperValueLabelStyleProperty);
            set => SetValue(UpperValueLabelStyleProperty, value);
        }

        public Color TrackHighlightColor
        {
            get => (Color)GetValue(TrackHighlightColorProperty);
            set => SetValue(TrackHighlightColorProperty, value);
        }

        /// <summary>
        /// A composite format with the value as argument 0, for example "{00}:00" for whole hours.
        /// </summary>
        public string ValueLabelStringFormat
        {
            get => (string)GetValue(ValueLabelStringFormatProperty);
            set => SetValue(ValueLabelStringFormatProperty, value);
        }

        private static void OnLayoutPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((RangeSlider)bindable).UpdateLayout();
        }

        /// <summary>
        /// Each thumb gets its own pan recognizer. The captured isLower lets one handler serve both
        /// thumbs.
        /// </summary>
        private View CreateThumb(bool isLower)
        {
            var thumb = new Frame
            {
                WidthRequest = ThumbSize,
                HeightRequest = ThumbSize,
                CornerRadius = (float)(ThumbSize / 2),
                Padding = 0,
                HasShadow = true,
                BackgroundColor = Color.White,
                BorderColor = Color.LightGray
            };

            var pan = new PanGestureRecognizer();
            pan.PanUpdated += (sender, e) => OnThumbPanUpdated(isLower, e);
            thumb.GestureRecognizers.Add(pan);
            return thumb;
        }

        private void OnThumbPanUpdated(bool isLower, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    _panStartValue = isLower ? LowerValue : UpperValue;
                    break;
                case GestureStatus.Running:
                    // Converts pixels to value units. With a layout 328 wide, TrackWidth is 300;
                    // for a range of 0..24, a 50 px drag starting from 6 gives 6 + 50 / 300 * 24 =
                    // 10 before snapping.
                    var value = Snap(_panStartValue + e.TotalX / TrackWidth * (MaximumValue - MinimumValue));
                    if (isLower)
                    {
                        // Clamped to MinimumValue..UpperValue, so the lower thumb stops at the
                        // upper one instead of crossing it.
                        LowerValue = Math.Max(MinimumValue, Math.Min(value, UpperValue));
                    }
                    else
                    {
                        // Clamped to LowerValue..MaximumValue, the mirror of the lower thumb's
                        // rule.
                        UpperValue = Math.Min(MaximumValue, Math.Max(value, LowerValue));
                    }
                    break;
            }
        }

        /// <summary>
        /// Thumbs travel over Width - ThumbSize, so a thumb at either end stays fully inside. The
        /// floor of 1 keeps the pan division finite before layout or on a very narrow control.
        /// </summary>
        private double TrackWidth => Math.Max(1, _layout.Width - ThumbSize);

        private double Snap(double value)
        {
            if (StepValue <= 0)
            {
                return value;
            }

            // Rounds to the nearest step counted from MinimumValue: with min 0 and step 0.5, 2.3
            // gives round(4.6) * 0.5 = 2.5. Math.Round rounds an exact half to the even multiple.
            // The result is not clamped here; the caller does that.
            return MinimumValue + Math.Round((value - MinimumValue) / StepValue) * StepValue;
        }

        private double ToPosition(double value)
        {
            var range = MaximumValue - MinimumValue;
            // A zero or inverted range puts both thumbs at the left edge instead of dividing by
            // zero.
            if (range <= 0)
            {
                return 0;
            }

            // The ratio is clamped to 0..1, so an out-of-range value draws at an end. For example,
            // min 0, max 24, value 6 and TrackWidth 300 give 0.25 * 300 = 75.
            var ratio = Math.Max(0, Math.Min(1, (value - MinimumValue) / range));
            return ratio * TrackWidth;
        }

        private void UpdateLayout()
        {
            // The labels update even before layout, so the text is already right when the first
            // size change positions them.
            _lowerLabel.Text = FormatValue(LowerValue);
            _upperLabel.Text = FormatValue(UpperValue);

            // Without a width there is nothing to position; SizeChanged calls this again once the
            // layout is measured.
            if (_layout == null || _layout.Width <= 0)
            {
                return;
            }

            var lowerX = ToPosition(LowerValue);
            var upperX = ToPosition(UpperValue);
            // Centers the track on the thumb row: 20 + (28 - 4) / 2 = 32.
            var trackY = LabelHeight + (ThumbSize - TrackHeight) / 2;
            // Labels are twice the thumb width (56) and centered over the thumb's center.
            const double labelWidth = ThumbSize * 2;

            AbsoluteLayout.SetLayoutBounds(_track, new Rectangle(ThumbSize / 2, trackY, TrackWidth, TrackHeight));
            // Thumb positions are left edges and the track is offset by half a thumb, so the
            // highlight runs from the lower thumb's center to the upper thumb's center.
            AbsoluteLayout.SetLayoutBounds(_trackHighlight, new Rectangle(lowerX + ThumbSize / 2, trackY, upperX - lowerX, TrackHeight));
            AbsoluteLayout.SetLayoutBounds(_lowerThumb, new Rectangle(lowerX, LabelHeight, ThumbSize, ThumbSize));
            AbsoluteLayout.SetLayoutBounds(_upperThumb, new Rectangle(upperX, LabelHeight, ThumbSize, ThumbSize));
            // Label x is thumb x + 14 - 28; for example, a lowerX of 75 gives 61.
            AbsoluteLayout.SetLayoutBounds(_lowerLabel, new Rectangle(lowerX + ThumbSize / 2 - labelWidth / 2, 0, labelWidth, LabelHeight));
            AbsoluteLayout.SetLayoutBounds(_upperLabel, new Rectangle(upperX + ThumbSize / 2 - labelWidth / 2, 0, labelWidth, LabelHeight));
        }

        private string FormatValue(double value)
        {
            try
            {
                // A null format falls back to "{0}". An invalid format, such as an unmatched
                // brace, throws FormatException, which is caught so the plain value is shown
                // instead.
                return string.Format(ValueLabelStringFormat ?? "{0}", value);
            }
            catch (FormatException)
            {
                return value.ToString();
            }
        }
    }
}
