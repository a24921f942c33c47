/*
 * List view that clears its selection after each tap on an item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRINOFEN.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericFormList : ListView
    {
        public GenericFormList()
        {
            InitializeComponent();
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps with no item return early; otherwise SelectedItem is reset so the row does not
            // stay highlighted and can be tapped again.
            if (e.Item == null)
            {
                return;
            }

            ((ListView)sender).SelectedItem = null;
        }
    }
}
