/*
 * Reads command-line arguments at startup into public static fields holding a mode flag and a file
 * path.
 */
using System.Windows;

namespace UpdateMCU
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static bool IsPC6WindowMode = false;
        public static string PC6UpdateFile = "";

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Needs exactly two arguments, so adding a third argument leaves the flag false and
            // the path empty.
            if (e.Args.Length == 2 && e.Args[0] == "PC6WindowMode")
            {
                IsPC6WindowMode = true;
                PC6UpdateFile = e.Args[1];
            }
        }
    }
}
