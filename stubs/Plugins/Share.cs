// Stand-in for Plugin.Share (Xam.Plugin.Share) and Plugin.Share.Abstractions: the share sheet. Each shared message
// is recorded (LastShared) and written to the console, which is the device's screen here.
using System;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static ShareSheet Current { get; } = new ShareSheet();
    }

    public class ShareSheet
    {
        public ShareMessage LastShared { get; private set; }

        public Task<bool> Share(ShareMessage message, ShareOptions options)
        {
            LastShared = message;
            Console.WriteLine("Share: " + message?.Title + " | " + message?.Text + " | " + message?.Url);
            return Task.FromResult(message != null);
        }
    }
}

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public class ShareOptions
    {
        public ShareRectangle PopoverAnchorRectangle { get; set; }
    }

    public class ShareRectangle
    {
        public ShareRectangle(double x, double y, double width, double height) { }
    }
}
