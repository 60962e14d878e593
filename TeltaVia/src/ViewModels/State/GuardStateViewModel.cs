using System.Collections.Generic;
using System.Linq;
using TeltaVia.Models.DeviceStates;
using TeltaVia.Resources;

namespace TeltaVia.ViewModels.State
{
    /// <summary>
    /// Модель шильдикa состояния охраны
    /// </summary>
    public class GuardStateViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="guardStates">Состояние охраны</param>
        /// <param name="isCardInside">Есть ли карта в машине</param>
        /// <param name="isAlert">Подсвечивать красным? Тревога, поставка на охрану)</param>
        public GuardStateViewModel(IReadOnlyCollection<GuardState> guardStates, bool isCardInside, bool isAlert)
        {
            // A null or empty list, or one holding only Unknown, hides the badge and leaves every
            // other property at its default.
            if (guardStates == null || guardStates.Count == 0 ||
                guardStates.Count == 1 && guardStates.First() == GuardState.Unknown)
            {
                IsVisible = false;
                return;
            }

            IsVisible = true;
            IsAlert = isAlert;
            // The card text comes in two parts, a separator and a label, so the view can style
            // them apart; both are null when there is no card.
            CardInsidePart1Text = isCardInside ? ", " : null;
            CardInsidePart2Text = isCardInside ? Strings.GuardStateCardInside : null;

            // A single state may show both of its own icons; with several states each gets one
            // icon slot.
            if (guardStates.Count == 1)
            {
                var state = guardStates.First();
                Icon1 = state.Icon1.Icon;
                if (state.HasIcon2)
                {
                    Icon2 = state.Icon2.Icon;
                }
                Text = state.Name;
            }
            else
            {
                var state1 = guardStates.ElementAtOrDefault(0);
                if (state1 != null)
                {
                    // With several states each shows Icon2 when it has one and Icon1 otherwise;
                    // only the first four get icons, yet the text lists every name.
                    Icon1 = state1.HasIcon2 ? state1.Icon2.Icon : state1.Icon1.Icon;
                }
                var state2 = guardStates.ElementAtOrDefault(1);
                if (state2 != null)
                {
                    Icon2 = state2.HasIcon2 ? state2.Icon2.Icon : state2.Icon1.Icon;
                }
                var state3 = guardStates.ElementAtOrDefault(2);
                if (state3 != null)
                {
                    Icon3 = state3.HasIcon2 ? state3.Icon2.Icon : state3.Icon1.Icon;
                }
                var state4 = guardStates.ElementAtOrDefault(3);
                if (state4 != null)
                {
                    Icon4 = state4.HasIcon2 ? state4.Icon2.Icon : state4.Icon1.Icon;
                }
                Text = string.Join(", ", guardStates.Select(g => g.Name));
            }
        }

        /// <summary>
        /// Иконка 1
        /// </summary>
        public string Icon1 { get; set; }

        /// <summary>
        /// Иконка 2
        /// </summary>
        public string Icon2 { get; set; }

        /// <summary>
        /// Иконка 3
        /// </summary>
        public string Icon3 { get; set; }

        /// <summary>
        /// Иконка 4
        /// </summary>
        public string Icon4 { get; set; }

        /// <summary>
        /// Есть ли иконка 2?
        /// </summary>
        public bool HasIcon2 => !string.IsNullOrWhiteSpace(Icon2);

        /// <summary>
        /// Есть ли иконка 3?
        /// </summary>
        public bool HasIcon3 => !string.IsNullOrWhiteSpace(Icon3);

        /// <summary>
        /// Есть ли иконка 4?
        /// </summary>
        public bool HasIcon4 => !string.IsNullOrWhiteSpace(Icon4);

        /// <summary>
        /// Текст состояния охраны
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Показывать шильдик?
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Первая часть текста "есть карта"
        /// </summary>
        public string CardInsidePart1Text { get; set; }

        /// <summary>
        /// Вторая часть текста "есть карта"
        /// </summary>
        public string CardInsidePart2Text { get; set; }

        /// <summary>
        /// Отображать красным?
        /// </summary>
        public bool IsAlert { get; set; }
    }
}
