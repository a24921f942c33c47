/*
 * Lists downloaded master folders, newest first, and lets the user delete them one at a time.
 * Initialize and every delete rebuild DownloadedItems from the repository and set the title
 * according to whether anything is left. A delete shows a per-row progress flag on a
 * DeletableFolder, runs ContentManager.DeleteMasterFolder, then publishes carousel-reload and
 * menu-reset events so other views refresh. An application property read before starting blocks a
 * new delete while one is flagged as in progress.
 */
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Models.Util;
using BRINOFEN.Base.Services;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Prism.Commands;

namespace BRINOFEN.Base.ViewModels
{
    /// <summary>
    /// Folder row that adds a ShowProgress flag, so the view can show a spinner on the row being
    /// deleted.
    /// </summary>
    public class DeletableFolder : Folder, System.ComponentModel.INotifyPropertyChanged
    {
        private bool _showProgress;
        public bool ShowProgress
        {
            get { return _showProgress; }
            set
            {
                _showProgress = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ShowProgress"));
                }
            }

        }

        /// <summary>
        /// Declared with new, so it hides any PropertyChanged member inherited from Folder;
        /// ShowProgress raises only this event.
        /// </summary>
        new public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged; 
    }

    public class ManageLocalDownloadsViewModel : BaseViewModel
    {
        
        private readonly Repository _contentRepository;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPageDialogService _dialogService;
        private ObservableCollection<DeletableFolder> _downloadedItems;
        public ManageLocalDownloadsViewModel(INavigationService navigationService,
            Repository contentRepository,
            IEventAggregator eventAggregator,
            IPageDialogService dialogService
            ) : base(navigationService)
        {
            
            _contentRepository = contentRepository;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            DeleteSelectedItem = new DelegateCommand<string>(DoDeleteSelectedItem);
            ClosePage = new DelegateCommand(DoClosePage);
        }
        public DelegateCommand<string> DeleteSelectedItem { get; set; }
        public DelegateCommand ClosePage { get; set; }
        
        public ObservableCollection<DeletableFolder> DownloadedItems
        {
            get { return _downloadedItems; }
            set
            {
                SetProperty(ref _downloadedItems, value);
            }
        }
        /// <summary>
        /// The title depends on the count, so an empty result shows "Nothing downloaded yet".
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            DownloadedItems = await GetDownloadedMasterFolders();
            Title = DownloadedItems.Count > 0 ? "Manage Downloads" : "Nothing downloaded yet";
            
        }
        
        
        /// <summary>
        /// Sorts by PublishedDateTime in descending order and copies only Id, Name and
        /// PublishedDate into each row, so other Folder fields are left at their defaults.
        /// </summary>
        private async Task<ObservableCollection<DeletableFolder>> GetDownloadedMasterFolders()
        {
            var downloadedItems = new ObservableCollection<DeletableFolder>();

            var all = await _contentRepository.GetDownloadedMasterFoldersAsync();
            var parentFolders = all.OrderByDescending(f => f.PublishedDateTime);

            foreach (var folder in parentFolders)
            {
                var item = new DeletableFolder
                {
                    Id = folder.Id,
                    Name = folder.Name,
                    PublishedDate = folder.PublishedDate
                };
                downloadedItems.Add(item);
            }

            return downloadedItems;
        }

        /// <summary>
        /// The IsDeletingInProgress flag is only read here and is not set by this view model. An id
        /// that is not in the current list does nothing.
        /// </summary>
        private async void DoDeleteSelectedItem(string folderId)
        {
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("IsDeletingInProgress") && (bool)Xamarin.Forms.Application.Current.Properties["IsDeletingInProgress"])
            {
                await _dialogService.DisplayAlertAsync("Delete", "Please wait for the current delete to finish", "OK");
                return;
            }
            var itemToDelete = DownloadedItems.FirstOrDefault(f => f.Id == folderId);
            if (itemToDelete == null)
            {
                return;
            }
            // The spinner is turned on before the delete and off afterwards, whether or not the
            // delete threw.
            itemToDelete.ShowProgress = true;

            var contentManager = new ContentManager(_contentRepository);

            try
            {
                // Execution continues to the refresh steps below even if this call throws.
                await contentManager.DeleteMasterFolder(folderId);
            }
            catch (Exception ex)
            {

            }
            itemToDelete.ShowProgress = false;
            // Other views are told to reload before the local list is rebuilt, so they reflect the
            // deletion too.
            _eventAggregator.GetEvent<ReloadCarouselContentEvent>().Publish(true);
            _eventAggregator.GetEvent<MenuResetEvent>().Publish(true);
            // The whole collection is replaced rather than one row being removed, which also drops
            // the progress flag on every row.
            DownloadedItems = await GetDownloadedMasterFolders();
            Title = DownloadedItems.Count > 0 ? "Manage Downloads" : "Nothing downloaded yet";
        }

        private void DoClosePage()
        {
            _navigationService.GoBackAsync();
        }

    }
}
