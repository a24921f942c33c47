/*
 * Code-behind for a web login page that forwards web view navigation events to its view model and
 * pulls an auth response out of received page text. The view model is cast from BindingContext on
 * every access rather than cached. When the text contains the hidden authresponse div, its trimmed
 * content up to the next closing div goes to CheckUserValidationSecret, and any exception there is
 * posted to the view model's error log instead of propagating.
 */
using System;
using BRINOFEN.Base.ViewModels.Auxiliary.LoginPages;
using Rg.Plugins.Popup.Extensions;
using Microsoft.AppCenter.Crashes;
using Prism.Navigation;
using Prism.Navigation.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRINOFEN.Base.CustomRenderers;

namespace BRINOFEN.Base.Views.Auxiliary.LoginPages
{
	public partial class CBBCLoginPage : ContentPage
    {
		public CBBCLoginPage()
		{
			try
			{
				InitializeComponent();
			}
			catch (Exception)
			{
			}
		}

		public CBBCLoginPageViewModel ViewModel
		{
			get { return (CBBCLoginPageViewModel)BindingContext; }
		}

		private void SourceReceivedEventHandler(LinkClickedEventArgs args)
		{
			ViewModel.DoWebViewNavigated();
			var stringToFind = "<div id=\"authresponse\" style=\"display:none;\">";
			if (args.Link.Contains(stringToFind))
			{
				try
				{
					// The "</div>" search starts just past the marker, so the marker followed by "
					// abc </div>" yields "abc".
					var start = args.Link.IndexOf(stringToFind) + stringToFind.Length;
					var end = args.Link.IndexOf("</div>", start);
					// If no closing div follows, end is -1 and Substring throws. The catch then
					// posts the error through the view model's error log.
					var result = args.Link.Substring(start, end - start).Trim();
					ViewModel.CheckUserValidationSecret(result);
				}
				catch (Exception e)
				{
					ViewModel._errorLog.PostErrorMessage(ViewModel._contentRepository, e.Message, e.StackTrace);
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
