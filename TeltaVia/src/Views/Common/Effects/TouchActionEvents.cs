namespace TeltaVia.Views.Common.Effects
{
    /// <summary>
    /// TouchAction event delegate.
    /// </summary>
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);

    /// <summary>
    /// TouchAction type.
    /// </summary>
    public enum TouchActionType
    {
        /// <summary>
        /// Members have implicit values from zero in declared order, so reordering changes stored
        /// or compared values.
        /// </summary>
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }
}
