// Stands in for Android.Views.LayoutInflater (Mono.Android): builds the views of a layout file in
// Resources/layout*/ (element names map to the stand-in widgets; ids, text, checked and progress are read).
using System;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Widget;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        private readonly Context _context;

        private LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            var file = Resources.FindFile("layout", _context.Resources.GetResourceName(resource, "layout"))
                ?? throw new InvalidOperationException($"Resource ID #0x{resource:x} has no layout file");

            var view = Create(XDocument.Load(file).Root);
            root?.AddView(view);
            return root ?? view;
        }

        private View Create(XElement element)
        {
            View view;
            switch (element.Name.LocalName)
            {
                case "RadioButton": view = new RadioButton(_context); break;
                case "SeekBar": view = new SeekBar(_context) { Progress = (int?)element.Attribute(AndroidNs + "progress") ?? 0 }; break;
                case "RadioGroup": view = new RadioGroup(_context); break;
                case "Button": view = new Button(_context); break;
                case "TextView": view = new TextView(_context); break;
                case "ImageView": view = new ImageView(_context); break;
                // Any other element becomes a LinearLayout if it has children, or else a plain
                // View. Android instead creates the class the element names, and throws
                // InflateException when it can't.
                default: view = element.HasElements ? new LinearLayout(_context) : new View(_context); break;
            }

            var id = ((string)element.Attribute(AndroidNs + "id"))?.Split('/').Last();
            if (id != null)
                view.Id = _context.Resources.GetIdentifier(id, "id", _context.PackageName);
            if (view is TextView text)
                text.Text = (string)element.Attribute(AndroidNs + "text");

            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child));

            if (view is RadioButton radio && (bool?)element.Attribute(AndroidNs + "checked") == true)
                radio.Checked = true;
            return view;
        }
    }
}
