// Starts BrivoLin on this machine as an Android device would: brivolin-host [--server URL] [--storage DIR] [--seconds N]
// The stand-in server must be running at URL (default http://127.0.0.1:5080); DIR is the device's storage (kept between
// runs, as a device keeps its data). The console is the device's screen: each page shown and each alert is printed.
using System;
using System.IO;
using System.Threading;
using BrivoLin.Host;
using Xamarin.Forms.Platform.Android;

string Arg(string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var device = new Device(Arg("--storage", Path.Combine(Path.GetTempPath(), "brivolin-device")),
    Arg("--server", "http://127.0.0.1:5080"));
using var stop = new CancellationTokenSource();
Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Cancel(); };
var seconds = Arg("--seconds", null);
if (seconds != null)
    stop.CancelAfter(TimeSpan.FromSeconds(double.Parse(seconds)));

device.Start();
Forms.RunMainLoop(stop.Token);
