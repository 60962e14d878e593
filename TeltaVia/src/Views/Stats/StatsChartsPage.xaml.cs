/*
 * Draws the five statistics charts (distance, travel time, engine time, average speed, max speed)
 * as bar charts on SkiaSharp canvases. Each paint handler reads its series from the view model and
 * passes it to DrawOnPaintSurface with a color and the view it draws on. That method first fills
 * the shared fields with per-draw layout values, then calls three local functions in turn: bars,
 * date labels under them, and value labels rotated along them. All charts share the same SKPaint
 * objects and fields, so each draw resets colors, sizes and layout before using them.
 */
using TeltaVia.ViewModels.Stats;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using TeltaVia.Models.Stats;

namespace TeltaVia.Views.Stats
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatsChartsPage
    {
        /// <summary>
        /// Ratio of canvas pixels to view units; every scaled padding below multiplies by it, so it
        /// must be set before any of them is read.
        /// </summary>
        private float _skScale;
        private float _textPaddingForBigColumn;
        /// <summary>
        /// Recomputed from the list on each draw; the bar, date and value passes all use it to
        /// place the same column centers.
        /// </summary>
        private int _dataListCount;
        private float _sumChartPaddingVertical;
        private float _maxDataValue;
        /// <summary>
        /// Pixel distance between neighbouring column centers. It is only recomputed when there are
        /// at least two entries; with one entry the loops run once and the stale value is added but
        /// never used.
        /// </summary>
        private float _delXForDistance;

        public StatsChartsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Its color is reset to the series color on every draw.
        /// </summary>
        private SKPaint AxesMajorPaint { get; } = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 2.5f };

        private SKPaint AxesMinorPaint { get; } = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            IsAntialias = true,
            StrokeWidth = 1f,
            StrokeCap = SKStrokeCap.Round,
            PathEffect = SKPathEffect.CreateDash(new[] { 5f, 5f }, 20f)
        };

        private SKPaint ChartPaint { get; } =
            new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 1f, IsAntialias = true};

        private SKPaint TextPaint { get; } = new SKPaint { TextSize = 16.5f, TextAlign = SKTextAlign.Center };

        private static SKColor ChartBlueColor { get; } = SKColor.Parse("#1A77BA");

        private static SKColor ChartGreenColor { get; } = SKColor.Parse("#357310");

        private static SKColor ChartRedColor { get; } = SKColor.Parse("#E82E2F");

        private static SKColor ChartLightBlueColor { get; } = SKColor.Parse("#58ADD5");

        private static SKColor ChartGrayColor { get; } = SKColor.Parse("#5C5C5C");

        private SKPaint BlackTextPaint { get; } = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = Color.Black.ToSKColor(),
            TextAlign = SKTextAlign.Left,
            TextSize = 40,
            TextEncoding = SKTextEncoding.Utf16
        };

        /// <summary>
        /// Null when the binding context is not this view model type.
        /// </summary>
        public StatsChartsPageViewModel StatsChartsPageViewModel => BindingContext as StatsChartsPageViewModel;

        private float ChartPaddingText => 9.15f * _skScale;

        private float ChartPaddingLeft => 5.5f * _skScale;

        private float ChartPaddingRight => 5.5f * _skScale;

        private float ChartPaddingBottom => 21f * _skScale;

        private float ChartPaddingTop => 5.5f * _skScale;

        private float TextSize => 9.35f * _skScale;

        private float TextPaddingForSmallColumn => 14f * _skScale;

        /// <summary>
        /// A raw pixel offset, not multiplied by _skScale, unlike the paddings above.
        /// </summary>
        private float TextPaddingRight => 20f;

        /// <summary>
        /// Needs at least one entry, because index 0 seeds the maximum value.
        /// </summary>
        private void DrawOnPaintSurface(SKPaintSurfaceEventArgs args, IReadOnlyList<StatsSummaryEntry> dataList, SKColor colorDiagram, SKCanvasView chartView)
        {
            var info = args.Info;
            var canvas = args.Surface.Canvas;
            void DrawColumnDateText()
            {
                float startPoint;
                if (_dataListCount > 1)
                {
                    // Centers the first column half a slot inside the left padding, where a slot
                    // is the plot width divided by count + 1. It matches the bar pass so labels
                    // sit under their bars.
                    startPoint = (info.Width - (ChartPaddingLeft + ChartPaddingRight)) / ((_dataListCount + 1) * 2) +
                         ChartPaddingLeft;

                    _delXForDistance = (info.Width - (startPoint + startPoint)) / (_dataListCount - 1);
                }
                else
                {
                    startPoint = (info.Width - (ChartPaddingLeft + ChartPaddingRight)) / 2;
                }

                for (var i = 0; i < _dataListCount; i++)
                {
                    // With a hyphen the label is drawn on two lines: the part before it, spaces
                    // removed and hyphen kept, above the part after it at the bottom edge. Any
                    // text after a second hyphen is not drawn.
                    var label = dataList[i].Label.Split('-');
                    if (label.Length > 1)
                    {
                        label[0] += "-";
                        label[0] = label[0].Replace(" ", "");
                        canvas.DrawText(label[0], startPoint, info.Height - ChartPaddingText, TextPaint);
                        canvas.DrawText(label[1] + "  ", startPoint,
                            info.Height, TextPaint);
                    }
                    else
                    {
                        canvas.DrawText(label[0], startPoint, info.Height - ChartPaddingText, TextPaint);

                    }

                    startPoint += _delXForDistance;
                }
            }

            void DrawColumnChart()
            {
                // The maximum starts at the first entry's value and only rises, so the tallest bar
                // fills the plot height.
                foreach (var entry in dataList)
                {
                    if (entry.Value > _maxDataValue)
                    {
                        _maxDataValue = entry.Value;
                    }
                }

                float delX;
                float startPoint;
                if (_dataListCount > 1)
                {
                    // Bar width is one slot. Example: width 1000, scale 2, paddings 11 each, plot
                    // width 978, four entries: bar width 195.6, first center 97.8 + 11 = 108.8,
                    // spacing (1000 - 217.6) / 3 = 260.8, so the last center is 891.2, mirroring
                    // the first.
                    delX = (info.Width - (ChartPaddingLeft + ChartPaddingRight)) / (_dataListCount + 1);

                    startPoint = (info.Width - (ChartPaddingLeft + ChartPaddingRight)) / ((_dataListCount + 1) * 2) +
                                  ChartPaddingLeft;

                    _delXForDistance = (info.Width - (startPoint + startPoint)) / (_dataListCount - 1);
                }
                else
                {
                    // A single bar is a third of the plot width and sits at half the plot width.
                    delX = (info.Width - (ChartPaddingLeft + ChartPaddingRight)) / (_dataListCount + 2);
                    startPoint = (info.Width - (ChartPaddingLeft + ChartPaddingRight)) / 2;
                }

                var barsPath = new SKPath();

                ChartPaint.Color = colorDiagram;

                var chartPointStart = new SKPoint(startPoint - delX / 2, info.Height - ChartPaddingBottom);
                barsPath.MoveTo(chartPointStart);
                for (var i = 0; i < _dataListCount; i++)
                {
                    // The bar top is ChartPaddingTop plus the plot height times (1 - ratio): the
                    // maximum value reaches ChartPaddingTop, and zero stays on the baseline at
                    // Height - ChartPaddingBottom.
                    var valueRatio = dataList[i].Value / _maxDataValue;
                    barsPath.LineTo(startPoint - delX / 2, info.Height - ChartPaddingBottom);
                    barsPath.LineTo(startPoint - delX / 2,
                        ChartPaddingTop + (info.Height - _sumChartPaddingVertical
                                                       - (info.Height - _sumChartPaddingVertical) * valueRatio));
                    barsPath.LineTo(startPoint + delX / 2,
                        ChartPaddingTop + (info.Height - _sumChartPaddingVertical
                                                       - (info.Height - _sumChartPaddingVertical) * valueRatio));
                    barsPath.LineTo(startPoint + delX / 2, info.Height - ChartPaddingBottom);
                    startPoint += _delXForDistance;
                }

                // Returning to the start point closes the outline along the baseline, so the path
                // can serve as a clip region.
                barsPath.LineTo(chartPointStart);


                canvas.DrawPath(barsPath, ChartPaint);
                barsPath.Close();


                // Save and Restore scope the clip so the label passes are not cut to the bar
                // shapes.
                canvas.Save();
                barsPath.GetTightBounds(out var bounds);
                canvas.ClipPath(barsPath, SKClipOperation.Intersect);

                using (var shader = new SKPaint())
                {
                    // Fills the bars' tight bounds, clipped to the bars, with a vertical gradient
                    // that fades from the full series color at the top to the same color at alpha
                    // 0x59 at the bottom.
                    shader.Shader = SKShader.CreateLinearGradient(
                        new SKPoint(bounds.MidX, bounds.Top),
                        new SKPoint(bounds.MidX, bounds.Bottom), new[] {
                            colorDiagram,
                            colorDiagram.WithAlpha(0x59)
                        }, null,
                        SKShaderTileMode.Clamp);
                    canvas.DrawRect(bounds, shader);
                }

                canvas.Restore();
            }

            void DrawColumnValueText()
            {
                // Rotates the whole canvas about its center so the value text runs along the
                // columns. chartsPadding corrects the column positions for a canvas that is not
                // square after the axes swap.
                canvas.RotateDegrees(270, info.Width / 2f, info.Height / 2f);

                float startPoint;
                var chartsPadding = (info.Width - info.Height) / 2;

                if (_dataListCount > 1)
                {
                    startPoint = (info.Width - (ChartPaddingLeft + ChartPaddingRight)) / ((_dataListCount + 1) * 2) +
                                 ChartPaddingLeft;
                    _delXForDistance = (info.Width - (startPoint + startPoint)) / (_dataListCount - 1);
                }
                else
                {
                    startPoint = (info.Width - (ChartPaddingLeft + ChartPaddingRight)) / 2;
                }

                for (var i = 0; i < _dataListCount; i++)
                {
                    // Example: maximum 100 gives threshold 40. A value of 30 uses the small fixed
                    // offset, while 50 uses a quarter of the canvas width.
                    var shortColumnThreshold = _maxDataValue / 2.5f;
                    if (dataList[i].Value < shortColumnThreshold)
                    {
                        canvas.DrawText(dataList[i].ValueLabel, info.Width / 2f - TextPaddingForSmallColumn,
                            startPoint - chartsPadding + TextPaddingRight,
                            BlackTextPaint);
                    }
                    else
                    {
                        canvas.DrawText(dataList[i].ValueLabel, info.Width / 2f - _textPaddingForBigColumn,
                            startPoint - chartsPadding + TextPaddingRight,
                            BlackTextPaint);
                    }

                    startPoint += _delXForDistance;
                }

                // Adds up with the earlier 270 degrees to a full turn, undoing the rotation
                // without Save and Restore.
                canvas.RotateDegrees(90, info.Width / 2f, info.Height / 2f);
            }

            canvas.Clear();

            // Canvas pixel width over view width, e.g. 2 when 720 pixels back a 360-unit view.
            _skScale = chartView.CanvasSize.Width / (float) chartView.Width;

            // In canvas pixels; value labels of tall columns are offset by this from the center.
            _textPaddingForBigColumn = chartView.CanvasSize.Width / 4;

            AxesMajorPaint.Color = colorDiagram;
            AxesMinorPaint.Color = colorDiagram;

            ChartPaint.Color = colorDiagram;
            TextPaint.Color = colorDiagram;

            TextPaint.TextSize = TextSize;

            // The vertical space left for bars is Height minus this sum.
            _sumChartPaddingVertical = ChartPaddingTop + ChartPaddingBottom;
            _dataListCount = dataList.Count;
            _maxDataValue = dataList[0].Value;


            // These values must be set before the three passes. The bar pass must run first
            // because it computes the maximum that the value pass uses for its threshold.
            DrawColumnChart();
            DrawColumnDateText();
            DrawColumnValueText();
        }

        private void DistanceView_OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            // Each handler uses its own view for the scale, so the charts can differ in size.
            var dataList = StatsChartsPageViewModel.DistanceChart;
            DrawOnPaintSurface(e,dataList, ChartBlueColor, DistanceView);
        }

        private void TravelTimeView_OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var dataList = StatsChartsPageViewModel.TravelTimeChart;
            DrawOnPaintSurface(e, dataList, ChartGrayColor, TravelTimeView);
        }

        private void EngineTimeView_OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var dataList = StatsChartsPageViewModel.EngineTimeChart;
            DrawOnPaintSurface(e, dataList, ChartLightBlueColor, EngineTimeView);
        }

        private void AverageSpeedView_OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var dataList = StatsChartsPageViewModel.AverageSpeedChart;
            DrawOnPaintSurface(e, dataList, ChartGreenColor, AverageSpeedView);
        }

        private void MaxSpeedView_OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var dataList = StatsChartsPageViewModel.MaxSpeedChart;
            DrawOnPaintSurface(e, dataList, ChartRedColor, MaxSpeedView);
        }
    }
}
