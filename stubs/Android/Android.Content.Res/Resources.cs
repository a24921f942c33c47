// Stand-in for Android.Content.Res.Resources (Mono.Android): the app's resources as the device gives them: its display
// metrics, its drawables and themes, read from the resource files installed with the app (<install dir>/Resources)
// under the ids of the app's generated Resource class (the one its [assembly: ResourceDesigner] names).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        // A <shape> drawable becomes a GradientDrawable, its corner radius in pixels.
        public Drawable GetDrawable(int id)
        {
            var shape = AppResources.Load("Drawable", id, "drawable").Root;
            if (shape.Name.LocalName != "shape") throw new NotFoundException($"Drawable {shape.Name.LocalName} is not supported here");
            var drawable = new GradientDrawable();
            var radius = (string)shape.Element("corners")?.Attribute(AppResources.Ns + "radius");
            if (radius != null) drawable.SetCornerRadius(float.Parse(radius.Replace("dp", ""), CultureInfo.InvariantCulture) * DisplayMetrics.Density);
            return drawable;
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        // A theme: a <style> of the app's values resources (null: the system's default theme, which has none of the
        // app's attributes).
        public class Theme : Java.Lang.Object
        {
            readonly string style;

            internal Theme(string style) => this.style = style;

            // Looks the attribute up in the style and the app styles it inherits from.
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                var name = AppResources.Name("Attribute", resid);
                for (var current = style?.Substring(style.IndexOf('/') + 1); current != null;)
                {
                    var element = AppResources.Values.FirstOrDefault(e => e.Name == "style" && (string)e.Attribute("name") == current);
                    var item = element?.Elements("item").FirstOrDefault(i => (string)i.Attribute("name") == name);
                    if (item != null) { outValue.Value = item.Value; return true; }
                    var parent = (string)element?.Attribute("parent");
                    current = parent != null && parent.StartsWith("@style/") ? parent.Substring(7) : null;
                }
                return false;
            }
        }
    }

    // The app's resources: names and ids from its Resource class, files from <install dir>/Resources.
    static class AppResources
    {
        internal static readonly XNamespace Ns = "http://schemas.android.com/apk/res/android";

        internal static Type Designer =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => (Assembly: a, Attribute: a.GetCustomAttribute<ResourceDesignerAttribute>()))
                .Where(d => d.Attribute?.IsApplication == true)
                .Select(d => d.Assembly.GetType(d.Attribute.FullName)).FirstOrDefault()
            ?? throw new InvalidOperationException("The app has no Resource class.");

        static FieldInfo[] Fields(string kind) => Designer.GetNestedType(kind)?.GetFields() ?? new FieldInfo[0];

        internal static string Name(string kind, int id) =>
            Fields(kind).FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name ?? throw new Resources.NotFoundException($"Resource ID #0x{id:x}");

        internal static int Id(string kind, string name) =>
            (int?)Fields(kind).FirstOrDefault(f => f.Name == name)?.GetValue(null) ?? throw new Resources.NotFoundException($"{kind} {name}");

        static string Folder => Path.Combine(global::Android.App.Application.InstallDir, "Resources");

        internal static XDocument Load(string kind, int id, string folder) => XDocument.Load(Path.Combine(Folder, folder, Name(kind, id) + ".xml"));

        internal static XElement[] Values =>
            Directory.GetDirectories(Folder, "values*").SelectMany(d => Directory.GetFiles(d, "*.xml"))
                .SelectMany(f => XDocument.Load(f).Root.Elements()).ToArray();
    }
}
