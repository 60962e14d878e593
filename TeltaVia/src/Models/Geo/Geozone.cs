namespace TeltaVia.Models.Geo
{
    /// <summary>
    /// A rectangular zone given by two corner points; a null Id means it is not saved yet.
    /// </summary>
    public class Geozone
    {
        public Geozone(string id, string name, string providerAccountId, Coordinate[] points, bool isActive, bool isSms)
        {
            Id = id;
            Name = name;
            ProviderAccountId = providerAccountId;
            Points = points;
            IsActive = isActive;
            IsSms = isSms;
        }

        public string Id { get; }
        public string Name { get; private set; }
        public string ProviderAccountId { get; }
        public Coordinate[] Points { get; }
        public bool IsActive { get; private set; }
        public bool IsSms { get; private set; }

        public void Rename(string name)
        {
            Name = name;
        }

        public void Setup(bool isActive, bool isSms)
        {
            IsActive = isActive;
            IsSms = isSms;
        }
    }
}
