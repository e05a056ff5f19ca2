/*
 * Turns mouse presses on on-screen buttons into simulated key events for the MSR interface
 * singleton, so the panel's keys can be worked without physical keys. Each key has a pair of
 * handlers: the preview mouse-down calls SimulateKeyPress and the matching preview mouse-up calls
 * SimulateKeyRelease with the same KeyboardKey value. The control keeps no state of its own. Every
 * call goes through MSRInterface.GetInstance, so all buttons feed the same interface object.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace MCU_VI.Logic.Control.MSR.Simulation
{
    /// <summary>
    /// Lógica de interacción para VirtualKeyboard.xaml
    /// </summary>
    public partial class VirtualKeyboard : UserControl
    {

        #region Constructors

        public VirtualKeyboard()
        {
            // InitializeComponent builds the control from its markup and hooks up the named
            // preview handlers below. Without it, none of the buttons or handlers would exist.
            InitializeComponent();
        }

        #endregion


        #region Private Methods
        /// <summary>
        /// Preview events tunnel down to the button before it handles the mouse itself. Using them
        /// means the key press is still sent even if the button marks the ordinary MouseDown as
        /// handled.
        /// </summary>
        private void Minus_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Leaving Handled false lets the event keep routing, so the button's own mouse
            // handling still runs after the key press is sent.
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.SpeedMinus);
        }

        /// <summary>
        /// Sends the same KeyboardKey as its mouse-down partner, so each simulated press of a key
        /// is followed by a release of that same key.
        /// </summary>
        private void Minus_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.SpeedMinus);
        }

        private void Plus_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.SpeedPlus);
        }

        private void Plus_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.SpeedPlus);
        }

        /// <summary>
        /// The elevation keys use the same press and release pairing as the speed keys.
        /// </summary>
        private void Down_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.ElevationDown);
        }
        private void Down_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.ElevationDown);
        }

        private void Up_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.ElevationUp);
        }

        private void Up_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.ElevationUp);
        }

        private void Menu_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.Menu);
        }

        private void Menu_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Menu);

        }

        /// <summary>
        /// The handler name is spelled Cooldown, but the enum value it sends is
        /// KeyboardKey.CoolDown.
        /// </summary>
        private void Cooldown_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.CoolDown);
        }

        private void Cooldown_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.CoolDown);
        }
        private void Pause_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.Pause);
        }

        private void Pause_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Pause);
        }

        /// <summary>
        /// Start, Pause and Stop are sent as plain key events, and what they do is decided by
        /// MSRInterface, not here.
        /// </summary>
        private void Start_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.Start);
        }

        private void Start_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Start);
        }

        private void Stop_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyPress(KeyboardKey.Stop);
        }

        /// <summary>
        /// To add a key, add another down and up pair like these, each passing the same KeyboardKey
        /// value.
        /// </summary>
        private void Stop_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
            MSRInterface.GetInstance.SimulateKeyRelease(KeyboardKey.Stop);
        }
        #endregion

    }
}
