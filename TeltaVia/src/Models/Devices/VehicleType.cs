/*
 * Vehicle kinds as consecutive values from Car = 0 to None = 4.
 */
namespace TeltaVia.Models.Devices
{
    public enum VehicleType
    {
        Car,
        Moto,
        Quadro,
        Boat,
        None
    }
}
