/*
 * Shows the external control icon with counts of active and passive external interfaces. The icon
 * switches to its Active image once the RS232 setup is done, or at once when IsParaControl(false)
 * returns true. Both the count and icon updates are queued on the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for ExternalControlIcon.xaml
    /// </summary>
    public sealed partial class ExternalControlIcon : UserControl
    {
		public bool InitDone=false;

	    public ExternalControlIcon()
        {
            InitializeComponent();
            // This fills the A and P counts once, at construction.
            ProtocolManagement_ControlStateChanged(this,new EventArgs());
            
            if(MCU_VI.Logic.Service.OptionsManagement.GetInstance.IsParaControl(false))
            {
            	Instance_LoadRS232Done(this,new EventArgs());
            }
            else
            {
                Logic.Communication.ProtocolManagement.Instance.LoadRS232Done += new EventHandler(Instance_LoadRS232Done);
                // Checking RS232InitDone after subscribing covers a setup that finished before
                // this control was built.
                if (Logic.Communication.ProtocolManagement.Instance.RS232InitDone)
                {
                    Instance_LoadRS232Done(this, new EventArgs());
                }
            }
        }

		
		void Instance_LoadRS232Done(object sender,EventArgs e)
		{
			this.Dispatcher.InvokeAsync(new Action(() => {
		  	this.ScreenHeaderIcon.Background=(ImageBrush)this.Resources["Active"];
			}),System.Windows.Threading.DispatcherPriority.Normal);
			// InitDone becomes true as soon as the update is queued, before the icon image has
			// changed.
			InitDone=true;
		}
		
		internal async void ProtocolManagement_ControlStateChanged(object sender,EventArgs e)
		{
			this.Dispatcher.InvokeAsync(new Action(()=>{
			int a,p;
			MCU_VI.Logic.Communication.ProtocolManagement.Instance.GetActivePassiveExternalInterfaces(out a, out p);
			// With 2 active and 1 passive interfaces, the texts read A2 and P1.
			Active.Text="A" + a;
			Passive.Text = "P" + p;
			}),System.Windows.Threading.DispatcherPriority.Normal);
			}

        internal void HideCount()
        {
            // Hidden keeps the space of both counters in the layout, unlike Collapsed.
            Active.Visibility = Passive.Visibility = Visibility.Hidden;
        }

	}
}
