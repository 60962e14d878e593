/*
 * Android half of a Forms effect. On attach it hooks the native view's click and long click, which
 * run the tap command and the long-press command the shared effect keeps on the element, both with
 * that element's shared parameter. A null command, or one whose CanExecute refuses the parameter,
 * does nothing.
 */
using System;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using SharedLongPressEffect = TeltaVia.Views.Behaviors.EffectBehaviors.LongPressEffect;

[assembly: Xamarin.Forms.ExportEffect(typeof(TeltaVia.Droid.Effects.LongPressEffect), "LongPressEffect")]

namespace TeltaVia.Droid.Effects
{
    public class LongPressEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            var view = Control ?? Container;

            view.Click += OnClick;
            view.LongClick += OnLongClick;
        }

        protected override void OnDetached()
        {
            // Must pick the same view as OnAttached, so the handlers are removed from the view
            // they were added to.
            var view = Control ?? Container;

            view.Click -= OnClick;
            view.LongClick -= OnLongClick;
        }

        private void OnClick(object sender, EventArgs e)
        {
            Execute(SharedLongPressEffect.GetTapCommand(Element));
        }

        private void OnLongClick(object sender, View.LongClickEventArgs e)
        {
            Execute(SharedLongPressEffect.GetCommand(Element));
        }

        private void Execute(System.Windows.Input.ICommand command)
        {
            var parameter = SharedLongPressEffect.GetCommandParameter(Element);

            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
