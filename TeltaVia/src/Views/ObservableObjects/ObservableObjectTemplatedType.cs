/*
 * Template kinds with explicit values, where None is zero and so is the default.
 */
namespace TeltaVia.Views.ObservableObjects
{
    public enum ObservableObjectTemplatedType
    {
        None = 0,
        Object = 1,
        Device = 2,
        Beacon = 3
    }
}
