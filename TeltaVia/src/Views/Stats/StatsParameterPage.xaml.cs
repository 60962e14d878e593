/*
 * Draws a day's worth of StatsParameterItem values as a SkiaSharp line chart, with a draggable
 * pointer that shows the exact time and value of the nearest point and a range slider that limits
 * which hours are shown. When the view model sends "StatsParametersReadyMessage", the callback
 * clears _isSkiaInitialized, asks for a repaint and resets the slider to the whole day. The next
 * paint then rebuilds the cached scale and visible-item list and writes pixel coordinates into
 * each visible item; the touch handler and the slider handlers depend on those cached values.
 * Touches and accepted slider changes update the shared pointer and hour-range fields, and then
 * invalidate the surface so the chart is drawn again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using TeltaVia.Models.Stats;
using TeltaVia.ViewModels.Stats;
using TeltaVia.Views.Common;
using TeltaVia.Views.Common.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Stats
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatsParameterPage : BaseContentPage<StatsParameterPageViewModel>
    {
        /// <summary>
        /// Chart line and fill gradient, pointer line, and value-box background colours.
        /// </summary>
        private const string TopBarBackgroundColor = "#1A77BA";
        private const string AppRedColor = "#E82E2F";
        private const string StateParameterColor = "#72B412";
        /// <summary>
        /// Epsilon for float equality checks on hour bounds and on a flat data range.
        /// </summary>
        private const float Tolerance = 0.0001f;

        /// <summary>
        /// These paints are reused on every frame. Text paints are built per call instead, because
        /// their size depends on SkScale.
        /// </summary>
        private SKPaint AxesMajorPaint { get; } = new SKPaint
            {Color = SKColors.Black, IsAntialias = true, StrokeWidth = 1};

        /// <summary>
        /// The dash pattern is 5 px on and 5 px off with a phase of 20. Despite the suffix, this
        /// paint draws the horizontal value rulers, while AxesMinorPaintY draws the vertical time
        /// rulers.
        /// </summary>
        private SKPaint AxesMinorPaintX { get; } = new SKPaint
        {
            Style = SKPaintStyle.Stroke, Color = SKColors.Gray, IsAntialias = true, StrokeWidth = 1,
            StrokeCap = SKStrokeCap.Round, PathEffect = SKPathEffect.CreateDash(new[] {5f, 5f}, 20)
        };

        private SKPaint AxesMinorPaintY { get; } = new SKPaint
            {Color = SKColors.LightGray, IsAntialias = true, StrokeWidth = 1};

        private SKPaint ChartPaint { get; } = new SKPaint
        {
            Style = SKPaintStyle.Stroke, Color = SKColor.Parse(TopBarBackgroundColor), IsAntialias = true, StrokeWidth = 1
        };

        private SKPaint PointerPaint { get; } = new SKPaint
        {
            Style = SKPaintStyle.Stroke, Color = SKColor.Parse(AppRedColor), IsAntialias = true, StrokeWidth = 3,
            StrokeCap = SKStrokeCap.Round
        };

        private SKPaint ExactTimeTextFrame { get; } = new SKPaint
            {Style = SKPaintStyle.Fill, Color = SKColors.Black, IsAntialias = true};

        private SKPaint ExactValueTextFrame { get; } = new SKPaint
            {Style = SKPaintStyle.Fill, Color = SKColor.Parse(StateParameterColor), IsAntialias = true};

        /// <summary>
        /// Copied from the view model when the chart is initialized, and appended to every value
        /// label.
        /// </summary>
        private string _parameterUnit;

        /// <summary>
        /// These fields are filled in by the initialization block of the paint handler and are read
        /// until the next reset. Coordinates are in canvas pixels.
        /// </summary>
        private float _canvasWidth;
        private float _canvasHeight;
        private List<StatsParameterItem> _data;
        private List<StatsParameterItem> _visibleData;
        private StatsParameterItem _firstDataItem;
        private StatsParameterItem _lastDataItem;
        private float _minDataValue;
        private float _maxDataValue;
        private float _minChartValue;
        private float _maxChartValue;
        /// <summary>
        /// These pad the value axis by a quarter of the data range at each end. Example: data from
        /// 10 to 20 gives a chart range of 7.5 to 22.5.
        /// </summary>
        private float _minChartValueModificator = 0.25f;
        private float _maxChartValueModificator = 0.25f;
        private float _chartRangeX;
        /// <summary>
        /// Pixels per second of the selected hour range.
        /// </summary>
        private float _chartRangeMatchCoeffX;
        private float _chartRangeY;
        private float _chartRangeMatchCoeffY;

        /// <summary>
        /// While dragging, this can sit between data points; on release it snaps to
        /// _pointerDataItem.
        /// </summary>
        private float _pointerX;
        private StatsParameterItem _pointerDataItem;

        public StatsParameterPage()
        {
            InitializeComponent();

            // The view model raises this message once its items are ready, which triggers a full
            // re-initialization of the chart.
            MessagingCenter.Instance.Subscribe<StatsParameterPageViewModel>(
                this,
                "StatsParametersReadyMessage",
                StatsParametersReadyMessageCallback);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Turns off the flyout swipe gesture while this page is shown. The flyout can be the
            // main page itself or the current page of a NavigationPage root. OnDisappearing checks
            // the same two shapes to turn it back on.
            if (Application.Current.MainPage is Xamarin.Forms.FlyoutPage flyout)
            {
                flyout.IsGestureEnabled = false;
            }
            else if (Application.Current.MainPage is Xamarin.Forms.NavigationPage navigation &&
                     navigation.CurrentPage is Xamarin.Forms.FlyoutPage innerFlyout)
            {
                innerFlyout.IsGestureEnabled = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Application.Current.MainPage is Xamarin.Forms.FlyoutPage flyout)
            {
                flyout.IsGestureEnabled = true;
            }
            else if (
                Application.Current.MainPage is Xamarin.Forms.NavigationPage navigation &&
                navigation.CurrentPage is Xamarin.Forms.FlyoutPage innerFlyout)
            {
                innerFlyout.IsGestureEnabled = true;
            }
        }

        private void StatsParametersReadyMessageCallback(StatsParameterPageViewModel viewModel)
        {
            // Clearing the flag makes the next paint recompute ranges and coordinates from the new
            // items, instead of reusing the cached ones.
            _isSkiaInitialized = false;
            SkCanvasView.InvalidateSurface();
            // Resets the hour range to the full day, 0 to 24, without firing the slider handlers.
            InitializeRangeSlider();
        }

        /// <summary>
        /// This is null when the BindingContext is not this view model type, and the paint handler
        /// then returns early.
        /// </summary>
        public StatsParameterPageViewModel StatsParameterPageViewModel =>
            BindingContext as StatsParameterPageViewModel;

        /// <summary>
        /// These text paints are created fresh on each call so that their size follows the current
        /// pixel density.
        /// </summary>
        private SKPaint AxesTextPaint()
        {
            return new SKPaint
            {
                Color = SKColor.Parse(TopBarBackgroundColor),
                IsAntialias = true,
                TextSize = 10 * SkScale,
                TextAlign = SKTextAlign.Center
            };
        }

        private SKPaint ExactTimeTextPaint()
        {
            return new SKPaint
            {
                Color = SKColors.White,
                TextSize = 16 * SkScale,
                IsAntialias = true,
            };
        }

        private SKPaint ExactTimeValuePaint()
        {
            return new SKPaint
            {
                Color = SKColors.White,
                TextSize = 16 * SkScale,
                IsAntialias = true,
                TextAlign = SKTextAlign.Center
            };
        }

        /// <summary>
        /// Margins are 20 device-independent units, converted to canvas pixels.
        /// </summary>
        private float ChartAreaMarginLeft => 20 * SkScale;
        private float ChartAreaMarginRight => 20 * SkScale;
        private float ChartAreaMarginBottom => 20 * SkScale;
        /// <summary>
        /// Ratio of canvas pixels to Xamarin layout units. Example: a canvas 1080 px wide in a view
        /// 360 units wide gives 3.
        /// </summary>
        private float SkScale => SkCanvasView.CanvasSize.Width / (float) SkCanvasView.Width;


        private bool _isSkiaInitialized;

        private void SkCanvasView_OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            // With no items there is nothing to scale against, so the surface is left as it is.
            if (StatsParameterPageViewModel?.StatsParameterItems == null ||
                StatsParameterPageViewModel?.StatsParameterItems.Count == 0) return;

            var canvas = e.Surface.Canvas;

            void DrawAxes()
            {
                // DRAW AXES             
                canvas.DrawLine(ChartAreaMarginLeft - 10, _canvasHeight - ChartAreaMarginBottom,
                    _canvasWidth - ChartAreaMarginRight, _canvasHeight - ChartAreaMarginBottom,
                    AxesMajorPaint); //X axis between points               
                canvas.DrawLine(ChartAreaMarginLeft, 0, ChartAreaMarginLeft, _canvasHeight - ChartAreaMarginBottom,
                    AxesMajorPaint); // Y axis        

                // Y labels and rulers                
                for (var i = 0; i < 5; ++i)
                {
                    // The five rulers sit at 1/6 through 5/6 of the plot height. With both
                    // modificators at 0.25, the maximum value maps to 1/6 of the height and the
                    // minimum to 5/6. For range r: the top padding is 0.25r out of a 1.5r span, so
                    // labels that step by r/4 line up with the rulers.
                    var y = (_canvasHeight - ChartAreaMarginBottom) / 6 * (i + 1);
                    // Rotating by 270 around the label anchor draws the text vertically. The
                    // matching 90-degree rotation below restores the canvas orientation.
                    canvas.RotateDegrees(270, ChartAreaMarginLeft - 7 * SkScale, y);

                    // When all values are equal, every label shows the same number, because this
                    // uses the real data range rather than the padded 0.01.
                    var pointValue = _maxDataValue - ((_maxDataValue - _minDataValue) / 4 * i);

                    // Values above 100 are rounded to whole numbers using banker's rounding, so
                    // 122.5 gives 122 and 123.5 gives 124. Smaller values keep up to three
                    // decimals.
                    var formattedText = pointValue > 100
                        ? Math.Round(pointValue, MidpointRounding.ToEven).ToString("0.###")
                        : pointValue.ToString("0.###");

                    canvas.DrawText(formattedText + _parameterUnit, ChartAreaMarginLeft - 7 * SkScale, y,
                        AxesTextPaint());
                    canvas.RotateDegrees(90, ChartAreaMarginLeft - 7 * SkScale, y);
                    canvas.DrawLine(ChartAreaMarginLeft - 10, y, ChartAreaMarginLeft, y, AxesMajorPaint);
                    canvas.DrawLine(ChartAreaMarginLeft, y, _canvasWidth - ChartAreaMarginRight, y, AxesMinorPaintX);
                }

                // X labels and rulers
                // Only the hour-of-day is used for the labels, so the base date does not matter.
                var firstTime = DateTime.Today.AddHours(LowerValue);

                // Seven ticks divide the plot width into six equal time intervals.
                for (var i = 0; i < 7; ++i)
                {
                    var x = ChartAreaMarginLeft + (_canvasWidth - ChartAreaMarginLeft - ChartAreaMarginRight) / 6 * i;
                    canvas.DrawLine(x, _canvasHeight - ChartAreaMarginBottom, x,
                        _canvasHeight - ChartAreaMarginBottom + 10, AxesMajorPaint);
                    canvas.DrawLine(x, 0, x, _canvasHeight - ChartAreaMarginBottom, AxesMinorPaintY);

                    // With an upper bound of 24, the last tick falls on the next midnight, which
                    // HH:mm would print as 00:00.
                    if (i == 6 && Math.Abs(24 - UpperValue) < Tolerance)
                    {
                        // In case of upper value limited be 24 (not default it is 23:59)
                        canvas.DrawText("24:00", x,
                            _canvasHeight - ChartAreaMarginBottom + 10 + 10 * SkScale, AxesTextPaint());
                    }
                    else
                    {
                        // Example: for a range of 6 to 18, ticks fall every 2 hours, from 06:00 to
                        // 18:00.
                        var time = firstTime.AddHours((UpperValue - LowerValue) / 6 * i);
                        canvas.DrawText(time.ToString("HH:mm"), x, _canvasHeight - ChartAreaMarginBottom + 10 + 10 * SkScale,
                            AxesTextPaint());
                    }
                }
            }

            // Strokes the line through the visible points, then closes the same path down to the x
            // axis so the area under the line can be filled with a gradient.
            void DrawChartLine()
            {
                var path = new SKPath();
                foreach (var visibleDataItem in _visibleData)
                {
                    // This repeats the visibility filter used in initialization, so only items
                    // that have coordinates are plotted.
                    if (visibleDataItem.Time.Hour < LowerValue) continue;
                    if (visibleDataItem.Time.Hour >= UpperValue) continue;

                    if (path.PointCount == 0)
                    {
                        path.MoveTo(visibleDataItem.CoordinateX, visibleDataItem.CoordinateY);
                    }

                    path.LineTo(visibleDataItem.CoordinateX, visibleDataItem.CoordinateY);
                }

                canvas.DrawPath(path, ChartPaint);

                path.LineTo(_lastDataItem.CoordinateX, _canvasHeight - ChartAreaMarginBottom - 1);
                path.LineTo(_firstDataItem.CoordinateX, _canvasHeight - ChartAreaMarginBottom - 1);
                path.LineTo(_firstDataItem.CoordinateX, _firstDataItem.CoordinateY);
                path.Close();

                canvas.Save();
                // The gradient runs from the top of the filled area (chart colour) to its bottom
                // (transparent). Clipping to the path keeps the rectangle fill under the line.
                path.GetTightBounds(out var rect);
                canvas.ClipPath(path, SKClipOperation.Intersect, true);

                using (var paint = new SKPaint())
                {
                    paint.Shader = SKShader.CreateLinearGradient(
                        new SKPoint(rect.MidX, rect.Top), new SKPoint(rect.MidX, rect.Bottom),
                        new[] {SKColor.Parse(TopBarBackgroundColor), SKColors.Transparent},
                        new[] {0f, 1f}, SKShaderTileMode.Repeat);
                    canvas.DrawRect(rect, paint);
                }

                // Removes the clip so that the pointer drawn next is not cut off.
                canvas.Restore();
            }

            // Draws the red pointer line and two rounded boxes: the point's time, and below it the
            // value with its unit.
            void DrawChartPointer()
            {
                canvas.DrawLine(_pointerX, 1, _pointerX, _canvasHeight - ChartAreaMarginBottom - 1, PointerPaint);

                var text = _pointerDataItem.Time.ToString("HH:mm:ss");
                var rect = new SKRect();
                // MeasureText gives bounds relative to the text origin. Inflate adds 10 px on
                // every side, so offsetting the rect by the draw origin frames the text.
                ExactTimeTextPaint().MeasureText(text, ref rect);
                rect.Inflate(10, 10);
                // This centres the box on the pointer. Example: for text 60 px wide, the rect is
                // 80 px wide and the text starts 30 px left of the pointer.
                var pointerXAdj = _pointerX - rect.Width / 2 + 10;
                const int topCenter = 6;

                // These two clamps keep the label box inside the plot near either edge.
                if (pointerXAdj < ChartAreaMarginLeft + 1 + topCenter)
                {
                    pointerXAdj = ChartAreaMarginLeft + 1 + topCenter;
                }

                if (pointerXAdj > _canvasWidth - ChartAreaMarginRight - 1 - rect.Width + 10)
                {
                    pointerXAdj = _canvasWidth - ChartAreaMarginRight - 1 - rect.Width + 10;
                }

                // The box's text baseline is placed at 1/15 of the plot height from the top.
                var height = (_canvasHeight - ChartAreaMarginBottom - 1) / 15;
                rect.Offset(pointerXAdj, height);

                canvas.DrawRoundRect(rect, 10, 10, ExactTimeTextFrame);
                canvas.DrawText(text, pointerXAdj, height, ExactTimeTextPaint());

                // The value box has the same width as the time box. It sits 1.4 box heights lower,
                // with its text centred on the box.
                var valueOffset = rect.Height * 1.4f;
                rect.Offset(0, valueOffset);
                canvas.DrawRoundRect(rect, 10, 10, ExactValueTextFrame);
                canvas.DrawText(_pointerDataItem.Value.ToString("0.###") + _parameterUnit, rect.MidX,
                    height + valueOffset, ExactTimeValuePaint());
            }


            // Runs only after a reset (new data or a slider change). Later paints and touches
            // reuse the cached scale and coordinates.
            if (!_isSkiaInitialized)
            {
                _isSkiaInitialized = true;
                _parameterUnit = StatsParameterPageViewModel.ParameterUnit;
                _canvasWidth = SkCanvasView.CanvasSize.Width;
                _canvasHeight = SkCanvasView.CanvasSize.Height;
                _data = StatsParameterPageViewModel.StatsParameterItems;
                // Index 0 is safe because the early return above rejects an empty list.
                _minDataValue = _data[0].Value;
                _maxDataValue = _data[0].Value;

                foreach (var item in _data)
                {
                    if (item.Value < _minDataValue)
                    {
                        _minDataValue = item.Value;
                    }

                    if (item.Value > _maxDataValue)
                    {
                        _maxDataValue = item.Value;
                    }
                }

                var dataRangeY = _maxDataValue - _minDataValue;

                // Flat data would make the chart range zero and the Y coefficient infinite, so a
                // small range is used instead.
                if (Math.Abs(dataRangeY) < Tolerance)
                {
                    dataRangeY = 0.01f;
                }

                _minChartValue = _minDataValue - dataRangeY * _minChartValueModificator;
                _maxChartValue = _maxDataValue + dataRangeY * _maxChartValueModificator;

                var axesRangeX = _canvasWidth - ChartAreaMarginLeft - ChartAreaMarginRight;
                _chartRangeX = axesRangeX;
                // Example: a 1000 px plot over 0 to 24 hours gives 1000 / 86400 pixels per second.
                _chartRangeMatchCoeffX = _chartRangeX / (3600 * (UpperValue - LowerValue));
                var axesRangeY = _canvasHeight - ChartAreaMarginBottom;
                _chartRangeY = axesRangeY;
                _chartRangeMatchCoeffY = _chartRangeY / (_maxChartValue - _minChartValue);

                _visibleData = new List<StatsParameterItem>();
                foreach (var item in _data)
                {
                    // Visibility uses the whole hour, so the lower hour is included and the upper
                    // one excluded. With an upper bound of 24, an item at 23:30 is shown; with an
                    // upper bound of 23, it is not.
                    if (item.Time.Hour < LowerValue) continue;
                    if (item.Time.Hour >= UpperValue) continue;
                    _visibleData.Add(item);
                }

                foreach (var visibleDataItem in _visibleData)
                {
                    var dateTime = visibleDataItem.Time;
                    // Shifting back by LowerValue makes X count seconds from the start of the
                    // range. Example: with a lower bound of 6, 09:30:00 becomes 12600 seconds
                    // times the coefficient.
                    visibleDataItem.CoordinateX = ChartAreaMarginLeft +
                                                  GetTotalSecondsOfTheDay(dateTime.AddHours(-LowerValue)) *
                                                  _chartRangeMatchCoeffX;
                    // Canvas Y grows downwards, so larger values get smaller Y.
                    visibleDataItem.CoordinateY =
                        (_maxChartValue - visibleDataItem.Value) * _chartRangeMatchCoeffY;
                }

                // The slider handlers only accept a range that contains at least one item.
                _firstDataItem = _visibleData[0];
                _lastDataItem = _visibleData[_visibleData.Count - 1];
                // Try to find pointer
                var pointer = _visibleData.FirstOrDefault(d => d.HasCursor);
                // If no visible item is marked, or the previous pointer item has fallen outside
                // the new range, the pointer moves to the first visible item. It moves to the last
                // one instead if the old item lies past the upper bound.
                if (pointer == null ||
                    _pointerDataItem.Time.Hour < LowerValue ||
                    _pointerDataItem.Time.Hour >= UpperValue)
                {
                    if (pointer != null && _pointerDataItem.Time.Hour >= UpperValue)
                    {
                        _pointerDataItem = _lastDataItem;
                    }
                    else
                    {
                        _pointerDataItem = _firstDataItem;
                    }

                    _pointerDataItem.HasCursor = true;
                    _pointerX = _pointerDataItem.CoordinateX;
                    // Keeps the view model's selected item in step with the pointer drawn on the
                    // chart.
                    StatsParameterPageViewModel.CurrentStatsParameterItem = _pointerDataItem;
                }
                else // It is not the first start
                {
                    // Keeps the same item under the pointer, but recomputes its X for the new
                    // scale.
                    _pointerX = _pointerDataItem.CoordinateX;
                }
            }

            // Drawing order puts the pointer on top of the line and its fill.
            canvas.Clear(SKColors.White);

            DrawAxes();
            DrawChartLine();
            DrawChartPointer();
        }

        /// <summary>
        /// Seconds since midnight, ignoring the date and milliseconds. Example: 01:02:03 gives
        /// 3723.
        /// </summary>
        private int GetTotalSecondsOfTheDay(DateTime dateTime)
        {
            return dateTime.Hour * 60 * 60 + dateTime.Minute * 60 + dateTime.Second;
        }

        private void TouchEffect_OnTouchAction(object sender, TouchActionEventArgs args)
        {
            // Converts the touch position from layout units to canvas pixels, the same space the
            // item coordinates use.
            var skScale = SkCanvasView.CanvasSize.Width / (float) SkCanvasView.Width;
            var canvasX = skScale * (float) args.Location.X;

            // Nothing has been painted yet, so there are no point coordinates to compare with.
            if (_visibleData == null || _firstDataItem == null) return;

            // Touches left of the first point or right of the last point snap to that end item.
            if (canvasX < _firstDataItem.CoordinateX)
            {
                _pointerX = _firstDataItem.CoordinateX;
                _pointerDataItem = _firstDataItem;
                _pointerDataItem.HasCursor = true;

                StatsParameterPageViewModel.CurrentStatsParameterItem = _pointerDataItem;
            }
            else if (canvasX > _lastDataItem.CoordinateX)
            {
                _pointerX = _lastDataItem.CoordinateX;
                _pointerDataItem = _lastDataItem;
                _pointerDataItem.HasCursor = true;

                StatsParameterPageViewModel.CurrentStatsParameterItem = _pointerDataItem;
            }
            else
            {
                // During a drag the line follows the finger, and the item shown is the one with
                // the nearest X.
                _pointerX = skScale * (float) args.Location.X;
                _pointerDataItem = _visibleData.OrderBy(n => Math.Abs(n.CoordinateX - _pointerX)).First();
                _pointerDataItem.HasCursor = true;
                StatsParameterPageViewModel.CurrentStatsParameterItem = _pointerDataItem;

                if (args.Type == TouchActionType.Released)
                {
                    // On release, the line snaps onto the selected item.
                    _pointerX = _pointerDataItem.CoordinateX;
                }
            }

            SkCanvasView.InvalidateSurface();
        }

        /// <summary>
        /// Uses the same whole-hour rule as the paint filter, so an accepted range always yields a
        /// non-empty visible list.
        /// </summary>
        private bool HasVisibleData(List<StatsParameterItem> data, float lowerValue, float upperValue)
        {
            foreach (var visibleDataItem in data)
            {
                if (visibleDataItem.Time.Hour < lowerValue) continue;
                if (visibleDataItem.Time.Hour >= upperValue) continue;
                return true;
            }

            return false;
        }

        private void InitializeRangeSlider()
        {
            // Handlers are detached while the values are set in code, so these changes do not run
            // the validation and repaint logic. Detaching before reattaching also avoids double
            // subscription when a second message arrives.
            RangeSlider.LowerValueChanged -= RangeSliderOnLowerValueChanged;
            RangeSlider.UpperValueChanged -= RangeSliderOnUpperValueChanged;
            RangeSlider.ValueLabelStringFormat = "{00}:00";

            LowerValue = 0;
            RangeSlider.LowerValue = LowerValue;
            UpperValue = 24;
            RangeSlider.UpperValue = UpperValue;

            RangeSlider.LowerValueChanged += RangeSliderOnLowerValueChanged;
            RangeSlider.UpperValueChanged += RangeSliderOnUpperValueChanged;
        }

        /// <summary>
        /// These hour bounds drive the chart. They change only when a slider change passes every
        /// check in its handler, so after a rejected move they can differ from the slider's
        /// position.
        /// </summary>
        private float LowerValue { get; set; }
        private float UpperValue { get; set; }

        private void RangeSliderOnLowerValueChanged(object sender, EventArgs e)
        {
            // Ranges shorter than 2 hours, unchanged values, and ranges with no data are ignored.
            // The chart then keeps its previous bounds.
            if (RangeSlider.UpperValue - RangeSlider.LowerValue < 2)
                return;

            if (Math.Abs(LowerValue - RangeSlider.LowerValue) < Tolerance)
                return;

            if (!HasVisibleData(_data, (float) RangeSlider.LowerValue, (float) RangeSlider.UpperValue))
                return;

            LowerValue = (float) RangeSlider.LowerValue;
            // Forces a full recompute of scale and coordinates for the new lower bound.
            _isSkiaInitialized = false;
            SkCanvasView.InvalidateSurface();
        }

        private void RangeSliderOnUpperValueChanged(object sender, EventArgs e)
        {
            // The same three checks as the lower handler are applied to the upper bound.
            if (RangeSlider.UpperValue - RangeSlider.LowerValue < 2)
                return;

            if (Math.Abs(UpperValue - RangeSlider.UpperValue) < Tolerance)
                return;

            if (!HasVisibleData(_data, (float) RangeSlider.LowerValue, (float) RangeSlider.UpperValue))
                return;

            UpperValue = (float) RangeSlider.UpperValue;
            // Forces a full recompute of scale and coordinates for the new upper bound.
            _isSkiaInitialized = false;
            SkCanvasView.InvalidateSurface();
        }
    }
}
