// Stand-in for Prism.Ioc and Prism.IPlatformInitializer (Prism.Core / Prism.Forms) and Prism.Unity's container
// extension: registrations and resolution on the Unity 5 container, and the names pages are navigated by.
using System;
using System.Collections.Generic;
using Prism.Ioc;
using Prism.Navigation;
using Unity;
using Unity.Injection;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism
{
    /// <summary>Lets the platform project add its own registrations.</summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry RegisterSingleton<T>();
        IContainerRegistry RegisterInstance<T>(T instance);
        /// <summary>Makes the page reachable by name (its class name if none); its view model is found by convention.</summary>
        IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page;
        /// <summary>Makes the page reachable by name (its class name if none) with TViewModel as its view model.</summary>
        IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page where TViewModel : class;
    }

    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
    }
}

namespace Prism.Unity
{
    sealed class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        readonly IUnityContainer _container = new UnityContainer();
        internal readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();
        internal readonly Dictionary<Type, Type> ViewModels = new Dictionary<Type, Type>();

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom { _container.RegisterType<TFrom, TTo>(); return this; }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom { _container.RegisterSingleton<TFrom, TTo>(); return this; }

        public IContainerRegistry RegisterSingleton<T>() { _container.RegisterSingleton<T>(); return this; }

        public IContainerRegistry RegisterInstance<T>(T instance) { _container.RegisterInstance(instance); return this; }

        public IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page
        {
            // A page with a parameterless constructor is built with it, so Forms' own pages (NavigationPage,
            // MasterDetailPage) come up empty, ready for the navigation to fill them.
            if (typeof(TView).GetConstructor(Type.EmptyTypes) != null)
                _container.RegisterType<TView>(new InjectionConstructor());
            Pages[name ?? typeof(TView).Name] = typeof(TView);
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page where TViewModel : class
        {
            ViewModels[typeof(TView)] = typeof(TViewModel);
            return RegisterForNavigation<TView>(name);
        }

        public object Resolve(Type type) => _container.Resolve(type);

        /// <summary>Builds a view model whose INavigationService (its own and its dependencies') is the given one.</summary>
        internal object ResolveViewModel(Type viewModelType, INavigationService navigationService) =>
            _container.Resolve(viewModelType, new DependencyOverride(typeof(INavigationService), navigationService));

        internal string NameOf(Type viewType)
        {
            foreach (var page in Pages) if (page.Value == viewType) return page.Key;
            return viewType.Name;
        }
    }
}
