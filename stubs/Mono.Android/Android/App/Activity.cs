// Stands in for Android.App.Activity (Mono.Android): ActivityLauncher creates it and runs its lifecycle on the
// main thread; the result it sets is kept.
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : Context
    {
        public Intent Intent { get; set; }

        public Window Window { get; } = new Window();

        public bool IsFinishing { get; internal set; }

        public Result ResultCode { get; private set; } = Result.Canceled;

        public Intent ResultData { get; private set; }

        public void SetResult(Result resultCode)
        {
            ResultCode = resultCode;
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            ActivityLauncher.PostFinish(this);
        }

        /// <summary>Finishes this activity and every activity of the app below it.</summary>
        public void FinishAffinity()
        {
            foreach (var activity in ActivityLauncher.Activities)
                activity.Finish();
        }

        /// <summary>The back button: the activity finishes.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }
    }
}
