// Stand-in for the Microcharts package: a bar chart's data and label layout.
namespace Microcharts
{
    public class BarChart : Chart
    {
        public Orientation LabelOrientation { get; set; }

        public Orientation ValueLabelOrientation { get; set; }
    }
}
