/*
 * Opens the share sheet through Plugin.Share, sending the given title and link with the app
 * resource ShareText as the body. The result is whatever the plugin reports.
 */
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRINOFEN.Base.Services
{
    public class SharingService
    {

        public async Task<bool> Share(string title, string url)
        {
            var body = string.Format(Application.Current.Resources["ShareText"] as string);
            var message = new ShareMessage
            {
                Title = title,
                Text = body,
                Url = url
            };
            var options = new ShareOptions();
            // The popover anchor is fixed at x 800, y 0, size 500 by 500, whatever the screen
            // size.
            ShareRectangle sharePopUpRectangle = new ShareRectangle(800, 0, 500, 500);
            options.PopoverAnchorRectangle = sharePopUpRectangle;
            return await CrossShare.Current.Share(message, options);
        }
    }
}
