// Stand-in for the Microcharts package: how chart labels are laid out.
namespace Microcharts
{
    public enum Orientation
    {
        Default
    }
}
