namespace TeltaVia.Services.Control.CommandsProvider
{
    /// <summary>
    /// A command provider that keeps the lists in the cache until ClearCache.
    /// </summary>
    public interface ICachingCommandProvider : ICommandProvider
    {
        void ClearCache();
    }
}
