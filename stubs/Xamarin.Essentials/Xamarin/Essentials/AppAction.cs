// Stands in for Xamarin.Essentials.AppAction: an app shortcut.
namespace Xamarin.Essentials
{
    public class AppAction
    {
        /// <summary>
        /// A null id or title is kept here; Xamarin.Essentials throws ArgumentNullException.
        /// </summary>
        public AppAction(string id, string title, string subtitle = null, string icon = null)
        {
            Id = id;
            Title = title;
            Subtitle = subtitle;
            Icon = icon;
        }

        public string Id { get; set; }

        public string Title { get; set; }

        public string Subtitle { get; set; }

        internal string Icon { get; set; }

        public override string ToString() => Id + " " + Title;
    }
}
