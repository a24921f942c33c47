// Stand-in for Prism.Services.IPageDialogService / PageDialogService (Prism.Forms): alerts on the page on top.
using System.Threading.Tasks;
using Prism.Navigation;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
    }

    /// <summary>Shows the alert through the DisplayAlert of the page now on top; it completes when the platform answers.</summary>
    public class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton) =>
            PageNavigationService.CurrentPage().DisplayAlert(title, message, cancelButton);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton) =>
            PageNavigationService.CurrentPage().DisplayAlert(title, message, acceptButton, cancelButton);
    }
}
