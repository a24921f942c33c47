/*
 * Gives a carousel view a list of 500 article pages and a bindable current position, and builds
 * the page list in the constructor before any binding reads it.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BRINOFEN.Base.Models;

namespace BRINOFEN.Base.ViewModels
{
    public class CarouselContentViewModel : BindableBase
    {
        #region Construction

        public CarouselContentViewModel()
        {
            // SetupData contains no await, so it runs to completion here and Pages is already set
            // when the constructor returns.
            SetupData();
        }

        #endregion

        #region Properties

        private int position;
        public int Position
        {
            get
            {
                return position;
            }
            set
            {
                // SetProperty raises PropertyChanged only when the value actually changes.
                SetProperty(ref position, value);
            }
        }

        public ObservableCollection<BRINOFEN.Base.Models.NodeBase> Pages { get; set; }

        #endregion

        public async Task SetupData()
        {
            var pages = new ObservableCollection<BRINOFEN.Base.Models.NodeBase>();
            for (var i = 0; i < 500; i++)
            {
                var item = new ArticleHtml() { Id = "6" };
                pages.Add(item);
            }
            Pages = pages;
        }
    }
}
