/*
 * Pairs a template setting, whose descriptive fields are plain auto-properties, with the value
 * being edited. The edited value is held in backing fields whose setters call OnPropertyChanged on
 * every assignment, so bindings see changes. IsEnabled is derived: it combines its own flag with
 * Readonly, so a read-only parameter reads as disabled whatever is assigned to it.
 */
using System.Collections.Generic;
using TeltaVia.ViewModels;

namespace TeltaVia.Models.Settings
{
    /// <summary>
    /// A device setting from the template together with its edited value: BoolValue, DoubleValue,
    /// StringValue or SelectedListValues, depending on Type. Condition names the checkbox that
    /// enables it. A parameter is enabled unless its condition, the server's Readonly flag or a
    /// data error says otherwise.
    /// </summary>
    public class SettingsParameter : NotifyPropertyChanged
    {
        private bool _boolValue;
        private double _doubleValue;
        private string _stringValue;
        private List<SettingsListItem> _selectedListValues;
        /// <summary>
        /// Starts true, so a new parameter is enabled until something sets IsEnabled to false.
        /// </summary>
        private bool _isEnabled = true;
        private bool _dataError;
        private bool _isMinimax;
        private string _validationError;

        public string Id { get; set; }
        public string SettingsTemplateNodeId { get; set; }
        public string SettingsTemplateId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        public int Order { get; set; }
        public SettingsParameterType? Type { get; set; }
        /// <summary>
        /// Readonly is a plain property with no notification, so changing it alone does not make
        /// IsEnabled raise a change.
        /// </summary>
        public bool Readonly { get; set; }
        public bool Visible { get; set; }
        public SettingsItem Condition { get; set; }
        public string Unit { get; set; }
        public double? MinValue { get; set; }
        public double? MaxValue { get; set; }
        public bool ShowMinimaxToUser { get; set; }
        public double? Step { get; set; }
        public double? ValueFactor { get; set; }
        public bool ValueInverse { get; set; }
        public double? DisabledValue { get; set; }
        public List<SettingsListItem> ListValues { get; set; }

        /// <summary>
        /// SettingsItem is the stored value paired with this parameter. OriginalDoubleValue sits
        /// beside DoubleValue with no notification, so edits to DoubleValue leave it as it was.
        /// </summary>
        public SettingsItem SettingsItem { get; set; }
        public double OriginalDoubleValue { get; set; }

        public bool BoolValue
        {
            get => _boolValue;
            // Each setter here assigns and notifies even when the value is unchanged, so setting
            // the same value twice raises two notifications.
            set
            {
                _boolValue = value;
                OnPropertyChanged();
            }
        }

        public double DoubleValue
        {
            get => _doubleValue;
            set
            {
                _doubleValue = value;
                OnPropertyChanged();
            }
        }

        public string StringValue
        {
            get => _stringValue;
            set
            {
                _stringValue = value;
                OnPropertyChanged();
            }
        }

        public List<SettingsListItem> SelectedListValues
        {
            get => _selectedListValues;
            set
            {
                _selectedListValues = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnabled
        {
            // Example: with Readonly true, setting IsEnabled to true still reads false here. With
            // Readonly false and IsEnabled set to false, it also reads false. Only when both allow
            // it does it read true.
            get => _isEnabled && !Readonly;
            set
            {
                _isEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool DataError
        {
            get => _dataError;
            set
            {
                _dataError = value;
                OnPropertyChanged();
            }
        }

        public bool IsMinimax
        {
            get => _isMinimax;
            set
            {
                _isMinimax = value;
                OnPropertyChanged();
            }
        }

        public string ValidationError
        {
            get => _validationError;
            set
            {
                _validationError = value;
                OnPropertyChanged();
            }
        }
    }
}
