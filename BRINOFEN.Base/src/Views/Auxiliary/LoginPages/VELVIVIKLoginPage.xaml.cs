/*
 * Code-behind for a web login page that flags itself as open in the app-wide properties while
 * visible and forwards web view navigation to its view model. It also takes the hidden
 * authresponse div content from received text and passes it to CheckUserValidationSecret.
 * Extraction errors are reported to App Center Crashes and then rethrown.
 */
using System;
using BRINOFEN.Base.ViewModels.Auxiliary.LoginPages;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRINOFEN.Base.CustomRenderers;

namespace BRINOFEN.Base.Views.Auxiliary.LoginPages
{
	public partial class VELVIVIKLoginPage : ContentPage
    {
		public VELVIVIKLoginPage()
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

		public VELVIVIKLoginPageViewModel ViewModel
		{
			get { return (VELVIVIKLoginPageViewModel)BindingContext; }
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The user LoginPage sets the same "IsLoginPageOpen" key, so the flag tracks whichever
			// of these login pages is showing, and OnDisappearing clears it.
			Application.Current.Properties["IsLoginPageOpen"] = true;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			Application.Current.Properties["IsLoginPageOpen"] = false;
		}

		private void SourceReceivedEventHandler(LinkClickedEventArgs args)
		{
			if (ViewModel != null)
			{
				ViewModel.DoWebViewNavigated();
			}
           
			var stringToFind = "<div id=\"authresponse\" style=\"display:none;\">";
			if (args.Link.Contains(stringToFind))
			{
				try
				{
					var start = args.Link.IndexOf(stringToFind) + stringToFind.Length;
					var end = args.Link.IndexOf("</div>", start);
					var result = args.Link.Substring(start, end - start).Trim();
					if (ViewModel != null)
					{
						ViewModel.CheckUserValidationSecret(result);
					}
				}
				catch (Exception e)
				{
                    // A bare throw keeps the original stack trace for whatever raised the event.
                    Crashes.TrackError(e);
					throw;
				}
			}
		}

		private void OnWebViewNavigated(object sender, WebNavigatedEventArgs e)
		{
			ViewModel.DoWebViewNavigated();
		}

		private void OnWebPageNavigating(object sender, WebNavigatingEventArgs e)
		{
			ViewModel.DoWebViewNavigating(e.Url);
		}
	}
}
