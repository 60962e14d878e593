namespace TeltaVia.Services.Lifecycle
{
    /// <summary>
    /// Execute does nothing, so callers must not expect the app to close.
    /// </summary>
    public class NoOpCloseApp : ICloseApp
    {
        public void Execute()
        {
            /* Left empty for platform implementation*/
        }
    }
}
