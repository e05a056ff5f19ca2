/*
 * Reads the command-line arguments at startup, opens the main window, and logs and reports any
 * exception left unhandled on the UI thread. A first argument of "UT" sets the static IsUT flag,
 * and an optional second argument selects the boot logging option. Otherwise the first argument
 * alone is read as that option.
 */
using System;
using System.Windows;

namespace MCU_VI
{
    using MCU_VI.Logic.Service;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set only when the first argument is exactly "UT"; otherwise it stays false.
        /// </summary>
        public static bool IsUT = false;

        private void Application_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {

        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // For example, "UT Foo" sets IsUT and tries Foo as a BootInfoLog, while "Foo" alone is
            // only tried as a BootInfoLog.
            if ((e.Args != null) && (e.Args.Length > 0) && (e.Args[0] == "UT"))
            {
                App.IsUT = true;
                if (e.Args.Length > 1)
                {
                    try
                    {
                        BootInfoLog bootInfo;
                        // If the text names no BootInfoLog member, BootInfo keeps its current
                        // value; the match is case-sensitive and numeric strings are also
                        // accepted.
                        if (Enum.TryParse<BootInfoLog>(e.Args[1], out bootInfo))
                        {
                            OptionsManagement.BootInfo = bootInfo;
                        }
                    }
                    catch { }
                }
            }
            else if ((e.Args != null) && (e.Args.Length > 0))
            {
                try
                {
                    BootInfoLog bootInfo;
                    if (Enum.TryParse<BootInfoLog>(e.Args[0], out bootInfo))
                    {
                        OptionsManagement.BootInfo = bootInfo;
                    }
                }
                catch { }
            }
            // The window builds its layout in code, so it is started here rather than by a StartupUri.
            new MainWindow().Show();
        }

        private void Application_DispatcherUnhandledException(object sender, 
            System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                MCU_VI.Logic.Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.LongTerm, "unhandled: " + e.Exception.Message +
                    Environment.NewLine + e.Exception.StackTrace);
                if (e.Exception.InnerException != null)
                {
                    MCU_VI.Logic.Service.Logger.Instance.Log(MCU_VI.Logic.Service.Logger.LogLevel.LifeTime,
                        "Unhandled inner Exception: " + e.Exception.InnerException.Message + Environment.NewLine +
                        "Stacktrace: " + e.Exception.InnerException.StackTrace);
                }
                // The logger is closed before the window is asked to show the error.
                MCU_VI.Logic.Service.Logger.Instance.Close(true);
            }
            catch (Exception)
            {
                throw;
            }
            // MyWindow can be null if the failure happens before the window exists, and then only
            // the log records it.
            if (MCU_VI.MainWindow.MyWindow != null)
            {
                MCU_VI.MainWindow.MyWindow.ShowOverandOut("message: " + e.Exception.Message + 
                    ", stack: " + e.Exception.StackTrace);
            }
            // Marking the exception handled stops WPF from ending the process because of it.
            e.Handled = true;
        }
    }
}
