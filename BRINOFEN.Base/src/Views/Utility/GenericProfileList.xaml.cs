/*
 * Frame-based profile list control that exposes ParentContext as a one-way bindable property of
 * any object type, defaulting to null.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRINOFEN.Base.Views.Utility
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericProfileList : Frame
    {
        public GenericProfileList()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public object ParentContext
        {
            get => GetValue(ParentContextProperty);
            set => SetValue(ParentContextProperty, value);
        }

        /// <summary>
        /// Registered under the name ParentContext, with OnParentContextPropertyChanged as its
        /// change callback.
        /// </summary>
        public static readonly BindableProperty ParentContextProperty =
            BindableProperty.Create("ParentContext", typeof(object), typeof(GenericProfileList), null, BindingMode.OneWay, null, OnParentContextPropertyChanged);

        private static void OnParentContextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // For a non-null value that differs from the old one, the value is written back
            // through the property setter; null values skip the write-back.
            if (newValue != oldValue && newValue != null)
            {
                (bindable as GenericProfileList).ParentContext = newValue;
            }
        }
    }
}
