/*
 * Opens a note from the profile page's list by passing the selected row's article id to the view
 * model.
 */
using BRINOFEN.Base.Models.Util;
using BRINOFEN.Base.ViewModels.Auxiliary.Cpd.ProfilePages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRINOFEN.Base.Views.Auxiliary.Cpd.ProfilePages
{
	public partial class JalberexProfilePage : ContentPage
	{
		public JalberexProfilePageViewModel ViewModel { get; set; }

		public JalberexProfilePage()
		{
			InitializeComponent();
			// Read once after the XAML loads, so later changes to BindingContext are not picked up
			// by this property.
			ViewModel = (JalberexProfilePageViewModel)BindingContext;


			this.userItemsList.ItemSelected += (sender, e) =>
			{
				var itemModel = ((ListView)sender).SelectedItem;
				ViewModel.DoOpenNoteAsync(((UserDataItem)itemModel).ArticleId);
			};
		}

	}
}
