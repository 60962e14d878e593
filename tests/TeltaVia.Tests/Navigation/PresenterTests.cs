/*
 * Tests drive the app through the shared fixture: they sign in, open pages by route, close them by
 * view-model type through the presenter, and compare the resulting page stack, as an ordered array
 * of page types, with what each case expects. The presenter is taken from the IoC container on
 * every use, and each test expects the stack to hold only HomePage after sign-in.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Tests.Jobs;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.Settings;
using TeltaVia.ViewModels.Tooltip;
using TeltaVia.Views;
using TeltaVia.Views.Settings;
using TeltaVia.Views.Tooltip;
using Xunit;

namespace TeltaVia.Tests.Navigation
{
    /// <summary>
    /// How the app's routes open and close its pages through the view-model presenter: pushed (Default), modal and
    /// popup pages, the way back to the root, and the result a page gives back.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class PresenterTests
    {
        private readonly AppFixture _app;

        public PresenterTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Resolved anew on each access rather than stored in a field.
        /// </summary>
        private static IViewModelPresenter Presenter => IoC.Container.Resolve<IViewModelPresenter>();

        /// <summary>
        /// The fixture's stack also holds modal pages, since the root test expects LoginPage in it.
        /// </summary>
        private Type[] Shown() => _app.Stack.Select(p => p.GetType()).ToArray();

        /// <summary>
        /// Closing is keyed by the view-model type, not by a page instance.
        /// </summary>
        private void Close<TViewModel>() => _app.Do(() => Presenter.CloseViewModelAsync(typeof(TViewModel)));

        [Fact]
        public void EachPresentationTypeOpensAndClosesItsPageAndClosingAClosedOneChangesNothing()
        {
            _app.SignIn();

            _app.Route(Routes.About());
            _app.Route("teltavia://settings");
            Assert.Equal(new[] { typeof(HomePage), typeof(AboutPage), typeof(SettingPage) }, Shown());
            Close<AboutPageViewModel>();
            // Closing an already closed view model is the repeated case: the stack must stay as
            // the first close left it.
            Close<AboutPageViewModel>();
            Assert.Equal(new[] { typeof(HomePage), typeof(SettingPage) }, Shown());
            Close<SettingPageViewModel>();
            Assert.Equal(new[] { typeof(HomePage) }, Shown());

            _app.Route("teltavia://login");
            // The login route opens modally, so it is checked on the modal stack itself.
            Assert.IsType<LoginPage>(App.Current.MainPage.Navigation.ModalStack.Single());
            Close<LoginPageViewModel>();
            Close<LoginPageViewModel>();
            Assert.Equal(new[] { typeof(HomePage) }, Shown());

            _app.Route("teltavia://update");
            _app.Route(Routes.TooltipStatePage());
            Assert.Equal(new[] { typeof(HomePage), typeof(UpdatePage), typeof(TooltipStatePage) }, Shown());
            Close<UpdatePageViewModel>();
            Close<UpdatePageViewModel>();
            Assert.Equal(new[] { typeof(HomePage), typeof(TooltipStatePage) }, Shown());
            Close<TooltipStatePageViewModel>();
            Assert.Equal(new[] { typeof(HomePage) }, Shown());
        }

        [Fact]
        public void NavigatingToTheRootClosesPopupsAndPushedPagesButKeepsModalOnes()
        {
            _app.SignIn();
            _app.Route(Routes.About());
            _app.Route("teltavia://login");
            _app.Route(Routes.TooltipStatePage());

            // Afterwards About and TooltipStatePage are gone while LoginPage stays above HomePage.
            _app.Do(() => Presenter.NavigateToRootAsync());

            Assert.Equal(new[] { typeof(HomePage), typeof(LoginPage) }, Shown());
        }

        [Fact]
        public async Task ResultOverloadReturnsWhatThePageGivesBack()
        {
            _app.SignIn();
            Task<bool> result = null;

            // Assigned inside Do so the task outlives the call; it should finish only when the
            // page hands back a result.
            _app.Do(() => result = Presenter.OpenViewModelAsync<bool>(typeof(UpdatePageViewModel), CancellationToken.None, new object[0]));

            Assert.False(result.IsCompleted);
            _app.Tap(_app.ViewModel<UpdatePageViewModel>().CloseCommand);
            // Tapping CloseCommand must yield true, and the 20-second bound makes a missing result
            // fail instead of hanging.
            Assert.True(await result.WaitAsync(TimeSpan.FromSeconds(20)));
            Assert.Equal(new[] { typeof(HomePage) }, Shown());
        }
    }
}
