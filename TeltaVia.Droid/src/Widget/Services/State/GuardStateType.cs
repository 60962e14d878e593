/*
 * Guard states the widget can be in.
 */
namespace TeltaVia.Droid.Widget.Services.State
{
    public enum GuardStateType
    {
        None,
        Main,
        Alarm,
        Separate
    }
}
