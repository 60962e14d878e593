// Stand-in for the AiForms.SettingsView package (assembly SettingsView): the sections of a SettingsView.
using Xamarin.Forms;

namespace AiForms.Renderers
{
    public class SettingsRoot : TableSectionBase<Section>
    {
    }
}
