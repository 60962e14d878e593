namespace TeltaVia.Api
{
    /// <summary>
    /// An area the device reports entering and leaving.
    /// </summary>
    public class Geozone
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string ProviderAccountId { get; set; }

        public CoordinatePoint[] Points { get; set; }

        public bool IsActive { get; set; }

        public bool IsSms { get; set; }
    }
}
