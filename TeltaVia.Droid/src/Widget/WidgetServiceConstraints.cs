/*
 * String and number constants shared by the widget service: intent action names, update timing and
 * notification channel details.
 */
namespace TeltaVia.Droid.Widget
{
    public static class WidgetServiceConstraints
    {
        public const string PackageName = "net.braredex.plus.";
        
        /// <summary>
        /// Each action is PackageName followed by the constant's own name, so names stay unique per
        /// package.
        /// </summary>
        public const string ActionStartWidgetService = PackageName + nameof(ActionStartWidgetService);
        public const string ActionStopWidgetService = PackageName + nameof(ActionStopWidgetService);
        public const string ActionLaunchMainActivity = PackageName + nameof(ActionLaunchMainActivity);
        public const string ActionWidgetServicePeriodicUpdate = PackageName + nameof(ActionWidgetServicePeriodicUpdate);

        /// <summary>
        /// One minute between periodic widget updates.
        /// </summary>
        public const int PeriodicUpdateIntervalMillis = 60000;

        public const string NotificationChannelId = PackageName + "WidgetNotificationChannel";
        /// <summary>
        /// The Russian channel name and description are shown to users in the system notification
        /// settings.
        /// </summary>
        public const string NotificationChannelName = "Настройки уведомлений виджета Угона.нет";
        public const string NotificationChannelDescription = "Настройки уведомлений виджета Угона.нет";

        public const int OutgoingNotificationId = 1;
        public const string OutgoingNotificationTitle = "Виджет Угона.нет";
        /// <summary>
        /// Title and text shown in the widget service's ongoing notification.
        /// </summary>
        public const string OutgoingNotificationText = "Сервис для работы виджета Угона.нет";
    }
}
