/*
 * Appends each message plus a newline to the app-wide string App.StarlineBleSessionLog.
 */
namespace TeltaVia.Services.Bluetooth.Logger
{
    public class BleLogger: IBleLogger
    {
        public void Log(string message)
        {
            App.StarlineBleSessionLog = App.StarlineBleSessionLog + message + "\n";
        }
    }
}
