using System;
using TeltaVia.Services.Device;
using TeltaVia.Services.Storage.PermanentLocalSettings;

namespace TeltaVia.ViewModels.State
{
    /// <summary>
    /// Класс представления модели данных для параметра состояния.
    /// </summary>
    public class ParameterStateViewModel: NotifyPropertyChanged
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="permanentLocalSettings"></param>
        /// <param name="activeDevice"></param>
        public ParameterStateViewModel(IPermanentLocalSettings permanentLocalSettings, IActiveDevice activeDevice)
        {
            _permanentLocalSettings = permanentLocalSettings;
            _activeDevice = activeDevice;
        }

        /// <summary>
        /// Ключ шаблона.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Текст иконки.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Описание параметра.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Возвращает ии задает доступен ли статистический график для параметра.
        /// </summary>
        public bool IsDisabled
        {
            get => _isDisabled;
            set { _isDisabled = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Действие происходит при изменении значения свойства видимость в виджете.
        /// </summary>
        public Action VisibleInWidgetChanged { get; set; }

        /// <summary>
        /// Возвращает или задает отображать ли в виджете.
        /// </summary>
        public bool IsVisibleInWidget
        {
            // Stored per device under the template key plus ".IsVisibleInWidget", so each device
            // keeps its own widget choice; the default is hidden.
            get => _permanentLocalSettings.GetDeviceDependentProperty(this, _activeDevice.DeviceId, false, Key + ".IsVisibleInWidget");

            set
            {
                _permanentLocalSettings.SetDeviceDependentProperty(this, _activeDevice.DeviceId, value, Key + ".IsVisibleInWidget");
                // Invoked without a null check, so VisibleInWidgetChanged must be set before this
                // property is written, or the write throws after the value is already saved.
                VisibleInWidgetChanged();
                OnPropertyChanged();
            }
        }

        private readonly IPermanentLocalSettings _permanentLocalSettings;
        private readonly IActiveDevice _activeDevice;
        private bool _isDisabled;
    }
}
