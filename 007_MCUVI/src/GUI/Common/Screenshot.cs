/*
 * Renders a WPF element into a PNG file and reports each result through the Done event. A single
 * lazily created instance listens for profile state changes and keeps the paths saved during the
 * current workout, clearing them when the profile stops. CaptureScreen chooses a folder: a
 * Screenshots subfolder of the user data folder in Window mode, otherwise the first stick path
 * found. It then draws the element into a bitmap, builds a name from the time and device options,
 * writes the file, records its path and raises Done. A busy flag blocks overlapping captures and
 * is reset on every return path.
 */
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MCU_VI.GUI.Common
{
    public class Screenshot
    {
        private static Screenshot MyInstance = null;
        private static object LockMe = new object();

        public event EventHandler<ScreenshotDoneEventArgs> Done;

        /// <summary>
        /// Full paths of the PNGs written successfully. Entries are added after each save and
        /// removed only when the profile state becomes Stopped.
        /// </summary>
        public List<string> ImagesOfCurrentWorkout = new List<string>();

        private Screenshot()
        {
            // The constructor runs once, through Instance, so this handler is attached once and
            // stays attached for the life of the singleton.
            MCU_VI.Logic.Control.RMControl.GetInstance.CurrentProfileStateChanged += new EventHandler<Logic.Control.ProfileStateChangedEventArgs>(GetInstance_CurrentProfileStateChanged);
        }

        private void GetInstance_CurrentProfileStateChanged(object sender, Logic.Control.ProfileStateChangedEventArgs e)
        {
            if (e.NewState == Logic.Control.ProfileState.Stopped)
            {
                this.ImagesOfCurrentWorkout.Clear();
            }
        }

        public static Screenshot Instance
        {
            get
            {
                // Creating the instance inside the lock means concurrent first callers all receive
                // the same object.
                lock (LockMe)
                {
                    if (MyInstance == null)
                    {
                        MyInstance = new Screenshot();
                    }
                }
                return MyInstance;
            }
        }

        /// <summary>
        /// Set under the lock when a capture starts. A call that finds it true returns at once
        /// without raising Done, so a request made during a capture is dropped, not queued.
        /// </summary>
        private bool DoingIt = false;
        public async void CaptureScreen(UIElement source)
        {
            lock (this)
            {
                if (DoingIt)
                {
                    return;
                }
                else
                {
                    DoingIt = true;
                }
            }

            string fileName = "";

            try
            {
                string mypath = "";

                if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window)
                {
                    string currentDir = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Screenshots");
                    try
                    {
                        if (!Directory.Exists(mypath))
                        {
                            Directory.CreateDirectory(currentDir);
                        }
                        mypath = currentDir;
                    }
                    catch (Exception ex)
                    {
                        if (Done != null)
                        {
                            Done(this, new ScreenshotDoneEventArgs(null, GuiHelper.GetString("NotAbleToCreateFolder") + Environment.NewLine + "(" + currentDir + ")"));
                        }
                        lock (this)
                        {
                            DoingIt = false;
                        }
                        return;
                    }
                }
                else
                {
                    // Only the first entry the dictionary yields is used. When none is found, Done
                    // carries the no-USB message and a null path.
                    Dictionary<string, System.IO.DirectoryInfo> availableDirs = CommonFunctions.GetStickPaths();
                    if (availableDirs.Count == 0)
                    {
                        if (Done != null)
                        {
                            Done(this, new ScreenshotDoneEventArgs(null, GuiHelper.GetString("ScreenshotNoUSB")));
                        }
                        lock (this)
                        {
                            DoingIt = false;
                        }
                        return;
                    }
                    foreach (var item in availableDirs.Values)
                    {
                        mypath = item.FullName;
                        break;
                    }
                }

                // Casting RenderSize to int truncates, so a width of 800.6 becomes 800 pixels. At
                // 96 DPI one layout unit maps to one pixel. A zero size is not a valid bitmap
                // size, and the resulting exception reaches the outer catch.
                double actualHeight = source.RenderSize.Height;
                double actualWidth = source.RenderSize.Width;

                PngBitmapEncoder pngImage = new PngBitmapEncoder();
                RenderTargetBitmap renderTarget = new RenderTargetBitmap((int)actualWidth, (int)actualHeight, 96, 96, PixelFormats.Pbgra32);

                // Painting through a VisualBrush with absolute Viewbox and Viewport draws the
                // element from the origin. Its offset inside its parent therefore does not shift
                // or crop the image.
                VisualBrush sourceBrush = new VisualBrush(source);
                sourceBrush.Viewport = new Rect(0, 0, actualWidth, actualHeight);
                sourceBrush.ViewportUnits = BrushMappingMode.Absolute;
                sourceBrush.Viewbox = new Rect(0, 0, actualWidth, actualHeight);
                sourceBrush.ViewboxUnits = BrushMappingMode.Absolute;
                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    drawingContext.DrawRectangle(sourceBrush, null, new Rect(new Point(0, 0), new Point(actualWidth, actualHeight)));
                }
                renderTarget.Render(drawingVisual);
                pngImage.Frames.Add(BitmapFrame.Create(renderTarget));

                // The name is built from the time stamp to the second, then "_quasano_", the
                // device type text, the model name and the serial number, joined by underscores.
                fileName = DateTime.Now.ToString("yyyyMMdd_HH-mm-ss") + "_quasano_" + ((OptionSelection)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_DeviceType_987, typeof(OptionSelection)))
                    .ValueToString() + "_" + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof(OptionString))).Value + "_"
                    + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value + ".png";
                // Spaces are replaced before the words are stripped, so a model "X hydraulic 2"
                // becomes "X__2". Escaping runs last on the finished name.
                fileName = fileName.Replace(' ', '_');
                fileName = fileName.Replace("hydraulic", "");
                fileName = fileName.Replace("Hydraulik", "");
                fileName = Logic.Service.CommonFunctions.EscapeFileName(fileName, false);

                // FileMode.Create overwrites an existing file. This happens when two captures fall
                // in the same second with the same options.
                using (FileStream stm = new FileStream(Path.Combine(mypath, fileName), FileMode.Create, FileAccess.Write))
                {
                    pngImage.Save(stm);
                }
                this.ImagesOfCurrentWorkout.Add(Path.Combine(mypath, fileName));
                // Window mode reports the full path, while stick mode reports only the file name.
                if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Window)
                {
                    if (Done != null)
                    {
                        Done(this, new ScreenshotDoneEventArgs(Path.Combine(mypath, fileName), ""));
                    }
                }
                else
                {
                    if (Done != null)
                    {
                        Done(this, new ScreenshotDoneEventArgs(fileName, ""));
                    }
                }
                lock (this)
                {
                    DoingIt = false;
                }
                return;
            }
            catch (Exception ex)
            {
                if (Done != null)
                {
                    Done(this, new ScreenshotDoneEventArgs(null, GuiHelper.GetString("ScreenshotError")));
                }
                lock (this)
                {
                    DoingIt = false;
                }
                return;
            }
        }

        /// <summary>
        /// On success Path is set and ErroText is empty. On failure Path is null and ErroText holds
        /// the localized message.
        /// </summary>
        public class ScreenshotDoneEventArgs : EventArgs
        {
            public string Path;
            public string ErroText;

            public ScreenshotDoneEventArgs(string path, string error)
            {
                ErroText = error;
                Path = path;
            }
        }

    }
}
