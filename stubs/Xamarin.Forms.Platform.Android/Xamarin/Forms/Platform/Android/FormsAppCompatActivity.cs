// Stands in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that hosts the Xamarin.Forms
// application and passes the activity's lifecycle on to it (start; sleep once the activity is out of sight, resume
// when it is back); destroyed, it takes the pages off the screen.
using System;
using System.Linq;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application _application;
        private bool _started;
        private bool _stopped;

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            Screen.Show(application);
        }

        /// <summary>The back button goes to the top modal page (popped unless it handles it), else to the main page (a
        /// navigation page pops its top page); when no page handles it the activity finishes.</summary>
        public override void OnBackPressed()
        {
            var mainPage = _application?.MainPage;
            var modal = mainPage?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    mainPage.Navigation.PopModalAsync();
                return;
            }

            if (mainPage?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            if (_application != null)
                Screen.Hide(_application);
            base.OnDestroy();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_started || _application == null)
                return;
            _started = true;
            _application.SendStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!_stopped)
                return;
            _stopped = false;
            _application?.SendResume();
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (_stopped)
                return;
            _stopped = true;
            _application?.SendSleep();
        }
    }
}
