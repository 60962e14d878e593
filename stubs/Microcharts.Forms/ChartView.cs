// Stand-in for the Microcharts.Forms package: the view that holds the chart a page binds to.
using Xamarin.Forms;

namespace Microcharts.Forms
{
    public class ChartView : View
    {
        public static readonly BindableProperty ChartProperty =
            BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView));

        public Chart Chart
        {
            get => (Chart)GetValue(ChartProperty);
            set => SetValue(ChartProperty, value);
        }
    }
}
