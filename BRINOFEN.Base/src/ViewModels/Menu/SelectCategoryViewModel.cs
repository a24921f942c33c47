/*
 * Pairs a menu category with a bindable selection flag for use in a selectable list.
 */
using BRINOFEN.Base.Models.Menu;
using System.ComponentModel;

namespace BRINOFEN.Base.ViewModels.Menu
{
    public class SelectCategoryViewModel : INotifyPropertyChanged
    {
        bool _selected;

        public MenuCategory Category { get; set; }

        public bool Selected
        {
            get => _selected;
            // A notification is raised on every set, even when the value is unchanged; Category
            // raises none.
            set
            {
                _selected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
