/*
 * A collapsible category selector drawn as a fixed set of twelve cells. It is filled from one of
 * three sources: MCU5 categories, hydraulic categories, or the categories used by free, owner and,
 * for a manufacturer, manufacturer options. Callers set IsMCU5, IsHydraulic or IsManufacturer,
 * then call Init, which registers the cells, fills them through SetCombobox and collapses the
 * control; Reset refills the cells and selects the "all" entry. Release expands the control,
 * collapses it, or picks the tapped cell, which sets one of three selection properties that update
 * the heading and raise SelectionDone. In hydraulic mode, fault state per category is kept in
 * InFailOptions and painted as Good or Bad cell backgrounds.
 */
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Service.Hydraulic;
using MCU_VI.Logic.Service.MCU5;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MCU_VI.GUI.Screens.OptionSettings
{
    public partial class OwnComboBox : UserControl, IGuiDialog
    {

        #region Attributes

        /// <summary>
        /// Parallel to MyGrids: the text block at index i sits in the grid at index i, in the order
        /// Init adds them. The fill code indexes both by position, so the cell count caps how many
        /// entries can be shown.
        /// </summary>
        private List<TextBlock> MyTextBlocks = new List<TextBlock>();
        private List<Grid> MyGrids = new List<Grid>();
        /// <summary>
        /// Maps a hydraulic category to the numbers of its options currently in fail; an empty list
        /// means the category is shown as Good.
        /// </summary>
        private Dictionary<string, List<uint>> InFailOptions = new Dictionary<string, List<uint>>();
        private bool MyIsMCU5;
        private bool Mydraulic;
        public bool IsManufacturer;
        private Category MySelectedMCU5Category = Category.CategoryAll;
        private string MySelectedHydraulicCategory = HydraulicOption.CatAll;
        /// <summary>
        /// Expanded height, recomputed by SetCombobox. The default 370 equals 70 + 5 * 60, the size
        /// for nine or ten entries.
        /// </summary>
        public int SizeToSet = 370;
        #endregion
        public OwnComboBox()
        {
            InitializeComponent();

        }


        #region Public Properties

        /// <summary>
        /// Each call appends the twelve cells again and adds another language subscription. Nothing
        /// else can index the cells until this has run.
        /// </summary>
        public void Init()
        {
            MyTextBlocks.Add(Tb11);
            MyTextBlocks.Add(Tb12);
            MyTextBlocks.Add(Tb21);
            MyTextBlocks.Add(Tb22);
            MyTextBlocks.Add(Tb31);
            MyTextBlocks.Add(Tb32);
            MyTextBlocks.Add(Tb41);
            MyTextBlocks.Add(Tb42);
            MyTextBlocks.Add(Tb51);
            MyTextBlocks.Add(Tb52);
            MyTextBlocks.Add(Tb61);
            MyTextBlocks.Add(Tb62);
            MyGrids.Add(G11);
            MyGrids.Add(G12);
            MyGrids.Add(G21);
            MyGrids.Add(G22);
            MyGrids.Add(G31);
            MyGrids.Add(G32);
            MyGrids.Add(G41);
            MyGrids.Add(G42);
            MyGrids.Add(G51);
            MyGrids.Add(G52);
            MyGrids.Add(G61);
            MyGrids.Add(G62);
            DisplayOptionsManagement.GetInstance.LanguageChanged += HandleLanguageChanged;
            HandleLanguageChanged(this, new EventArgs());
            Reduce();
        }
        /// <summary>
        /// Gets and sets if the combobox is filled with a MCU5 categories.
        /// </summary>
        public bool IsMCU5
        {
            get { return MyIsMCU5; }
            set { MyIsMCU5 = value; }
        }

        /// <summary>
        /// Setting true subscribes to every hydraulic option's IsInFailChanged and replays its
        /// current state to seed InFailOptions; setting false leaves the subscriptions in place.
        /// </summary>
        public bool IsHydraulic
        {
            get
            {
                return Mydraulic;
            }
            set
            {
                Mydraulic = value;
                if (value)
                {
                    foreach (HydraulicOption Hy in HydraulicManagement.Instance.MyHydraulics.Values)
                    {
                        Hy.IsInFailChanged += new EventHandler(Hy_IsInFailChanged);
                        Hy_IsInFailChanged(Hy, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Fail events may arrive off the UI thread, so they are re-posted to the dispatcher before
        /// touching InFailOptions or the grids.
        /// </summary>
        void Hy_IsInFailChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    this.Hy_IsInFailChanged(sender, e);
                }, System.Windows.Threading.DispatcherPriority.Normal);
                return;
            }
            HydraulicOption Hy = (HydraulicOption)sender;
            if (!InFailOptions.ContainsKey(Hy.Category))
            {
                InFailOptions.Add(Hy.Category, new List<uint>());
            }
            bool update = false;
            // A list entry is changed only on a real transition, so update is true only when
            // something changed. E.g. option 7 of category X entering fail is added, and X's cell
            // turns Bad; once the list for X is empty again, the cell turns Good.
            if (Hy.IsInFail && !InFailOptions[Hy.Category].Contains(Hy.Number))
            {
                InFailOptions[Hy.Category].Add(Hy.Number);
                update = true;
            }
            else
                if (!Hy.IsInFail && InFailOptions[Hy.Category].Contains(Hy.Number))
                {
                    InFailOptions[Hy.Category].Remove(Hy.Number);
                    update = true;
                }
            if (update)
            {
                foreach (TextBlock T in this.MyTextBlocks)
                {
                    // Compares references with the CatAll and CatFaulty fields, which are the very
                    // objects SetCombobox stores as tags, so the "all" and "faulty" cells are
                    // skipped and never colored.
                    if (T.Tag is string && T.Tag != (object)HydraulicOption.CatAll && T.Tag != (object)HydraulicOption.CatFaulty)
                    {
                        if (this.InFailOptions.ContainsKey((string)T.Tag))
                        {
                            if (this.InFailOptions[(string)T.Tag].Count > 0)
                            {
                                ((Grid)T.Parent).Background = (ImageBrush) Resources["Bad"];
                            }
                            else
                            {
                                ((Grid)T.Parent).Background = (ImageBrush)Resources["Good"];
                            }
                        }
                    }
                }
            }
        }

        public void SetMarginText(int marginLeft)
        {
            CurrentCategory.Margin = new Thickness(marginLeft, 0, 0, 0);
        }
        #endregion
        #region Functions

        /// <summary>
        /// Fills cell 0 with the "all" entry and then one cell per category, counting filled cells
        /// in count. Cell 0's visibility is never changed here, and unused cells are collapsed.
        /// </summary>
        private void SetCombobox()
        {
            if (MyIsMCU5)
            {
                int count = 0;
                TextBlock CurrentTextBlock = MyTextBlocks[count];
                CurrentTextBlock.Tag = (object)Category.CategoryAll;
                CurrentTextBlock.Text = GUI.Common.GuiHelper.GetString("CategoryAll");
                count++;
                foreach (Category Cat in OptionsManagementMCU5.GetInstance.MyCategories.Values)
                {
                    CurrentTextBlock = MyTextBlocks[count];
                    MyGrids[count].Visibility = System.Windows.Visibility.Visible;
                    count++;
                    CurrentTextBlock.Tag = Cat;
                    if (Cat.Labels.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage.ToString()))
                    {
                        CurrentTextBlock.Text = Cat.Labels[DisplayOptionsManagement.GetInstance.CurrentLanguage.ToString()];
                    }
                    else
                    {
                        if (Cat.Labels.Count > 0)
                        {
                            CurrentTextBlock.Text = Cat.Labels.Values.First();
                        }
                        else
                        {
                            CurrentTextBlock.Text = "NA";
                        }
                    }
                }
                // Two cells per row, and integer division rounds the rows up: "all" plus 4
                // categories gives count 5, so (5 + 1) / 2 = 3 rows and 70 + 180 = 250.
                SizeToSet = 70 + (count + 1) / 2 * 60;
                for (int i = count; i < MyGrids.Count; i++)
                {
                    MyGrids[i].Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                if (IsHydraulic)
                {
                    int count = 0;
                    TextBlock CurrentTextBlock = MyTextBlocks[count];
                    CurrentTextBlock.Tag = (object)HydraulicOption.CatAll;
                    CurrentTextBlock.Text = GUI.Common.GuiHelper.GetString("CategoryAll");

                    count++;
                    CurrentTextBlock = MyTextBlocks[count];
                    // The hydraulic list always has a fixed second cell for faulty options before
                    // the real categories.
                    CurrentTextBlock.Tag = HydraulicOption.CatFaulty;
                    CurrentTextBlock.Text = GUI.Common.GuiHelper.GetString(@"HCategoryFaulty");

                    count++;
                    foreach (string HydraulicCategory in HydraulicManagement.Instance.MyCategories.Keys)
                    {
                        CurrentTextBlock = MyTextBlocks[count];
                        MyGrids[count].Visibility = System.Windows.Visibility.Visible;
                        count++;
                        CurrentTextBlock.Tag = HydraulicCategory;
                        // Label dictionaries here are keyed by the language value itself, while
                        // the MCU5 labels are keyed by its ToString form. Both fall back to the
                        // first label when the current language is missing.
                        if (HydraulicManagement.Instance.MyCategories[HydraulicCategory].Keys.Contains(DisplayOptionsManagement.GetInstance.CurrentLanguage))
                        {
                            CurrentTextBlock.Text = HydraulicManagement.Instance.MyCategories[HydraulicCategory][DisplayOptionsManagement.GetInstance.CurrentLanguage];
                        }
                        else
                        {
                            if (HydraulicManagement.Instance.MyCategories[HydraulicCategory].Values.Count > 0)
                            {
                                CurrentTextBlock.Text = HydraulicManagement.Instance.MyCategories[HydraulicCategory].Values.First();
                            }
                            else
                            {
                                CurrentTextBlock.Text = "";
                            }
                        }
                    }
                    SizeToSet = 70 + (count + 1) / 2 * 60;
                    for (int i = count; i < MyGrids.Count; i++)
                    {
                        MyGrids[i].Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {


                    int count = 0;
                    // Collects the distinct categories from the option sets, keeping first-seen
                    // order, which becomes the cell order.
                    List<Option.Category> UsedCategories = new List<Option.Category>();
                    foreach (Option Opt in OptionsManagement.GetInstance.OptionsFree.Values)
                    {
                        if (!UsedCategories.Contains(Opt.OptionCategory))
                        {
                            UsedCategories.Add(Opt.OptionCategory);
                        }
                    }
                    foreach (Option Opt in OptionsManagement.GetInstance.OptionsOwner.Values)
                    {
                        if (!UsedCategories.Contains(Opt.OptionCategory))
                        {
                            UsedCategories.Add(Opt.OptionCategory);
                        }
                    }
                    if (IsManufacturer)
                    {
                        foreach (Option Opt in OptionsManagement.GetInstance.OptionsManufacturer.Values)
                        {
                            if (!UsedCategories.Contains(Opt.OptionCategory))
                            {
                                UsedCategories.Add(Opt.OptionCategory);
                            }
                        }
                    }
                    TextBlock CurrentTextBlock = MyTextBlocks[count];
                    CurrentTextBlock.Tag = (object)Option.Category.All;
                    CurrentTextBlock.Text = GUI.Common.GuiHelper.GetString("CategoryAll");
                    count++;
                    foreach (Option.Category Cat in UsedCategories)
                    {
                        // InternOnly is never listed, and pc6 is listed only when
                        // IsParaControl(false) returns true.
                        if (Cat != Option.Category.InternOnly)
                        {
                            if (!OptionsManagement.GetInstance.IsParaControl(false) && Cat == Option.Category.pc6)
                            {
                                continue;
                            }
                            CurrentTextBlock = MyTextBlocks[count];
                            MyGrids[count].Visibility = System.Windows.Visibility.Visible;
                            count++;
                            CurrentTextBlock.Tag = Cat;
                            // The display text is looked up by "Category" plus the enum name; the
                            // SelectedCategory heading uses the same key.
                            CurrentTextBlock.Text = GUI.Common.GuiHelper.GetString("Category" + Cat);
                        }
                    }
                    SizeToSet = 70 + (count + 1) / 2 * 60;
                    for (int i = count; i < MyGrids.Count; i++)
                    {
                        MyGrids[i].Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }
        /// <summary>
        /// 70 is the collapsed height, matching the value Release sets when a cell is picked.
        /// </summary>
        public void Reduce()
        {
            this.Height = 70;
            IsExpanded = false;
        }
        #endregion
        #region IGuiDialog

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        /// <summary>
        /// Refills the cell texts only; the heading in CurrentCategory keeps its text until a
        /// selection is set again.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {
            SetCombobox();
        }

        public void Press(Point p)
        {
        }

        #endregion
        public event EventHandler SelectionDone;
        /// <summary>
        /// Set by Release and cleared by Reduce or by picking a cell; it decides how the next
        /// Release is handled.
        /// </summary>
        public bool IsExpanded;
        private Option.Category MySelectedCategory;
        /// <summary>
        /// Shows the label for the current language, else the first label, else "NA", and raises
        /// SelectionDone even when the value is unchanged.
        /// </summary>
        internal Category SelectedMCU5Category
        {
            get { return MySelectedMCU5Category; }
            set
            {
                MySelectedMCU5Category = value;
                if (value.Labels.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage.ToString()))
                {
                    CurrentCategory.Text = value.Labels[DisplayOptionsManagement.GetInstance.CurrentLanguage.ToString()];
                }
                else
                {
                    if (value.Labels.Count > 0)
                    {
                        CurrentCategory.Text = value.Labels.Values.First();
                    }
                    else
                    {
                        CurrentCategory.Text = "NA";
                    }
                }
                if (SelectionDone != null)
                {
                    SelectionDone(this, new EventArgs());
                }
            }
        }
        internal Option.Category SelectedCategory
        {
            get { return MySelectedCategory; }
            set
            {
                MySelectedCategory = value;
                CurrentCategory.Text = GUI.Common.GuiHelper.GetString("Category" + value);
                if (SelectionDone != null)
                {
                    SelectionDone(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// The heading text comes from the "HCategory" plus category key, unlike the cells, which
        /// use the category's own labels.
        /// </summary>
        internal string SelectecHydraulicCategory
        {
            get
            {
                return MySelectedHydraulicCategory;
            }
            set
            {
                MySelectedHydraulicCategory = value;
                CurrentCategory.Text = GUI.Common.GuiHelper.GetString("HCategory" + value);
                if (SelectionDone != null)
                {
                    SelectionDone(this, new EventArgs());
                }
            }
        }
        /// <summary>
        /// A tap on a collapsed control expands it to SizeToSet. When expanded, a tap on the
        /// heading collapses it, and a tap on a visible cell collapses it and sets the selection
        /// for the active mode. Taps elsewhere leave it open.
        /// </summary>
        public void Release(Point p)
        {
            if (!IsExpanded)
            {
                IsExpanded = true;
                this.Height = SizeToSet;
            }
            else
            {
                if (GUI.Common.GuiHelper.IsPointInControl(p, CurrentCategoryGrid))
                {
                    Reduce();
                }
                else
                {
                    for (int i = 0; i < MyTextBlocks.Count; i++)
                    {
                        // The IsVisible check keeps collapsed cells from being picked, since their
                        // bounds may still test as hit.
                        if (GUI.Common.GuiHelper.IsPointInControl(p, MyGrids[i]) && MyGrids[i].IsVisible)
                        {
                            IsExpanded = false;
                            this.Height = 70;                            
                            if (IsMCU5)
                            {
                                SelectedMCU5Category = (Category)MyTextBlocks[i].Tag;
                            }
                            else
                            {
                                if (IsHydraulic)
                                {
                                    SelectecHydraulicCategory = (string)MyTextBlocks[i].Tag;
                                }
                                else
                                {
                                    SelectedCategory = (Option.Category)MyTextBlocks[i].Tag;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refills the cells and selects the "all" entry of the active mode, which raises
        /// SelectionDone.
        /// </summary>
        public void Reset()
        {
            SetCombobox();
            if (!IsMCU5)
            {
                if (IsHydraulic)
                {
                    SelectecHydraulicCategory = HydraulicOption.CatAll;
                }
                else
                {
                    SelectedCategory = Option.Category.All;
                }
            }
            if (IsMCU5)
            {
                SelectedMCU5Category = Category.CategoryAll;
            }
        }

        public void KeyboardInput(Key key, bool isDown = true)
        {}

        public bool DoGUIBack()
        {
            return false;
        }
    }
}
