using System;

namespace TeltaVia.Models.Messages
{
    /// <summary>
    /// Asks the home page to show the tab whose view has the given type.
    /// </summary>
    public class HomePageRouteMessage
    {
        public Type RoutePageType { get; set; }
    }
}
