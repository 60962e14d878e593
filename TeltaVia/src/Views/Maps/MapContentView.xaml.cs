/*
 * A ContentView base class whose appearing and disappearing hooks do nothing unless a subclass
 * overrides them.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Maps
{
  public class MapContentView : ContentView
  {
    public MapContentView()
    {
    }

    /// <summary>
    /// ContentView raises no appearing events of its own, so some caller must invoke this hook.
    /// </summary>
    public virtual void OnAppearing()
    {

    }

    public virtual void OnDisappearing()
    {
    }
  }
}
