using System;
using System.Windows;
using System.Windows.Threading;
using Common;
using Common.WCFServices;
using Action = Common.Action;

namespace SecureEraseDropAgent
{
    /// <summary>
    /// Starts the corner window and hands it the paths given on the command line.
    /// </summary>
    public partial class App : Application
    {
        public static App CurrentApp
        {
            get { return Current as App; }
        }

        /// <summary>
        /// The confirmation dialog while it is open.
        /// </summary>
        public static ConfirmationWindow ConfirmWindow { get; set; }

        public LocaleStrings Locale { get; } = new LocaleStrings();

        /// <summary>
        /// Raised when an activation attempt has ended, so that the window checks the licence again.
        /// </summary>
        public event Action CleanMyPCActivated;

        /// <summary>
        /// Paths handed to the window from outside it.
        /// </summary>
        public event Action<string[]> FilesAddedExternal;

        public static void Log(string message)
        {
            Logger.Write(message);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ActivationAppServiceAsCallback.ActivationAttemptEnded += () => CleanMyPCActivated?.Invoke();

            var window = new MainWindow();
            MainWindow = window;
            if (e.Args.Length > 0)
            {
                window.Loaded += (sender, args) =>
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => FilesAddedExternal?.Invoke(e.Args)));
            }
            window.Show();
        }
    }

    /// <summary>
    /// The captions of the window's button.
    /// </summary>
    public class LocaleStrings
    {
        public string Erase
        {
            get { return "Erase"; }
        }

        public string Activate
        {
            get { return "Activate"; }
        }
    }
}
