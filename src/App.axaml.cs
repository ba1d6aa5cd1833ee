using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using RcmxGui.ViewModels;
using RcmxGui.Views;

namespace RcmxGui
{
    public partial class App : Application
    {
        /// <summary>
        /// The main window, which the file pickers of the view models open from
        /// </summary>
        public static Window TopLevel { get; private set; }

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                var mainViewModel = new MainViewModel();
                desktop.MainWindow = TopLevel = new MainWindow { DataContext = mainViewModel };
                // The data log is only flushed when its session is closed.
                desktop.Exit += (sender, e) => mainViewModel.CloseLogSession();
            }

            base.OnFrameworkInitializationCompleted();
        }
    }
}
