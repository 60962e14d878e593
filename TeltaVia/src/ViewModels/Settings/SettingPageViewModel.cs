using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Exceptions;
using TeltaVia.Exceptions;
using TeltaVia.Models.Settings;
using TeltaVia.Models.Settings.CustomNodes;
using TeltaVia.Resources;
using TeltaVia.Services.Commands;
using TeltaVia.Services.Navigation.ViewModelLoader;
using TeltaVia.Services.Settings;
using TeltaVia.Services.User;
using TeltaVia.Services.UserInteraction;
using TeltaVia.Services.Widget;
using TeltaVia.ViewModels.Common;
using TeltaVia.ViewModels.Settings;
using TeltaVia.ViewModels.Settings.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TeltaVia.ViewModels.Settings
{
    public class SettingPageViewModel : BasePageViewModel
    {
        #region fields
        private readonly IToastPresenter _toastPresenter;
        private readonly ISettingsService _settingsService;
        private readonly IApplicationWidgetService _applicationWidgetService;
        private readonly IViewModelPresenter _viewModelPresenter;
        private readonly IUserInteraction _userInteraction;
        private readonly ICurrentUser _currentUser;

        private List<string> ValuePropertiesList { get; } = new List<string>
        {
            nameof(SettingsParameter.BoolValue),
            nameof(SettingsParameter.DoubleValue),
            nameof(SettingsParameter.SelectedListValues),
            nameof(SettingsParameter.StringValue)
        };

        private bool _isInitializing;
        private bool _blockRefreshCommand;
        private bool _blockSaveSettingsCommand;

        private string _nodeId;

        private bool _isRefreshViewLoading;
        private string _warningMessage;
        private bool _hasWarningMessage;
        private SettingsNode _currentNode;
        private ObservableCollection<SettingsNode> _settingsNodes;
        private bool _isSettingsNodesVisible;
        private ObservableCollection<SettingsParameter> _defaultSectionParameters;
        private bool _isDefaultSectionParametersVisible;
        private ObservableCollection<SettingsSection> _settingsSections;
        private Dictionary<string, SettingsParameter> SettingsDictionary { get; set; }
        private Dictionary<string, SettingsParameter> SettingsInConditionsDictionary { get; set; }

        private bool _showValidationErrors;
        private SettingsTimerGroup _currentSettingTimerGroup;
        private bool _isTimersVisible;
        private SettingsTimer[] _originalSettingsTimers;
        private ObservableCollection<SettingsTimer> _settingsTimers;
        #endregion

        public SettingPageViewModel(IToastPresenter toastPresenter, ISettingsService settingsService,
            IApplicationWidgetService applicationWidgetService,
            IViewModelPresenter viewModelPresenter,
            IUserInteraction userInteraction,
            ICurrentUser currentUser)
        {
            _toastPresenter = toastPresenter;
            _settingsService = settingsService;
            _applicationWidgetService = applicationWidgetService;
            _viewModelPresenter = viewModelPresenter;
            _userInteraction = userInteraction;
            _currentUser = currentUser;

            RefreshViewCommand = new AsyncCommand(RefreshViewAsync);
            GoToSettingsNodeCommand = new AsyncCommand<SettingsNode>(GoToSettingsNodeAsync);
            SaveSettingsCommand = new AsyncCommand(SaveSettingsAsync, CanSaveSettings);
            SelectedCommand = new Command(Selected);
        }

        public override async Task InitializeAsync(CancellationToken ct, params object[] parameters)
        {
            _isInitializing = true;
            Title = Strings.SettingsTitle;

            _nodeId = parameters.Any() ? parameters.GetValue(0) as string : null;
            await base.InitializeAsync(ct, parameters);
            _isInitializing = false;
        }

        public override async Task InitializeAsync(CancellationToken ct)
        {
            _isInitializing = true;
            IsRefreshViewLoading = true;
            Title = Strings.SettingsTitle;

            // The first pass reads only the cache so the screen fills quickly. A second pass
            // follows only when the cache was read successfully but has expired.
            var settingsData = await PrepareSettingsNode(_nodeId, SettingsSyncType.CacheOnly, SettingsSyncType.CacheOnly, ct);
            // A null result returns early, with loading over so a pull can try again.
            if (settingsData == null)
            {
                IsRefreshViewLoading = false;
                _isInitializing = false;
                return;
            }

            if (settingsData.Success && settingsData.IsSettingsItemsCacheExpired)
                await PrepareSettingsNode(_nodeId, SettingsSyncType.PreferCache, SettingsSyncType.PreferCache, ct);

            IsRefreshViewLoading = false;
            _isInitializing = false;
            await base.InitializeAsync(ct);
        }

        private async Task<SettingsData> PrepareSettingsNode(string nodeId,
            SettingsSyncType settingsSyncType,
            SettingsSyncType timersSyncType,
            CancellationToken ct)
        {
            SettingsData settingsData = null;
            WarningMessage = null;
            HasWarningMessage = false;
            try
            {
                settingsData = await _settingsService.GetSettingsAsync(settingsSyncType, ct);
                if (settingsData == null)
                    return null;

                VisualizeErrors(settingsData);
                ProcessData(settingsData);

                var nodes = settingsData.SettingsTemplate?.Nodes?.ToList();
                // A null nodeId means the root. An unknown id also falls back to the root.
                var nodeById = nodeId == null ? GetRootSettingsNode() : nodes?.FirstOrDefault(node => node.Id.Equals(nodeId));
                if (nodeById == null)
                    nodeById = GetRootSettingsNode();
                CurrentNode = nodeById;

                Title = CurrentNode.Title;

                // At the root, nodes with an empty ParentId also count as children.
                var childNodes = nodes?
                    .Where(node => node.ParentId == CurrentNode.Id || (string.IsNullOrEmpty(node.ParentId) && CurrentNode.Id == null))
                    .ToList();
                var categoryNodes = childNodes?
                    .Where(node => node.Type == SettingsNodeType.Category)
                    .ToList();
                var sectionNodes = childNodes?
                    .Where(node => node.Type == SettingsNodeType.Section)
                    .ToList();

                SettingsNodes = new ObservableCollection<SettingsNode>(
                    GetChildSettingsNodes(nodeId, categoryNodes));
                IsSettingsNodesVisible = SettingsNodes.Count > 0;

                // For the Autofon provider, only category nodes are shown. No parameters, sections
                // or timers are loaded, so nothing is subscribed for saving.
                if (!App.IsProviderAutofon)
                {
                    var defaultSectionParameters = GetDefaultSectionParameters(nodeId, settingsData);
                    DefaultSectionParameters = new ObservableCollection<SettingsParameter>(
                        defaultSectionParameters.OrderBy(p => p.Order));
                    IsDefaultSectionParametersVisible = DefaultSectionParameters.Count > 0;

                    // Cleared first so the view drops the old sections before the new ones are
                    // built.
                    SettingsSections = null;
                    var settingsSections = GetSettingsSections(sectionNodes, settingsData);
                    SettingsSections = new ObservableCollection<SettingsSection>(
                        settingsSections.OrderBy(s => s.Order));

                    await ProcessTimers(settingsData, nodeId, timersSyncType, ct);

                    // Handlers are attached on every load. Reloaded parameter objects each get one
                    // subscription.
                    IEnumerable<SettingsParameter> settingsParameters = DefaultSectionParameters;
                    if (SettingsSections != null)
                        settingsParameters = SettingsSections.Aggregate(settingsParameters,
                            (current, settingsSection) => current.Union(settingsSection.Parameters));

                    if (settingsParameters != null)
                        foreach (var settingsParameter in settingsParameters)
                            settingsParameter.PropertyChanged += OnSettingsParameterPropertyChanged;
                }

            }
            catch (NoInternetConnectionException)
            {
                // No-connection errors are swallowed. VisualizeErrors already reports cache
                // failures through settingsData.
                ;
            }
            catch (OperationCanceledException)
            {
                return settingsData;
            }
            catch (ApiException e)
            {
                _toastPresenter.ShowToast(e.Message);
                _log.Error(e.Message, e);
            }
            catch (Exception e)
            {
                _toastPresenter.ShowToast(e.Message);
                _log.Error(e.Message, e);
            }
            return settingsData;
        }

        private void OnSettingsParameterPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (!ValuePropertiesList.Contains(propertyChangedEventArgs.PropertyName))
                return;

            SaveSettingsCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Warns only on a failed load. The cache timestamp is appended so the user knows how old
        /// the shown data is.
        /// </summary>
        private void VisualizeErrors(SettingsData settingsData)
        {
            if (settingsData.Success)
                return;

            if (App.IsProviderAutofon)
                return;

            var warningMessage = settingsData.Exception?.Message;
            if (settingsData.SettingsItemsCacheDateTime != null)
            {
                var cachedDateTime = settingsData.SettingsItemsCacheDateTime.Value;
                warningMessage = $"{warningMessage}\nКэш настроек от {cachedDateTime:dd MMMM yyyy, HH:mm}";
            }

            WarningMessage = warningMessage;
            HasWarningMessage = true;

            _toastPresenter.ShowToast(settingsData.Exception?.Message);

            _log.Error(settingsData.Exception?.Message, null);
        }

        private List<SettingsNode> GetChildSettingsNodes(string nodeId, List<SettingsNode> categoryNodes)
        {
            var childSettingsNodes = new List<SettingsNode>();
            // Built-in pages appear only at the root, mixed with server categories and ordered by
            // Order. They all share Guid.Empty as their Id, so navigation tells them apart by
            // type.
            if (nodeId == null)
            {
                if (categoryNodes == null)
                    childSettingsNodes = GetCustomNodes();
                else
                    childSettingsNodes = categoryNodes.Concat(GetCustomNodes()).ToList();
            }
            else if (categoryNodes != null)
                childSettingsNodes = categoryNodes;

            var orderedChildSettingsNodes = new List<SettingsNode>(childSettingsNodes.OrderBy(node => node.Order));

            return orderedChildSettingsNodes;
        }

        private List<SettingsNode> GetCustomNodes()
        {
            var customNodes = new List<SettingsNode>();

            customNodes.Add(new AuthSettingsNode
            {
                Id = Guid.Empty.ToString(),
                Type = SettingsNodeType.Category,
                Title = Strings.AuthorizedText,
                Description = "Настройки аккаунта, управляющие телефоны и др.",
                Order = 0,
                Icon = "settings_1",
                IsEnabled = true
            });

            customNodes.Add(new ControlCommandsNode
            {
                Id = Guid.Empty.ToString(),
                Type = SettingsNodeType.Category,
                Title = Strings.ControlCommandText,
                Order = 990,
                Icon = "settings_3",
                IsEnabled = true
            });

            customNodes.Add(new AppActionsSettingsNode
            {
                Id = Guid.Empty.ToString(),
                Type = SettingsNodeType.Category,
                Title = Strings.AppActionsPageTitle,
                Order = 992,
                Icon = "settings_3",
                IsEnabled = true
            });

            if (!App.IsProviderAutofon)
            {
                customNodes.Add(new PushSettingsNode
                {
                    Id = Guid.Empty.ToString(),
                    Type = SettingsNodeType.Category,
                    Title = Strings.PushSettingsText,
                    Order = 991,
                    Icon = "settings_4",
                    IsEnabled = true
                });
            }

            if (_applicationWidgetService.HasWidgetInstance())
            {
                customNodes.Add(new WidgetSettingsNode
                {
                    Id = Guid.Empty.ToString(),
                    Type = SettingsNodeType.Category,
                    Title = Strings.WidgetSettingsText,
                    Order = 993,
                    Icon = "settings_4",
                    IsEnabled = true
                });
            }

            if (App.IsProviderStarline)
            {
                customNodes.Add(new BluetoothSettingsNode
                {
                    Id = Guid.Empty.ToString(),
                    Type = SettingsNodeType.Category,
                    Title = Strings.BluetoothSettingsTitle,
                    Order = 994,
                    Icon = "settings_bluetooth",
                    IsEnabled = true
                });
            }
            return customNodes;
        }

        private RootSettingsNode GetRootSettingsNode()
        {
            return new RootSettingsNode()
            {
                Id = null,
                ParentId = null,
                SettingsTemplateId = null,
                Type = SettingsNodeType.Category,
                Title = Strings.SettingsTitle
            };
        }

        private IEnumerable<SettingsParameter> GetDefaultSectionParameters(string nodeId,
            SettingsData settingsData)
        {
            // Returns null with no template. PrepareSettingsNode would then throw building the
            // collection, and the general catch reports it.
            var parameters = settingsData?.SettingsTemplate?.Parameters;
            if (parameters == null)
                return null;

            var defaultSectionParameters =
                parameters.Where(p => p.SettingsTemplateNodeId.Equals(nodeId)
                                      && !p.DataError).ToList();
            return defaultSectionParameters;
        }

        private IEnumerable<SettingsSection> GetSettingsSections(List<SettingsNode> sectionNodes,
            SettingsData settingsData)
        {
            var templateParameters = settingsData?.SettingsTemplate?.Parameters;
            if (templateParameters == null)
                return null;

            var sectionsParameters = sectionNodes.Select(
                    sectionNode =>
                    {
                        var sectionParameters = templateParameters
                            .Where(p => p.SettingsTemplateNodeId.Equals(sectionNode.Id)
                                        && !p.DataError)
                            .OrderBy(p => p.Order)
                            .ToArray();

                        return new
                        {
                            sectionNode,
                            sectionParameters
                        };
                    })
                .Where(a => a.sectionParameters.Any())
                .Select(a => new SettingsSection(a.sectionNode, a.sectionParameters))
                .ToList();
            return sectionsParameters;
        }

        public bool IsRefreshViewLoading
        {
            get => _isRefreshViewLoading;
            set
            {
                _isRefreshViewLoading = value;
                OnPropertyChanged(nameof(IsRefreshViewLoading));
            }
        }
        public string WarningMessage
        {
            get => _warningMessage;
            set
            {
                _warningMessage = value;
                OnPropertyChanged(nameof(WarningMessage));
            }
        }
        public bool HasWarningMessage
        {
            get => _hasWarningMessage;
            set
            {
                _hasWarningMessage = value;
                OnPropertyChanged(nameof(HasWarningMessage));
            }
        }
        public SettingsNode CurrentNode
        {
            get => _currentNode;
            set
            {
                _currentNode = value;
                OnPropertyChanged(nameof(CurrentNode));
            }
        }
        public ObservableCollection<SettingsNode> SettingsNodes
        {
            get => _settingsNodes;
            set
            {
                _settingsNodes = value;
                OnPropertyChanged(nameof(SettingsNodes));
            }
        }
        public bool IsSettingsNodesVisible
        {
            get => _isSettingsNodesVisible;
            set
            {
                _isSettingsNodesVisible = value;
                OnPropertyChanged(nameof(IsSettingsNodesVisible));
            }
        }
        public ObservableCollection<SettingsParameter> DefaultSectionParameters
        {
            get => _defaultSectionParameters;
            set
            {
                _defaultSectionParameters = value;
                OnPropertyChanged(nameof(DefaultSectionParameters));
            }
        }
        public bool IsDefaultSectionParametersVisible
        {
            get => _isDefaultSectionParametersVisible;
            set
            {
                _isDefaultSectionParametersVisible = value;
                OnPropertyChanged(nameof(IsDefaultSectionParametersVisible));
            }
        }
        public ObservableCollection<SettingsSection> SettingsSections
        {
            get => _settingsSections;
            set
            {
                _settingsSections = value;
                OnPropertyChanged(nameof(SettingsSections));
            }
        }
        public bool ShowValidationErrors
        {
            get => _showValidationErrors;
            set
            {
                _showValidationErrors = value;
                OnPropertyChanged(nameof(ShowValidationErrors));
            }
        }
        public AsyncCommand RefreshViewCommand { get; set; }
        private async Task RefreshViewAsync(CancellationToken ct)
        {
            // Pull-to-refresh is ignored while initializing or saving, so a refresh cannot overlap
            // them.
            if (_isInitializing)
                return;

            if (_blockRefreshCommand)
                return;

            // Forces a server update of both settings and timers.
            await PrepareSettingsNode(_nodeId, SettingsSyncType.Update, SettingsSyncType.Update, ct);

            IsRefreshViewLoading = false;
        }

        public AsyncCommand<SettingsNode> GoToSettingsNodeCommand { get; set; }
        private async Task GoToSettingsNodeAsync(SettingsNode settingsNode, CancellationToken ct)
        {
            var viewModelType = typeof(SettingPageViewModel);
            if (settingsNode is AuthSettingsNode)
                viewModelType = typeof(AuthSettingsGroupPageViewModel);
            else if (settingsNode is ControlCommandsNode)
                viewModelType = typeof(ControlCommandSettingsPageViewModel);
            else if (settingsNode is PushSettingsNode)
                viewModelType = typeof(PushSettingsGroupPageViewModel);
            else if (settingsNode is WidgetSettingsNode)
                viewModelType = typeof(WidgetSettingsGroupPageViewModel);
            else if (settingsNode is BluetoothSettingsNode)
                viewModelType = typeof(BluetoothSettingsGroupPageViewModel);
            else if (settingsNode is AppActionsSettingsNode)
                viewModelType = typeof(AppActionsSettingsPageViewModel);

            await _viewModelPresenter.OpenViewModelAsync(viewModelType, ct, settingsNode.Id);
        }
        public AsyncCommand SaveSettingsCommand { get; set; }
        /// <summary>
        /// Recomputes the full diff on each query. Parameter property changes and timer edits
        /// trigger it through ChangeCanExecute.
        /// </summary>
        private bool CanSaveSettings()
        {
            var changedSettings = GetChangedSettings();
            var changedTimers = GetChangedTimers();
            return changedSettings != null || changedTimers != null;
        }
        private async Task SaveSettingsAsync(CancellationToken ct)
        {
            // The loading flag doubles as a guard against saving during a load or a second save.
            if (IsRefreshViewLoading)
                return;

            // Set while the timer editor page is open.
            if (_blockSaveSettingsCommand)
                return;

            SettingsItem[] changedSettings = GetChangedSettings();
            SettingsTimer[] changedTimers = GetChangedTimers();

            if (changedSettings == null && changedTimers == null)
                return;

            try
            {
                var isConfirmed = await _userInteraction.ShowConfirmationAsync(null,
                    Strings.SettingsSaveConfirmationTitle, Strings.OkText, Strings.CancelText);
                if (isConfirmed)
                {
                    _blockRefreshCommand = true;
                    IsRefreshViewLoading = true;

                    // After a timers-only save, the settings are reloaded from cache only. A
                    // settings save forces an update.
                    var settingsSyncType = SettingsSyncType.CacheOnly;
                    if (changedSettings != null && changedSettings.Length > 0)
                    {
                        settingsSyncType = SettingsSyncType.Update;
                        await _settingsService.SaveSettingsAsync(changedSettings, ct);
                    }

                    if (changedTimers != null)
                    {
                        // Timers are shown shifted by +HoursOffset (see ProcessTimers), so the
                        // negated offset shifts them back before sending. PrepareSettingsTimers
                        // changes the objects it gets in place, so it gets copies: the shown
                        // timers stay as they are if the save fails.
                        changedTimers = PrepareSettingsTimers(CloneTimers(changedTimers).ToArray(), (-1)*(int)_currentUser.HoursOffset);
                        await _settingsService.SaveSettingsTimersAsync(changedTimers, ct);
                    }

                    await PrepareSettingsNode(_nodeId, settingsSyncType, SettingsSyncType.CacheOnly, ct);
                    SaveSettingsCommand.ChangeCanExecute();
                }
            }
            catch (Exception e)
            {
                _log.Error(e.Message, e);
                _toastPresenter.ShowToast(e.Message);
            }
            finally
            {
                _blockRefreshCommand = false;
                IsRefreshViewLoading = false;
            }
        }

        public Command SelectedCommand { get; set; }
        public void Selected()
        {
            SaveSettingsCommand.ChangeCanExecute();
        }
        private void ProcessData(SettingsData settingsData)
        {
            if (settingsData.SettingsTemplate == null)
                return;

            var settingsParameters = settingsData.SettingsTemplate.Parameters;

            SettingsDictionary = new Dictionary<string, SettingsParameter>();
            foreach (var settingsParameter in settingsParameters)
            {
                // Throws if two parameters share a Code. The exception is caught in
                // PrepareSettingsNode and shown as a toast.
                SettingsDictionary.Add(settingsParameter.Code, settingsParameter);

                SettingsParameter parameter = settingsParameter;
                settingsParameter.SettingsItem = settingsData.SettingsItems
                    .FirstOrDefault(settingsItem => settingsItem.Code.Equals(parameter.Code));
            }

            // Collects each condition parameter once, even when several parameters depend on it.
            SettingsInConditionsDictionary = new Dictionary<string, SettingsParameter>();
            foreach (var settingsParameter in settingsParameters)
            {
                if (settingsParameter.Condition != null
                    && SettingsDictionary.TryGetValue(settingsParameter.Condition.Code, out var conditionSettingsParameter)
                    && !SettingsInConditionsDictionary.ContainsKey(settingsParameter.Condition.Code))
                    SettingsInConditionsDictionary.Add(settingsParameter.Condition.Code, conditionSettingsParameter);
            }

            foreach (var settingsParameter in settingsParameters)
                InitializeSettingsParameterValues(settingsParameter);

            // Runs after every parameter is initialised, so both the condition parameter and its
            // dependent hold parsed values. The handler keeps IsEnabled in step when the condition
            // toggle changes.
            foreach (var settingsParameter in settingsParameters)
            {
                if (settingsParameter.Condition == null || settingsParameter.DataError)
                    continue;
                if (!SettingsDictionary.TryGetValue(settingsParameter.Condition.Code, out var conditionSettingsParameter))
                    continue;

                // For a range with a DisabledValue, the condition toggle is derived from the
                // stored value: the toggle is on when the value equals DisabledValue, and only
                // then does the slider reset to MinValue.
                if (settingsParameter.DisabledValue != null)
                {
                    conditionSettingsParameter.BoolValue = settingsParameter.DisabledValue.Equals(
                        double.Parse(settingsParameter.SettingsItem.Value, NumberStyles.Any, CultureInfo.InvariantCulture));
                    if (conditionSettingsParameter.BoolValue)
                        settingsParameter.DoubleValue = settingsParameter.MinValue.GetValueOrDefault();
                }
                SetIsEnadled(settingsParameter, conditionSettingsParameter);
                conditionSettingsParameter.PropertyChanged += (sender, propertyChangedEventArgs) =>
                {
                    if (!ValuePropertiesList.Contains(propertyChangedEventArgs.PropertyName))
                        return;

                    SetIsEnadled(settingsParameter, conditionSettingsParameter);
                };
            }
        }

        private void InitializeSettingsParameterValues(SettingsParameter settingsParameter)
        {
            if (settingsParameter == null)
                return;

            switch (settingsParameter.Type)
            {
                case SettingsParameterType.None:
                    break;
                case SettingsParameterType.Checkbox:
                    InitializeCheckboxValues(settingsParameter);
                    break;
                case SettingsParameterType.Range:
                    InitializeRangeValues(settingsParameter);
                    break;
                case SettingsParameterType.List:
                    InitializeListValues(settingsParameter);
                    break;
                case SettingsParameterType.Bitmask:
                    InitializeBitmaskValues(settingsParameter);
                    break;
                case SettingsParameterType.Text:
                case SettingsParameterType.Phone:
                case SettingsParameterType.Email:
                    InitializeTextValues(settingsParameter);
                    break;
            }
        }

        private void InitializeCheckboxValues(SettingsParameter settingsParameter)
        {
            var settingsItem = settingsParameter.SettingsItem;
            if (settingsItem == null || !bool.TryParse(settingsItem.Value, out var value))
            {
                settingsParameter.DataError = true;
                settingsParameter.IsEnabled = false;
                // A checkbox that is missing or cannot be parsed is shown off and disabled, and it
                // is excluded from saving.
                settingsParameter.BoolValue = false;
            }
            else
                settingsParameter.BoolValue = value;
        }

        private void InitializeRangeValues(SettingsParameter settingsParameter)
        {
            var settingsItem = settingsParameter.SettingsItem;
            // A stored "false" means the slider's toggle is off. The value is set to MinValue
            // first, and the parse check below then flags DataError because "false" is not a
            // number.
            if (settingsItem != null && settingsItem.Value.ToLower().Equals(false.ToString().ToLower()))
            {
                settingsParameter.DoubleValue = settingsParameter.MinValue.GetValueOrDefault();
                settingsParameter.OriginalDoubleValue = settingsParameter.DoubleValue; // под нажатым тумблером в минимальном положении состояние слайдера считается OriginalDoubleValue, если при этом стостояние слайдера не изменял то сохранится значение
            }

            // Any of these makes the parameter a DataError: no item, a non-numeric value, a
            // missing or inverted range, or an out-of-range value when there is no DisabledValue.
            // A parameter with a DisabledValue may hold a value outside the range, because that
            // value encodes the off state.
            if (settingsItem == null
                || !double.TryParse(settingsItem.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var value)
                || settingsParameter.MinValue == null
                || settingsParameter.MaxValue == null
                || settingsParameter.MinValue >= settingsParameter.MaxValue
                ||
                (settingsParameter.DisabledValue == null
                 &&
                 (value > settingsParameter.MaxValue || value < settingsParameter.MinValue)))
            {
                // Placeholder 0..1 range so the disabled slider still has valid bounds.
                settingsParameter.DataError = true;
                settingsParameter.IsEnabled = false;
                settingsParameter.MinValue = 0;
                settingsParameter.MaxValue = 1;
                settingsParameter.DoubleValue = 0;
                settingsParameter.OriginalDoubleValue = settingsParameter.DoubleValue;
            }
            else
            {
                settingsParameter.DoubleValue = value;

                // Mirrors the value within [Min, Max]: Max - v + Min. Example: Min 10, Max 100,
                // stored 30 gives 80. GetChangedSettings applies the same mirror before saving.
                if (settingsParameter.ValueInverse)
                    settingsParameter.DoubleValue = settingsParameter.MaxValue.GetValueOrDefault()
                                                    - settingsParameter.MinValue.GetValueOrDefault()
                                                    - settingsParameter.DoubleValue
                                                    + 2*settingsParameter.MinValue.GetValueOrDefault();

                // The factor scales the value and both bounds for display, after the inversion.
                // GetChangedSettings divides it back out.
                if (settingsParameter.ValueFactor != null)
                {
                    settingsParameter.DoubleValue = settingsParameter.DoubleValue*settingsParameter.ValueFactor.Value;
                    settingsParameter.MinValue = settingsParameter.MinValue*settingsParameter.ValueFactor;
                    settingsParameter.MaxValue = settingsParameter.MaxValue*settingsParameter.ValueFactor;
                }

                settingsParameter.OriginalDoubleValue = settingsParameter.DoubleValue;
            }
        }

        private void InitializeListValues(SettingsParameter settingsParameter)
        {
            var settingsItem = settingsParameter.SettingsItem;
            // Invalid list data only sets DataError. The control stays enabled, but the parameter
            // is filtered out of the visible sections.
            if (settingsItem == null
                || settingsParameter.ListValues == null
                || settingsParameter.ListValues.Count == 0)
            {
                settingsParameter.DataError = true;
                return;
            }

            var selectedItem = settingsParameter.ListValues.FirstOrDefault(item => item.Code.Equals(settingsItem.Value));
            if (selectedItem == null)
            {
                settingsParameter.DataError = true;
                return;
            }

            settingsParameter.SelectedListValues = new List<SettingsListItem> { selectedItem };

        }
        private void InitializeBitmaskValues(SettingsParameter settingsParameter)
        {
            var settingsItem = settingsParameter.SettingsItem;
            if (settingsItem == null
                || !int.TryParse(settingsItem.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var intValue)
                || settingsParameter.ListValues == null
                || settingsParameter.ListValues.Count == 0)
            {
                settingsParameter.DataError = true;
                return;
            }

            settingsParameter.SelectedListValues = new List<SettingsListItem>();
            // An item counts as selected when all of its bits are set in the value. A code of 0,
            // or one that fails to parse, always matches.
            foreach (var listValue in settingsParameter.ListValues.OrderBy(item => item.Code).ToList())
            {
                int.TryParse(listValue.Code, NumberStyles.Any, CultureInfo.InvariantCulture, out var maskValue);
                if ((intValue & maskValue) == maskValue)
                    settingsParameter.SelectedListValues.Add(listValue);
            }
        }

        private void InitializeTextValues(SettingsParameter settingsParameter)
        {
            var settingsItem = settingsParameter.SettingsItem;
            if (settingsItem == null)
            {
                settingsParameter.DataError = true;
                settingsParameter.IsEnabled = false;
                settingsParameter.StringValue = null;
                return;
            }

            // The copy keeps StringValue separate from the stored value used for change detection.
            settingsParameter.StringValue = new string(settingsItem.Value);
        }

        private void SetIsEnadled(SettingsParameter settingsParameter, SettingsParameter conditionSettingsParameter)
        {
            if (settingsParameter == null || conditionSettingsParameter == null)
                return;

            switch (conditionSettingsParameter.Type)
            {
                case SettingsParameterType.None:
                    break;
                case SettingsParameterType.Checkbox:
                    // Enabled when the toggle's text form ("true"/"false") matches
                    // Condition.Value, compared without regard to case. Other condition types
                    // leave IsEnabled unchanged.
                    settingsParameter.IsEnabled =
                        conditionSettingsParameter.BoolValue.ToString().ToLower().Equals(settingsParameter.Condition.Value.ToLower());
                    break;
                case SettingsParameterType.Range:
                    break;
                case SettingsParameterType.List:
                    break;
                case SettingsParameterType.Bitmask:
                    break;
                case SettingsParameterType.Text:
                    break;
                case SettingsParameterType.Phone:
                    break;
                case SettingsParameterType.Email:
                    break;
            }
        }

        private SettingsItem[] GetChangedSettings()
        {
            IEnumerable<SettingsParameter> settingsParameters = DefaultSectionParameters;
            if (SettingsSections != null)
            {
                foreach (var settingsSection in SettingsSections)
                    settingsParameters = settingsParameters.Union(settingsSection.Parameters);
            }

            if (settingsParameters == null)
                return null;
            var templateParameters = settingsParameters.ToList();
            if (!templateParameters.Any())
                return null;
            var settingsItems = GetChangedSettings(templateParameters);
            if (settingsItems == null || settingsItems.Length == 0)
                return null;

            return settingsItems;
        }

        private SettingsItem[] GetChangedSettings(IEnumerable<SettingsParameter> settingsParameters)
        {
            var changedSettings = new List<SettingsItem>();

            foreach (var settingsParameter in settingsParameters)
            {
                if (settingsParameter.DataError)
                    continue;

                var settingsItem = settingsParameter.SettingsItem;
                if (settingsItem == null)
                    continue;

                // Non-text types with an empty stored value are skipped. Text, phone and email may
                // legitimately be empty.
                if (settingsParameter.Type != SettingsParameterType.Text
                    && settingsParameter.Type != SettingsParameterType.Email
                    && settingsParameter.Type != SettingsParameterType.Phone
                    && string.IsNullOrEmpty(settingsItem.Value)
                    )
                    continue;

                switch (settingsParameter.Type)
                {
                    case SettingsParameterType.None:
                        continue;
                    case SettingsParameterType.Checkbox:

                        bool.TryParse(settingsItem.Value, out var currentBool);
                        if (settingsParameter.BoolValue == currentBool)
                            continue;

                        changedSettings.Add(new SettingsItem
                        {
                            Code = settingsParameter.Code,
                            Value = settingsParameter.BoolValue.ToString().ToLower()
                        });

                        break;
                    case SettingsParameterType.Range:
                        var newDoubleValue = settingsParameter.DoubleValue;
                        // A value that fails to parse leaves currentDouble at 0, so any non-zero
                        // new value counts as changed.
                        double.TryParse(settingsItem.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var currentDouble);

                        // Divides the display value by the factor to get back the stored unit.
                        if (settingsParameter.ValueFactor != null)
                            newDoubleValue = settingsParameter.DoubleValue / settingsParameter.ValueFactor.Value;

                        // Uses DoubleValue directly, so for inverted parameters this replaces the
                        // factor result computed above: the mirror is taken within the scaled
                        // range, and the factor is then divided out.
                        if (settingsParameter.ValueInverse)
                            newDoubleValue = (+settingsParameter.MaxValue.GetValueOrDefault()
                                             - settingsParameter.MinValue.GetValueOrDefault()
                                             - settingsParameter.DoubleValue
                                             + 2*settingsParameter.MinValue.GetValueOrDefault())
                                             / settingsParameter.ValueFactor.GetValueOrDefault(1);

                        // When the condition toggle does not match Condition.Value, the parameter
                        // is sent as DisabledValue instead of its slider value.
                        if (settingsParameter.DisabledValue != null && settingsParameter.Condition != null)
                        {
                            if (!SettingsDictionary.TryGetValue(settingsParameter.Condition.Code, out var conditionalSettingsParameter))
                                continue;

                            if (!conditionalSettingsParameter
                                .BoolValue
                                .ToString()
                                .ToLower()
                                .Equals(settingsParameter
                                    .Condition
                                    .Value
                                    .ToLower()))
                                newDoubleValue = settingsParameter.DisabledValue.GetValueOrDefault();
                        }

                        // Exact double equality. Values that round-trip through the factor can
                        // differ by rounding and then count as a change.
                        if (newDoubleValue.Equals(currentDouble))
                            continue;

                        changedSettings.Add(new SettingsItem
                        {
                            Code = settingsParameter.Code,
                            Value = newDoubleValue.ToString(CultureInfo.InvariantCulture)
                        });

                        break;
                    case SettingsParameterType.List:

                        // Assumes single selection. First() throws if nothing is selected.
                        var newStringValue = settingsParameter.SelectedListValues.First().Code;
                        if (settingsItem.Value.Equals(newStringValue))
                            continue;

                        changedSettings.Add(new SettingsItem
                        {
                            Code = settingsParameter.Code,
                            Value = newStringValue
                        });

                        break;
                    case SettingsParameterType.Bitmask:
                        // The old value is the sum of the selected bits. Codes that fail to parse
                        // count as 0.
                        int.TryParse(settingsItem.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var oldIntValue);

                        var newIntValue = 0;
                        var listValues = settingsParameter.ListValues.ToList();
                        foreach (var settingsListItem in listValues)
                        {
                            var isContains = settingsParameter.SelectedListValues.Contains(settingsListItem);
                            if (isContains)
                            {
                                int.TryParse(settingsListItem.Code, NumberStyles.Any, CultureInfo.InvariantCulture, out var bitValue);
                                // Addition equals bitwise OR only while every list code is a
                                // distinct single bit.
                                newIntValue = newIntValue + bitValue;
                            }
                        }

                        if (oldIntValue == newIntValue)
                            continue;

                        changedSettings.Add(new SettingsItem
                        {
                            Code = settingsParameter.Code,
                            Value = newIntValue.ToString()
                        });

                        break;
                    case SettingsParameterType.Text:
                    case SettingsParameterType.Phone:
                    case SettingsParameterType.Email:
                        // Invalid phone input is left out of the save, and its ValidationError is
                        // set for display.
                        var validationResult = ValidateTextSettings(settingsParameter);
                        if (!validationResult)
                            continue;
                        var currentStringValue = settingsParameter.StringValue;
                        if (currentStringValue.Equals(settingsItem.Value))
                            continue;

                        changedSettings.Add(new SettingsItem
                        {
                            Code = settingsParameter.Code,
                            Value = currentStringValue
                        });
                        break;
                }
            }

            return changedSettings.ToArray();
        }

        private bool ValidateTextSettings(SettingsParameter settingsParameter)
        {
            if (settingsParameter.Type is SettingsParameterType.Phone)
            {
                settingsParameter.ValidationError = null;
                var phoneValue = settingsParameter.StringValue;
                if (string.IsNullOrWhiteSpace(phoneValue)) // Empty value is allowed.
                    return true;

                // Accepts only '+' followed by exactly 11 digits.
                var verified = Regex.Match(phoneValue, @"^(\+[0-9]{11})$").Success;
                settingsParameter.ValidationError = verified ? null : "Введите номер телефона в формате +71234567890";

                return verified;
            }

            return true;
        }

        private async Task ProcessTimers(SettingsData settingsData, string nodeId, SettingsSyncType timersSyncType, CancellationToken ct)
        {
            try
            {
                // SingleOrDefault throws if two timer groups share this nodeId. The general catch
                // then clears the timers.
                _currentSettingTimerGroup =
                    settingsData.SettingsTemplate?.TimersSupport?.SingleOrDefault(settingTimerGroup =>
                        settingTimerGroup.GroupId.Equals(nodeId));

                if (_currentSettingTimerGroup != null)
                {
                    IsTimersVisible = true;

                    var settingsTimers = await _settingsService.GetSettingsTimersAsync(timersSyncType, ct);
                    _originalSettingsTimers = settingsTimers;
                    _originalSettingsTimers = _originalSettingsTimers?
                        .Where(settingsTimer => settingsTimer.Type.Equals(_currentSettingTimerGroup.Type))
                        .ToArray();

                    // Server timers are converted to local time for display. SaveSettingsAsync
                    // applies the opposite shift before saving.
                    _originalSettingsTimers = PrepareSettingsTimers(_originalSettingsTimers, (int)_currentUser.HoursOffset);
                    // The UI edits clones, and _originalSettingsTimers stays as the baseline for
                    // GetChangedTimers. Each clone gets a fresh Id, which EditTimerAsync uses to
                    // find the entry it replaces.
                    SettingsTimers = CloneTimers(_originalSettingsTimers);
                }
                else
                {
                    IsTimersVisible = false;
                    SettingsTimers = null;
                }
            }
            catch (ApiException e)
            {
                _toastPresenter.ShowToast(e.Message);
                _log.Error(e.Message, e);
                SettingsTimers = null;
            }
            catch (Exception e)
            {
                _log.Error("ProcessTimers: Failed, " + e.Message + ".", null);
                _toastPresenter.ShowToast("Ошибка при получении таймеров. Обратитесь в поддержку Угона.нет");
                SettingsTimers = null;
            }
        }

        /// <summary>
        /// Shifts every timer's hour by dateTimeOffset and wraps across midnight, moving DayOfWeek
        /// along a 0..6 cycle. The array is changed in place and also returned. Example: with
        /// offset +3, Hours 22 on day 6 becomes Hours 1 on day 0. With offset -3, Hours 1 on day 0
        /// becomes Hours 22 on day 6. Only one wrap is handled, so the offset must stay within
        /// -24..+24 for Hours to land in 0..23. A null array yields null.
        /// </summary>
        private SettingsTimer[] PrepareSettingsTimers(SettingsTimer[] settingsTimers, int dateTimeOffset)
        {
            // prepare settings on time shif amount of hours int home time zone
            if (settingsTimers == null)
                return null;

            foreach (var settingsTimer in settingsTimers)
            {
                var timeHour = settingsTimer.Hours + dateTimeOffset;
                if (timeHour < 0)
                {
                    settingsTimer.Hours = timeHour + 24;
                    //switching day if we moved back to previus days
                    settingsTimer.DayOfWeek = settingsTimer.DayOfWeek == 0 ? 6 : settingsTimer.DayOfWeek - 1;
                }
                else if (timeHour > 23)
                {
                    settingsTimer.Hours = timeHour - 24;
                    //switching day if we moved to next day
                    settingsTimer.DayOfWeek = settingsTimer.DayOfWeek == 6 ? 0 : settingsTimer.DayOfWeek + 1;
                }
                else
                {
                    settingsTimer.Hours = timeHour;
                }
            }
            return settingsTimers;
        }

        private ObservableCollection<SettingsTimer> CloneTimers(SettingsTimer[] settingsTimers)
        {
            var clonedTimers = new ObservableCollection<SettingsTimer>();
            if (settingsTimers == null)
                return clonedTimers;

            foreach (var settingsTimer in settingsTimers)
            {
                var clonedTimer = new SettingsTimer
                {
                    Id = Guid.NewGuid(),
                    DayOfWeek = settingsTimer.DayOfWeek,
                    Hours = settingsTimer.Hours,
                    Minutes = settingsTimer.Minutes,
                    Period = settingsTimer.Period,
                    Type = settingsTimer.Type
                };

                clonedTimers.Add(clonedTimer);
            }

            return clonedTimers;
        }

        /// <summary>
        /// Returns the whole edited list when anything differs from the baseline, and null when
        /// nothing changed. The comparison is by position, so reordering counts as a change.
        /// Changing the count returns the list even if it is now empty, which is how deleting every
        /// timer is sent.
        /// </summary>
        private SettingsTimer[] GetChangedTimers()
        {
            if (!IsTimersVisible)
                return null;

            if (SettingsTimers == null)
                return null;

            // With no baseline, an empty edited list means nothing to save.
            if (_originalSettingsTimers == null && SettingsTimers.Count == 0)
                return null;

            if (_originalSettingsTimers == null && SettingsTimers.Count > 0)
                return SettingsTimers.ToArray();

            if (_originalSettingsTimers.Length != SettingsTimers.Count)
                return SettingsTimers.ToArray();

            for (int i = 0; i < _originalSettingsTimers.Length; i++)
            {
                var originalTimer = _originalSettingsTimers[i];
                var timer = SettingsTimers[i];

                if (originalTimer.DayOfWeek == timer.DayOfWeek
                    && originalTimer.Hours == timer.Hours
                    && originalTimer.Minutes == timer.Minutes
                    && originalTimer.Period == timer.Period
                    && originalTimer.Type == timer.Type)
                    continue;

                return SettingsTimers.ToArray();
            }

            return null;
        }

        public bool IsTimersVisible
        {
            get => _isTimersVisible;
            set
            {
                _isTimersVisible = value;
                OnPropertyChanged(nameof(IsTimersVisible));
            }
        }
        public ObservableCollection<SettingsTimer> SettingsTimers
        {
            get => _settingsTimers;
            set
            {
                _settingsTimers = value;
                OnPropertyChanged(nameof(SettingsTimers));
            }
        }

        /// <summary>
        /// Each get returns a new command instance.
        /// </summary>
        public AsyncCommand AddTimerCommand
        {
            get => new AsyncCommand(AddTimerAsync);
        }
        private async Task AddTimerAsync(CancellationToken ct)
        {
            // DayOfWeek -1 and MarkForCreation tell the timer page this is a new timer.
            var settingsTimer = new SettingsTimer
            {
                Type = _currentSettingTimerGroup.Type,
                DayOfWeek = -1,
                MarkForCreation = true
            };

            var newSettingsTimer = await RouteSettingsTimerPageAsync(settingsTimer, ct);

            if (newSettingsTimer == null)
                return;

            // A fresh Id is needed so later edits can locate this entry.
            newSettingsTimer.Id = Guid.NewGuid();
            SettingsTimers.Add(newSettingsTimer);
            SaveSettingsCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Blocks saving while the editor page is open. A null result means the user cancelled. The
        /// exception is thrown only when the opened view model has an unexpected type.
        /// </summary>
        public async Task<SettingsTimer> RouteSettingsTimerPageAsync(SettingsTimer settingsTimer, CancellationToken ct)
        {
            try
            {
                _blockSaveSettingsCommand = true;
                var vm = await _viewModelPresenter.OpenViewModelAsync(typeof(SettingsTimerViewModel), ct, settingsTimer);
                if (vm is SettingsTimerViewModel timerViewModel)
                    return await timerViewModel.ResultSource.GetResultAsync();
            }
            finally
            {
                _blockSaveSettingsCommand = false;
            }

            throw new InvalidOperationException("Result route mismatch");
        }

        public AsyncCommand<SettingsTimer> EditTimerCommand
        {
            get => new AsyncCommand<SettingsTimer>(EditTimerAsync);
        }
        private async Task EditTimerAsync(SettingsTimer settingsTimer, CancellationToken ct)
        {
            var editedSettingsTimer = await RouteSettingsTimerPageAsync(settingsTimer, ct);
            if (editedSettingsTimer == null)
                return;

            if (editedSettingsTimer.MarkForDeletion)
            {
                // Entries are found by the Id given when cloned or added. The editor must return
                // the same Id, or IndexOf gives -1 and RemoveAt or the indexer throws.
                var index = SettingsTimers.IndexOf(timer => timer.Id.Equals(editedSettingsTimer.Id));
                SettingsTimers.RemoveAt(index);
            }
            else
            {
                var index = SettingsTimers.IndexOf(timer => timer.Id.Equals(editedSettingsTimer.Id));
                SettingsTimers[index] = editedSettingsTimer;
            }

            SaveSettingsCommand.ChangeCanExecute();
        }

    }
}
