using System;
using System.Collections.Generic;
using System.Linq;
using AiForms.Renderers;
using TeltaVia.Resources;
using TeltaVia.ViewModels;
using TeltaVia.ViewModels.Settings;
using TeltaVia.ViewModels.Tooltip;
using TeltaVia.Views;
using TeltaVia.Views.Settings;
using TeltaVia.Views.Tooltip;
using Xamarin.Forms;
using static TeltaVia.Tests.Jobs.EventsTests;

namespace TeltaVia.Tests.Jobs
{
    /// <summary>
    /// What the settings jobs share: signing in, the main menu's settings, the cells of a settings page.
    /// </summary>
    internal static class SettingsSteps
    {
        /// <summary>Main menu, "Settings": the root of the settings tree.</summary>
        public static void OpenSettings(this AppFixture app)
        {
            var menu = (MainMenuViewModel)App.Current.MainPage.Flyout.BindingContext;
            app.Tap(menu.SelectItemCommand, menu.Items.Single(i => i.Title == Strings.SettingsTitle));
            app.WaitSettingsLoaded();
        }

        /// <summary>Taps the command cell with the title and waits for the page it opens.</summary>
        public static void OpenCell(this AppFixture app, string title)
        {
            var page = app.Page;
            app.Do(() => Cell<CommandCell>(Cells(page), title).SendTapped());
            app.WaitUntil(() => app.Page != page, title);
            if (app.Page is SettingPage)
                app.WaitSettingsLoaded();
        }

        public static void WaitSettingsLoaded(this AppFixture app)
        {
            app.WaitUntil(() => app.Page is SettingPage && !app.ViewModel<SettingPageViewModel>().IsRefreshViewLoading, "the settings");
        }

        /// <summary>The cells of the page's settings list, section by section.</summary>
        public static List<Cell> Cells(Page page)
        {
            return Find<SettingsView>(page).Root.SelectMany(section => section).ToList();
        }

        public static T Cell<T>(IEnumerable<Cell> cells, string title) where T : CellBase
        {
            return cells.OfType<T>().Single(cell => cell.Title == title);
        }

        /// <summary>The control in the custom cell whose label reads the title.</summary>
        public static T Content<T>(IEnumerable<Cell> cells, string title) where T : View
        {
            var cell = cells.OfType<CustomCell>().Single(c => Find<Label>(c.Content, l => l.Text == title) != null);
            return Find<T>(cell.Content);
        }

        /// <summary>
        /// Changes a value as a user does, on a control that is enabled: the control, the views and the cell it is in.
        /// </summary>
        public static void Set<T>(this AppFixture app, T control, Action<T> change) where T : Element
        {
            app.Do(() =>
            {
                for (Element element = control; element != null; element = element.Parent)
                {
                    if (element is VisualElement { IsEnabled: false } || element is Cell { IsEnabled: false })
                        throw new InvalidOperationException($"The control is disabled: {element.GetType().Name} of {control.GetType().Name}.");
                }
                change(control);
            });
        }

        /// <summary>Types the text into the page's text field.</summary>
        public static void Type(this AppFixture app, string text)
        {
            app.Do(() => Find<MaterialEntry>(app.Page).EntryField.Text = text);
        }
    }
}
