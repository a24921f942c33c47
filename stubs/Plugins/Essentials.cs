// Stand-in for the Android build of Xamarin.Essentials, with the members the app calls: the mail composer and the
// browser. A composed mail is recorded (Email.LastComposed) and its recipients, subject and attachments are written to
// the console, which is the device's screen here; the browser hands the address to the system as Device.OpenUri does.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class Email
    {
        public static EmailMessage LastComposed { get; private set; }

        public static Task ComposeAsync(EmailMessage message)
        {
            LastComposed = message;
            Console.WriteLine("Email: to " + string.Join(", ", message.To) + " | " + message.Subject + " | attached: " + string.Join(", ", message.Attachments.ConvertAll(a => a.FullPath)));
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath) { FullPath = fullPath; }

        public string FullPath { get; }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
#pragma warning disable CS0618 // the platform's own way to open an address
            Device.OpenUri(new Uri(uri));
#pragma warning restore CS0618
            return Task.CompletedTask;
        }
    }
}
