// Stands in for the native view a renderer makes for a Xamarin.Forms view, as far as the view's platform effects need
// it: the effects attach to it (as their Container and Control), so a run can click or long-click it.
namespace Xamarin.Forms.Platform.Android
{
    internal sealed class ElementView : FormsViewGroup, IEffectControlProvider
    {
        public ElementView() : base(global::Android.App.Application.Context)
        {
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(this);
            }
        }
    }
}
