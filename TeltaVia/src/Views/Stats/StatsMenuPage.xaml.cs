using TeltaVia.ViewModels.Stats;
using TeltaVia.Views.Common;
using Xamarin.Forms.Xaml;

namespace TeltaVia.Views.Stats
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatsMenuPage : BaseContentPage<StatsMenuPageViewModel>
    {
        /// <summary>
        /// The XAML toggles two sections on IsProviderMagicSystems, so exactly one is visible.
        /// </summary>
        public StatsMenuPage() => InitializeComponent();
    }
}
