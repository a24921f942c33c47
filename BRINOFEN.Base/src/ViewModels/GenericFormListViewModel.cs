/*
 * Keeps a form's unit count and its CPD points in sync and opens the select-list and text-editor
 * pages for individual questions. Points are always the parsed unit count times
 * CPDPointsMultiplier. The commands are created once in the constructor by InitCommands and route
 * to the Do* methods. DoOpenTextEditorPage shares a flag in Application.Current.Properties so that
 * only one editor opens at a time.
 */
using BRINOFEN.Base.Infrastructure;
using BRINOFEN.Base.Models.Util;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using BRINOFEN.Base.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace BRINOFEN.Base.ViewModels
{
    public class GenericFormListViewModel : BaseViewModel
    {
        protected readonly Repository _contentRepository;
        protected readonly IAnalytics _analytics;
        protected readonly IEventAggregator _eventAggregator;
        private readonly IPageDialogService _dialogService;
        protected float _points;
        protected float _unitsCount;

        public GenericFormListViewModel(INavigationService navigationService) : base(navigationService)
        {
            InitCommands();
            // The multiplier starts at 0, so Points stays 0 whatever the unit count until a caller
            // sets the multiplier.
            CPDPointsMultiplier = 0;
            Points = 0;
            UnitsCount = 0;
        }

        /// <summary>
        /// A plain auto-property that raises no change notification. Setting it does not recompute
        /// Points; the new value only takes effect on the next SetUnitsCountForCPD or
        /// RecalculatePointsForCPD call.
        /// </summary>
        public float CPDPointsMultiplier { get; set; }
        public float Points
        {
            get { return _points; }
            set
            {
                SetProperty(ref _points, value);
            }
        }

        public float UnitsCount
        {
            get { return _unitsCount; }
            set
            {
                SetProperty(ref _unitsCount, value);
            }
        }

        public DelegateCommand<string> OpenSelectListPage { get; set; }

        public DelegateCommand<QustionIdAndText> OpenTextEditorPage { get; set; }

        public DelegateCommand<string> CalculatePoints { get; set; }

        protected void InitCommands()
        {
            OpenSelectListPage = new DelegateCommand<string>(DoOpenSelectListPage);
            OpenTextEditorPage = new DelegateCommand<QustionIdAndText>(DoOpenTextEditorPage);
            CalculatePoints = new DelegateCommand<string>(DoCalculatePoints);
        }

        protected void DoOpenTextEditorPage(QustionIdAndText questionIdAndText)
        {
            // The app-wide "textEditorOpen" flag blocks a second editor from opening, for example
            // on a double tap. This method only sets the flag. Until something sets it back to
            // false, every later call returns here.
            if (Application.Current.Properties.ContainsKey("textEditorOpen") &&
              (bool)Application.Current.Properties["textEditorOpen"])
            {
                return;
            }

            Application.Current.Properties["textEditorOpen"] = true;
            // The text is escaped so that an "&" or "=" in it cannot split the query string; null
            // text is sent as empty. The id is inserted unescaped.
            var parameters = new NavigationParameters($"id={questionIdAndText.Id}&text={System.Uri.EscapeDataString(questionIdAndText.Text ?? string.Empty)}");
            _navigationService.NavigateAsync("TextEditorPage", parameters);
        }

        protected void DoOpenSelectListPage(string id)
        {
            var parameters = new NavigationParameters($"id={id}");
            _navigationService.NavigateAsync("SelectListPage", parameters);
        }

        protected void DoCalculatePoints(string units)
        {
            SetUnitsCountForCPD(units);
        }

        /// <summary>
        /// Blank or non-integer input is ignored and leaves both UnitsCount and Points unchanged.
        /// For example, "3" with a multiplier of 1.5 gives UnitsCount 3 and then Points 4.5. A
        /// value such as "2.5" fails int.TryParse and changes nothing.
        /// </summary>
        public void SetUnitsCountForCPD(string newUnitCount)
        {
            if (string.IsNullOrWhiteSpace(newUnitCount))
            {
                return;
            }

            int units = 0;
            if (int.TryParse(newUnitCount, out units))
            {
                UnitsCount = units;
                CalculateCPDPoints();
            }
        }

        protected void CalculateCPDPoints()
        {
            Points = UnitsCount * CPDPointsMultiplier;
        }

        /// <summary>
        /// Works like SetUnitsCountForCPD but updates only Points. UnitsCount keeps its old value,
        /// so after this call the two can disagree.
        /// </summary>
        public void RecalculatePointsForCPD(string newUnitCount)
        {
            if (string.IsNullOrWhiteSpace(newUnitCount))
            {
                return;
            }

            int units = 0;
            if (int.TryParse(newUnitCount, out units))
            {
                Points = units * CPDPointsMultiplier;
            }
        }
    }
}
