/*
 * Builds the settings page by looking up each setting record in the view model's parameter list,
 * filling in its localized name and placing the control that SettingsViewSelector returns for it
 * into a matching slot in the XAML. Construction runs in a fixed order: the XAML is loaded, the
 * view model is created and set as the binding context, the setting groups are filled, and then
 * the header with account, version, trace and environment text is filled and themed. Each stage
 * catches and logs its own exceptions, so a failure leaves the rest of that stage undone but still
 * lets the page open. Swiping left or right only hides the web view pop-up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TeltaVia.Services.Settings;
using TeltaVia.ViewModels.Settings;
using TeltaVia.Views.Common;
using TeltaVia.Models.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using TeltaVia.Helpers;
using TeltaVia.Models.Common;
using TeltaVia.Services.Common;
using TeltaVia.Views.Accounts;
using Xamarin.Essentials;

namespace TeltaVia.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingPage : BaseContentPage<SettingPageViewModel>
    {
        public SettingPage()
        {
            // This must run first because the named elements used below, such as OwnEntry,
            // WebViewPopUp and the setting slots, are created when the XAML loads.
            InitializeComponent();
            Initialize();
        }

        /// <summary>
        /// These three strings start empty and are filled in by SetHeader, so they stay empty if it
        /// throws before reaching them.
        /// </summary>
        private string ApplicationVersion { get; set; } = string.Empty;
        private string TraceId { get; set; } = string.Empty;
        private string Environment { get; set; } = string.Empty;

        private void Initialize()
        {
            try
            {
                // The view model is set as the binding context before SetGroupData and SetHeader
                // run, because both of them read ViewModel.
                BindingContext = new SettingPageViewModel();
                SetGroupData();
                OwnEntry.Completed += CheckUserName;
                SetHeader();
            }
            catch (Exception ex)
            {
                // Any exception is written to the console and swallowed, so the page still opens,
                // although later steps in this block may not have run.
                Console.WriteLine(ex);
            }
        }

        private void OnSwipe(object sender, SwipedEventArgs swipeEvent)
        {
            try
            {
                // Left and right swipes are handled the same way, and every other direction is
                // ignored; the pop-up is only ever hidden here, never shown.
                switch (swipeEvent.Direction)
                {
                    case SwipeDirection.Left:
                        if (this.WebViewPopUp.IsVisible)
                            this.WebViewPopUp.IsVisible = false;
                        break;
                    case SwipeDirection.Right:
                        if (this.WebViewPopUp.IsVisible)
                            this.WebViewPopUp.IsVisible = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// This handler is attached to OwnEntry.Completed in Initialize, and its body is empty, so
        /// finishing the entry does nothing here.
        /// </summary>
        private void CheckUserName(object sender, EventArgs e)
        {
        }

        private void SetGroupData()
        {
            try
            {
                #region Settings

                #region Setting Languages

                if (ViewModel != null)
                {
                    // Setting records are matched by Id as the enum value plus one, so an enum
                    // member with value n picks the record whose Id is n + 1; the same offset is
                    // used in every section below.
                    var langSetting = ViewModel.SettingParameterList?.Where(setting => setting.Id.Equals((int)SettingParameterEnum.Language + 1)).FirstOrDefault();
                    ViewModel.LanguageSetting = langSetting ?? null;

                    if (ViewModel.LanguageSetting != null)
                    {
                        var radioSourceList = new List<string>() { AppSpecificConst.EngLanguageProperty, AppSpecificConst.JpLanguageProperty };
                        // The two language names are appended only if OptionNames already exists,
                        // and the next line then replaces the whole list with the localized names
                        // for this Id.
                        ViewModel.LanguageSetting.OptionNames?.AddRange(radioSourceList);

                        ViewModel.LanguageSetting.OptionNames = SettingsNameResolver.ReloadOptionsLocalizedName(ViewModel.LanguageSetting.Id);

                        var radioTypeIndex = (int)ViewModel.LanguageSetting.RadioTypeIndex;
                        // A negative or zero index is clamped to 0, so -1 selects the first
                        // option; a positive index is used as it is and has to fall inside the
                        // option list.
                        ViewModel.LanguageSetting.OptionName = ViewModel.LanguageSetting.OptionNames[radioTypeIndex <= 0 ? 0 : radioTypeIndex];
                        ViewModel.LanguageSetting.Name = SettingsNameResolver.Resolve(ViewModel.LanguageSetting.Id);
                        LanguageSettingView.Content =
                            SettingsViewSelector.Get(ViewModel.LanguageSetting, this, WebViewPopUp);
                    }
                }

                #endregion

                #region Setting Notifications

                // The ViewModel null check above covers only the language section; from here on, a
                // null ViewModel throws, and the catch at the end skips every remaining section.
                ViewModel.NotificationSetting =
                    ViewModel.SettingParameterList?.FirstOrDefault(setting =>
                        setting.Id.Equals((int)SettingParameterEnum.IsNotifications + 1));

                if (ViewModel.NotificationSetting != null)
                {
                    ViewModel.NotificationSetting.Name =
                        SettingsNameResolver.Resolve(ViewModel.NotificationSetting.Id);

                    NotificationSettingView.Content =
                        SettingsViewSelector.Get(ViewModel.NotificationSetting, this, WebViewPopUp);
                }

                #endregion

                #region Setting Browser Versions

                ViewModel.WebViewSetting = ViewModel.SettingParameterList?.FirstOrDefault(setting => setting.Id.Equals((int)SettingParameterEnum.BrowserVersion + 1));

                if (ViewModel.WebViewSetting != null)
                {
                    ViewModel.WebViewSetting.Name = SettingsNameResolver.Resolve(ViewModel.WebViewSetting.Id);
                    BrowserVersionSettingView.Content =
                        SettingsViewSelector.Get(ViewModel.WebViewSetting, this, WebViewPopUp);
                }

                #endregion

                #region Setting Photos

                ViewModel.PhotoAutoSetting =
                    ViewModel.SettingParameterList?.FirstOrDefault(setting =>
                        setting.Id.Equals((int)SettingParameterEnum.AutoSave + 1));

                ViewModel.PhotoPopUpSetting =
                    ViewModel.SettingParameterList?.FirstOrDefault(setting =>
                        setting.Id.Equals((int)SettingParameterEnum.IsPhotoPopup + 1));

                if (ViewModel.PhotoAutoSetting != null)
                {
                    ViewModel.PhotoAutoSetting.Name = SettingsNameResolver.Resolve(ViewModel.PhotoAutoSetting.Id);
                    PhotoAccessAutoSaveSetting.Content =
                        SettingsViewSelector.Get(ViewModel.PhotoAutoSetting, this, WebViewPopUp);
                }

                // The photo pop-up control is only placed on iOS; on other platforms the setting
                // is still stored in the view model but its slot is left empty.
                if (ViewModel.PhotoPopUpSetting != null && Device.RuntimePlatform == Device.iOS)
                {
                    ViewModel.PhotoPopUpSetting.Name =
                        SettingsNameResolver.Resolve(ViewModel.PhotoPopUpSetting.Id);

                    PhotoSaveAfterPopUpSetting.Content =
                        SettingsViewSelector.Get(ViewModel.PhotoPopUpSetting, this, WebViewPopUp);
                }

                #endregion

                #region Setting FingerPrint

                ViewModel.OwnSetting =
                    ViewModel.SettingParameterList?.FirstOrDefault(setting =>
                        setting.Id.Equals((int)SettingParameterEnum.IsFingerPrint + 1));

                if (ViewModel.OwnSetting != null)
                {
                    ViewModel.OwnSetting.Name = SettingsNameResolver.Resolve(ViewModel.OwnSetting.Id);
                    OwnSettingView.Content =
                        SettingsViewSelector.Get(ViewModel.OwnSetting, this, WebViewPopUp);
                }

                #endregion

                #region Setting Font Size(-, +)

                // These are chained assignments: the view model's FontChangeMinCommand is given to
                // AppearanceMinSetting.AddCommand and also stored as ChangeFontSettingAddCommand,
                // and the next line pairs the max command with DropCommand in the same way.
                ViewModel.ChangeFontSettingAddCommand = AppearanceMinSetting.AddCommand = ViewModel?.FontChangeMinCommand;
                ViewModel.ChangeFontSettingDropCommand = AppearanceMaxSetting.DropCommand = ViewModel?.FontChangeMaxCommand;

                #endregion

                #region Setting Font Family

                ViewModel.FontFamilySetting =
                    ViewModel.SettingParameterList?.FirstOrDefault(setting =>
                        setting.Id.Equals((int)SettingParameterEnum.FontFamily + 1));

                if (ViewModel.FontFamilySetting != null)
                {
                    ViewModel.FontFamilySetting.Name = SettingsNameResolver.Resolve(ViewModel.FontFamilySetting.Id);
                    AppearanceFontSetting.Content =
                        SettingsViewSelector.Get(ViewModel.FontFamilySetting, this, WebViewPopUp);
                }

                #endregion

                #region Setting Themes

                ViewModel.ThemeSetting =
                    ViewModel.SettingParameterList?.FirstOrDefault(setting =>
                        setting.Id.Equals((int)SettingParameterEnum.Theme + 1));

                if (ViewModel.ThemeSetting != null)
                {
                    var ignoredThemes = new[] { AppSpecificConst.LightThemeProperty, AppSpecificConst.DarkThemeProperty };
                    // The light and dark theme names are filtered out of the choices, for example
                    // [Light, Dark, X] becomes [X].
                    var selective = ViewModel.ThemeSetting.OptionNames?.Where(s => !ignoredThemes.Contains(s)).ToList();
                    if (selective != null && ViewModel.ThemeSetting?.OptionNames != null)
                            ViewModel.ThemeSetting.OptionNames = selective;

                    // RadioTypeIndex is applied to the filtered list, so it counts positions after
                    // Light and Dark are removed; an index outside that list throws, and the catch
                    // then ends the setup.
                    ViewModel.ThemeSetting.OptionName =
                        ViewModel.ThemeSetting.OptionNames?[(int)ViewModel.ThemeSetting.RadioTypeIndex];
                    ViewModel.ThemeSetting.Name =
                        SettingsNameResolver.Resolve(ViewModel.ThemeSetting.Id);
                    ThemesSetting.Content =
                        SettingsViewSelector.Get(ViewModel.ThemeSetting, this, WebViewPopUp);
                }

                #endregion

                #region Setting HorizontalAlignment

                ViewModel.HorizontalAlignmentSetting =
                    ViewModel.SettingParameterList?.FirstOrDefault(setting =>
                        setting.Id.Equals((int)SettingParameterEnum.HorizontalAlignment + 1));

                if (ViewModel.HorizontalAlignmentSetting!=null)
                {
                    ViewModel.HorizontalAlignmentSetting.Name =
                        SettingsNameResolver.Resolve(ViewModel.HorizontalAlignmentSetting.Id);

                    HorizontalAlignmentSetting.Content =
                        SettingsViewSelector.Get(ViewModel.HorizontalAlignmentSetting, this, WebViewPopUp);
                }

                #endregion

                #region Setting Tab

                ViewModel.CoordinateTabDisplaySetting =
                    ViewModel.SettingParameterList?.FirstOrDefault(setting =>
                        setting.Id.Equals((int)SettingParameterEnum.TabCoordinatesPosition + 1));

                if (ViewModel.CoordinateTabDisplaySetting != null)
                {
                    ViewModel.CoordinateTabDisplaySetting.Name =
                        SettingsNameResolver.Resolve(ViewModel.CoordinateTabDisplaySetting.Id);
                    TabCoordinateDisplaySetting.Content =
                        SettingsViewSelector.Get(ViewModel.CoordinateTabDisplaySetting, this, WebViewPopUp);
                }
                #endregion

                #region Setting Negative Side

                // The view model property for the negative side is filled from the
                // CoordinatesPositive enum member, and the slot it fills is
                // CoordinatesNegativeSideSetting.
                ViewModel.CoordinateNegativeSideSetting =
                    ViewModel.SettingParameterList?.FirstOrDefault(setting =>
                        setting.Id.Equals((int)SettingParameterEnum.CoordinatesPositive + 1));

                if (ViewModel.CoordinateNegativeSideSetting != null)
                {
                    ViewModel.CoordinateNegativeSideSetting.Name =
                        SettingsNameResolver.Resolve(ViewModel.CoordinateNegativeSideSetting.Id);
                    CoordinatesNegativeSideSetting.Content =
                        SettingsViewSelector.Get(ViewModel.CoordinateNegativeSideSetting, this, WebViewPopUp);
                }

                #endregion

                #region Setting Horizontal alignment

                ViewModel.EntryAlignmentSetting =
                    ViewModel.SettingParameterList?.FirstOrDefault(setting =>
                        setting.Id.Equals((int)SettingParameterEnum.EntryAlignment + 1));

                if (ViewModel.EntryAlignmentSetting != null)
                {
                    ViewModel.EntryAlignmentSetting.Name =
                        SettingsNameResolver.Resolve(ViewModel.EntryAlignmentSetting.Id);
                    EntryAlignmentSetting.Content =
                        SettingsViewSelector.Get(ViewModel.EntryAlignmentSetting, this, WebViewPopUp);
                }

                #endregion

                #endregion
            }
            catch (Exception ex)
            {
                // An exception here stops every section after the one that failed, so those
                // setting slots keep whatever content the XAML gave them.
                Debug.WriteLine(ex.ToString());
            }
        }

        private void SetHeader()
        {
            try
            {
                // The account whose IsNow flag is set supplies the header; if there is no such
                // account, the name, sequence and type are all set to null.
                var own = AccountingResolver.FindAccount(d => d.IsNow);
                ViewModel.HeaderOwnName = own?.Name;
                ViewModel.HeaderOwnSeq = own?.Seq;
                ViewModel.HeaderOwnType = own?.Type;

                ApplicationVersion =
                    new ApplicationProperty().GetApplicationVersionName();

                // The version text takes the form "revision label:version name", and the trace
                // text below follows the same label:value pattern.
                ViewModel.SettingVersionRevisionText =
                    $"{AppConfigResolver.ResolveVersionRevision()}:{ApplicationVersion}";

                TraceId =
                    $"{AppConfigResolver.ResolveTraceId()}:{RemoteConstraintChecker.Instance.TraceId}";

                // The status enum's values are read as bytes, which requires the enum's underlying
                // type to be byte, and then indexed by Instance.Iops; the Iops number is therefore
                // a position in the enum's value order, not an enum value.
                var iops =
                    (int)Enum.GetValues(typeof(RemoteConstraintChecker.EnumIopsStatus)).Cast<byte>().ToList()[
                        RemoteConstraintChecker.Instance.Iops];

                // For the Temporary status, the brackets show the temporary limit date in
                // short-date ("d") format; for any other status they show the status name, giving
                // for example "label:[StatusName]".
                Environment =
                    $"{AppConfigResolver.ResolveEnvironment()}:[{(iops == (int)RemoteConstraintChecker.EnumIopsStatus.Temporary ? RemoteConstraintChecker.Instance.TemporaryIopsDateTimeLimit.ToString("d") : ((RemoteConstraintChecker.EnumIopsStatus)iops).ToString())}]";

                // SetColor runs last, so an exception in any earlier header step also skips the
                // theming.
                SetColor();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Always sets the content area's background from the global resource; for two colour
        /// systems, it also recolours the text of labels inside it.
        /// </summary>
        private void SetColor()
        {
            switch ((EnumColor)new SettingsProperty().GetColorSystem())
            {
                case EnumColor.AbsoluteZero:
                case EnumColor.CalmiGrey2:
                {
                    // Only direct children of ContentArea are visited, and a child matches only
                    // when its runtime type name is exactly Label, so controls derived from Label
                    // or nested inside layouts are not recoloured.
                    foreach (var children in ContentArea.Children)
                        switch (children.GetType().Name)
                        {
                            case nameof(Label):

                                ((Label)children).TextColor = (Color)Application.Current.Resources[AppSpecificConst.GlobalTextColorProperty];

                                break;
                        }

                    break;
                }
            }

            // This line runs for every colour system, including those that skip the label loop
            // above.
            ContentArea.BackgroundColor = (Color)Application.Current.Resources[AppSpecificConst.GlobalBaseBackgroundColorProperty];
        }
    }
}
