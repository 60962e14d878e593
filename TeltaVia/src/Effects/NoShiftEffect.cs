using Xamarin.Forms;

namespace TeltaVia.Effects
{
    /// <summary>
    /// Keeps every bottom tab showing its label; the Android head implements it
    /// (TeltaVia.Droid.Effects.NoShiftEffect) and exports it as "TeltaVia.NoShiftEffect".
    /// </summary>
    public class NoShiftEffect : RoutingEffect
    {
        public NoShiftEffect() : base("TeltaVia.NoShiftEffect")
        {
        }
    }
}
