// Stands in for Android.App.AlarmManager (Mono.Android): alarms are kept (ActivityLauncher.Alarms) and go off when
// a run calls ActivityLauncher.FireAlarms.
namespace Android.App
{
    public class AlarmManager : Java.Lang.Object
    {
        /// <summary>Replaces any alarm set with the same PendingIntent.</summary>
        public void SetInexactRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            ActivityLauncher.SetAlarm(new ActivityLauncher.Alarm(type, triggerAtMillis, intervalMillis, operation));
        }

        public void Cancel(PendingIntent operation)
        {
            ActivityLauncher.CancelAlarm(operation);
        }
    }
}
