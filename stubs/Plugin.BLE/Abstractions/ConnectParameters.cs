// Stand-in for the Plugin.BLE package: how a connection is made.
namespace Plugin.BLE.Abstractions
{
    public struct ConnectParameters
    {
        public ConnectParameters(bool autoConnect, bool forceBleTransport)
        {
            AutoConnect = autoConnect;
            ForceBleTransport = forceBleTransport;
        }

        public bool AutoConnect { get; }

        public bool ForceBleTransport { get; }
    }
}
