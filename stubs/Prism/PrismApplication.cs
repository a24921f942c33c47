// Stand-in for Prism.Unity.PrismApplication (Prism.Unity.Forms): the Xamarin.Forms application built on the container.
using System.Collections.Generic;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism.Unity
{
    /// <summary>
    /// The constructor builds the container, registers Prism's services (one event aggregator for the app, a
    /// navigation service bound to each page that asks for one, the page dialog service), lets the platform
    /// initializer and then the app register their types, and calls OnInitialized.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        internal readonly UnityContainerExtension ContainerExtension = new UnityContainerExtension();
        internal readonly List<Page> Popups = new List<Page>();

        protected PrismApplication() : this(null) { }

        protected PrismApplication(IPlatformInitializer initializer)
        {
            ContainerExtension.RegisterInstance<IContainerProvider>(ContainerExtension);
            ContainerExtension.RegisterInstance<IContainerRegistry>(ContainerExtension);
            ContainerExtension.RegisterSingleton<IEventAggregator, EventAggregator>();
            ContainerExtension.Register<INavigationService, PageNavigationService>();
            ContainerExtension.Register<IPageDialogService, PageDialogService>();
            initializer?.RegisterTypes(ContainerExtension);
            RegisterTypes(ContainerExtension);
            NavigationService = new PageNavigationService();
            OnInitialized();
        }

        public IContainerProvider Container => ContainerExtension;

        /// <summary>Bound to the application: navigates from the page on top, or sets MainPage when there is none.</summary>
        protected INavigationService NavigationService { get; set; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
