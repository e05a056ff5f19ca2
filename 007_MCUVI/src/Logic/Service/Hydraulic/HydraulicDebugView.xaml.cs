/*
 * Builds a debug panel with one row per hydraulic option held by the HydraulicManagement
 * singleton, gives the rows alternating backgrounds, and places the stack in MyScroller; Open
 * triggers the rebuild.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Service.Hydraulic.Debug;
using System.Threading;
using System.Windows.Controls;

namespace MCU_VI.Logic.Service.Hydraulic
{
    /// <summary>
    /// Interaction logic for HydraulicDebugView.xaml
    /// </summary>
    public partial class HydraulicDebugView : UserControl
    {
        Thread HydraulicThread;
        bool Abort;
        public HydraulicDebugView()
        {
            InitializeComponent();
        }

        public void Init()
        {
            var HControlPanel = new StackPanel();
            // Flipped after each row: the first row gets the inactive brush, the second the active
            // one, and so on.
            bool pairImpair = false;
            HControlPanel.Orientation = Orientation.Vertical;

            //add a line for every hydraulic option
            foreach (HydraulicOption option in HydraulicManagement.Instance.MyHydraulics.Values)
            {
                HydraulicDebugLine myLine = new HydraulicDebugLine( option );
                myLine.Background = pairImpair ? GuiHelper.BrushActiveButtonBackround : GuiHelper.BrushInactiveElement;

                pairImpair = !pairImpair;
                HControlPanel.Children.Add(myLine);
            }

            // Replacing Content drops the previous stack, so repeated calls rebuild rather than
            // append.
            MyScroller.Content = HControlPanel;
        }

        public void Open(string ip)
        {
            // Each call rebuilds the rows from the current options.
            Init();
        }
    }
}
