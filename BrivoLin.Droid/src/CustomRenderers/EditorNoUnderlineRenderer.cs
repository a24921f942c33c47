/*
 * Android renderer for EditorNoUnderline that swaps in a CustomEditText as the native control and
 * strips its background and padding. CustomEditText toggles its Enabled state once it is attached
 * to a window. Two nested action-mode callbacks define text-menu behaviour: one declines to start
 * the insertion menu, and the other trims the selection menu to a single Copy item.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using BrivoLin.Droid.CustomRenderers;
using Android.Text;
using Android.Graphics.Drawables;
using Android.Content;
using static Android.Views.ActionMode;
using Android.Views;
using BRINOFEN.Base.CustomRenderers;
using static Android.Provider.ContactsContract;

[assembly: ExportRenderer(typeof(EditorNoUnderline), typeof(EditorNoUnderlineRenderer))]
namespace BrivoLin.Droid.CustomRenderers
{
    class EditorNoUnderlineRenderer : EditorRenderer
    {
        public EditorNoUnderlineRenderer(Android.Content.Context context) : base(context) { }

        /// <summary>
        /// The base renderer calls this to build the native view, so every editor this renderer
        /// draws is a CustomEditText rather than a plain FormsEditText.
        /// </summary>
        protected override FormsEditText CreateNativeControl()
        {
            return new CustomEditText(Context);
        }

        /// <summary>
        /// Returning false from OnCreateActionMode tells Android not to start the action mode, so
        /// no insertion menu appears.
        /// </summary>
        private class CustomInsertionActionModeCallback : Java.Lang.Object, ICallback
        {
            public bool OnCreateActionMode(ActionMode mode, Android.Views.IMenu menu)
            {
                return false;
            }

            public bool OnActionItemClicked(ActionMode m, IMenuItem i)
            {
                return false;
            }

            public bool OnPrepareActionMode(ActionMode mode, Android.Views.IMenu menu)
            {
                return true;
            }

            public void OnDestroyActionMode(ActionMode mode)
            {
            }
        }
        /// <summary>
        /// Lets the selection action mode start but rebuilds its menu with Copy as the only entry.
        /// </summary>
        private class CustomSelectionActionModeCallback : Java.Lang.Object, ICallback
        {
            /// <summary>
            /// This is Android's built-in Copy item id. It is used both to find the existing item
            /// and as the id of the re-added one, so a click that OnActionItemClicked leaves
            /// unhandled still carries the standard id.
            /// </summary>
            const int CopyId = Android.Resource.Id.Copy;

            public bool OnActionItemClicked(ActionMode m, IMenuItem i)
            {
                return false;
            }

            public bool OnCreateActionMode(ActionMode mode, Android.Views.IMenu menu)
            {
                return true;
            }

            public void OnDestroyActionMode(ActionMode mode)
            {
            }

            public bool OnPrepareActionMode(ActionMode mode, Android.Views.IMenu menu)
            {
                try
                {
                    // FindItem returns null when the menu holds no Copy entry. TitleFormatted then
                    // throws, the empty catch swallows it, and the menu is left as it was.
                    var item = menu.FindItem(CopyId);
                    var text = item.TitleFormatted;

                    // Clear followed by Add replaces every entry while reusing the system-supplied
                    // Copy title.
                    menu.Clear();
                    menu.Add(0, CopyId, 0, text);
                }
                catch
                {
                }
                // Returning true keeps the action mode shown whether or not the menu was rebuilt.
                return true;
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            var element = Element as EditorNoUnderline;

            if (Control == null) { return; }

            // Removing the background drawable takes away the default underline, and zero padding
            // lets the text sit flush with the element's bounds.
            Control.Background = null;
            Control.SetPadding(0, 0, 0, 0);
        }
    }

    public class CustomEditText : FormsEditText
    {
        public CustomEditText(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            // Toggling Enabled off and back to its state after attach refreshes the view's text
            // handling state; a disabled editor stays disabled.
            var enabled = Enabled;
            Enabled = false;
            Enabled = enabled;
        }
    }

}
