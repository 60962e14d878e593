/*
 * Declares a RoutingEffect bound to the platform effect registered under its id, together with
 * three attached bindable properties: Command, TapCommand and CommandParameter. Views set these in
 * XAML or through the static Set methods, and they are read back from the view through the Get
 * methods. The effect class holds no state of its own.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace TeltaVia.Views.Behaviors.EffectBehaviors
{
    /// <summary>
    /// Long press and tap on any view: the platform effect registered as "TeltaVia.LongPressEffect"
    /// runs the view's attached Command on a long press and TapCommand on a short tap, both with
    /// CommandParameter.
    /// </summary>
    public class LongPressEffect : RoutingEffect
    {
        public LongPressEffect() : base("TeltaVia.LongPressEffect")
        {
        }

        /// <summary>
        /// An attached property, so it can be set on any BindableObject rather than only on this
        /// effect; it defaults to null.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(LongPressEffect), null);

        public static ICommand GetCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(CommandProperty);
        }

        public static void SetCommand(BindableObject view, ICommand value)
        {
            view.SetValue(CommandProperty, value);
        }

        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.CreateAttached("TapCommand", typeof(ICommand), typeof(LongPressEffect), null);

        public static ICommand GetTapCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(TapCommandProperty);
        }

        public static void SetTapCommand(BindableObject view, ICommand value)
        {
            view.SetValue(TapCommandProperty, value);
        }

        /// <summary>
        /// Typed as object, so any value, including a bound item, can be passed; the long-press and
        /// tap commands share it.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressEffect), null);

        public static object GetCommandParameter(BindableObject view)
        {
            return view.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(BindableObject view, object value)
        {
            view.SetValue(CommandParameterProperty, value);
        }
    }
}
