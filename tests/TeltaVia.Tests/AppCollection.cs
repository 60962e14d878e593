using Xunit;

namespace TeltaVia.Tests
{
    /// <summary>
    /// The tests that run the app: one at a time, sharing the one AppFixture (the app is process-global).
    /// </summary>
    [CollectionDefinition(Name)]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
        public const string Name = "App";
    }
}
