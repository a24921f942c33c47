/*
 * Receives the web view's page source, pulls the token out of a hidden authresponse div and hands
 * it to the view model's credential or SSO check. Navigation events are forwarded to the view
 * model as they occur. Appearing and disappearing set and clear the shared IsLoginPageOpen flag in
 * application properties.
 */
using BRINOFEN.Base.ViewModels.Auxiliary.LoginPages;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRINOFEN.Base.CustomRenderers;

namespace BRINOFEN.Base.Views.Auxiliary.LoginPages
{
	public partial class RAeSLoginPage : ContentPage
    {
		public RAeSLoginPage()
		{
			// An exception from InitializeComponent is caught and dropped, so the page is still
			// constructed.
			try
			{
				InitializeComponent();
			}
			catch (System.Exception)
			{
			}
		}

		public RAeSLoginPageViewModel ViewModel
		{
			get { return (RAeSLoginPageViewModel)BindingContext; }
		}

		private void SourceReceivedEventHandler(LinkClickedEventArgs args)
		{
			if (ViewModel != null)
			{
				ViewModel.DoWebViewNavigated();
			}
			try
			{
				var stringToFind = "<div id=\"authresponse\" style=\"display:none;\">";
				if (args.Link.Contains(stringToFind))
				{
					var start = args.Link.IndexOf(stringToFind) + stringToFind.Length;
					// With no closing div after the token, end is -1 and Substring throws, which
					// the catch below handles.
					var end = args.Link.IndexOf("</div>", start);
					var result = args.Link.Substring(start, end - start).Trim();
					// Results containing "Email" take the credential check; all others go to the
					// SSO check.
					if (result.Contains("Email"))
					{
						ViewModel.CheckUserValidationSecret(result);
					}
					else
					{
						ViewModel.CheckUserValidationSecretSSO(result);
					}
				}
			}
			catch (System.Exception e)
			{
				// Errors are posted through the view model's error log and not rethrown. With no
				// view model they are lost.
				if (ViewModel != null)
				{
					ViewModel._errorLog.PostErrorMessage(ViewModel._contentRepository, e.Message, e.StackTrace);
				}
			}
		}

		private void OnWebViewNavigated(object sender, WebNavigatedEventArgs e)
		{
			// Unlike the source handler, this does not check ViewModel for null.
			ViewModel.DoWebViewNavigated();
		}

		private void OnWebPageNavigating(object sender, WebNavigatingEventArgs e)
		{
			ViewModel.DoWebViewNavigating(e.Url);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			Application.Current.Properties["IsLoginPageOpen"] = true;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			Application.Current.Properties["IsLoginPageOpen"] = false;
		}
	}
}
