// Stand-in for Prism.Mvvm (Prism.Core / Prism.Forms): BindableBase and the XAML view model locator.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Prism.Navigation;
using Prism.Unity;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }

    /// <summary>
    /// AutowireViewModel="True" on a page sets its BindingContext to the view model registered for the page type
    /// (or named by convention: Views.XPage -> ViewModels.XPageViewModel), built by the container with an
    /// INavigationService bound to that page.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
            "AutowireViewModel", typeof(bool), typeof(ViewModelLocator), false,
            propertyChanged: (b, o, n) => { if ((bool)n) Autowire(b); });

        public static bool GetAutowireViewModel(BindableObject bindable) => (bool)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool value) => bindable.SetValue(AutowireViewModelProperty, value);

        internal static void Autowire(BindableObject view)
        {
            var app = Application.Current as PrismApplication;
            var vmType = app == null ? null : FindViewModelType(app, view.GetType());
            if (vmType == null) return;
            view.BindingContext = app.ContainerExtension.ResolveViewModel(vmType, new PageNavigationService(view as Page));
        }

        static Type FindViewModelType(PrismApplication app, Type viewType)
        {
            if (app.ContainerExtension.ViewModels.TryGetValue(viewType, out var vm)) return vm;
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            return viewType.Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"));
        }
    }
}
