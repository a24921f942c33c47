// Stand-in for Android.Views (Mono.Android): View and ViewGroup as the renderers and the collection cell use them
// (state kept as set, child views, clicks, attach to the window), MotionEvent, the menu/action-mode types, and
// LayoutInflater, which builds a view tree from one of the app's layout resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public Context Context { get; }
        public Resources Resources => Context.Resources;
        public int Id { get; set; } = -1;
        public ViewGroup Parent { get; internal set; }
        public bool IsAttachedToWindow { get; private set; }
        public int ScrollY { get; set; }
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// Here this is only a stored flag; Android's setSelected also selects child views and
        /// refreshes the drawable state, which redraws the selector.
        /// </summary>
        public bool Selected { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        public Android.Animation.StateListAnimator StateListAnimator { get; set; }
        public bool VerticalScrollBarEnabled { get; set; } = true;
        public bool HorizontalScrollBarEnabled { get; set; } = true;
        public bool NestedScrollingEnabled { get; set; } = true;
        public float ScaleY { get; set; } = 1;
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }

        public event EventHandler Click;
#pragma warning disable CS0067 // Touches and scrolls come from a finger on a screen, which this device has not.
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<ScrollChangeEventArgs> ScrollChange;
#pragma warning restore CS0067

        // The user's tap: true when a click handler ran.
        public bool PerformClick()
        {
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        // This view or the first descendant with the id; null when none has it.
        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id ? this : null;

        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public void SetBackground(Drawable background) => Background = background;
        public void SetBackgroundColor(Android.Graphics.Color color) => Background = new ColorDrawable(color);
        public void SetBackgroundResource(int resid) => Background = Resources.GetDrawable(resid);
        /// <summary>
        /// Only records the bounds; Android's layout also runs onLayout and calls layout-change
        /// listeners.
        /// </summary>
        public void Layout(int l, int t, int r, int b) { Left = l; Top = t; Right = r; Bottom = b; }

        protected virtual void OnAttachedToWindow() { }

        internal virtual void DispatchAttachedToWindow()
        {
            if (IsAttachedToWindow) return;
            IsAttachedToWindow = true;
            OnAttachedToWindow();
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class ScrollChangeEventArgs : EventArgs { }
    }

    public abstract class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }

        public bool ClipToPadding { get; private set; } = true;
        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public void SetClipToPadding(bool clipToPadding) => ClipToPadding = clipToPadding;

        /// <summary>
        /// There is no parent check: Android throws IllegalStateException when the child already
        /// has a parent, while this stub adds it again.
        /// </summary>
        public void AddView(View child)
        {
            children.Add(child);
            child.Parent = this;
            if (IsAttachedToWindow) child.DispatchAttachedToWindow();
        }

        /// <summary>
        /// Android also detaches a removed child from the window; here its IsAttachedToWindow stays
        /// true.
        /// </summary>
        public void RemoveView(View child) { if (children.Remove(child)) child.Parent = null; }
        public void RemoveAllViews() { foreach (var child in children.ToArray()) RemoveView(child); }

        internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            foreach (var child in children.ToArray()) child.DispatchAttachedToWindow();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    [Flags]
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Mask = 255 }

    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly float y;
        public MotionEvent(MotionEventActions action, float y) { Action = action; this.y = y; }
        public MotionEventActions Action { get; }
        public float GetY() => y;
    }

    public interface IMenuItem { Java.Lang.ICharSequence TitleFormatted { get; } }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
        void Clear();
        IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title);
    }

    public abstract class ActionMode : Java.Lang.Object
    {
        public interface ICallback
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            void OnDestroyActionMode(ActionMode mode);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }
    }

    // Builds views from the app's layout resources (<install dir>/Resources/layout/<name>.xml): each element becomes
    // the view class it names (Android.Widget/Android.Views, or a full class name such as
    // ffimageloading.views.ImageViewAsync), made with the context, with the android:id it declares.
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        readonly Context context;

        LayoutInflater(Context context) => this.context = context;

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(AppResources.Load("Layout", resource, "layout").Root);
            // With a root and attachToRoot false, Android still gives the view layout params
            // generated by that root; here the root is ignored and LayoutParameters stays null.
            if (root == null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }

        View Create(XElement element)
        {
            var name = element.Name.LocalName;
            var type = name.Contains('.')
                ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false, true)).FirstOrDefault(t => t != null)
                : typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name);
            // Android throws InflateException for an unknown class; this stub throws
            // InvalidOperationException.
            if (type == null) throw new InvalidOperationException($"Binary XML: error inflating class {name}");
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)element.Attribute(android + "id");
            // Only android:id is read; Android also applies the element's other attributes, such
            // as size and text.
            if (id != null) view.Id = AppResources.Id("Id", id.Substring(id.IndexOf('/') + 1));
            foreach (var child in element.Elements()) ((ViewGroup)view).AddView(Create(child));
            return view;
        }
    }
}
