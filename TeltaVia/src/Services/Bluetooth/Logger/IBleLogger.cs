namespace TeltaVia.Services.Bluetooth.Logger
{
    /// <summary>
    /// Contract for the Bluetooth session log.
    /// </summary>
    public interface IBleLogger
    {
        void Log(string message);
    }
}
