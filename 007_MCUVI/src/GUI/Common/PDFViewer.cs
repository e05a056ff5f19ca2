using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using MCU_VI.Logic.Service;
using Windows.Data.Pdf;
using Windows.Storage;
using Windows.Storage.Streams;

namespace MCU_VI.GUI.Common
{
    /// <summary>
    /// Shows the manual: the PDF file Manual\&lt;language&gt;.pdf beside the program, its pages
    /// rendered one below the other by Windows.Data.Pdf. Without the file the view stays empty.
    /// </summary>
    public class PDFViewer : UserControl
    {
        private readonly ScrollViewer Scroller = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, PanningMode = PanningMode.VerticalOnly };
        private readonly StackPanel Pages = new StackPanel();
        /// <summary>
        /// A load started later (the language changed) ends the pages of an earlier one.
        /// </summary>
        private int LoadNumber;

        public PDFViewer()
        {
            Scroller.Content = Pages;
            Content = Scroller;
        }

        public async void Load()
        {
            int load = ++LoadNumber;
            Pages.Children.Clear();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Manual", DisplayOptionsManagement.GetInstance.CurrentLanguage + ".pdf");
            if (!File.Exists(path))
            {
                return;
            }
            try
            {
                PdfDocument document = await PdfDocument.LoadFromFileAsync(await StorageFile.GetFileFromPathAsync(path));
                for (uint i = 0; i < document.PageCount && load == LoadNumber; i++)
                {
                    using (PdfPage page = document.GetPage(i))
                    using (InMemoryRandomAccessStream stream = new InMemoryRandomAccessStream())
                    {
                        await page.RenderToStreamAsync(stream);
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.StreamSource = stream.AsStream();
                        image.EndInit();
                        if (load == LoadNumber)
                        {
                            Pages.Children.Add(new Image { Source = image, Margin = new Thickness(0, 0, 0, 10) });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Manual " + path + " could not be shown: " + e.Message);
            }
        }

        public void Reset()
        {
            Scroller.ScrollToTop();
        }

        /// <summary>
        /// The file does not mark its safety chapter, so the view goes to the start of the manual.
        /// </summary>
        public void JumpToSafety()
        {
            Scroller.ScrollToTop();
        }
    }
}
