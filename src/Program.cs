/*
 * Starts the Avalonia app with App, platform detection and ReactiveUI, under the classic desktop
 * lifetime.
 */
using System;
using Avalonia;
using Avalonia.ReactiveUI;

namespace RcmxGui
{
    internal class Program
    {
        [STAThread]
        public static void Main(string[] args) => BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);

        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .UseReactiveUI();
    }
}
