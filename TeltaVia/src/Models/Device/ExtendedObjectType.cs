namespace TeltaVia.Models.Device
{
    /// <summary>
    /// Kind of object the user adds.
    /// </summary>
    public enum ExtendedObjectType
    {
        None,
        Car,
        Moto,
        Beacon
    }
}
