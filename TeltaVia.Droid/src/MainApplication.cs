/*
 * Starts the Firebase push-notification manager when the process is created, before any activity,
 * so MainActivity can pass intents to it.
 */
using System;
using Android.App;
using Android.Runtime;
using Plugin.FirebasePushNotification;

namespace TeltaVia.Droid
{
    [Application]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            FirebasePushNotificationManager.Initialize(this, false);
        }
    }
}
