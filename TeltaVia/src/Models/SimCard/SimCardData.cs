/*
 * Holds one SIM card's record, with an IsSelected flag that sends a change notification so bound
 * views can follow selection. SimCardDataGroup is a list of such cards that shares one
 * ExtendedObject.
 */
using System;
using System.Collections.Generic;
using TeltaVia.Api.Extensions;
using TeltaVia.Models.Device;
using TeltaVia.ViewModels;

namespace TeltaVia.Models.SimCard
{
    public class SimCardData : NotifyPropertyChanged
    {
        private bool _isSelected;

        public string Code { get; set; }
        public string Number { get; set; }
        public string Client { get; set; }
        public string ClientPhone { get; set; }
        public string CarName { get; set; }
        /// <summary>
        /// Date and FinishDate are Unix timestamps stored as long values.
        /// </summary>
        public long Date { get; set; }
        public long FinishDate { get; set; }
        public string Branch { get; set; }
        public string BranchId { get; set; }
        public string Access { get; set; }
        public string Tariff { get; set; }
        public bool IsNotHiddenPhoneNumber { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                // Notifies on every assignment, even when the new value equals the old one.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Converted through FromUnixTimestamp each time it is read, so it always reflects the
        /// current FinishDate.
        /// </summary>
        public DateTime FinishDateTime => FinishDate.FromUnixTimestamp();
        public ExtendedObject ExtendedObject { get; set; }
    }

    public class SimCardDataGroup : List<SimCardData>
    {
        public ExtendedObject ExtendedObject { get; set; }
    }
}
