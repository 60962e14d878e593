/*
 * Reports the display width, height and dpi as integers, with the units left to the
 * implementation.
 */
namespace TeltaVia.Services.DisplayInfo
{
    public interface IDisplayInfo
    {
        int GetDisplayWidth();
        int GetDisplayHeight();
        int GetDisplayDpi();
    }
}
