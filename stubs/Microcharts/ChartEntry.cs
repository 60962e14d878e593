// Stand-in for the Microcharts package: one value of a chart with its labels and colour.
using SkiaSharp;

namespace Microcharts
{
    public class ChartEntry
    {
        public ChartEntry(float value)
        {
            Value = value;
        }

        public float Value { get; }

        public string Label { get; set; }

        public string ValueLabel { get; set; }

        public SKColor Color { get; set; }
    }
}
