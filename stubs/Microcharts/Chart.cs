// Stand-in for the Microcharts package: the data a chart is built from (nothing is drawn).
using System.Collections.Generic;

namespace Microcharts
{
    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; }

        public float LabelTextSize { get; set; }

        /// <summary>
        /// The value the full chart height stands for.
        /// </summary>
        public float? MaxValue { get; set; }
    }
}
