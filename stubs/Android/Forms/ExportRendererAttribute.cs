// Stand-in for Xamarin.Forms.ExportRendererAttribute (shipped in Xamarin.Forms.Platform.Android, not in Core): maps a
// Forms element type to its Android renderer; Forms.Init registers every one found in the app's assemblies.
using System;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}
