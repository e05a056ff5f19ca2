/*
 * Builds PDF reports with Syncfusion and writes the workout XML file. PrintErrors, PrintOptions
 * and PrintOptionsMCU5 each build a complete document in memory and hand it to Save, which writes
 * it to a local path or to the selected USB stick and returns the written path or an empty string.
 * The run report uses a two-stage path with shared state. CreateRunPDF stores the workout XML in
 * ResultXML. The profile-stop handler writes that text to disk, and PrintRun turns it into a PDF
 * through CreateRunPDFFromXML, keeps the result in PDFStream and saves it. The PDFCreated flag is
 * false while a run report is being built, which blocks PrintRun and GetPDFBytes, and
 * SetPrintProgress reports progress through the PrintProgress event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Tables;
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.Logic;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Recording;
using static MCU_VI.Logic.Recording.Workout_xml;
using MCU_VI.Logic.Service.MCU5;
using System.Threading.Tasks;
using MCU_VI.Logic.Control.Bicycle;

namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// Holds the run-report state (ResultXML, PDFStream, the PDFCreated flag and the progress
    /// value) for a single shared instance. The errors report and both option reports build their
    /// own documents and share no state with it.
    /// </summary>
    public class Print
    {
        /// <summary>
        /// Created on the first read of Instance. Creating it also runs the private constructor,
        /// which subscribes to profile state changes. Nothing else assigns this field.
        /// </summary>
        private static Print MyInstance;

        /// <summary>
        /// Creates the object lazily with a plain null check and no locking, so the profile-stop
        /// subscription starts only once some code has touched Instance.
        /// </summary>
        public static Print Instance
        {
            get
            {
                if (MyInstance == null)
                {
                    MyInstance = new Print();
                }

                return MyInstance;
            }
        }

        internal event EventHandler<VisualTreeEventArgs> ChangeVisualTree;

        /// <summary>
        /// Last percentage passed to SetPrintProgress. Listeners never read it directly. It only
        /// lets SetPrintProgress tell a changed value from a repeated one.
        /// </summary>
        internal byte MyPrintProgess = 0;
        /// <summary>
        /// Raises PrintProgress only when the value differs from the one stored. For example, calls
        /// with 50, 50 and 100 raise the event twice, for 50 and then for 100.
        /// </summary>
        internal void SetPrintProgress(byte percent)
        {
            if (MyPrintProgess != percent)
            {
                MyPrintProgess = percent;
                PrintProgress?.Invoke(this, new PrintEventArgs(percent));
            }
        }

        /// <summary>
        /// Black border pen, 0.1 pt wide, that AddCell uses for the borders of the run-report
        /// header grid and the per-step summary grids.
        /// </summary>
        PdfPen MyPen = new PdfPen(PdfBrushes.Black, .1f);

        /// <summary>
        /// Holds the run report most recently built by PrintRun. PrintRun replaces the stream
        /// object after a successful build, and GetPDFBytes reads it.
        /// </summary>
        System.IO.MemoryStream PDFStream = new System.IO.MemoryStream();

        /// <summary>
        /// Starts as true, meaning no run-report build is in progress. CreateRunPDFFromXML sets it
        /// to false while it builds and back to true on each exit after the XML has loaded. While
        /// it is false, PrintRun returns false at once and GetPDFBytes returns an empty array.
        /// </summary>
        bool MyPDFCreated = true;

        /// <summary>
        /// Private, so only Instance can call it, which keeps the profile-state subscription to one
        /// per instance.
        /// </summary>
        private Print()
        {
            MCU_VI.Logic.Control.BasicControl.GetInstance.CurrentProfileStateChanged += GetInstance_CurrentProfileStateChanged;
        }

        /// <summary>
        /// Reacts only to a change into the Stopped state from some other state, so repeated
        /// Stopped notifications do not write the XML file again.
        /// </summary>
        private void GetInstance_CurrentProfileStateChanged(object sender, MCU_VI.Logic.Control.ProfileStateChangedEventArgs e)
        {
            if (e.NewState == MCU_VI.Logic.Control.ProfileState.Stopped && e.OldState != MCU_VI.Logic.Control.ProfileState.Stopped)
            {
                // With the remote MSR interface active, the handler returns early and no workout
                // XML file is written for this stop.
                if (Control.MSRInterface.GetInstance is Logic.Control.MSR.Remote.MSRRemote)
                {
                    // Ausgeschaltet, um Beobachten des BE zu ermöglichen.
                    return;
                }

                // The file is written on a thread-pool task that the handler neither awaits nor
                // observes. It writes whatever ResultXML holds when the task runs, so CreateRunPDF
                // must have filled ResultXML before the profile reaches Stopped for this run's
                // data to be saved.
                Task.Run(async () =>
                {
                    // Workout XML
                    WorkoutRecording.GetInstance.CheckWorkoutCount();

                    // The file name joins the current time (yyyyMMdd_HH-mm), the device kind
                    // (treadmill, then bicycle, otherwise ladder), the model name, the serial
                    // number and the start-mode text. In the mode text, line breaks become spaces
                    // and spaces and slashes become underscores, so "Manual Mode 1/2" becomes
                    // "Manual_Mode_1_2". Two stops in the same minute with the same mode produce
                    // the same name, and WriteAllText overwrites the earlier file.
                    System.IO.File.WriteAllText(System.IO.Path.Combine(
                        WorkoutRecording.GetInstance.MyDirectoryInfoWorkout.FullName,
                        DateTime.Now.ToString("yyyyMMdd_HH-mm")
                        + "_quasano_"
                        + (OptionsManagement.IsTreadmill ? "treadmill_" : (OptionsManagement.IsBicycleErgometer ? "bicycle_" : "ladder_")) + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof(OptionString))).Value
                        + "_" + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value
                        + "_" + MCU_VI.Logic.Control.BasicControl.GetInstance.StartModeString.Replace(Environment.NewLine, " ").Replace(" ", "_").Replace("/","_")
                        + ".xml"),
                        ResultXML,
                        System.Text.Encoding.UTF8);
                });
            }
        }

        /// <summary>
        /// Writes the whole contents of a MemoryStream to disk and returns the full path written,
        /// or an empty string when nothing was written. Callers test for the empty string to detect
        /// failure. The stream must be a MemoryStream: for any other type the cast yields null and
        /// the write throws. The method contains no await, so it runs synchronously and returns a
        /// completed task.
        /// </summary>
        internal static async Task<string> Save(System.IO.Stream stream, String filename, bool usbPath)
        {
            stream.Position = 0;
            String outFilename = "";
            // Local target. The name is used exactly as given, so a relative name resolves against
            // the process's current directory. Exceptions from this branch are not caught and
            // reach the caller.
            if (!usbPath)
            {
                // File.Create replaces any existing file with that name. The length is then set to
                // zero before the full byte array is written.
                var file = System.IO.File.Create(filename);
                {
                    file.SetLength(0);
                    // The length is cast to Int32, so the write covers the whole buffer as long as
                    // it is under 2 GB.
                    file.Write((stream as System.IO.MemoryStream).ToArray(), 0, (Int32)stream.Length);
                    file.Flush();
                    file.Dispose();
                }
                file.Dispose();
                outFilename += filename;
            }
            else
            {
                // USB target. The file goes into the root of the stick that CommonFunctions
                // currently has selected.
                System.IO.DirectoryInfo usbStick = CommonFunctions.SelectedUSBStick;
                // When no stick is selected, nothing is written and the method returns an empty
                // string.
                if (usbStick != null)
                {
                    // Any exception while creating or writing on the stick is swallowed, so
                    // outFilename stays empty and the caller sees a failure rather than an
                    // exception.
                    try
                    {
                        var file = System.IO.File.Create(System.IO.Path.Combine(usbStick.FullName, filename));
                        {
                            file.SetLength(0);
                            file.Write((stream as System.IO.MemoryStream).ToArray(), 0, (Int32)stream.Length);
                            file.Flush();
                            file.Dispose();
                        }
                        file.Dispose();
                        outFilename += System.IO.Path.Combine(usbStick.FullName, filename);
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            return outFilename;
        }



        /// <summary>
        /// Builds the service report on one or more pages: a footer on every page, the logo and
        /// heading, the serial line and creation time, then the current errors, the service notes
        /// and the visible options, each as an alternating-colour table. It returns the path from
        /// Save, or an empty string when the USB write failed. Tables paginate, so page and startY
        /// are moved on after each table is drawn.
        /// </summary>
        public async Task<string> PrintErrors(string fileName,
                                              bool usbPath,
                                              string serial)
        {
            // Layout result of the last table drawn. Later sections use it to decide where the
            // next table starts and on which page.
            PdfLayoutResult lastResult = null;

            PdfPen pen = new PdfPen(PdfBrushes.Black, .1f);
            PdfFont smallFont = new PdfStandardFont(PdfFontFamily.TimesRoman, 8);
            PdfFont boldFont = new PdfStandardFont(PdfFontFamily.TimesRoman, 8, PdfFontStyle.Bold);
            PdfFont headFont = new PdfStandardFont(PdfFontFamily.TimesRoman, 16);
            // Monospaced font used for both columns of the error rows. The service-notes and
            // options rows keep the grid's default font.
            PdfFont errorFont = new PdfStandardFont(PdfFontFamily.Courier, 8);

            PdfBrush darkGrayBrush = new PdfSolidBrush(new PdfColor(79, 79, 79));
            PdfBrush lightGrayBrush = new PdfSolidBrush(new PdfColor(143, 143, 143));
            PdfBrush whiteBrush = PdfBrushes.White;

            // The document starts with one page. Further pages are added only when a table
            // paginates past the bottom of a page.
            PdfDocument doc = new PdfDocument();
            PdfPage page = doc.Pages.Add();

            Logger.Instance.Log(Logger.LogLevel.LongTerm, "Print errors");

            // Add page number field to the header with custom font and number style.
            PdfPageTemplateElement footer = new PdfPageTemplateElement(
                new RectangleF(
                    new PointF(0, doc.PageSettings.Height - 30),
                    new SizeF(doc.PageSettings.Width, 30)));


            // The page-number and page-count fields are filled in by Syncfusion for each page when
            // the document is rendered, so the same footer shows "Page n of m" on every page.
            PdfPageNumberField number = new PdfPageNumberField(smallFont, darkGrayBrush);
            PdfPageCountField count = new PdfPageCountField(smallFont, darkGrayBrush);

            PdfCompositeField compositeField = new PdfCompositeField(smallFont, darkGrayBrush, GuiHelper.GetStringLocaleIfNotChinese("Page") + " {0} " + GuiHelper.GetStringLocaleIfNotChinese("of") + " {1}", number, count);
            compositeField.Bounds = footer.Bounds;
            // The footer is split into four columns of width W/4. This field is drawn from 3W/4.
            // For a footer 600 pt wide, the page text starts at x = 450.
            compositeField.Draw(footer.Graphics, new PointF(footer.Width - footer.Width / 4, 15));

            // Width of each footer column. The three strings below fill the first, second and
            // third quarters, at x = 0, W/4 and W/2.
            float width = footer.Width / 4;
            PdfStringFormat centerFormat = new PdfStringFormat(PdfTextAlignment.Center);

            footer.Graphics.DrawString(
                "© " + DateTime.Now.Year.ToString() + " Sample Fitness Devices Ltd",
                smallFont,
                darkGrayBrush,
                new RectangleF(0, 15, width, footer.Height - 15),
                centerFormat);

            // x = W − 3·(W/4) equals W/4, the second quarter of the footer.
            footer.Graphics.DrawString(
                "service@device-maker.example",
                smallFont,
                darkGrayBrush,
                new RectangleF(footer.Width - 3 * (footer.Width / 4), 15, width, footer.Height - 15),
                centerFormat);

            // Day and month are padded to two digits with the "00" format, so day 5 prints as
            // "05". The year is printed in full.
            footer.Graphics.DrawString(
                GuiHelper.GetStringLocaleIfNotChinese("created")
                + " " + DateTime.Now.Day.ToString("00") + "." + DateTime.Now.Month.ToString("00") + "." + DateTime.Now.Year.ToString(),
                smallFont,
                darkGrayBrush,
                new RectangleF(footer.Width - 2 * (footer.Width / 4), 15, width, footer.Height - 15),
                centerFormat);

            // Assigning the footer as the bottom template makes it appear on every page, including
            // pages added later by table pagination.
            doc.Template.Bottom = footer;

            // logo
            float logoWidth = 100;
            PdfBitmap logo = null;
            // The logo is read from a WPF pack resource, so this needs a running WPF application
            // whose assembly contains that resource.
            logo = new PdfBitmap(System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(new Uri(@"pack://application:,,,/MCU_VI;Component/Files/quasano_logo.jpg")).Stream));
            // Centred by starting 50 pt left of the page's midpoint, less the left margin, because
            // page graphics are measured from inside the margin. The height keeps the image's
            // aspect ratio: a 400×200 image is drawn 100 wide and 50 high.
            page.Graphics.DrawImage(logo, page.Size.Width / 2 - logoWidth / 2 - doc.PageSettings.Margins.Left, 5, logoWidth, logoWidth / logo.Width * logo.Height);

            // Content starts 10 pt below the top edge of the scaled logo, plus its height. For a
            // 50 pt high logo, startY is 60.
            float startY = 10f + logoWidth / logo.Width * logo.Height;

            // headline
            page.Graphics.DrawString(
                GuiHelper.GetStringLocaleIfNotChinese("Errors"),
                headFont,
                PdfBrushes.Black,
                new RectangleF(
                    0,
                    startY,
                    page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right,
                    25),
                centerFormat);

            // Each text line advances startY by a fixed step. The 25 pt headline box is followed
            // by 15 pt lines.
            startY += 25f;

            // serial number and tread mill type
            page.Graphics.DrawString(
                GuiHelper.GetStringLocaleIfNotChinese("TreadmillSerialNumberAndModelName")
                + ": " + serial,
                smallFont,
                PdfBrushes.Black,
                new PointF(0, startY));

            startY += 15;

            // creation date
            page.Graphics.DrawString(
                GuiHelper.GetStringLocaleIfNotChinese("CreationDate")
                + ": " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"),
                smallFont,
                PdfBrushes.Black,
                new PointF(0, startY));

            startY += 15;


            // errors

            page.Graphics.DrawString(GuiHelper.GetStringLocaleIfNotChinese("Errors"),
                    boldFont,
                    PdfBrushes.Black,
                    new RectangleF(0, startY, page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right, 25),
                    centerFormat);

            startY += 15;

            // Two columns. The number column is fixed at 130 pt, and the description column gets
            // the remaining width.
            PdfGrid errorGrid = new PdfGrid();
            errorGrid.Columns.Add(2);
            errorGrid.Columns[0].Width = 130;


            // When true, the next row is white with black text. When false, it is light grey with
            // white text. The flag is flipped after every row, so rows alternate.
            bool grayLine = true;
            // Holds the CurrentErrors lock while counting and enumerating, so the count used for
            // the header and the rows drawn come from the same list. This only helps if code that
            // changes the list takes the same lock.
            lock (ErrorManagement.GetInstance.CurrentErrors)
            {
                // A header row is added only when there is at least one error. With no errors,
                // only a "NoErrors" line is printed and no table is drawn.
                if (ErrorManagement.GetInstance.CurrentErrors.Count > 0)
                {

                    errorGrid.Headers.Add(1);
                    PdfGridRow headerRow = errorGrid.Headers[0];
                    headerRow.Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(79, 79, 79));
                    headerRow.Style.TextBrush = new PdfSolidBrush(new PdfColor(255, 255, 255));
                    headerRow.Cells[0].Value = GuiHelper.GetStringLocaleIfNotChinese("Number");
                    headerRow.Cells[0].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    headerRow.Cells[0].Style.Borders.All = pen;
                    headerRow.Cells[1].Value = GuiHelper.GetStringLocaleIfNotChinese("ErrorDescriptionAndTrouble");
                    headerRow.Cells[1].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    headerRow.Cells[1].Style.Borders.All = pen;
                    grayLine = true;
                }
                // With no errors, the message takes one 15 pt line and the loop below adds no
                // rows.
                if (ErrorManagement.GetInstance.CurrentErrors.Count == 0)
                {
                    page.Graphics.DrawString(
                        GuiHelper.GetStringLocaleIfNotChinese("NoErrors"),
                    smallFont,
                        PdfBrushes.Black,
                        new RectangleF(0, startY, page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right, 25),
                        centerFormat);
                    startY += 15;
                }


                foreach (ErrorManagement.RunningMachineError error in ErrorManagement.GetInstance.CurrentErrors)
                {
                    PdfGridRow row1 = errorGrid.Rows.Add();
                    row1.Style.BackgroundBrush = (grayLine ? whiteBrush : lightGrayBrush);
                    row1.Style.TextBrush = (grayLine ? PdfBrushes.Black : PdfBrushes.White);
                    // The first column shows the enum member's name, printed in the monospaced
                    // error font.
                    row1.Cells[0].Value = error.ToString();
                    row1.Cells[0].Style.Font = errorFont;
                    row1.Cells[0].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    row1.Cells[0].Style.Borders.All = pen;

                    // E151 gets its localized text, then the current FI error code in parentheses.
                    // For codes 5, 9, 16, 17, 19, 20, 21, 22, 23 and 32, a further localized line
                    // with key "E151Info_<code>" is appended, so code 9 uses "E151Info_9". Any
                    // other non-zero code adds only a line break, and code 0 adds nothing after
                    // the parentheses.
                    if (error == ErrorManagement.RunningMachineError.E151_FU_Error)
                    {
                        // Localization keys use the first four characters of the enum name, so
                        // "E151_FU_Error" gives the key "E151". Each error name must be at least
                        // four characters long, or Substring throws.
                        row1.Cells[1].Value = GuiHelper.GetStringLocaleIfNotChinese(error.ToString().Substring(0, 4)) + " (" + MSRInterface.GetInstance.CurrentFiErrors.ToString() + ")";
                        if (MSRInterface.GetInstance.CurrentFiErrors != 0)
                        {
                            row1.Cells[1].Value += Environment.NewLine;
                            string ErrorString = "E151Info";
                            if (MSRInterface.GetInstance.CurrentFiErrors == 5)
                            {
                                row1.Cells[1].Value += GuiHelper.GetStringLocaleIfNotChinese(ErrorString + "_5") + Environment.NewLine;
                            }
                            else if (MSRInterface.GetInstance.CurrentFiErrors == 9)
                            {
                                row1.Cells[1].Value += GuiHelper.GetStringLocaleIfNotChinese(ErrorString + "_9") + Environment.NewLine;
                            }
                            else if (MSRInterface.GetInstance.CurrentFiErrors == 16)
                            {
                                row1.Cells[1].Value += GuiHelper.GetStringLocaleIfNotChinese(ErrorString + "_16") + Environment.NewLine;
                            }
                            else if (MSRInterface.GetInstance.CurrentFiErrors == 17)
                            {
                                row1.Cells[1].Value += GuiHelper.GetStringLocaleIfNotChinese(ErrorString + "_17") + Environment.NewLine;
                            }
                            else if (MSRInterface.GetInstance.CurrentFiErrors == 19)
                            {
                                row1.Cells[1].Value += GuiHelper.GetStringLocaleIfNotChinese(ErrorString + "_19") + Environment.NewLine;
                            }
                            else if (MSRInterface.GetInstance.CurrentFiErrors == 20)
                            {
                                row1.Cells[1].Value += GuiHelper.GetStringLocaleIfNotChinese(ErrorString + "_20") + Environment.NewLine;
                            }
                            else if (MSRInterface.GetInstance.CurrentFiErrors == 21)
                            {
                                row1.Cells[1].Value += GuiHelper.GetStringLocaleIfNotChinese(ErrorString + "_21") + Environment.NewLine;
                            }
                            else if (MSRInterface.GetInstance.CurrentFiErrors == 22)
                            {
                                row1.Cells[1].Value += GuiHelper.GetStringLocaleIfNotChinese(ErrorString + "_22") + Environment.NewLine;
                            }
                            else if (MSRInterface.GetInstance.CurrentFiErrors == 23)
                            {
                                row1.Cells[1].Value += GuiHelper.GetStringLocaleIfNotChinese(ErrorString + "_23") + Environment.NewLine;
                            }
                            else if (MSRInterface.GetInstance.CurrentFiErrors == 32)
                            {
                                row1.Cells[1].Value += GuiHelper.GetStringLocaleIfNotChinese(ErrorString + "_32") + Environment.NewLine;
                            }
                        }
                    }
                    else if (error == ErrorManagement.RunningMachineError.E160_PC6_NoConnection_Error)
                    {
                        // E160 text depends on which MSR interface is active: an MCU5 interface
                        // uses one key, and anything else uses the MCU6 key.
                        if (MSRInterface.GetInstance is MSRMCU5)
                        {
                            row1.Cells[1].Value = GuiHelper.GetStringLocaleIfNotChinese("E160MCU5Info");
                        }
                        else
                        {
                            row1.Cells[1].Value = GuiHelper.GetStringLocaleIfNotChinese("E160MCU6Info");
                        }
                    }
                    else
                    {
                        // Every other error uses its four-character code plus "Info" as the key,
                        // so a member named "Ennn_..." looks up "EnnnInfo".
                        row1.Cells[1].Value = GuiHelper.GetStringLocaleIfNotChinese(error.ToString().Substring(0, 4) + "Info");
                    }
                    row1.Cells[1].Style.Font = errorFont;
                    row1.Cells[1].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    row1.Cells[1].Style.Borders.All = pen;

                    grayLine = !grayLine;
                }

                if (ErrorManagement.GetInstance.CurrentErrors.Count > 0)
                {
                    // FitPage with Paginate lets a table that runs past the bottom margin continue
                    // on new pages. The layout result then reports the page and bounds where the
                    // table ended.
                    PdfLightTableLayoutFormat format2 = new PdfLightTableLayoutFormat();
                    format2.Break = PdfLayoutBreakType.FitPage;
                    format2.Layout = PdfLayoutType.Paginate;

                    // No table has been drawn before this point, so lastResult is null and the
                    // table starts 5 pt below startY, just under the section heading.
                    lastResult = errorGrid.Draw(page, new PointF(0, lastResult != null ? lastResult.Bounds.Bottom + 40 : 5 + startY), format2);
                    // Continues on the page where the table ended, so the next section is not
                    // drawn on the first page when the table spilled over.
                    page = lastResult.Page;

                    // The next heading goes 10 pt below the table's bottom on that last page.
                    startY = lastResult.Bounds.Bottom + 10;
                }
            }

            // service notes
            page.Graphics.DrawString(
                        GuiHelper.GetStringLocaleIfNotChinese("ServiceNotes"),
                        boldFont,
                        PdfBrushes.Black,
                        new RectangleF(0, startY, page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right, 25),
                        centerFormat);
            // Advances past the service-notes heading.
            startY += 15;

            // New two-column table for service notes, with no fixed column widths, unlike the
            // error table.
            errorGrid = new PdfGrid();
            errorGrid.Columns.Add(2);

            // Takes the same lock object as the error section while reading CurrentServiceNotes.
            lock (ErrorManagement.GetInstance.CurrentErrors)
            {
                if (ErrorManagement.GetInstance.CurrentServiceNotes.Count > 0)
                {

                    errorGrid.Headers.Add(1);
                    PdfGridRow headerRow = errorGrid.Headers[0];
                    headerRow.Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(79, 79, 79));
                    headerRow.Style.TextBrush = new PdfSolidBrush(new PdfColor(255, 255, 255));
                    headerRow.Cells[0].Value = GuiHelper.GetStringLocaleIfNotChinese("Number");
                    headerRow.Cells[0].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    headerRow.Cells[0].Style.Borders.All = pen;
                    headerRow.Cells[1].Value = GuiHelper.GetStringLocaleIfNotChinese("Description");
                    headerRow.Cells[1].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    headerRow.Cells[1].Style.Borders.All = pen;
                    // grayLine is reset only when a header is added. With no service notes, it
                    // keeps whatever value the error section left.
                    grayLine = true;
                }
                if (ErrorManagement.GetInstance.CurrentServiceNotes.Count == 0)
                {
                    page.Graphics.DrawString(
                        GuiHelper.GetStringLocaleIfNotChinese("NoServiceNotes"),
                    smallFont,
                        PdfBrushes.Black,
                        new RectangleF(0, startY, page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right, 25),
                        centerFormat);
                    startY += 15;
                }


                foreach (ErrorManagement.RunningMachineError error in ErrorManagement.GetInstance.CurrentServiceNotes)
                {
                    PdfGridRow row1 = errorGrid.Rows.Add();
                    row1.Style.BackgroundBrush = (grayLine ? whiteBrush : lightGrayBrush);
                    row1.Style.TextBrush = (grayLine ? PdfBrushes.Black : PdfBrushes.White);
                    row1.Cells[0].Value = error.ToString();
                    row1.Cells[0].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    row1.Cells[0].Style.Borders.All = pen;
                    // Service-note descriptions use the bare four-character code as the key,
                    // without the "Info" suffix used for errors.
                    row1.Cells[1].Value = GuiHelper.GetStringLocaleIfNotChinese(error.ToString().Substring(0, 4));
                    row1.Cells[1].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    row1.Cells[1].Style.Borders.All = pen;

                    grayLine = !grayLine;
                }

                if (ErrorManagement.GetInstance.CurrentServiceNotes.Count > 0)
                {
                    PdfLightTableLayoutFormat format2 = new PdfLightTableLayoutFormat();
                    format2.Break = PdfLayoutBreakType.FitPage;
                    format2.Layout = PdfLayoutType.Paginate;

                    // If the error table was drawn, this table starts 40 pt below its bottom. That
                    // is 15 pt under the heading, which was drawn at bottom+10 with a 15 pt step.
                    // Otherwise it starts 5 pt below startY, like the error table.
                    lastResult = errorGrid.Draw(page, new PointF(0, lastResult != null ? lastResult.Bounds.Bottom + 40 : 5 + startY), format2);
                    page = lastResult.Page;

                    startY = lastResult.Bounds.Bottom + 10;
                }
            }

            // options
            page.Graphics.DrawString(
                        GuiHelper.GetStringLocaleIfNotChinese("Options"),
                        boldFont,
                        PdfBrushes.Black,
                        new RectangleF(0, startY, page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right, 25),
                        centerFormat);
            startY += 15;

            // The options table always gets a header row, even when every option is skipped as
            // internal-only.
            errorGrid = new PdfGrid();
            errorGrid.Columns.Add(3);

            errorGrid.Headers.Add(1);
            PdfGridRow headerRowOptions = errorGrid.Headers[0];
            headerRowOptions.Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(79, 79, 79));
            headerRowOptions.Style.TextBrush = new PdfSolidBrush(new PdfColor(255, 255, 255));
            headerRowOptions.Cells[0].Value = GuiHelper.GetStringLocaleIfNotChinese("Number");
            headerRowOptions.Cells[0].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
            headerRowOptions.Cells[0].Style.Borders.All = pen;
            headerRowOptions.Cells[1].Value = GuiHelper.GetStringLocaleIfNotChinese("Name");
            headerRowOptions.Cells[1].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
            headerRowOptions.Cells[1].Style.Borders.All = pen;
            headerRowOptions.Cells[2].Value = GuiHelper.GetStringLocaleIfNotChinese("Setting");
            headerRowOptions.Cells[2].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
            headerRowOptions.Cells[2].Style.Borders.All = pen;
            grayLine = true;

            // Free, owner and manufacturer options are merged into one list and sorted by
            // ascending option number. List.Sort is not stable, so options with equal numbers can
            // appear in any order.
            List<Option> options = new List<Option>();
            options.AddRange(OptionsManagement.GetInstance.OptionsFree.Values);
            options.AddRange(OptionsManagement.GetInstance.OptionsOwner.Values);
            options.AddRange(OptionsManagement.GetInstance.OptionsManufacturer.Values);
            options.Sort(Comparer<Option>.Create((x, y) => x.OptionNumber > y.OptionNumber ? 1 : x.OptionNumber < y.OptionNumber ? -1 : 0));

            foreach (Option option in options)
            {
                // Internal-only options are never printed.
                if (option.OptionCategory == Option.Category.InternOnly)
                {
                    continue;
                }
                PdfGridRow row1 = errorGrid.Rows.Add();
                row1.Style.BackgroundBrush = (grayLine ? whiteBrush : lightGrayBrush);
                row1.Style.TextBrush = (grayLine ? PdfBrushes.Black : PdfBrushes.White);
                // The option number is zero-padded to three digits, so option 7 prints as "007".
                row1.Cells[0].Value = ((int)option.OptionNumber).ToString("000");
                row1.Cells[0].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                row1.Cells[0].Style.Borders.All = pen;
                // The name is looked up only for the current display language. If that language is
                // missing from OptionName, the indexer throws and the whole report ends with that
                // exception.
                row1.Cells[1].Value = option.OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage];
                row1.Cells[1].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                row1.Cells[1].Style.Borders.All = pen;
                row1.Cells[2].Value = option.ValueToString();
                row1.Cells[2].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                row1.Cells[2].Style.Borders.All = pen;

                grayLine = !grayLine;
            }

            PdfLightTableLayoutFormat format = new PdfLightTableLayoutFormat();
            format.Break = PdfLayoutBreakType.FitPage;
            format.Layout = PdfLayoutType.Paginate;

            // With a previous table on record, this table starts 5 pt below startY, which already
            // sits under the "Options" heading. With no earlier table, it starts 30 pt below
            // startY.
            lastResult = errorGrid.Draw(page, new PointF(0, lastResult != null ? 5 + startY : 30 + startY), format);
            // Keeps the last page of the options table, although nothing else is drawn after it.
            page = lastResult.Page;


            // The finished document is saved into memory first, then closed to release its
            // resources. The MemoryStream stays usable for Save.
            MemoryStream stream = new MemoryStream();
            doc.Save(stream);
            doc.Close(true);

            // The result is the written path, or an empty string when the USB write failed.
            String fn = await Save(stream, fileName, usbPath);

            return fn;
        }


        /// <summary>
        /// Builds the MCU5 options list: one alternating-colour table per category, with a header
        /// template (logo, title, serial, two software versions, date and time) repeated on every
        /// page. It returns false only when Save writes nothing. Any exception is logged with its
        /// stack trace and thrown again to the caller.
        /// </summary>
        internal static async Task<bool> PrintOptionsMCU5(string serial,
                                              string fileName,
                                              bool usbPath)
        {
            try
            {
                PdfLayoutResult lastResult = null;

                PdfPen pen = new PdfPen(PdfBrushes.Black, .1f);
                PdfFont smallFont;
                PdfFont headFont;
                // With Chinese selected, both fonts switch to a CJK standard font so the localized
                // text can be rendered. All other languages use Times Roman.
                if (DisplayOptionsManagement.GetInstance.CurrentLanguage == DisplayOptionsManagement.Language.cn)
                {
                    smallFont = new PdfCjkStandardFont(PdfCjkFontFamily.HanyangSystemsShinMyeongJoMedium, 8);
                    headFont = new PdfCjkStandardFont(PdfCjkFontFamily.HanyangSystemsShinMyeongJoMedium, 16);
                }
                else
                {
                    smallFont = new PdfStandardFont(PdfFontFamily.TimesRoman, 8);
                    headFont = new PdfStandardFont(PdfFontFamily.TimesRoman, 16);
                }

                PdfBrush darkGrayBrush = new PdfSolidBrush(new PdfColor(79, 79, 79));
                PdfBrush lightGrayBrush = new PdfSolidBrush(new PdfColor(143, 143, 143));
                PdfBrush whiteBrush = PdfBrushes.White;

                // Vertical position inside the header template. It is separate from startY, which
                // positions content on the pages.
                float topY = 0f;

                PdfDocument doc = new PdfDocument();
                PdfPage page = doc.Pages.Add();

                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Print options MCU5");

                // Add page number field to the header with custom font and number style.
                PdfPageTemplateElement footer = new PdfPageTemplateElement(
                    new RectangleF(
                        new PointF(0, doc.PageSettings.Height - 30),
                        new SizeF(doc.PageSettings.Width, 30)));

                // A 95 pt high header template placed at the top of each page. The text lines
                // below are laid out so that topY reaches exactly 95 after the last one.
                PdfPageTemplateElement header = new PdfPageTemplateElement(
                    new RectangleF(
                        new PointF(0, 0),
                        new SizeF(doc.PageSettings.Width, 95)));

                PdfPageNumberField number = new PdfPageNumberField(smallFont, darkGrayBrush);
                PdfPageCountField count = new PdfPageCountField(smallFont, darkGrayBrush);

                PdfCompositeField compositeField = new PdfCompositeField(smallFont, darkGrayBrush, GuiHelper.GetStringLocaleIfNotChinese("Page") + " {0} " + GuiHelper.GetStringLocaleIfNotChinese("of") + " {1}", number, count);
                compositeField.Bounds = footer.Bounds;
                compositeField.Draw(footer.Graphics, new PointF(footer.Width - footer.Width / 4, 15));

                float width = footer.Width / 4;
                PdfStringFormat centerFormat = new PdfStringFormat(PdfTextAlignment.Center);

                footer.Graphics.DrawString(
                    "© " + DateTime.Now.Year.ToString() + " Sample Fitness Devices Ltd",
                    smallFont,
                    darkGrayBrush,
                    new RectangleF(0, 15, width, footer.Height - 15),
                    centerFormat);

                footer.Graphics.DrawString(
                    "service@device-maker.example",
                    smallFont,
                    darkGrayBrush,
                    new RectangleF(footer.Width - 3 * (footer.Width / 4), 15, width, footer.Height - 15),
                    centerFormat);


                // Both templates are attached to the document, so they repeat on every page,
                // including pages added for category tables.
                doc.Template.Top = header;
                doc.Template.Bottom = footer;

                // logo
                float logoWidth = 100;
                PdfBitmap logo = null;
                logo = new PdfBitmap(System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(new Uri(@"pack://application:,,,/MCU_VI;Component/Files/quasano_logo.jpg")).Stream));
                // Right-aligned: x is the page width less the 100 pt logo width and the right
                // margin. The height scales with the image's aspect ratio.
                header.Graphics.DrawImage(logo, page.Size.Width - logoWidth - doc.PageSettings.Margins.Right, 5, logoWidth, logoWidth / logo.Width * logo.Height);

                // headline
                header.Graphics.DrawString(
                    GuiHelper.GetStringLocaleIfNotChinese("Optionsliste"),
                    headFont,
                    PdfBrushes.Black,
                    new RectangleF(0, topY, page.Size.Width - doc.PageSettings.Margins.Right, 25),
                    centerFormat);
                // Header lines sit at topY 0, 20, 35, 50, 65 and 80: the title, serial, MSR
                // version, software version, date and time.
                topY += 20;

                // serial number and tread mill type
                header.Graphics.DrawString(
                    GuiHelper.GetStringLocaleIfNotChinese("TreadmillSerialNumberAndModelName")
                    + ": " + serial,
                    smallFont,
                    PdfBrushes.Black,
                    new RectangleF(0, topY, page.Size.Width - doc.PageSettings.Margins.Right, 25),
                    centerFormat);

                topY += 15;

                // software versions
                header.Graphics.DrawString(
                    OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersionMSR_002, typeof(OptionString)).OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage]
                    + ": " + OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersionMSR_002, typeof(OptionString)).ValueToString(),
                    smallFont,
                    PdfBrushes.Black,
                    new RectangleF(0, topY, page.Size.Width - doc.PageSettings.Margins.Right, 25),
                    centerFormat);

                // The MSR software version line above uses the option's localized name, followed
                // by its current value.
                topY += 15;

                // software versions
                header.Graphics.DrawString(
                    OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersion_001, typeof(OptionString)).OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage]
                    + ": " + OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersion_001, typeof(OptionString)).ValueToString(),
                    smallFont,
                    PdfBrushes.Black,
                    new RectangleF(0, topY, page.Size.Width - doc.PageSettings.Margins.Right, 25),
                    centerFormat);

                topY += 15;

                // creation date
                header.Graphics.DrawString(
                    GuiHelper.GetStringLocaleIfNotChinese("Date")
                    + ": " + DateTime.Now.ToString("dd.MM.yyyy"),
                    smallFont,
                    PdfBrushes.Black,
                    new RectangleF(0, topY, page.Size.Width - doc.PageSettings.Margins.Right, 25),
                    centerFormat);

                topY += 15;

                // creation time
                header.Graphics.DrawString(
                    GuiHelper.GetStringLocaleIfNotChinese("Time")
                    + ": " + DateTime.Now.ToString("HH:mm:ss"),
                    smallFont,
                    PdfBrushes.Black,
                    new RectangleF(0, topY, page.Size.Width - doc.PageSettings.Margins.Right, 25),
                    centerFormat);

                topY += 15;

                // Top of the first category heading on any page that has no earlier table.
                float startY = 10;

                // Options grouped by the text of their category label. An option whose category ID
                // is unknown, or whose category has no labels, is grouped under an empty label.
                Dictionary<string, List<MCU5Option>> options = new Dictionary<string, List<MCU5Option>>();
                foreach (MCU5Option option in OptionsManagementMCU5.GetInstance.CurrentMCU5Options.Values)
                {
                    string Category = "";
                    if (OptionsManagementMCU5.GetInstance.MyCategories.ContainsKey(option.BaseOption.CategoryID))
                    {
                        // Labels are keyed by the language enum's name as a string, so Language.cn
                        // looks up "cn". If that key is missing, the first label in the dictionary
                        // is used.
                        if (OptionsManagementMCU5.GetInstance.MyCategories[option.BaseOption.CategoryID].Labels.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage.ToString()))
                        {
                            Category = OptionsManagementMCU5.GetInstance.MyCategories[option.BaseOption.CategoryID].Labels[DisplayOptionsManagement.GetInstance.CurrentLanguage.ToString()];
                        }
                        else if (OptionsManagementMCU5.GetInstance.MyCategories[option.BaseOption.CategoryID].Labels.Count > 0)
                        {
                            Category = OptionsManagementMCU5.GetInstance.MyCategories[option.BaseOption.CategoryID].Labels.First().Value;
                        }
                    }

                    // A list is created the first time a label is seen, so every list in the
                    // dictionary holds at least one option.
                    if (!options.ContainsKey(Category))
                    {
                        options.Add(Category, new List<MCU5Option>());
                    }

                    options[Category].Add(option);
                }


                foreach (string category in options.Keys)
                {
                    if (options[category].Count == 0)
                    {
                        continue;
                    }

                    if (lastResult != null)
                    {
                        // Starts a new page when fewer than 150 pt remain below the last table (50
                        // pt of gap plus room for about 100 pt of table). With a page height of
                        // 800 and a table ending at 700, 850 > 800, so the next category moves to
                        // a new page.
                        if (lastResult.Bounds.Bottom + 50 + 100 > page.Size.Height)
                        {
                            // Add new page.
                            page = doc.Pages.Add();
                            // Clearing lastResult makes the heading and table on the new page use
                            // the startY positions.
                            lastResult = null;
                        }
                    }

                    // Category
                    page.Graphics.DrawString(category,
                        headFont,
                        darkGrayBrush,
                        new PointF(0,
                        lastResult != null ? lastResult.Bounds.Bottom + 20 : startY));

                    // Four columns: number (55 pt), name (the remaining width), hierarchy (70 pt)
                    // and value.
                    PdfGrid errorGrid = new PdfGrid();
                    errorGrid.Columns.Add(4);
                    errorGrid.Columns[0].Width = 55;
                    errorGrid.Columns[2].Width = 70;
                    errorGrid.Headers.Add(1);

                    PdfGridRow headerRow = errorGrid.Headers[0];
                    headerRow.Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(79, 79, 79));
                    headerRow.Style.TextBrush = new PdfSolidBrush(new PdfColor(255, 255, 255));
                    headerRow.Cells[0].Value = GuiHelper.GetStringLocaleIfNotChinese("Number");
                    headerRow.Cells[0].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    headerRow.Cells[0].Style.Borders.All = pen;
                    headerRow.Cells[1].Value = GuiHelper.GetStringLocaleIfNotChinese("Name");
                    headerRow.Cells[1].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    headerRow.Cells[1].Style.Borders.All = pen;
                    headerRow.Cells[2].Value = GuiHelper.GetStringLocaleIfNotChinese("Hierarchy");
                    headerRow.Cells[2].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    headerRow.Cells[2].Style.Borders.All = pen;
                    headerRow.Cells[3].Value = GuiHelper.GetStringLocaleIfNotChinese("Value");
                    headerRow.Cells[3].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    headerRow.Cells[3].Style.Borders.All = pen;

                    bool grayLine = true;

                    foreach (MCU5Option option in options[category])
                    {
                        PdfGridRow row1 = errorGrid.Rows.Add();
                        row1.Style.BackgroundBrush = (grayLine ? whiteBrush : lightGrayBrush);
                        row1.Style.TextBrush = (grayLine ? PdfBrushes.Black : PdfBrushes.White);
                        // Three-digit zero-padded option number, as in the other option lists.
                        row1.Cells[0].Value = option.BaseOption.OptionNumber.ToString("000");
                        row1.Cells[0].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                        row1.Cells[0].Style.Borders.All = pen;
                        // A missing title for the current language leaves the name cell empty
                        // instead of throwing.
                        row1.Cells[1].Value = option.BaseOption.Titles.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? option.BaseOption.Titles[DisplayOptionsManagement.GetInstance.CurrentLanguage] : "";
                        row1.Cells[1].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                        row1.Cells[1].Style.Borders.All = pen;
                        row1.Cells[2].Style.Borders.All = pen;
                        row1.Cells[2].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                        // Hierarchy column shows "A" for admin options and "U" for all others.
                        row1.Cells[2].Value = option.BaseOption.isAdmin ? "A" : "U";
                        row1.Cells[3].Value = option.GetValueString();
                        row1.Cells[3].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                        row1.Cells[3].Style.Borders.All = pen;

                        grayLine = !grayLine;
                    }

                    PdfLightTableLayoutFormat format = new PdfLightTableLayoutFormat();
                    format.Break = PdfLayoutBreakType.FitPage;
                    format.Layout = PdfLayoutType.Paginate;

                    // The first table on a page starts 40 pt from the top, under the heading at 10
                    // pt. Later tables start 40 pt below the previous table, 20 pt under their
                    // heading, which sits 20 pt below that table.
                    lastResult = errorGrid.Draw(page, new PointF(0, lastResult != null ? lastResult.Bounds.Bottom + 40 : 30 + startY), format);
                    page = lastResult.Page;
                }

                MemoryStream stream = new MemoryStream();
                doc.Save(stream);
                doc.Close(true);

                String fn = await Save(stream, fileName, usbPath);
                // An empty path from Save means no file was written, which is reported as false.
                if (fn == "")
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                // Only the stack trace is logged, then the exception is thrown again unchanged.
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "error print options: " + e.StackTrace);
                throw;
            }
        }



        /// <summary>
        /// Builds the summary table for one workout step. It has six rows of label/value pairs in
        /// two blocks, separated by a narrow spacer column: speed and elevation, time, distance,
        /// heart rate and HRV, pace, and step counts and lengths. The values come from the step's
        /// CurrentWorkoutValuesType and are formatted in the current display units.
        /// </summary>
        private PdfGrid AddSumGridXML(float pageWidth, int stepIndex, CurrentWorkoutValuesType sum)
        {
            // grid cell width
            float cellWidth = (pageWidth - 10) / 4f;

            PdfGrid sumGrid = new PdfGrid();
            sumGrid.Columns.Add(5);
            sumGrid.Columns[0].Width = cellWidth;
            sumGrid.Columns[1].Width = cellWidth;
            // The middle column is a 10 pt spacer between the left and right label/value blocks.
            sumGrid.Columns[2].Width = 10;
            sumGrid.Columns[3].Width = cellWidth;
            sumGrid.Columns[3].Width = cellWidth;


            PdfGridRow row1 = sumGrid.Rows.Add();
            // Only the step label and step number in the first row are bold. All other cells use
            // the regular font.
            AddCell(row1.Cells[0], true, GuiHelper.GetStringLocaleIfNotChinese("Step"), true);
            AddCell(row1.Cells[1], true, stepIndex.ToString(), true);
            // Spacer cells are created with border false, so their top and bottom borders are
            // transparent. AddCell still gives them left and right borders.
            AddCell(row1.Cells[2], false, "", false);
            AddCell(row1.Cells[3], true, GuiHelper.GetStringLocaleIfNotChinese("pAVGSpeedElevation"), false);
            // Average speed and elevation in the current units, with the decimals set in the
            // options, joined as "speed unit / elevation unit".
            AddCell(row1.Cells[4], true,

                sum.AvgSpeed.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsSpeed) + " " + SpeedValue.GetCurrentUnitString() + " / "
                    + sum.AvgElevation.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation) + " " + ElevationValue.GetCurrentUnitString(), false);

            PdfGridRow row2 = sumGrid.Rows.Add();
            AddCell(row2.Cells[0], true, GuiHelper.GetStringLocaleIfNotChinese("TimeInStep") + ":", false);
            // Step time formatted by TimeValueConverter, with a unit suffix chosen from the same
            // number of seconds.
            AddCell(row2.Cells[1], true, TimeValueConverter.FormatTime(sum.TimeInStep) + TimeValueConverter.GetUnitStringForTime((uint)sum.TimeInStep), false);
            AddCell(row2.Cells[2], false, "", false);
            AddCell(row2.Cells[3], true, GuiHelper.GetStringLocaleIfNotChinese("pMaxSpeedElevation"), false);
            AddCell(row2.Cells[4], true, sum.MaxSpeed.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsSpeed) + SpeedValue.GetCurrentUnitString() + " / " + sum.MaxElevation.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation) + ElevationValue.GetCurrentUnitString(), false);

            PdfGridRow row3 = sumGrid.Rows.Add();
            AddCell(row3.Cells[0], true, GuiHelper.GetStringLocaleIfNotChinese("pTotalDistance"), false);
            // Distance is stored in metres and converted to the display unit: 1 decimal when that
            // unit is metres, 3 decimals otherwise.
            AddCell(row3.Cells[1], true, DistanceValue.GetValueString(sum.MyDistance_m, DistanceValue.DistanceUnitEnum.m, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit, DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.m ? 1 : 3) + " " + DistanceValue.GetCurrentUnitString(), false);
            AddCell(row3.Cells[2], false, "", false);
            AddCell(row3.Cells[3], true, GuiHelper.GetStringLocaleIfNotChinese("pMinHR_HRV"), false);
            AddCell(row3.Cells[4], true, sum.MinHeartRate.ToString() + " bpm / " + sum.MinHRV.ToString() + " ms", false);

            PdfGridRow row4 = sumGrid.Rows.Add();
            AddCell(row4.Cells[0], true, GuiHelper.GetStringLocaleIfNotChinese("AltitudeDiff"), false);
            // Altitude difference is always shown in metres with 1 decimal, whatever distance unit
            // is selected.
            AddCell(row4.Cells[1], true, DistanceValue.GetValueString(sum.MyAltitudeDistance_m, DistanceValue.DistanceUnitEnum.m, DistanceValue.DistanceUnitEnum.m, 1) + " " + DistanceValue.GetUnitString(DistanceValue.DistanceUnitEnum.m), false);
            AddCell(row4.Cells[2], false, "", false);
            AddCell(row4.Cells[3], true, GuiHelper.GetStringLocaleIfNotChinese("pMaxHR_HRV"), false);
            AddCell(row4.Cells[4], true, sum.MaxHeartRate.ToString() + " bpm / " + sum.MaxHRV.ToString() + " ms", false);

            PdfGridRow row5 = sumGrid.Rows.Add();
            AddCell(row5.Cells[0], true, GuiHelper.GetStringLocaleIfNotChinese("pAveragePace"), false);

            // Pace is seconds per kilometre: step time divided by distance in km. For example, 300
            // s over 1.2 km gives 250. A positive time over zero distance divides to infinity,
            // which is the only case caught below.
            double sec = sum.TimeInStep / DistanceValue.GetValue(sum.MyDistance_m, DistanceValue.DistanceUnitEnum.m, DistanceValue.DistanceUnitEnum.km);
            if (double.IsInfinity(sec))
            {
                AddCell(row5.Cells[1], true, "n/a", false);
            }
            else
            {
                // The cast drops the fraction and 1 is added, so 250.4 prints as 251 s and an
                // exact 250 also prints as 251.
                AddCell(row5.Cells[1], true, TimeValueConverter.FormatTime((int)sec + 1) + " " + TimeValueConverter.GetUnitStringForTime((uint)sec + 1), false);
            }
            AddCell(row5.Cells[2], false, "", false);
            AddCell(row5.Cells[3], true, GuiHelper.GetStringLocaleIfNotChinese("pAVG_HRV"), false);
            AddCell(row5.Cells[4], true, sum.AvgHeartRate.ToString() + " bpm / " + sum.AvgHRV.ToString() + " ms", false);

            PdfGridRow row6 = sumGrid.Rows.Add();
            AddCell(row6.Cells[0], true, GuiHelper.GetStringLocaleIfNotChinese("Steps"), false);
            AddCell(row6.Cells[1], true, sum.StepsInStep.ToString(), false);
            AddCell(row6.Cells[2], false, "", false);
            AddCell(row6.Cells[3], true, GuiHelper.GetStringLocaleIfNotChinese("FootStepLength") + ":", false);
            // Three lines in one cell: minimum, average and maximum step length in cm. The average
            // is rounded to a whole number by the "N0" format.
            AddCell(row6.Cells[4], true, "min: " + sum.MinStepLength.ToString() + " cm" + Environment.NewLine + "Ø: " + sum.AvgStepLength.ToString("N0") + " cm" + Environment.NewLine + "max: " + sum.MaxStepLength.ToString() + " cm", false);
            return sumGrid;
        }

        /// <summary>
        /// Builds the run report's header table from the loaded XML data. It uses two label/value
        /// blocks, as in the step tables. For optional values, the label cell is left blank when
        /// the value is an empty string, so a missing value leaves that half-row empty. UKK
        /// workouts get three extra rows for the split values and the fitness index.
        /// </summary>
        private PdfGrid AddHeaderGridXML(float pageWidth, WorkoutDataXML data)
        {
            // grid cell width
            float cellWidth = (pageWidth - 10) / 4f;

            PdfGrid HeaderGrid = new PdfGrid();
            HeaderGrid.Columns.Add(5);
            HeaderGrid.Columns[0].Width = cellWidth;
            HeaderGrid.Columns[1].Width = cellWidth;
            HeaderGrid.Columns[2].Width = 10;
            HeaderGrid.Columns[3].Width = cellWidth;
            HeaderGrid.Columns[3].Width = cellWidth;

            PdfGridRow row1 = HeaderGrid.Rows.Add();
            row1.Style.TextBrush = PdfBrushes.Black;
            AddCell(row1.Cells[0], true, GuiHelper.GetStringLocaleIfNotChinese("pNFC_Name"), false);
            AddCell(row1.Cells[1], true, data.NFC_Name, false);
            AddCell(row1.Cells[2], false, "", false);
            AddCell(row1.Cells[3], true, GuiHelper.GetStringLocaleIfNotChinese("pTotalTime"), false);
            AddCell(row1.Cells[4], true, data.pTotalTime, false);

            PdfGridRow row2 = HeaderGrid.Rows.Add();
            AddCell(row2.Cells[0], true, GuiHelper.GetStringLocaleIfNotChinese("pModelName"), false);
            AddCell(row2.Cells[1], true, data.pModelName, false);
            AddCell(row2.Cells[2], false, "", false);
            AddCell(row2.Cells[3], true, GuiHelper.GetStringLocaleIfNotChinese("pTotalDistance"), false);
            AddCell(row2.Cells[4], true, data.pTotalDistance, false);

            PdfGridRow row3 = HeaderGrid.Rows.Add();
            AddCell(row3.Cells[0], true, GuiHelper.GetStringLocaleIfNotChinese("pSerialNumber"), false);
            AddCell(row3.Cells[1], true, data.pSerialNumber, false);
            AddCell(row3.Cells[2], false, "", false);
            // The altitude, max speed, average speed, pace, steps and step-length labels appear
            // only when their value string is non-empty.
            AddCell(row3.Cells[3], true, data.pTotalAltitudeDiff == "" ? "" : GuiHelper.GetStringLocaleIfNotChinese("pTotalAltitudeDiff"), false);
            AddCell(row3.Cells[4], true, data.pTotalAltitudeDiff, false);

            PdfGridRow row4 = HeaderGrid.Rows.Add();
            AddCell(row4.Cells[0], true, GuiHelper.GetStringLocaleIfNotChinese("pGUIversion"), false);
            AddCell(row4.Cells[1], true, data.pGUIversion, false);
            AddCell(row4.Cells[2], false, "", false);
            AddCell(row4.Cells[3], true, data.pMaxSpeedElevation == "" ? "" : GuiHelper.GetStringLocaleIfNotChinese("pMaxSpeedElevation"), false);
            AddCell(row4.Cells[4], true, data.pMaxSpeedElevation, false);

            PdfGridRow row5 = HeaderGrid.Rows.Add();
            AddCell(row5.Cells[0], true, GuiHelper.GetStringLocaleIfNotChinese("pMSRversion"), false);
            AddCell(row5.Cells[1], true, data.pMSRversion, false);
            AddCell(row5.Cells[2], false, "", false);
            AddCell(row5.Cells[3], true, data.pAVGSpeedElevation == "" ? "" : GuiHelper.GetStringLocaleIfNotChinese("pAVGSpeedElevation"), false);
            AddCell(row5.Cells[4], true, data.pAVGSpeedElevation, false);

            PdfGridRow row6 = HeaderGrid.Rows.Add();
            AddCell(row6.Cells[0], true, GuiHelper.GetStringLocaleIfNotChinese("pFIVersion"), false);
            AddCell(row6.Cells[1], true, data.pFIVersion, false);
            AddCell(row6.Cells[2], false, "", false);
            AddCell(row6.Cells[3], true, data.pAveragePace == "" ? "" : GuiHelper.GetStringLocaleIfNotChinese("pAveragePace"), false);
            AddCell(row6.Cells[4], true, data.pAveragePace, false);

            PdfGridRow row7 = HeaderGrid.Rows.Add();
            AddCell(row7.Cells[0], true, GuiHelper.GetStringLocaleIfNotChinese("pExerciseStartTime"), false);
            AddCell(row7.Cells[1], true, data.pExerciseStartTime, false);
            AddCell(row7.Cells[2], false, "", false);
            AddCell(row7.Cells[3], true, GuiHelper.GetStringLocaleIfNotChinese("pMinHR_HRV"), false);
            AddCell(row7.Cells[4], true, data.pMinHR_HRV, false);

            PdfGridRow row8 = HeaderGrid.Rows.Add();
            AddCell(row8.Cells[0], true, GuiHelper.GetStringLocaleIfNotChinese("pModeStart"), false);
            AddCell(row8.Cells[1], true, data.pModeStart, false);
            AddCell(row8.Cells[2], false, "", false);
            AddCell(row8.Cells[3], true, GuiHelper.GetStringLocaleIfNotChinese("pMaxHR_HRV"), false);
            AddCell(row8.Cells[4], true, data.pMaxHR_HRV, false);

            PdfGridRow row9 = HeaderGrid.Rows.Add();
            AddCell(row9.Cells[0], true, data.Steps == "" ? "" : GuiHelper.GetStringLocaleIfNotChinese("Steps") + ": ", false);
            AddCell(row9.Cells[1], true, data.Steps, false);
            AddCell(row9.Cells[2], false, "", false);
            AddCell(row9.Cells[3], true, GuiHelper.GetStringLocaleIfNotChinese("pAVG_HRV"), false);
            AddCell(row9.Cells[4], true, data.pAVG_HRV, false);

            PdfGridRow row10 = HeaderGrid.Rows.Add();
            AddCell(row10.Cells[0], true, GuiHelper.GetStringLocaleIfNotChinese("Cadence") + ": ", false);
            AddCell(row10.Cells[1], true, data.Cadence, false);
            AddCell(row10.Cells[2], false, "", false);
            AddCell(row10.Cells[3], true, data.FootStepLength == "" ? "" : GuiHelper.GetStringLocaleIfNotChinese("FootStepLength") + ":", false);
            AddCell(row10.Cells[4], true, data.FootStepLength, false);

            // Only UKK workouts get the split rows at 500, 1000, 1500 and 2000 m and the fitness
            // index row.
            if (data.specialProfileIndicator == MCU_VI.Logic.Control.BasicProfile.SpecialProfile.UKK)
            {
                PdfGridRow row11 = HeaderGrid.Rows.Add();
                AddCell(row11.Cells[0], true, "UKK 500 m", false);
                AddCell(row11.Cells[1], true, data.ukk500, false);
                AddCell(row11.Cells[2], false, "", false);
                AddCell(row11.Cells[3], true, "UKK 1000 m", false);
                AddCell(row11.Cells[4], true, data.ukk1000, false);

                PdfGridRow row12 = HeaderGrid.Rows.Add();
                AddCell(row12.Cells[0], true, "UKK 1500 m", false);
                AddCell(row12.Cells[1], true, data.ukk1500, false);
                AddCell(row12.Cells[2], false, "", false);
                AddCell(row12.Cells[3], true, "UKK 2000 m", false);
                AddCell(row12.Cells[4], true, data.ukk2000, false);

                PdfGridRow row13 = HeaderGrid.Rows.Add();
                // Without a 2000 m value, the index shows "-". Otherwise it shows the number
                // rounded by "N0", then a rating: below 70, below 90, up to 110, up to 130, or
                // above. For example, 90 and 110 both rate as average, 111 as above average, and
                // 130.5 as considerably above average.
                string ukk = data.ukk2000 == "" ? "-" : data.ukkresult.ToString("N0") + " ";
                if (data.ukk2000 != "")
                {
                    if (data.ukkresult < 70)
                    {
                        ukk += GuiHelper.GetStringLocaleIfNotChinese("UkkConsiderablyBelowAverageFitness");
                    }
                    else if (data.ukkresult < 90)
                    {
                        ukk += GuiHelper.GetStringLocaleIfNotChinese("UkkSlightlyBelowAverageFitness");
                    }
                    else if (data.ukkresult <= 110)
                    {
                        ukk += GuiHelper.GetStringLocaleIfNotChinese("UkkAverageFitness");
                    }
                    else if (data.ukkresult <= 130)
                    {
                        ukk += GuiHelper.GetStringLocaleIfNotChinese("UkkAboveAverageFitness");
                    }
                    else
                    {
                        ukk += GuiHelper.GetStringLocaleIfNotChinese("UkkConsiderablyAboveAverageFitness");
                    }
                }

                // The right half of the index row is left empty, though its cells still get
                // borders.
                AddCell(row13.Cells[0], true, GuiHelper.GetStringLocaleIfNotChinese("UKKFitnessIndex") + ": ", false);
                AddCell(row13.Cells[1], true, ukk, false);
                AddCell(row13.Cells[2], false, "", false);
                AddCell(row13.Cells[3], true, "", false);
                AddCell(row13.Cells[4], true, "", false);
            }

            return HeaderGrid;
        }

        /// <summary>
        /// Fills one cell of the report tables: text, left alignment, and a 5 pt left padding. Top
        /// and bottom borders use MyPen when border is true and are transparent otherwise. Left and
        /// right borders always use MyPen. A new 10 pt Times Roman font object, bold when
        /// requested, is created for every cell.
        /// </summary>
        private void AddCell(PdfGridCell cell, bool border, string text, bool bold = false)
        {
            cell.Value = text;
            cell.StringFormat.Alignment = PdfTextAlignment.Left;
            cell.Style.Borders.Top = border ? MyPen : PdfPens.Transparent;
            cell.Style.Borders.Bottom = border ? MyPen : PdfPens.Transparent;
            cell.Style.Borders.Left = cell.Style.Borders.Right = MyPen;
            cell.Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
            if (bold)
            {
                cell.Style.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 10, PdfFontStyle.Bold);
            }
            else
            {
                cell.Style.Font = new PdfStandardFont(PdfFontFamily.TimesRoman, 10);
            }
        }



        #region publicMembers

        /// <summary>
        /// Raised on every assignment to PDFCreated, even when the value does not change.
        /// </summary>
        public event EventHandler PDFCreatedChanged;

        /// <summary>
        /// While a run report is being built, returns an empty array instead of a partly written
        /// stream. Otherwise returns the bytes of the last PDF stored by PrintRun, or an empty
        /// array if PDFStream has never been filled.
        /// </summary>
        public byte[] GetPDFBytes()
        {
            if (!PDFCreated)
            {
                return new byte[0];
            }

            return PDFStream.ToArray();
        }

        /// <summary>
        /// The setter does not compare old and new values, so listeners get PDFCreatedChanged for
        /// every set, including true→true.
        /// </summary>
        public bool PDFCreated
        {
            get
            {
                return MyPDFCreated;
            }
            set
            {
                MyPDFCreated = value;
                PDFCreatedChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Workout XML text of the most recent run. CreateRunPDF sets it, the profile-stop handler
        /// writes it to a file, and PrintRun renders it to PDF.
        /// </summary>
        internal string ResultXML = "";

        /// <summary>
        /// Only creates the run XML from the chart and Poincaré image streams and stores it in
        /// ResultXML. No PDF is built here. Progress jumps to 50 and then 100. PDFCreated ends true
        /// whether or not it succeeds. On an exception, ResultXML keeps its previous value and
        /// false is returned.
        /// </summary>
        public bool CreateRunPDF(System.IO.MemoryStream streamChart, System.IO.MemoryStream streamPoincare, AbortPDF abortSettings)
        {
            
            try
            {
                SetPrintProgress(50);

                ResultXML = Workout_xml.CreateRunXML(streamChart, streamPoincare);


                SetPrintProgress(100);

                this.PDFCreated = true;
            }
            catch (Exception)
            {
                this.PDFCreated = true;
                return false;
            }


            return true;
        }

        /// <summary>
        /// Renders a workout XML into the full run report. Page one holds the logos, the header
        /// table, the workout chart and the Poincaré diagram. It is followed by per-step summaries
        /// when there are more than two step entries, a rating-scale page, the record table and the
        /// screenshots, two per page. It returns false, with location null, on load failure, abort
        /// or any exception. On success, location receives the stream holding the PDF, and the
        /// caller owns it.
        /// </summary>
        public bool CreateRunPDFFromXML(string file, AbortPDF abortSettings, out System.IO.MemoryStream location, bool fileIsAlreadyXml)
        {
            //set default return value
            location = null;

            //Byte array for saving the pdf document.
            System.IO.MemoryStream outStream = new System.IO.MemoryStream();

            try
            {
                //Load data from xml file
                MemoryStream chart;
                MemoryStream poincare;
                WorkoutDataXML workoutData;

                double SpeedSumInKM;
                List<CurrentWorkoutValuesType> WorkoutStepData;
                // Loads the chart and Poincaré images, the header data and the per-step data from
                // the file, or from the XML text when fileIsAlreadyXml is true. Failure returns
                // before PDFCreated is changed, so the flag keeps its previous value.
                if (!Workout_xml.LoadFromXML(file, out chart, out poincare, out workoutData, fileIsAlreadyXml, out SpeedSumInKM, out WorkoutStepData, false))
                {
                    return false;
                }

                SetPrintProgress(0);

                // Marks a build as running, so PrintRun and GetPDFBytes refuse to use PDFStream
                // until one of the exit paths sets the flag back to true.
                this.PDFCreated = false;

                PdfLayoutResult lastResult = null;

                PdfPen pen = new PdfPen(PdfBrushes.Black, .1f);
                PdfFont smallFont = new PdfStandardFont(PdfFontFamily.TimesRoman, 8);
                PdfFont tinyFont = new PdfStandardFont(PdfFontFamily.TimesRoman, 5);
                PdfFont biggerFont = new PdfStandardFont(PdfFontFamily.TimesRoman, 16);

                PdfBrush darkGrayBrush = new PdfSolidBrush(new PdfColor(79, 79, 79));
                PdfBrush lightGrayBrush = new PdfSolidBrush(new PdfColor(143, 143, 143));
                PdfBrush whiteBrush = PdfBrushes.White;

                PdfDocument doc = new PdfDocument();
                PdfPage page = doc.Pages.Add();

                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Print run xml");

                // Init page template
                // Add page number field to the header with custom font and number style.
                PdfPageTemplateElement footer = new PdfPageTemplateElement(
                    new RectangleF(
                        new PointF(0, doc.PageSettings.Height - 30),
                        new SizeF(doc.PageSettings.Width, 30)));


                PdfPageNumberField number = new PdfPageNumberField(smallFont, darkGrayBrush);
                PdfPageCountField count = new PdfPageCountField(smallFont, darkGrayBrush);

                PdfCompositeField compositeField = new PdfCompositeField(smallFont, darkGrayBrush, GuiHelper.GetStringLocaleIfNotChinese("Page") + " {0} " + GuiHelper.GetStringLocaleIfNotChinese("of") + " {1}", number, count);
                compositeField.Bounds = footer.Bounds;
                compositeField.Draw(footer.Graphics, new PointF(footer.Width - footer.Width / 4, 15));

                float width = footer.Width / 4;
                PdfStringFormat centerFormat = new PdfStringFormat(PdfTextAlignment.Center);

                footer.Graphics.DrawString(
                    "© " + DateTime.Now.Year.ToString() + " Sample Fitness Devices Ltd",
                    smallFont,
                    darkGrayBrush,
                    new RectangleF(0, 15, width, footer.Height - 15),
                    centerFormat);

                footer.Graphics.DrawString(
                    "service@device-maker.example",
                    smallFont,
                    darkGrayBrush,
                    new RectangleF(footer.Width - 3 * (footer.Width / 4), 15, width, footer.Height - 15),
                    centerFormat);

                // Unlike the errors report, the footer date here comes from the workout date
                // stored in the XML, not from the current date.
                footer.Graphics.DrawString(
                    GuiHelper.GetStringLocaleIfNotChinese("created") + ": " + workoutData.WorkoutDate.Day.ToString("00") + "." + workoutData.WorkoutDate.Month.ToString("00") + "." + workoutData.WorkoutDate.Year.ToString(),
                    smallFont,
                    darkGrayBrush,
                    new RectangleF(footer.Width - 2 * (footer.Width / 4), 15, width, footer.Height - 15),
                    centerFormat);

                // The footer template repeats on every page this report adds.
                doc.Template.Bottom = footer;

                SetPrintProgress(5);

                // headline
                float logoWidth = 110;
                PdfBitmap logo = null;

                System.Windows.Resources.StreamResourceInfo Info = System.Windows.Application.GetResourceStream(new Uri(@"pack://application:,,,/MCU_VI;Component/Files/quasano_logo.jpg"));
                logo = new PdfBitmap(System.Drawing.Image.FromStream(Info.Stream));
                // The main logo sits at the top left, 110 pt wide, 25 pt down, with its height
                // scaled to the image's aspect ratio.
                page.Graphics.DrawImage(logo, 0, 25, logoWidth, logoWidth / logo.Width * logo.Height);

                // Abort is checked between stages. Each abort path disposes the output stream,
                // sets PDFCreated back to true and returns false.
                if (abortSettings.Abort)
                {
                    outStream.Dispose();
                    this.PDFCreated = true;
                    return false;
                }

                // Content starts just below the main logo's scaled height, plus 25.
                float startY = 25f + logoWidth / logo.Width * logo.Height;

                // OWN LOGO top right

                if (workoutData.DeviceType == OptionsManagement.DeviceTypeEnum.Bicycle)
                {
                    // The device picture comes from the device type stored in the XML, not from
                    // the current machine: one picture for bicycle, one for ladder, and the
                    // treadmill picture for any other type.
                    Info = System.Windows.Application.GetResourceStream(new Uri(@"pack://application:,,,/MCU_VI;Component/Assets/mills/20221108_cos30021_quasano_torqualizer_S.png"));
                }
                else if (workoutData.DeviceType == OptionsManagement.DeviceTypeEnum.Ladder)
                {
                    Info = System.Windows.Application.GetResourceStream(new Uri(@"pack://application:,,,/MCU_VI;Component/Assets/mills/20150319_quasano_discovery__KUS4672.jpg"));
                }
                else
                {
                    Info = System.Windows.Application.GetResourceStream(new Uri(@"pack://application:,,,/MCU_VI;Component/Assets/mills/20200630_cos30003-01_quasano_quasar_treadmill_MCU6_handrail_standard_iso_sizeS.png"));
                }
                logo = new PdfBitmap(System.Drawing.Image.FromStream(Info.Stream));
                // Usable content width, also used later to centre the rating-scale table.
                float gerateWidth = page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right;
                float imgHeight = logoWidth / logo.Width * logo.Height;
                // The device picture is centred horizontally at y = 5, using the same 110 pt width
                // as the main logo.
                page.Graphics.DrawImage(logo, gerateWidth / 2 - logoWidth / 2, 5, logoWidth, imgHeight);

                // OWN LOGO
                double ScaleFactor = 0.3529411764705882441176470588235;
                PdfImage img = null;
                
                // Client width of the page, truncated to an int. The own logo and the report lines
                // are placed from its right edge.
                int PageWidth = ((int)page.GetClientSize().Width);
                // The own logo is optional byte data from the XML. With ScaleFactor as given, it
                // is drawn about 161 pt in from the right edge at y = 25, with a size of 141 × 90
                // after the int casts (50/ScaleFactor ≈ 141.7 and 32/ScaleFactor ≈ 90.7).
                if (workoutData.OwnLogo != null)
                {
                    using (MemoryStream OwnLogo = new MemoryStream(workoutData.OwnLogo))
                    {
                        img = new PdfBitmap(OwnLogo);
                    }
                    page.Graphics.DrawImage(img, (int)(PageWidth - 57d/ ScaleFactor), 25, (int)(50d/ ScaleFactor), (int)(32d/ ScaleFactor));
                }

                // Optional report lines are centred in a box about 184 × 113 pt at the right edge,
                // starting at y = 30 + 90 = 120, just under the own logo.
                if (workoutData.reportLines != null)
                {
                    page.Graphics.DrawString(workoutData.reportLines,
                                smallFont,
                                darkGrayBrush,
                                new RectangleF((int)(PageWidth - 65d/ ScaleFactor), 30 + (int)(32d / ScaleFactor), (int)(65d/ ScaleFactor), (int)(40d/ ScaleFactor)),
                                centerFormat);
                }

                if (abortSettings.Abort)
                {
                    outStream.Dispose();
                    this.PDFCreated = true;
                    return false;
                }

                

                // headline
                page.Graphics.DrawString(
                    GuiHelper.GetStringLocaleIfNotChinese("Workout"),
                    biggerFont,
                    PdfBrushes.Black,
                    new RectangleF(0, startY, logoWidth, 25),
                    centerFormat);

                startY += 18;

                page.Graphics.DrawString(
                    "Copyright " + DateTime.Now.ToString("yyyy") + " Sample Fitness Devices Ltd",
                    tinyFont,
                    PdfBrushes.Black,
                    new RectangleF(0, startY, logoWidth, 25),
                    centerFormat);

                startY += 7;

                page.Graphics.DrawString(
                "www.device-maker.example",
                tinyFont,
                PdfBrushes.Black,
                new RectangleF(0, startY, logoWidth, 25));

                // centerFormat is shared by the later draws, so it is switched to right alignment
                // only for this contact line and restored to centred right after.
                centerFormat.Alignment = PdfTextAlignment.Right;

                page.Graphics.DrawString(
                    "service@device-maker.example",
                    tinyFont,
                    PdfBrushes.Black,
                    new RectangleF(0, startY, logoWidth, 25),
                    centerFormat);

                centerFormat.Alignment = PdfTextAlignment.Center;

                // Leaves 13 + (int)(26/ScaleFactor) = 13 + 73 = 86 pt before the header table,
                // which makes room for the own-logo block on the right.
                startY += 13+(int)(26d / ScaleFactor);

                // headdata

                PdfGrid errorGrid = AddHeaderGridXML(page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right, workoutData);

                // This layout format is reused for the header, step and record tables. Each of
                // them paginates onto new pages as needed.
                PdfLightTableLayoutFormat format = new PdfLightTableLayoutFormat();
                format.Break = PdfLayoutBreakType.FitPage;
                format.Layout = PdfLayoutType.Paginate;

                // The header table goes at startY on the first page. page follows it in case it
                // spilled onto a second page.
                lastResult = errorGrid.Draw(page, new PointF(0, startY), format);
                page = lastResult.Page;

                

                // The chart is drawn only when its stream has data. The title goes 15 pt under the
                // header table, and the 270 × 171 pt image is centred 20 pt under it.
                if (chart.Length > 0)
                {
                    page.Graphics.DrawString(
                         "Workout graph",
                         smallFont,
                         PdfBrushes.Black,
                         new RectangleF(0, lastResult != null ? lastResult.Bounds.Bottom + 15 : 15 + startY, page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right, 30),
                         centerFormat);

                    SetPrintProgress(8);

                    img = PdfImage.FromImage(new System.Drawing.Bitmap(chart));
                    page.Graphics.DrawImage(img, (page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right) / 2 - 135, lastResult != null ? lastResult.Bounds.Bottom + 20 : 30 + startY, 270, 171);
                }
                

                // The Poincaré image is always decoded. An empty or invalid stream makes the
                // Bitmap constructor throw, which the outer catch turns into a false result.
                img = PdfImage.FromImage(new System.Drawing.Bitmap(poincare));

                // Poincaré positions assume 165 pt taken by the chart below the header table,
                // whether or not the chart was drawn. UKK reports, whose header table has three
                // more rows, place it 15 pt lower and draw it smaller (190 × 181 instead of 200 ×
                // 191).
                if (workoutData.specialProfileIndicator == MCU_VI.Logic.Control.BasicProfile.SpecialProfile.UKK)
                {

                    page.Graphics.DrawString(
                         "Poincaré diagram",
                         smallFont,
                         PdfBrushes.Black,
                         new RectangleF(0, lastResult != null ? lastResult.Bounds.Bottom + 30 + 165 : 15 + startY, page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right, 30),
                         centerFormat);
                    page.Graphics.DrawImage(img, (page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right) / 2 - 95, lastResult.Bounds.Bottom + 45 + 165, 190, 181);
                }
                else
                {
                    page.Graphics.DrawString(
                         "Poincaré diagram",
                         smallFont,
                         PdfBrushes.Black,
                         new RectangleF(0, lastResult != null ? lastResult.Bounds.Bottom + 15 + 165 : 15 + startY, page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right, 30),
                         centerFormat);
                    page.Graphics.DrawImage(img, (page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right) / 2 - 100, lastResult.Bounds.Bottom + 30 + 165, 200, 191);
                }

                // The step summaries always start on a new page after the overview page.
                page = doc.Pages.Add();

                

                SetPrintProgress(10);

                // Cleared so the first step table starts 15 pt from the top of the new page.
                lastResult = null;

                // Step tables are printed only when there are more than two entries. The loop
                // starts at index 1, so entry 0 never gets a table, and i is printed as the step
                // number: four entries give steps 1, 2 and 3. With two or fewer entries, no tables
                // and no extra page are added.
                if (WorkoutStepData.Count > 2)
                {
                    for (int i = 1; i < WorkoutStepData.Count; i++)
                    {
                        PdfGrid stepGrid = AddSumGridXML(page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right, i, WorkoutStepData[i]);

                        // Each step table follows the previous one 15 pt lower and paginates when
                        // the page is full.
                        lastResult = stepGrid.Draw(page, new PointF(0, lastResult != null ? lastResult.Bounds.Bottom + 15 : 15), format);
                        page = lastResult.Page;
                    }

                    // The rating-scale section then starts on a new page.
                    page = doc.Pages.Add();
                }

                // The rating page is added only when the XML has rating points and at least one of
                // them matches a record. PrintPainScales returns null otherwise.
                if (workoutData.RatingScalePoints.Count > 0)
                {
                    PdfGrid ratingGrid = PrintPainScales(workoutData.RatingScalePoints, workoutData.records);

                    if (ratingGrid != null)
                    {
                        PdfLightTableLayoutFormat format2 = new PdfLightTableLayoutFormat();
                        format2.Break = PdfLayoutBreakType.FitPage;
                        format2.Layout = PdfLayoutType.Paginate;

                        float gridWidth = 0;
                        // Sums the fixed column widths (395 pt for the widths PrintPainScales
                        // sets) so the table can be centred at gerateWidth/2 − 197.5.
                        for (int i = 0; i < ratingGrid.Columns.Count; i++)
                        {
                            gridWidth += ratingGrid.Columns[i].Width;
                        }


                        // The title is centred at y = 10, and the shared format is then left at
                        // left alignment.
                        centerFormat.Alignment = PdfTextAlignment.Center;
                        page.Graphics.DrawString(
                             GuiHelper.GetStringLocaleIfNotChinese("RatingScale"),
                             biggerFont,
                             PdfBrushes.Black,
                             new RectangleF(0, 10, page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right, 25),
                             centerFormat);
                        centerFormat.Alignment = PdfTextAlignment.Left;

                        // The table starts at y = 45. Its layout result is not kept. The new page
                        // added next is appended after any pages the table spilled onto.
                        ratingGrid.Draw(page, gerateWidth / 2f - gridWidth / 2f, 45, format2);


                        page = doc.Pages.Add();
                    }
                }

                if (abortSettings.Abort)
                {
                    outStream.Dispose();
                    this.PDFCreated = true;
                    return false;
                }

                // workout sheet
                int screenCount = Screenshot.Instance.ImagesOfCurrentWorkout.Count;
                // Each screenshot takes 5 from a base width of 90, with a floor of 10. Three
                // screenshots give 75, and twenty give −10, which is clamped to 10.
                int syncfusionRecordWidth = 90 - (screenCount * 5);
                if (syncfusionRecordWidth < 10)
                {
                    syncfusionRecordWidth = 10;
                }
                // PrintRecords builds the record table and reports its own progress through the
                // callback, which forwards each value to SetPrintProgress. The callback's return
                // value is always 0.
                PdfGrid recordGrid = MCU_VI.Logic.Recording.WorkoutRecording.GetInstance.PrintRecords((b) =>
                {
                    SetPrintProgress(b);
                    return 0;
                }, workoutData.records, abortSettings, 10, syncfusionRecordWidth);
                // Checked again after PrintRecords because the same abort object is passed into
                // it.
                if (abortSettings.Abort)
                {
                    outStream.Dispose();
                    this.PDFCreated = true;
                    return false;
                }

                format.Break = PdfLayoutBreakType.FitPage;
                format.Layout = PdfLayoutType.Paginate;

                // The record table starts at the top of the page added after the rating section,
                // or after the step section when there was no rating page.
                lastResult = recordGrid.Draw(page, new PointF(0, 0), format);
                page = lastResult.Page;

                //screens
                int screenIndex = 0;
                // Screenshots go two per page at full content width with height = width/1.6. For a
                // 515 pt width, each is about 321.9 pt high. The first is at y = 0 and the second
                // at y = height + 40.
                if (screenCount > 0)
                {
                    page = doc.Pages.Add();
                    try
                    {
                        foreach (byte[] screen in workoutData.Screens)
                        {
                            if (abortSettings.Abort)
                            {
                                outStream.Dispose();
                                this.PDFCreated = true;
                                return false;
                            }
                            // A screenshot that cannot be decoded throws, which the surrounding
                            // catch turns into a false result.
                            img = PdfImage.FromStream(new System.IO.MemoryStream(screen));

                            float imageWidth = page.Size.Width - doc.PageSettings.Margins.Left - doc.PageSettings.Margins.Right;
                            float imageHeigt = imageWidth / 1.6f;
                            page.Graphics.DrawImage(img, 0,
                                screenIndex % 2 == 0 ? 0 : imageHeigt + 40, imageWidth, imageHeigt);
                            screenIndex++;

                            // After every second screenshot, a new page is added only if
                            // screenIndex is still below screenCount, so no blank page follows the
                            // last pair.
                            if (screenIndex % 2 == 0)
                            {
                                if (screenIndex < screenCount)
                                {
                                    page = doc.Pages.Add();
                                }
                            }

                        }
                    }
                    catch (Exception)
                    {
                        outStream.Dispose();
                        this.PDFCreated = true;
                        return false;
                    }

                }

                if (abortSettings.Abort)
                {
                    outStream.Dispose();
                    this.PDFCreated = true;
                    return false;
                }

                // PdfDocument_SaveProgress is attached before saving, so Save reports its progress
                // to that handler.
                doc.SaveProgress += PdfDocument_SaveProgress;
                // Saving writes into outStream, which becomes the out parameter. Close(true) then
                // releases the document's resources.
                doc.Save(outStream);
                doc.Close(true);

                // Marks the build as finished before the final progress report.
                this.PDFCreated = true;

                SetPrintProgress(100);
            }
            catch (Exception e)
            {
                // Any exception ends the build with PDFCreated true and false returned. location
                // stays null.
                this.PDFCreated = true;
                return false;
            }

            // location is set only here, after a complete save.
            location = outStream;
            return true;
        }



        /// <summary>
        /// Builds a seven-column table of rating points. Each point's key is used directly as an
        /// index into records, and that record supplies the speed and elevation, or power and
        /// torque, the distance and the heart rate shown beside the rating. Returns null when no
        /// row was added. Bicycle columns are chosen from the current machine setting
        /// (IsBicycleErgometer), not from the workout data.
        /// </summary>
        public PdfGrid PrintPainScales(Dictionary<int, RatingValue> ratingValues, List<WorkoutRecord> records)
        {

            PdfPen pen = new PdfPen(PdfBrushes.Black, .1f);
            PdfBrush lightGrayBrush = new PdfSolidBrush(new PdfColor(143, 143, 143));
            PdfBrush whiteBrush = PdfBrushes.White;

            PdfGrid ratingGrid = new PdfGrid();
            ratingGrid.Columns.Add(7);
            // Fixed widths total 395 pt. The run report sums these to centre the table.
            ratingGrid.Columns[0].Width = 45;
            ratingGrid.Columns[1].Width = 70;
            ratingGrid.Columns[2].Width = 50;
            ratingGrid.Columns[3].Width = 50;
            ratingGrid.Columns[4].Width = 60;
            ratingGrid.Columns[5].Width = 70;
            ratingGrid.Columns[6].Width = 50;

            ratingGrid.Headers.Add(1);
            PdfGridRow headerRow = ratingGrid.Headers[0];
            headerRow.Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(79, 79, 79));
            headerRow.Style.TextBrush = new PdfSolidBrush(new PdfColor(255, 255, 255));
            // Headers use "\r\n" to put the unit on a second line inside the cell.
            headerRow.Cells[0].Value = GuiHelper.GetStringLocaleIfNotChinese("Time") + "\r\n[s]";
            headerRow.Cells[0].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
            headerRow.Cells[0].Style.Borders.All = pen;

            if (OptionsManagement.IsBicycleErgometer)
            {
                headerRow.Cells[1].Value = GuiHelper.GetStringLocaleIfNotChinese("Power") + "\r\n[" + PowerValue.GetCurrentUnitString() + "]";
                headerRow.Cells[1].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                headerRow.Cells[1].Style.Borders.All = pen;
                headerRow.Cells[2].Value = GuiHelper.GetStringLocaleIfNotChinese("Torque") + "\r\n[Nm]";
                headerRow.Cells[2].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                headerRow.Cells[2].Style.Borders.All = pen;
            }
            else
            {
                headerRow.Cells[1].Value = GuiHelper.GetStringLocaleIfNotChinese("Speed") + "\r\n[" + SpeedValue.GetCurrentUnitString() + "]";
                headerRow.Cells[1].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                headerRow.Cells[1].Style.Borders.All = pen;
                headerRow.Cells[2].Value = GuiHelper.GetStringLocaleIfNotChinese("Elevation") + "\r\n[" + ElevationValue.GetCurrentUnitString() + "]";
                headerRow.Cells[2].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                headerRow.Cells[2].Style.Borders.All = pen;
            }
            headerRow.Cells[3].Value = GuiHelper.GetStringLocaleIfNotChinese("Distance") + "\r\n[" + DistanceValue.GetCurrentUnitString() + "]";
            headerRow.Cells[3].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
            headerRow.Cells[3].Style.Borders.All = pen;
            headerRow.Cells[4].Value = GuiHelper.GetStringLocaleIfNotChinese("HeartRate") + "\r\n[bpm]";
            headerRow.Cells[4].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
            headerRow.Cells[4].Style.Borders.All = pen;
            headerRow.Cells[5].Value = GuiHelper.GetStringLocaleIfNotChinese("RatingScale");
            headerRow.Cells[5].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
            headerRow.Cells[5].Style.Borders.All = pen;
            headerRow.Cells[6].Value = GuiHelper.GetStringLocaleIfNotChinese("Value");
            headerRow.Cells[6].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
            headerRow.Cells[6].Style.Borders.All = pen;
            bool grayLine = true;

            // Counts the rows actually added. A count of zero makes the method return null instead
            // of a table with only a header.
            double amount = 0;
            foreach (int time in ratingValues.Keys)
            {
                WorkoutRecord record = null;
                // Points whose key is not below records.Count are skipped. With 600 records, key
                // 599 produces a row and key 600 is skipped.
                if (records.Count > time)
                {
                    record = records[time];
                }
                else
                {
                    continue;
                }
                RatingValue value = ratingValues[time];

                PdfGridRow row1 = ratingGrid.Rows.Add();
                row1.Style.BackgroundBrush = (grayLine ? whiteBrush : lightGrayBrush);
                row1.Style.TextBrush = (grayLine ? PdfBrushes.Black : PdfBrushes.White);
                // The time cell shows the point's own Time value, not the dictionary key used for
                // the record lookup.
                row1.Cells[0].Value = TimeValueConverter.FormatTime(value.Time);
                row1.Cells[0].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                row1.Cells[0].Style.Borders.All = pen;

                if (OptionsManagement.IsBicycleErgometer)
                {
                    // A missing power or torque value prints as "0". Torque uses one decimal.
                    row1.Cells[1].Value = record.BE_Power != null ? record.BE_Power.GetValueStringForCurrentUnit(1) : "0";
                    row1.Cells[1].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    row1.Cells[1].Style.Borders.All = pen;
                    row1.Cells[2].Style.Borders.All = pen;
                    row1.Cells[2].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    row1.Cells[2].Value = record.BE_Torque == null ? "0" : record.BE_Torque.Value.ToString("N1");
                }
                else
                {
                    // Non-bicycle rows show speed and elevation with the decimals set in the
                    // options.
                    row1.Cells[1].Value = record.Speed.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsSpeed);
                    row1.Cells[1].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    row1.Cells[1].Style.Borders.All = pen;
                    row1.Cells[2].Style.Borders.All = pen;
                    row1.Cells[2].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    row1.Cells[2].Value = record.ElevationGrade.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation);
                }
                
                row1.Cells[3].Style.Borders.All = pen;
                row1.Cells[3].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                // Distance decimals depend on the display unit: 3 for km, 0 for m, and 2 for any
                // other unit.
                row1.Cells[3].Value = record.Distance.GetValueStringForCurrentUnit(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.km ? 3 : (DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.m ? 0 : 2));

                row1.Cells[4].Value = record.HeartRate.ToString();
                row1.Cells[4].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                row1.Cells[4].Style.Borders.All = pen;
                // The rating scale's enum name is used as the localization key.
                row1.Cells[5].Value = GuiHelper.GetStringLocaleIfNotChinese(value.Scale.ToString());
                row1.Cells[5].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                row1.Cells[5].Style.Borders.All = pen;
                row1.Cells[6].Style.Borders.All = pen;
                row1.Cells[6].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                row1.Cells[6].Value = value.Point.ToString();

                grayLine = !grayLine;
                amount++;
            }

            if (amount == 0)
            {
                return null;
            }

            return ratingGrid;
        }



        /// <summary>
        /// Raised by SetPrintProgress with the new percentage, only when the value changes.
        /// </summary>
        internal event EventHandler<PrintEventArgs> PrintProgress;

        /// <summary>
        /// Renders ResultXML to a PDF and writes it through Save. Returns false while another build
        /// is running, when the build fails, or when Save writes nothing. On a successful build,
        /// PDFStream is replaced before saving, so GetPDFBytes returns the new report even if the
        /// file write then fails.
        /// </summary>
        public async Task<bool> PrintRun(string fileName, bool usbPath)
        {
            if (!PDFCreated)
            {
                return false;
            }

            // A fresh abort object local to this call. The build reads its Abort flag at each
            // checkpoint.
            AbortPDF abortSettings = new AbortPDF();

            // Create PDF content
            System.IO.MemoryStream pdfStream;
            // ResultXML is passed as XML text (fileIsAlreadyXml is true), not as a file path.
            bool res = CreateRunPDFFromXML(ResultXML, abortSettings, out pdfStream, true);
            if (!res || pdfStream == null)
            {
                return false;
            }
            // Replaces the stored report stream that GetPDFBytes reads.
            PDFStream = pdfStream;

            // can not create file and there is no pdf to save to directory
            if (await Save(PDFStream, fileName, usbPath) == "")
            {
                return false;
            }
            return true;
        }

        private void PdfDocument_SaveProgress(object sender, ProgressEventArgs arguments)
        {

        }



        #endregion
        #region static functions that do not need to initialize the Print instance

        /// <summary>
        /// Static options list for the current machine. All defined options except internal-only
        /// ones are grouped by category, with one alternating-colour table per category under a
        /// repeating header template. On a bicycle ergometer whose brake interface is online, a
        /// line of calibration values is added under the last table. Exceptions are logged and
        /// thrown again. A false result means Save wrote nothing.
        /// </summary>
        public static async Task<bool> PrintOptions(string serial, string fileName, bool usbPath)
        {
            try
            {

                PdfLayoutResult lastResult = null;

                PdfPen pen = new PdfPen(PdfBrushes.Black, .1f);

                PdfBrush darkGrayBrush = new PdfSolidBrush(new PdfColor(79, 79, 79));
                PdfBrush lightGrayBrush = new PdfSolidBrush(new PdfColor(143, 143, 143));
                PdfBrush whiteBrush = PdfBrushes.White;

                // Vertical position within the 95 pt header template, advanced by 20 and then 15
                // per line.
                float topY = 0;

                PdfDocument doc = new PdfDocument();
                PdfPage page = doc.Pages.Add();

                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Print options");

                PdfFont smallFont = new PdfStandardFont(PdfFontFamily.TimesRoman, 8);
                PdfFont headFont = new PdfStandardFont(PdfFontFamily.TimesRoman, 16);

                // Add page number field to the header with custom font and number style.
                PdfPageTemplateElement footer = new PdfPageTemplateElement(
                    new RectangleF(
                        new PointF(0, doc.PageSettings.Height - 30),
                        new SizeF(doc.PageSettings.Width, 30)));

                PdfPageTemplateElement header = new PdfPageTemplateElement(
                    new RectangleF(
                        new PointF(0, 0),
                        new SizeF(doc.PageSettings.Width, 95)));


                PdfPageNumberField number = new PdfPageNumberField(smallFont, darkGrayBrush);
                PdfPageCountField count = new PdfPageCountField(smallFont, darkGrayBrush);

                PdfCompositeField compositeField = new PdfCompositeField(smallFont, darkGrayBrush, GuiHelper.GetStringLocaleIfNotChinese("Page") + " {0} " + GuiHelper.GetStringLocaleIfNotChinese("of") + " {1}", number, count);
                compositeField.Bounds = footer.Bounds;
                compositeField.Draw(footer.Graphics, new PointF(footer.Width - footer.Width / 4, 15));

                float width = footer.Width / 4;
                PdfStringFormat centerFormat = new PdfStringFormat(PdfTextAlignment.Center);

                footer.Graphics.DrawString(
                    "© " + DateTime.Now.Year.ToString() + " Sample Fitness Devices Ltd",
                    smallFont,
                    darkGrayBrush,
                    new RectangleF(0, 15, width, footer.Height - 15),
                    centerFormat);

                footer.Graphics.DrawString(
                    "service@device-maker.example",
                    smallFont,
                    darkGrayBrush,
                    new RectangleF(footer.Width - 3 * (footer.Width / 4), 15, width, footer.Height - 15),
                    centerFormat);


                // Header and footer are document templates, so they repeat on every page added for
                // the category tables.
                doc.Template.Top = header;
                doc.Template.Bottom = footer;

                // logo
                float logoWidth = 100;
                PdfBitmap logo = null;
                logo = new PdfBitmap(System.Drawing.Image.FromStream(System.Windows.Application.GetResourceStream(new Uri(@"pack://application:,,,/MCU_VI;Component/Files/quasano_logo.jpg")).Stream));
                header.Graphics.DrawImage(logo, page.Size.Width - logoWidth - doc.PageSettings.Margins.Right, 5, logoWidth, logoWidth / logo.Width * logo.Height);

                // Reused for each category's table.
                PdfGrid errorGrid;
                // headline
                header.Graphics.DrawString(
                    GuiHelper.GetStringLocaleIfNotChinese("Optionsliste"),
                    headFont,
                    PdfBrushes.Black,
                    new RectangleF(0, topY, page.Size.Width - doc.PageSettings.Margins.Right, 25),
                    centerFormat);
                topY += 20;

                // serial number and tread mill type
                header.Graphics.DrawString(
                    GuiHelper.GetStringLocaleIfNotChinese("TreadmillSerialNumberAndModelName")
                    + ": " + serial,
                    smallFont,
                    PdfBrushes.Black,
                    new RectangleF(0, topY, page.Size.Width - doc.PageSettings.Margins.Right, 25),
                    centerFormat);

                topY += 15;

                // software versions
                Option versionOption = OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersionMSR_002, typeof(OptionString));
                // Falls back to the English name when the current language has no entry. If
                // English is missing too, the indexer throws and the report fails.
                header.Graphics.DrawString(
                    (versionOption.OptionName.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? versionOption.OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage] : versionOption.OptionName[DisplayOptionsManagement.Language.en])
                    + ": " + OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersionMSR_002, typeof(OptionString)).ValueToString(),
                    smallFont,
                    PdfBrushes.Black,
                    new RectangleF(0, topY, page.Size.Width - doc.PageSettings.Margins.Right, 25),
                    centerFormat);

                topY += 15;

                // software versions
                versionOption = OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersion_001, typeof(OptionString));
                header.Graphics.DrawString(
                    (versionOption.OptionName.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? versionOption.OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage] : versionOption.OptionName[DisplayOptionsManagement.Language.en])
                    + ": " + OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersion_001, typeof(OptionString)).ValueToString(),
                    smallFont,
                    PdfBrushes.Black,
                    new RectangleF(0, topY, page.Size.Width - doc.PageSettings.Margins.Right, 25),
                    centerFormat);

                topY += 15;

                // creation date
                header.Graphics.DrawString(
                    GuiHelper.GetStringLocaleIfNotChinese("Date")
                    + ": " + DateTime.Now.ToString("dd.MM.yyyy"),
                    smallFont,
                    PdfBrushes.Black,
                    new RectangleF(0, topY, page.Size.Width - doc.PageSettings.Margins.Right, 25),
                    centerFormat);

                topY += 15;

                // creation time
                header.Graphics.DrawString(
                    GuiHelper.GetStringLocaleIfNotChinese("Time")
                    + ": " + DateTime.Now.ToString("HH:mm:ss"),
                    smallFont,
                    PdfBrushes.Black,
                    new RectangleF(0, topY, page.Size.Width - doc.PageSettings.Margins.Right, 25),
                    centerFormat);

                topY += 15;

                float startY = 10;

                Dictionary<Option.Category, List<Option>> options = new Dictionary<Option.Category, List<Option>>();
                // Walks every value of AvailableOptions in enum order. Each defined option that is
                // not internal-only is added under its category, so categories appear grouped in
                // the order their first option is met.
                foreach (OptionsManagement.AvailableOptions value in (OptionsManagement.AvailableOptions[])Enum.GetValues(typeof(OptionsManagement.AvailableOptions)))
                {
                    // Only options the manager reports as defined are fetched, so GetOption is not
                    // called for undefined entries.
                    if (OptionsManagement.GetInstance.IsOptionDefined(value))
                    {
                        Option option = OptionsManagement.GetInstance.GetOption(value);
                        if (option.OptionCategory == Option.Category.InternOnly)
                        {
                            continue;
                        }

                        if (!options.Keys.Contains(option.OptionCategory))
                        {
                            options.Add(option.OptionCategory, new List<Option>());
                        }

                        options[option.OptionCategory].Add(option);
                    }
                }

                foreach (Option.Category category in options.Keys)
                {
                    if (options[category].Count == 0)
                    {
                        continue;
                    }

                    if (lastResult != null)
                    {
                        // The same 150 pt check as the MCU5 list: a category that would start too
                        // close to the bottom moves to a new page, and lastResult is cleared so it
                        // uses the top positions.
                        if (lastResult.Bounds.Bottom + 50 + 100 > page.Size.Height)
                        {
                            // Add new page.
                            page = doc.Pages.Add();
                            lastResult = null;
                        }
                    }

                    // Category
                    page.Graphics.DrawString(GuiHelper.GetStringLocaleIfNotChinese("Category" + category.ToString()),
                        headFont,
                        darkGrayBrush,
                        new PointF(0, lastResult != null ? lastResult.Bounds.Bottom + 20 : startY));

                    // Four columns: number (55 pt), name (remaining width), hierarchy (70 pt) and
                    // value.
                    errorGrid = new PdfGrid();
                    errorGrid.Columns.Add(4);
                    errorGrid.Columns[0].Width = 55;
                    errorGrid.Columns[2].Width = 70;
                    errorGrid.Headers.Add(1);

                    PdfGridRow headerRow = errorGrid.Headers[0];
                    headerRow.Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(79, 79, 79));
                    headerRow.Style.TextBrush = new PdfSolidBrush(new PdfColor(255, 255, 255));
                    headerRow.Cells[0].Value = GuiHelper.GetStringLocaleIfNotChinese("Number");
                    headerRow.Cells[0].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    headerRow.Cells[0].Style.Borders.All = pen;
                    headerRow.Cells[1].Value = GuiHelper.GetStringLocaleIfNotChinese("Name");
                    headerRow.Cells[1].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    headerRow.Cells[1].Style.Borders.All = pen;
                    headerRow.Cells[2].Value = GuiHelper.GetStringLocaleIfNotChinese("Hierarchy");
                    headerRow.Cells[2].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    headerRow.Cells[2].Style.Borders.All = pen;
                    headerRow.Cells[3].Value = GuiHelper.GetStringLocaleIfNotChinese("Value");
                    headerRow.Cells[3].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                    headerRow.Cells[3].Style.Borders.All = pen;

                    bool grayLine = true;

                    foreach (Option option in options[category])
                    {
                        PdfGridRow row1 = errorGrid.Rows.Add();
                        row1.Style.BackgroundBrush = (grayLine ? whiteBrush : lightGrayBrush);
                        row1.Style.TextBrush = (grayLine ? PdfBrushes.Black : PdfBrushes.White);
                        row1.Cells[0].Value = ((int)option.OptionNumber).ToString("000");
                        row1.Cells[0].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                        row1.Cells[0].Style.Borders.All = pen;
                        // The name uses the current language, with English as the fallback, as in
                        // the header lines.
                        row1.Cells[1].Value = option.OptionName.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? option.OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage] : option.OptionName[DisplayOptionsManagement.Language.en];
                        row1.Cells[1].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                        row1.Cells[1].Style.Borders.All = pen;
                        row1.Cells[2].Style.Borders.All = pen;
                        row1.Cells[2].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                        // Hierarchy is shown by its localized enum name, not the "A"/"U" letters
                        // of the MCU5 list.
                        row1.Cells[2].Value = GuiHelper.GetStringLocaleIfNotChinese(option.Hierarchy.ToString());
                        row1.Cells[3].Value = option.ValueToString();
                        row1.Cells[3].Style.CellPadding = new PdfPaddings(5, 0, 0, 0);
                        row1.Cells[3].Style.Borders.All = pen;

                        grayLine = !grayLine;
                    }

                    PdfLightTableLayoutFormat format = new PdfLightTableLayoutFormat();
                    format.Break = PdfLayoutBreakType.FitPage;
                    format.Layout = PdfLayoutType.Paginate;

                    // The first table on a page starts 40 pt from the top, under the heading at 10
                    // pt. Later tables start 40 pt below the previous one.
                    lastResult = errorGrid.Draw(page, new PointF(0, lastResult != null ? lastResult.Bounds.Bottom + 40 : 30 + startY), format);
                    page = lastResult.Page;
                }

                // Only the brake interface itself holds calibration data; the test also acts as a
                // null check before IsOnline is read.
                if (OptionsManagement.IsBicycleErgometer && MCU_VI.Logic.Control.Bicycle.HBSInterface.Instance is HBSInterface &&
                    HBSInterface.Instance.IsOnline)
                {
                    ((HBSInterface)HBSInterface.Instance).GetCalibrationData(out ushort hrAB, out byte hrstd, out ushort hrlikely, out short hrlike, out byte caldiff, out ushort offset, out float factor1, out float factor2, out float factor3, out float factor4);
                    // Calibration values are printed in a smaller grey font so they stand apart
                    // from the option tables.
                    PdfFont calFont = new PdfStandardFont(PdfFontFamily.TimesRoman, 7);
                    PdfBrush calBrush = new PdfSolidBrush(new PdfColor(127, 127, 127));
                    // Ten calibration values are joined with " - " and the four factors use two
                    // decimals. The line is placed 5 pt below the last table, so at least one
                    // category table must have been drawn for lastResult to be set.
                    page.Graphics.DrawString("HBS Info: " + hrAB.ToString() + " - " + hrstd.ToString() + " - " + hrlikely.ToString() + " - " + hrlike.ToString() + " - " + caldiff.ToString() + " - " + offset.ToString() + ", " + factor1.ToString("N2") + " - " + factor2.ToString("N2") + " - " + factor3.ToString("N2") + " - " + factor4.ToString("N2"),
                                            calFont,
                                            calBrush, new PointF(0, lastResult.Bounds.Bottom + 5));
                }

                // Saved into memory and closed before writing, as in the other reports.
                MemoryStream stream = new MemoryStream();
                doc.Save(stream);
                doc.Close(true);

                // Writes locally or to the USB stick. An empty result means nothing was written.
                String fn = await Save(stream, fileName, usbPath);
                if (fn == "")
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "error print options: " + e.StackTrace);
                throw;
            }
        }

        #endregion
    }
}
