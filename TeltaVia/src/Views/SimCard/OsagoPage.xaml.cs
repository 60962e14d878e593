/*
 * Shows an insurance widget whose markup comes from the current SIM card service's parameters. On
 * the first appearance only, the page fetches that snippet, swaps the user-id placeholder for the
 * current user's id, wraps it in a minimal HTML page and adds a new WebView for it to the
 * container. Later appearances only run the base handler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TeltaVia.ViewModels.SimCard;
using TeltaVia.Views.Common;

namespace TeltaVia.Views.SimCard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OsagoPage : BaseContentPage<OsagoPageViewModel>
    {
        const string quote = "\"";
        const string OsagoWidgetJsContentParameter = "osagoWidgetJsContent";
        const string OsagoWidgetUserIdReplacement = "[userid]";

        /// <summary>
        /// Set before the await, so an appearance during the delay cannot build a second widget.
        /// </summary>
        private bool _isInitialized;

        public OsagoPage()
        {
            InitializeComponent();
        }

        public OsagoPageViewModel OsagoPageViewModel
        {
            get
            {
                return ViewModel;
            }
        }

        protected override async void OnAppearing()
        {
            if(_isInitialized)
            {
                base.OnAppearing();
                return;
            }
            _isInitialized = true;
            await Task.Delay(50);
            // Any null along the chain yields null, and the page then shows no widget.
            var osagoWidget = OsagoPageViewModel?.CurrentSimCardService?.Parameters?.GetValueOrDefault(OsagoWidgetJsContentParameter);

            if(osagoWidget == null)
            {
                base.OnAppearing();
                return;
            }
            var currentUser = OsagoPageViewModel?.GetCurrentUser();
            // Если не удается получить Код пользователя через ViewModel, то не меняем
            if(currentUser != null && !string.IsNullOrWhiteSpace(osagoWidget))
            {
                // Replace swaps every occurrence of the placeholder; with no user, the placeholder
                // stays in the markup.
                osagoWidget = osagoWidget.Replace(OsagoWidgetUserIdReplacement, currentUser.UserId);
            }

            DoWidget(osagoWidget);
            base.OnAppearing();
        }

        private void DoWidget(string osagoWidget)
        {
            WebView widget = new WebView();
            HtmlWebViewSource source = new HtmlWebViewSource();
            // The snippet goes into the body as raw markup, so its scripts run in the WebView.
            source.Html = @"<!doctype html>
						<html>
							<head>
								<meta name=""viewport"" content =""width=device-width, initial-scale=1, user-scalable=no, shrink-to-fit=no"" />
							</head>
							<body>
								" + osagoWidget + @"
							</body>
						</html>";
            widget.Source = source;
            // Each call adds another WebView, so only the initialization flag keeps the widget
            // single.
            WebViewContainer.Children.Add(widget);
        }


    }
}
