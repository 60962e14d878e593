// Stands in for Android.Content.Res.Resources (Mono.Android): ids come from the app's generated Resource class
// (named by its ResourceDesignerAttribute); files from the Resources folder copied beside the app.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        private Type _designer;

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>0 when there is no such resource; the system ("android") package has none here.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (defPackage == "android")
                return 0;

            var field = GetKind(defType)?.GetField(name, BindingFlags.Public | BindingFlags.Static);
            return field != null ? (int)field.GetValue(null) : 0;
        }

        public int GetDimensionPixelSize(int id)
        {
            throw new InvalidOperationException($"Resource ID #0x{id:x} not found");
        }

        /// <summary>The value of a string from Resources/values/strings.xml.</summary>
        public string GetString(int id)
        {
            return FindString(id) ?? throw new InvalidOperationException($"String resource ID #0x{id:x} not found");
        }

        internal string FindString(int id)
        {
            var name = GetResourceName(id, "string");
            var file = FindFile("values", "strings");
            return file == null || name == null ? null : XDocument.Load(file).Root?.Elements("string")
                .FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value;
        }

        internal string GetResourceName(int id, string defType)
        {
            return GetKind(defType)?.GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name;
        }

        /// <summary>The file of a resource, e.g. ("drawable", "logo") finds Resources/drawable*/logo.*.</summary>
        internal static string FindFile(string folder, string name)
        {
            var root = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (name == null || !Directory.Exists(root))
                return null;

            return Directory.GetDirectories(root, folder + "*")
                .SelectMany(d => Directory.GetFiles(d, name + ".*"))
                .FirstOrDefault();
        }

        private Type GetKind(string defType)
        {
            var kind = defType == "attr" ? "Attribute" : defType == "dimen" ? "Dimension" : char.ToUpperInvariant(defType[0]) + defType.Substring(1);
            return Designer?.GetNestedType(kind);
        }

        private Type Designer => _designer ??= AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => (Assembly: a, Attribute: a.GetCustomAttributes<ResourceDesignerAttribute>().FirstOrDefault(r => r.IsApplication)))
            .Where(p => p.Attribute != null)
            .Select(p => p.Assembly.GetType(p.Attribute.FullName))
            .FirstOrDefault();

        public class Theme : Java.Lang.Object
        {
            /// <summary>The stand-in has no theme attributes: nothing resolves.</summary>
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                return false;
            }
        }
    }
}
