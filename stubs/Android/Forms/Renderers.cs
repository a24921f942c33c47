// Stand-in for Xamarin.Forms.Platform.Android's renderers (Xamarin.Forms 5): the renderer bases the app's renderers
// derive from, each making its native view (CreateNativeControl) when it gets its element, enabled as the element is,
// then passing OnElementChanged and every property change of the element (OnElementPropertyChanged) on; Platform,
// which makes the renderer exported for an element ([assembly: ExportRenderer], through the Registrar) and keeps it on
// the element; the tracker that lays a renderer out at its element's bounds; and ColorExtensions.
using System;
using System.ComponentModel;
using Android.Content;
using Xamarin.Forms.Internals;
using AButton = Android.Widget.Button;
using AListView = Android.Widget.ListView;
using AProgressBar = Android.Widget.ProgressBar;
using AView = Android.Views.View;
using AWebView = Android.Webkit.WebView;
using TextView = Android.Widget.TextView;
using ViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        ViewGroup ViewGroup { get; }
        VisualElementTracker Tracker { get; }
        void SetElement(VisualElement element);
    }

    public class VisualElementTracker
    {
        readonly IVisualElementRenderer renderer;

        public VisualElementTracker(IVisualElementRenderer renderer) => this.renderer = renderer;

        // Lays the native view out at the element's bounds, in pixels.
        public void UpdateLayout()
        {
            // Only position and size are applied; the Xamarin.Forms tracker also follows the
            // element's opacity, rotation, scale, translation and visibility.
            var density = renderer.ViewGroup.Resources.DisplayMetrics.Density;
            var b = renderer.Element.Bounds;
            renderer.ViewGroup.Layout((int)(b.X * density), (int)(b.Y * density), (int)(b.Right * density), (int)(b.Bottom * density));
        }
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        VisualElementTracker tracker;

        protected VisualElementRenderer(Context context) : base(context) { }
        [Obsolete("Use VisualElementRenderer(Context) instead.")]
        protected VisualElementRenderer() : base(Forms.Context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public ViewGroup ViewGroup => this;
        public VisualElementTracker Tracker => tracker ?? (tracker = new VisualElementTracker(this));

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null) element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }
        [Obsolete("Use ViewRenderer(Context) instead.")]
        protected ViewRenderer() { }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl() => default;

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            AddView(control);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (e.NewElement != null && Control == null && CreateNativeControl() is TNativeView control) SetNativeControl(control);
            // Enabled is copied only when an element is set, because property changes go nowhere
            // in these bases; the Xamarin.Forms ViewRenderer also follows later changes of
            // IsEnabled.
            if (e.NewElement != null && Control != null) Control.Enabled = e.NewElement.IsEnabled;
            base.OnElementChanged(e);
        }
    }

    // Shows the element's Source (a URL) in the WebView, which loads the links tapped in it itself.
    public class WebViewRenderer : ViewRenderer<WebView, AWebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected override AWebView CreateNativeControl() => new AWebView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            // A plain client, so Navigating and Navigated are never raised, unlike with the
            // Xamarin.Forms web view client.
            Control.SetWebViewClient(new global::Android.Webkit.WebViewClient());
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName) Load();
        }

        /// <summary>
        /// An HtmlWebViewSource loads nothing here, whereas Xamarin.Forms shows its HTML.
        /// </summary>
        void Load() { if (Element.Source is UrlWebViewSource source) Control.LoadUrl(source.Url); }
    }

    /// <summary>
    /// Like the label, entry, editor and progress bar renderers here, it only makes the native view
    /// and copies none of the element's text, colours, font or progress onto it, which the
    /// Xamarin.Forms renderers do.
    /// </summary>
    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
        public ButtonRenderer(Context context) : base(context) { }
        protected override AButton CreateNativeControl() => new AButton(Context);
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context) { }
        protected override TextView CreateNativeControl() => new TextView(Context);
    }

    public class FormsEditTextBase : global::Android.Widget.EditText
    {
        public FormsEditTextBase(Context context) : base(context) { }
    }

    public class FormsEditText : FormsEditTextBase
    {
        public FormsEditText(Context context) : base(context) { }
    }

    public abstract class EntryRendererBase<TControl> : ViewRenderer<Entry, TControl> where TControl : global::Android.Widget.EditText
    {
        protected EntryRendererBase(Context context) : base(context) { }
    }

    public class EntryRenderer : EntryRendererBase<FormsEditText>
    {
        public EntryRenderer(Context context) : base(context) { }
        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public abstract class EditorRendererBase<TControl> : ViewRenderer<Editor, TControl> where TControl : global::Android.Widget.EditText
    {
        protected EditorRendererBase(Context context) : base(context) { }
    }

    public class EditorRenderer : EditorRendererBase<FormsEditText>
    {
        public EditorRenderer(Context context) : base(context) { }
        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public class ProgressBarRenderer : ViewRenderer<ProgressBar, AProgressBar>
    {
        public ProgressBarRenderer(Context context) : base(context) { }
        protected override AProgressBar CreateNativeControl() => new AProgressBar(Context);
    }

    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        public ListViewRenderer(Context context) : base(context) { }
        /// <summary>
        /// No adapter is set, so the native list shows none of the element's items.
        /// </summary>
        protected override AListView CreateNativeControl() => new AListView(Context);
    }

    /// <summary>
    /// Neither this nor the master-detail renderer adds any page's view, whereas the Xamarin.Forms
    /// renderers show the current page.
    /// </summary>
    public class NavigationRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationRenderer(Context context) : base(context) { }
    }

#pragma warning disable CS0618 // MasterDetailPage is obsolete in Xamarin.Forms 5; the app still uses it.
    public class MasterDetailRenderer : VisualElementRenderer<MasterDetailPage>
    {
        public MasterDetailRenderer(Context context) : base(context) { }
    }
#pragma warning restore CS0618

    // Renders a view that has no renderer of its own as a plain view group.
    sealed class DefaultRenderer : VisualElementRenderer<View>
    {
        public DefaultRenderer(Context context) : base(context) { }
    }

    public static class Platform
    {
        static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        [Obsolete("Use CreateRendererWithContext instead.")]
        public static IVisualElementRenderer CreateRenderer(VisualElement element) => Create(element, Forms.Context) ?? Attach(new DefaultRenderer(Forms.Context), element);

        public static IVisualElementRenderer GetRenderer(VisualElement element) => (IVisualElementRenderer)element.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer) => element.SetValue(RendererProperty, renderer);

        // The renderer exported for the element's type (or a base type), made with the context (or, for a renderer
        // without that constructor, with none) and given the element; null when none is exported.
        internal static IVisualElementRenderer Create(VisualElement element, Context context)
        {
            var type = Registrar.Registered.GetHandlerType(element.GetType());
            if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type)) return null;
            var renderer = (IVisualElementRenderer)(type.GetConstructor(new[] { typeof(Context) }) != null
                ? Activator.CreateInstance(type, context)
                : Activator.CreateInstance(type, true));
            return Attach(renderer, element);
        }

        static IVisualElementRenderer Attach(IVisualElementRenderer renderer, VisualElement element)
        {
            renderer.SetElement(element);
            return renderer;
        }
    }

    public static class ColorExtensions
    {
        // Each channel scaled to 0-255; Color.Default (every channel -1) comes out transparent.
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color(Channel(self.R), Channel(self.G), Channel(self.B), Channel(self.A));

        static byte Channel(double value) => (byte)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
    }
}
