// Stand-in for the Xamarin.Forms.GoogleMaps package: a length on the ground.
namespace Xamarin.Forms.GoogleMaps
{
    public struct Distance
    {
        private Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters)
        {
            return new Distance(meters);
        }
    }
}
