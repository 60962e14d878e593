/*
 * XAML markup extension that looks up Text as a key in the embedded string resources. The lookup
 * uses the culture that was current when the extension was created, and falls back to the key
 * itself when no entry exists.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TeltaVia.MarkupExtensions
{
    [ContentProperty(nameof(Text))]
    public class ResourcesExtension : IMarkupExtension
    {
        readonly CultureInfo _cultureInfo;

        const string ResourceId = "TeltaVia.Resources.Strings";

        public ResourcesExtension()
        {
            _cultureInfo = CultureInfo.CurrentCulture;
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return null;
            }

            return ResourcesManagerLazy.Value.GetString(Text, _cultureInfo) ?? Text;
        }

        /// <summary>
        /// Built once on first use, in a thread-safe way, and shared by every instance.
        /// </summary>
        static readonly Lazy<ResourceManager> ResourcesManagerLazy = new Lazy<ResourceManager>(
            () => new ResourceManager(ResourceId, typeof(ResourcesExtension).GetTypeInfo().Assembly), true);
    }
}
