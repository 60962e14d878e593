using System;
using Xamarin.Forms;

namespace TeltaVia.Views.Common.Effects
{
    /// <summary>
    /// One touch reported by the TouchEffect: which finger, what happened, and where, in
    /// device-independent units relative to the element.
    /// </summary>
    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        public long Id { get; }

        public TouchActionType Type { get; }

        public Point Location { get; }

        public bool IsInContact { get; }
    }
}
