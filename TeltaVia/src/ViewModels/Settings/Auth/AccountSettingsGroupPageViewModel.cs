/*
 * Shows and edits the signed-in user's full name, email and GMT hour offset, reading them from
 * ICurrentUser and saving them through IUserService. InitializeAsync fills the bound properties
 * and keeps a snapshot of the original name, email and offset. SaveAccountChangesAsync compares
 * the edited values with that snapshot and asks for confirmation. It then sends the update and
 * copies the server's answer back into ICurrentUser. IsLoading is raised around both the load and
 * the save, and it gates the save command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TeltaVia.Api.Extensions;
using TeltaVia.Services.Commands;
using TeltaVia.Services.User;
using TeltaVia.Services.UserInteraction;
using TeltaVia.ViewModels.Common;

namespace TeltaVia.ViewModels.Settings.Auth
{
    public class AccountSettingsGroupPageViewModel : BasePageViewModel
    {
        private readonly ICurrentUser _currentUser;
        private readonly IToastPresenter _toastPresenter;
        private readonly IUserInteraction _userInteraction;
        private readonly IUserService _userService;

        /// <summary>
        /// Fixed list of whole-hour offsets from -12 to +12, each with a GMT label and a Russian
        /// description of places. The refresh selects the entry whose HoursOffset equals the user's
        /// stored offset, so an offset outside this range matches nothing.
        /// </summary>
        public List<TimeZone> TimeZones { get; set; } =
            new List<TimeZone>
            {
                new TimeZone(-12, "(GMT -12:00)", "Эниветок, Кваджалейн"),
                new TimeZone(-11, "(GMT -11:00)", "Остров Мидуэй, Самоа"),
                new TimeZone(-10, "(GMT -10:00)", "Гавайи"),
                new TimeZone(-9, "(GMT -9:00)", "Аляска"),
                new TimeZone(-8, "(GMT -8:00)", "Тихоокеанское время (США и Канада)"),
                new TimeZone(-7, "(GMT -7:00)", "Горное время (США и Канада)"),
                new TimeZone(-6, "(GMT -6:00)", "Центральное время (США и Канада), Мехико"),
                new TimeZone(-5, "(GMT -5:00)", "Восточное время (США и Канада), Лима"),
                new TimeZone(-4, "(GMT -4:00)", "Атлантическое время (Канада), Каракас"),
                new TimeZone(-3, "(GMT -3:00)", "Бразилия, Буэнос-Айрес, Джорджтаун"),
                new TimeZone(-2, "(GMT -2:00)", "Срединно-Атлантическое"),
                new TimeZone(-1, "(GMT -1:00)", "Азорские острова, острова Зеленого Мыса"),
                new TimeZone(0, "(GMT", "Западная Европа, Лондон, Касабланка"),
                new TimeZone(1, "(GMT 1:00)", "Брюссель, Копенгаген, Мадрид, Париж"),
                new TimeZone(2, "(GMT 2:00)", "Киев, Калининград, Южная Африка"),
                new TimeZone(3, "(GMT 3:00)", "Москва, Санкт-Петербург, Эр-Рияд"),
                new TimeZone(4, "(GMT 4:00)", "Баку, Тбилиси, Абу-Даби, Мускат"),
                new TimeZone(5, "(GMT 5:00)", "Екатеринбург, Исламабад, Ташкент"),
                new TimeZone(6, "(GMT 6:00)", "Алматы, Дакке, Коломбо"),
                new TimeZone(7, "(GMT 7:00)", "Бангкок, Ханой, Джакарта"),
                new TimeZone(8, "(GMT 8:00)", "Пекин, Иркутск, Сингапур, Гонконг"),
                new TimeZone(9, "(GMT 9:00)", "Якутск, Токио, Сеул, Осака, Саппоро"),
                new TimeZone(10, "(GMT 10:00)", "Владивосток, Восточная Австралия"),
                new TimeZone(11, "(GMT 11:00)", "Магадан, Соломоновы острова"),
                new TimeZone(12, "(GMT 12:00)", "Камчатка, Окленд, Веллингтон")
            };

        /// <summary>
        /// Values as loaded from the current user. IsAccountParametersChanged compares the edited
        /// properties against these to decide whether a save has anything to send.
        /// </summary>
        private String _fullNameOriginal;
        private String _emailOriginal;
        private Int64 _hoursOffsetOriginal;
        private Boolean _isLoading;
        private String _fullName;
        private String _email;
        private String _username;
        private List<TimeZone> _selectedTimeZones;

        public AccountSettingsGroupPageViewModel(
            ICurrentUser currentUser,
            IToastPresenter toastPresenter,
            IUserInteraction userInteraction,
            IUserService userService)
        {
            _currentUser = currentUser;
            _toastPresenter = toastPresenter;
            _userInteraction = userInteraction;
            _userService = userService;

            SaveAccountChangesCommand = new AsyncCommand(SaveAccountChangesAsync, CanSaveAccountChanges);
        }

        public override async Task InitializeAsync(CancellationToken ct)
        {
            try
            {
                IsLoading = true;

                // RefreshAsync runs synchronously and catches its own exceptions, and it raises
                // and clears IsLoading itself. This try only makes sure IsLoading ends false.
                RefreshAsync();
            }
            finally
            {
                IsLoading = false;
            }

            await base.InitializeAsync(ct);
        }

        /// <summary>
        /// Copies name, email, formatted phone and time zone from the current user into the bound
        /// properties and records the originals. Any exception is logged and shown as a toast
        /// instead of propagating.
        /// </summary>
        private void RefreshAsync()
        {
            try
            {
                IsLoading = true;

                FullName = _currentUser.FullName;
                Email = _currentUser.Email;

                // The username is converted with ToApiPhoneNumber and parsed as a number; if
                // parsing fails, Username keeps its previous value. The custom format fills the #
                // placeholders from the right, so 71234567890 becomes +7(123)456-78-90. Any extra
                // leading digits go into the first placeholder.
                if (Int64.TryParse(_currentUser.Username.ToApiPhoneNumber(), out Int64 username))
                {
                    Username = $"{username:+#(###)###-##-##}";
                }

                // Only an exact offset match is selected, as a one-item list. When none matches,
                // SelectedTimeZones is left as it was.
                TimeZone timeZone = TimeZones.FirstOrDefault(zone => zone.HoursOffset == _currentUser.HoursOffset);
                if (timeZone != null)
                {
                    SelectedTimeZones = new List<TimeZone> { timeZone };
                }

                _fullNameOriginal = new String(_currentUser?.FullName?.ToCharArray());
                _emailOriginal = new String(_currentUser?.Email?.ToCharArray());
                _hoursOffsetOriginal = _currentUser.HoursOffset;
            }
            catch (Exception e)
            {
                _log.Error(e.Message, null);

                _toastPresenter.ShowToast(e.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        public Boolean IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        public String FullName
        {
            get => _fullName;
            set
            {
                _fullName = value;
                OnPropertyChanged();
            }
        }

        public String Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged();
            }
        }

        public String Username
        {
            get => _username;
            set
            {
                _username = value;
                OnPropertyChanged();
            }
        }

        public List<TimeZone> SelectedTimeZones
        {
            get => _selectedTimeZones;
            set
            {
                _selectedTimeZones = value;
                OnPropertyChanged();
            }
        }

        public AsyncCommand SaveAccountChangesCommand { get; set; }

        /// <summary>
        /// Saving is allowed only while no load or save is in progress.
        /// </summary>
        private Boolean CanSaveAccountChanges()
        {
            return !IsLoading;
        }

        /// <summary>
        /// Does nothing unless IsAccountParametersChanged reports a difference and the user
        /// confirms the dialog. It then sends name, email and the first selected zone's offset, and
        /// falls back to the user's current offset when no zone is selected.
        /// </summary>
        private async Task SaveAccountChangesAsync(CancellationToken ct)
        {
            if (IsAccountParametersChanged())
            {
                if (await _userInteraction.ShowConfirmationAsync("Сохранить изменения?", "Изменение данных аккаунта", "Да", "Отмена"))
                {
                    IsLoading = true;

                    try
                    {
                        TimeZone timeZone = SelectedTimeZones?.FirstOrDefault();

                        var updatedUser = await _userService.UpdateUserInfo(
                            fullName: FullName,
                            email: Email,
                            dateTimeOffset: timeZone?.HoursOffset ?? _currentUser.HoursOffset,
                            ct: ct);

                        // The stored user is updated from the server's response rather than from
                        // the edited fields. A failure leaves ICurrentUser untouched and shows as
                        // a toast.
                        _currentUser.FullName = updatedUser.FullName;
                        _currentUser.Email = updatedUser.Email;
                        _currentUser.HoursOffset = updatedUser.DateTimeOffset;

                        _toastPresenter.ShowToast("Изменения сохранены");
                    }
                    catch (Exception e)
                    {
                        _log.Error(e.Message, null);

                        _toastPresenter.ShowToast(e.Message);
                    }
                    finally
                    {
                        IsLoading = false;
                    }
                }
            }
        }

        /// <summary>
        /// Checks name, then email, then time zone; a null or empty selection counts as no zone
        /// change. Example: an original offset of 3 with +4 selected gives true, while unchanged
        /// text with no selection gives false.
        /// </summary>
        private Boolean IsAccountParametersChanged()
        {
            if (!String.Equals(_fullNameOriginal, FullName)) return true;
            if (!String.Equals(_emailOriginal, Email)) return true;
            
            TimeZone timeZone = SelectedTimeZones?.FirstOrDefault();
            return timeZone != null && (timeZone.HoursOffset != _hoursOffsetOriginal);
        }
    }

    /// <summary>
    /// One entry of the offset picker. Inside this namespace the name resolves to this class rather
    /// than System.TimeZone, because types of the enclosing namespace take precedence over those
    /// imported by using directives.
    /// </summary>
    public class TimeZone
    {
        public Int64 HoursOffset { get; set; }

        public String GmtText { get; set; }

        public String Description { get; set; }

        public TimeZone(Int64 hoursOffset, String gmtText, String description)
        {
            HoursOffset = hoursOffset;
            GmtText = gmtText;
            Description = description;
        }
    }
}
