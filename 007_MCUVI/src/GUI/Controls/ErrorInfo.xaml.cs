/*
 * Shows an error message with a header, a scrollable body and an OK button whose release raises
 * Done to the caller. SetText rebuilds the body on each call, splitting it on "xxx" markers into
 * runs so the marked parts use the GuiHelper hpcFont. SetMonoSpace has to run before SetText for
 * the plain parts to use condensed Courier New. The OK label is refreshed from GuiHelper on every
 * language change.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;


namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for ErrorInfo.xaml
    /// </summary>
    public sealed partial class ErrorInfo : UserControl, MCU_VI.GUI.IGuiDialog
 {
    public event EventHandler Done;
	    /// <summary>
	    /// Only SetMonoSpace sets this and nothing clears it, so once set, every later SetText
	    /// shows plain text in condensed Courier New.
	    /// </summary>
	    private bool IsMonoSpace=false;
	    private static System.Windows.Media.FontFamily arialFont=new System.Windows.Media.FontFamily("Arial");
  private static System.Windows.Media.FontFamily courierFont=new System.Windows.Media.FontFamily("Courier New");

	    public ErrorInfo()
        {
            InitializeComponent();
			// Calling the handler right after subscribing fills the OK label at once instead of
			// waiting for the first language change.
			MCU_VI.Logic.Service.DisplayOptionsManagement.GetInstance.LanguageChanged+=new EventHandler(HandleLanguageChanged);
			HandleLanguageChanged(this,new System.EventArgs());
		}
		
		public void SetMonoSpace()
		{
			IsMonoSpace=true;
			this.BodyText.FontFamily=new System.Windows.Media.FontFamily("Courier New");
			this.BodyText.FontStretch=System.Windows.FontStretches.Condensed;
			this.MyScrollViewer.VerticalScrollBarVisibility=System.Windows.Controls.ScrollBarVisibility.Visible;
		}
		
		public void HandleLanguageChanged(object sender,System.EventArgs e)
		{
			this.tOK.Text=MCU_VI.GUI.Common.GuiHelper.GetString("OK");
		}

        public void ExternalKeysChanged(MCU_VI.Logic.Control.KeyboardKeyChangedEventArgs er)
        {
        }
		
		  public void SetButtonVisible(bool visible)
		 {
		 	// Collapsed also frees the button's layout space, and Release ignores taps while the
		 	// button is not Visible.
		 	if (visible) {this.OK.Visibility=Visibility.Visible;}
		 	else {this.OK.Visibility=Visibility.Collapsed;}
		 }
		 
       public void Press(Point p)
        {
        }

        public void Release(Point p)
        {
            // The visibility check keeps a tap on the spot of a collapsed OK button from raising
            // Done.
            if (MCU_VI.GUI.Common.GuiHelper.IsPointInControl(p, this.OK, false)
                && this.OK.Visibility == System.Windows.Visibility.Visible)
            {
                if (Done != null)
                    Done(this, new EventArgs());
            }
        }  
	        public void Reset()
        {
        }
        
	        public void SetText(string header,string body)
	        {
	        	this.HeaderText.Text = header;
	        	// Scrolling to the top makes the new body show from its start, whatever the scroll
	        	// position of the previous message was.
	        	MyScrollViewer.ScrollToTop();
	        	
	        	// reset inlines
	        	if (this.BodyText.Inlines.Count>0) {this.BodyText.Inlines.Clear();}
	        	// Clearing both the inlines and Text leaves an empty block before the new runs or
	        	// text are added.
	        	this.BodyText.Text="";

	        	// Text between markers alternates fonts. The toggle starts false, so "a xxxBxxx c"
	        	// gives "a " plain, "B" in hpcFont and " c" plain.
	        	bool isHpcfont=false;
	        	System.Windows.Documents.Run r;
	        	
	        	if (body.Contains("xxx"))
	        	{	// mixed display, break down in different runs
	        		int pos=0;
	        		int newPos=body.IndexOf("xxx");
	        		// Each pass takes the text from pos up to the next marker, then moves pos past
	        		// the three marker characters. For "ab xxxQxxx cd" the first run is "ab " (0
	        		// to 3), pos becomes 6 and the next marker is at 7, so the second run is "Q"
	        		// in hpcFont; pos becomes 10 and the loop ends with " cd" left.
	        		while (newPos!=-1)
	        		{
	        			r=new Run(); r.Text=body.Substring(pos,newPos-pos);
	        			if (isHpcfont) {r.FontFamily=MCU_VI.GUI.Common.GuiHelper.hpcFont;}
	        			else if (IsMonoSpace) 
	        			{
				 			r.FontFamily=courierFont; r.FontStretch=FontStretches.Condensed;
	        			}
				 		else 
				 		{
				 			r.FontFamily=arialFont;
				 		}
	  					pos=newPos+3; newPos=body.IndexOf("xxx",pos);
	  					isHpcfont=!isHpcfont;
	        			this.BodyText.Inlines.Add(r);
	        		}
	        		// The text after the last marker always gets the plain font, whatever the
	        		// toggle holds.
	        		r=new Run(); 
				 	if (IsMonoSpace) 
				 	{
				 		r.FontFamily=courierFont; r.FontStretch=FontStretches.Condensed;
				 	}
				 	else 
				 	{
				 		r.FontFamily=arialFont;
				 	}
	  				r.Text=body.Substring(pos);
	        		
	        		this.BodyText.Inlines.Add(r);
	        	}
	        	else
	        	{	// no mixed display
				 	if (IsMonoSpace) 
				 	{
				 		// Without markers the font is set on the whole block rather than on single
				 		// runs.
				 		this.BodyText.FontFamily=courierFont; this.BodyText.FontStretch=FontStretches.Condensed;
				 	}
				 	else 
				 	{
				 		this.BodyText.FontFamily=arialFont;
				 	}      	
        			
	        		this.BodyText.Text=body;
	        	}
	       }
		 

        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public bool DoGUIBack()
        {
            return false;
        }

    }
}
