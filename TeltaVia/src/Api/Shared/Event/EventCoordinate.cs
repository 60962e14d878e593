namespace TeltaVia.Api.Shared.Event
{
    /// <summary>
    /// Where an event happened.
    /// </summary>
    public class EventCoordinate
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
