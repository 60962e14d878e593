// Stand-in for the Microsoft.AppCenter package: starting telemetry, which this build sends nowhere.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}
