namespace TeltaVia.Models.Settings
{
    /// <summary>
    /// One kind of push notification and whether the user receives it (Value).
    /// </summary>
    public class PushSettingsItem
    {
        public string Id { get; set; }
        public string TemplateId { get; set; }
        public string UserId { get; set; }
        public string DeviceId { get; set; }
        public string Title { get; set; }
        public int Order { get; set; }
        public bool Value { get; set; }
    }
}
