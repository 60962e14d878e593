// Stands in for what the phone's screen does for a Xamarin.Forms app: it shows the main page, the top modal page and
// the current page of each container (navigation, tabs, flyout detail), sends them Appearing/Disappearing as they
// come and go, and shows alerts and action sheets. Each page shown and alert is printed as a line
// (Android.App.ActivityLauncher.Lines). Alerts are answered with the button texts queued in Answers (none: cancel).
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Screen
    {
        private static readonly object Gate = new object();
        private static readonly object Subscriber = new object();
        private static readonly HashSet<Page> Watched = new HashSet<Page>();

        private static Application _application;
        private static List<Page> _shown = new List<Page>();
        private static bool _refreshing;
        private static bool _again;

        /// <summary>The texts of the buttons the user taps on the next alerts and action sheets, in order.</summary>
        public static ConcurrentQueue<string> Answers { get; } = new ConcurrentQueue<string>();

        /// <summary>The page the user sees: the innermost current page of the top modal page or the main page.</summary>
        public static Page CurrentPage
        {
            get
            {
                lock (Gate)
                    return _shown.LastOrDefault();
            }
        }

        internal static void Show(Application application)
        {
            lock (Gate)
            {
                if (_application != null)
                {
                    _application.PropertyChanged -= OnPropertyChanged;
                    _application.ModalPushed -= OnModalChanged;
                    _application.ModalPopped -= OnModalChanged;
                    _application.PageAppearing -= OnPageAppearing;
                }
                _application = application;
            }
            application.PropertyChanged += OnPropertyChanged;
            application.ModalPushed += OnModalChanged;
            application.ModalPopped += OnModalChanged;
            application.PageAppearing += OnPageAppearing;

            MessagingCenter.Unsubscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, OnAlert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, OnActionSheet);
            Refresh();
        }

        /// <summary>The activity showing the application is gone: its pages leave the screen (Disappearing) and its
        /// alerts are no longer shown.</summary>
        internal static void Hide(Application application)
        {
            List<Page> old;
            lock (Gate)
            {
                if (_application != application)
                    return;
                _application = null;
                old = _shown;
                _shown = new List<Page>();
            }
            application.PropertyChanged -= OnPropertyChanged;
            application.ModalPushed -= OnModalChanged;
            application.ModalPopped -= OnModalChanged;
            application.PageAppearing -= OnPageAppearing;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName);

            foreach (var page in Enumerable.Reverse(old))
            {
                page.SendDisappearing();
                page.IsPlatformEnabled = false;
            }
        }

        /// <summary>Brings the pages sent Appearing in line with what is shown now; a change made meanwhile (by an
        /// OnAppearing that navigates) is followed by another pass.</summary>
        private static void Refresh()
        {
            lock (Gate)
            {
                if (_refreshing)
                {
                    _again = true;
                    return;
                }
                _refreshing = true;
            }

            try
            {
                while (true)
                {
                    List<Page> old, shown = ShownPages();
                    lock (Gate)
                    {
                        _again = false;
                        old = _shown;
                        _shown = shown;
                    }

                    foreach (var page in shown)
                    {
                        page.IsPlatformEnabled = true;
                        foreach (var view in page.Descendants().OfType<View>())
                            Enable(view);
                        if (Watched.Add(page))
                        {
                            page.PropertyChanged += OnPropertyChanged;
                            page.DescendantAdded += OnDescendantAdded;
                        }
                    }
                    foreach (var page in Enumerable.Reverse(old).Where(p => !shown.Contains(p)))
                        page.SendDisappearing();
                    foreach (var page in shown.Where(p => !old.Contains(p)))
                        page.SendAppearing();

                    lock (Gate)
                    {
                        if (!_again)
                            return;
                    }
                }
            }
            finally
            {
                lock (Gate)
                    _refreshing = false;
            }
        }

        /// <summary>The pages on screen, outermost first: a flyout page shows its flyout and its detail.</summary>
        private static List<Page> ShownPages()
        {
            var pages = new List<Page>();
            var mainPage = _application?.MainPage;
            var page = mainPage?.Navigation.ModalStack.LastOrDefault() ?? mainPage;
            while (page != null)
            {
                pages.Add(page);
                if (page is FlyoutPage flyoutPage)
                {
                    if (flyoutPage.Flyout != null)
                        pages.Add(flyoutPage.Flyout);
                    page = flyoutPage.Detail;
                }
                else
                {
                    page = (page as IPageContainer<Page>)?.CurrentPage;
                }
            }
            return pages;
        }

        private static void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage) || e.PropertyName == nameof(FlyoutPage.Detail)
                || e.PropertyName == nameof(NavigationPage.CurrentPage))
                Refresh();
        }

        /// <summary>A view on a page shown has its renderer, as the views put in it later do: they can be measured
        /// and laid out.</summary>
        private static void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is View view)
                Enable(view);
        }

        /// <summary>A view with effects also gets a native view, which they attach to.</summary>
        private static void Enable(View view)
        {
            view.IsPlatformEnabled = true;
            if (view.Effects.Count > 0 && view.EffectControlProvider == null)
                view.EffectControlProvider = new ElementView();
        }

        private static void OnModalChanged(object sender, ModalEventArgs e)
        {
            Refresh();
        }

        /// <summary>Prints the pages the user sees (containers and the flyout menu are not printed).</summary>
        private static void OnPageAppearing(object sender, Page page)
        {
            if (page is NavigationPage || page is FlyoutPage || page is MultiPage<Page> || (page.Parent as FlyoutPage)?.Flyout == page)
                return;

            var tabs = page.Parent as MultiPage<Page>;
            var title = string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"";
            ActivityLauncher.Print("[page] " + (tabs != null ? tabs.GetType().Name + " > " : "") + page.GetType().Name + title);
        }

        private static void OnAlert(Page page, AlertArguments arguments)
        {
            Answers.TryDequeue(out var answer);
            var accepted = answer != null && answer == arguments.Accept;
            var buttons = arguments.Accept != null ? arguments.Accept + "|" + arguments.Cancel : arguments.Cancel;
            ActivityLauncher.Print($"[alert] {arguments.Title}: {arguments.Message} [{buttons}] -> {(accepted ? arguments.Accept : arguments.Cancel)}");
            arguments.SetResult(accepted);
        }

        private static void OnActionSheet(Page page, ActionSheetArguments arguments)
        {
            Answers.TryDequeue(out var answer);
            var buttons = arguments.Buttons.Concat(new[] { arguments.Destruction, arguments.Cancel }).Where(b => b != null).ToList();
            var tapped = buttons.Contains(answer) ? answer : arguments.Cancel;
            ActivityLauncher.Print($"[sheet] {arguments.Title} [{string.Join("|", buttons)}] -> {tapped}");
            arguments.SetResult(tapped);
        }
    }
}
