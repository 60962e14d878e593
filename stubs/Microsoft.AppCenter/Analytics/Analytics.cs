// Stand-in for the Microsoft.AppCenter.Analytics package: usage events, which this build sends nowhere.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
        }
    }
}
