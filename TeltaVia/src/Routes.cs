namespace TeltaVia
{
    public static class Routes
    {
        private const string UriScheme = "teltavia";

        private static string Path(string path) => $"teltavia://{path}";

        internal static string Login() => Path("login");
        internal static string AltAuth(string type) => Path($"altauth/{type}");
        internal static string Home() => Path("home");
        internal static string Registration() => Path("registration");
        /// <summary>
        /// The password is carried in the route text itself as its last segment.
        /// </summary>
        internal static string ConfirmRegistration(string password) => Path($"registration/confirm/{password}");
        internal static string ObservableObjects() => Path("objects");
        internal static string ObservableObjectsSelectType() => Path("objects/selecttype");
        internal static string ObservableObjectsNew(string type) => Path($"objects/new/{type}");
        internal static string CCode(bool isNeedSaveStorage = true, bool isOld = false) => Path($"ccode/{isNeedSaveStorage}/{isOld}");
        internal static string Settings() => Path("settings");
        internal static string Settings(string nodeId) => Path($"settings/node/{nodeId}");
        internal static string AccountSettings() => Path("settings/account");
        internal static string ChangeObjectName(string objectName) => Path($"settings/changeobjectname/{objectName}");
        internal static string ChangeDeviceLoginAndPass(bool isLocalChange = false) => Path($"settings/changedeviceloginandpass/{isLocalChange}");
        internal static string ChangeDevicePhoneNumber() => Path("settings/changedevicephonenumber");
        internal static string AddControlPhone() => Path("settings/addcontrolphone");
        /// <summary>
        /// This route, the tooltip routes and the SIM services route are public; the rest are
        /// internal to the assembly.
        /// </summary>
        public static string About() => Path("about");
        public static string TooltipStatePage() => Path("tooltip/state");
        public static string TooltipControlPage() => Path("tooltip/control");
        public static string TooltipEventsPage() => Path("tooltip/events");
        public static string TooltipTrackListPage() => Path("tooltip/tracklist");
        internal static string RestorePassword() => Path("restorepassword");
        internal static string ConnectBle() => Path("connectble");
        public static string SimCardServices() => Path("simcard/services");
        internal static string UpdatePage() => Path("update");
    }
}
