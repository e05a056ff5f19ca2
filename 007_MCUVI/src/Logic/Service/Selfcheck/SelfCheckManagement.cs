/*
 * Collects treadmill self-check results, renders them into a PDF report and gathers report
 * archives, either from the remote controller or from the local "Checks" folder. A lazily created
 * singleton holds the shared state: the selected checks, the index of the running check and a byte
 * buffer (MyData) that is filled by the remote download or by an in-memory zip. CopyPDFs returns
 * at once and reports its outcome only through the CopyLogsProgress and CopyLogsDone events,
 * raised from a thread-pool task. CreatePDF reads the results held by the individual test
 * singletons, saves the document through Print.Save, and then either streams it to the remote
 * controller in 100 KiB blocks or copies it into the local folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication.Protocols.Remote;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Control.MSR.Simulation;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Tables;

namespace MCU_VI.Logic.Service.Selfcheck
{
	/// <summary>
	/// Single shared instance, reached through Instance. The private constructor makes sure the
	/// "Checks" folder exists before any archive or copy uses it.
	/// </summary>
	internal class SelfCheckManagement
	{
		/// <summary>
		/// The declaration order of these members sets the order in which checks are sorted and
		/// printed, because List.Sort on an enum compares the underlying integer values.
		/// </summary>
		public enum SelfCheck
		{
			TouchText,
			KeysTest,
			DisplayTest,
			EStoppTest,
			ElevationTest,
			SpeedTest
		}
		/// <summary>
		/// Created on the first read of Instance and never replaced afterwards.
		/// </summary>
		private static SelfCheckManagement MyInstance = null;

		private static object LockMe = new object();

		/// <summary>
		/// Index into MyChecksToDo for GetCurrentCheck. At -1 no check is running, and the list
		/// indexer would throw.
		/// </summary>
		public int CurrentTestIndex = -1;

		/// <summary>
		/// Set to true once an in-memory zip has been appended to MyData by CreateZipFile with
		/// intern set.
		/// </summary>
		internal bool TempLogFileReady = false;

		/// <summary>
		/// Selected checks with no duplicates, as SetCheck enforces. Reading ChecksToDo or calling
		/// CreatePDF sorts this list in place, which changes what a given CurrentTestIndex points
		/// at.
		/// </summary>
		private List<SelfCheck> MyChecksToDo = new List<SelfCheck>();

		/// <summary>
		/// Raw archive bytes shared by the remote download in CopyPDFs, the internal zip in
		/// CreateZipFile and SaveLogData. Only the remote download clears it first, so an internal
		/// zip is appended to whatever is already there.
		/// </summary>
		internal List<byte> MyData = new List<byte>();

		/// <summary>
		/// Local root folder of the archive, a "Checks" subfolder of the user data folder.
		/// AddFilesTo zips its whole tree, and UT devices copy finished PDFs into it.
		/// </summary>
		internal string MainFolderPath = "";

		/// <summary>
		/// Double creation is prevented because the null check and the assignment both run under
		/// LockMe. The reference is returned after the lock is released.
		/// </summary>
		public static SelfCheckManagement Instance
		{
			get
			{
				lock (LockMe)
				{
					if (MyInstance == null)
					{
						MyInstance = new SelfCheckManagement();
					}
				}
				return MyInstance;
			}
		}

		public List<SelfCheck> ChecksToDo
		{
			get
			{
				// Sorting happens on the backing list itself, so afterwards MyChecksToDo is also
				// in enum order. The caller gets a copy and cannot change the selection through
				// it.
				MyChecksToDo.Sort();
				return new List<SelfCheck>(MyChecksToDo);
			}
		}

		private SelfCheckManagement()
		{
			// If the folder cannot be created, the exception is swallowed. SaveLogData then
			// returns "4" because Directory.Exists fails.
			MainFolderPath = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Checks");
			try
			{
				if (!Directory.Exists(MainFolderPath))
				{
					Directory.CreateDirectory(MainFolderPath);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Precondition: CurrentTestIndex must lie between 0 and Count-1 of the current, possibly
		/// re-sorted, list. Otherwise an ArgumentOutOfRangeException is thrown.
		/// </summary>
		public SelfCheck GetCurrentCheck()
		{
			return MyChecksToDo[CurrentTestIndex];
		}

		/// <summary>
		/// Adding an existing check or removing an absent one does nothing. For example,
		/// SetCheck(KeysTest, true) called twice leaves a single entry.
		/// </summary>
		public void SetCheck(SelfCheck check, bool include)
		{
			if (include && !MyChecksToDo.Contains(check))
			{
				MyChecksToDo.Add(check);
				return;
			}
			if (!include && MyChecksToDo.Contains(check))
			{
				MyChecksToDo.Remove(check);
			}
		}

		/// <summary>
		/// Raised once when an archive transfer finishes or fails. The fourth argument carries
		/// either a path or a failure code: "3" when the local zip fails, "5" for any other
		/// exception.
		/// </summary>
		public event EventHandler<EventArgsCopyLog> CopyLogsDone;

		/// <summary>
		/// Carries percent complete during the remote download only. Like CopyLogsDone, it is
		/// raised on a thread-pool thread, not on the UI thread.
		/// </summary>
		public event EventHandler<EventArgsProgress> CopyLogsProgress;

		/// <summary>
		/// Writes MyData unchanged as a zip into folder ifo and returns the full file name. It
		/// returns "2" if reading the serial number or writing throws, and "4" if MainFolderPath is
		/// missing. The existence check looks at MainFolderPath, not at ifo.
		/// </summary>
		public string SaveLogData(string ifo)
		{
			string text = "";
			string result = "";
			if (Directory.Exists(MainFolderPath))
			{
				try
				{
					// Dots and commas in the serial number become underscores, so "12.345,6"
					// becomes "12_345_6". The timestamp is followed directly by the serial number,
					// with no separator between them.
					text = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value;
					text = text.Replace(".", "_");
					text = text.Replace(",", "_");
					string fileName = Path.Combine(ifo, DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + text + "_remote_Selfchecks.zip");
					File.WriteAllBytes(fileName, MyData.ToArray());
					result = fileName;
					return result;
				}
				catch (Exception)
				{
					result = "2";
					return result;
				}
			}
			return "4";
		}

		/// <summary>
		/// Walks dir recursively. Each file becomes an entry whose name is its path relative to the
		/// starting folder, joined with "/". For example, Checks/a/b/x.pdf becomes entry
		/// "a/b/x.pdf". Files come first, then subfolders.
		/// </summary>
		private void AddFilesTo(ZipArchive zipA, string dir, string zipDir)
		{
			string[] files = Directory.GetFiles(dir);
			foreach (string fileName in files)
			{
				FileInfo fileInfo = new FileInfo(fileName);
				// At the top level zipDir is empty, so no leading "/" is added to the entry name.
				if (zipDir == "")
				{
					ZipFileExtensions.CreateEntryFromFile(zipA, fileName, fileInfo.Name);
				}
				else
				{
					ZipFileExtensions.CreateEntryFromFile(zipA, fileName, zipDir + "/" + fileInfo.Name);
				}
			}
			files = Directory.GetDirectories(dir);
			foreach (string dirName in files)
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(dirName);
				// Adds the separator only when zipDir is not empty, so first-level folders start
				// without a slash.
				AddFilesTo(zipA, dirName, zipDir + ((!(zipDir == "")) ? "/" : "") + directoryInfo.Name);
			}
		}

		/// <summary>
		/// Zips the entire MainFolderPath tree in memory. With intern set, the bytes are appended
		/// to MyData and location is ignored. Otherwise they are written to location, and any
		/// existing file there is replaced.
		/// </summary>
		public void CreateZipFile(string location, bool intern)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				// leaveOpen keeps memoryStream usable after the archive is disposed.
				ZipArchive zipA = new ZipArchive(memoryStream, ZipArchiveMode.Create, leaveOpen: true);
				AddFilesTo(zipA, MainFolderPath, "");
				// The archive must be disposed before ToArray, because ZipArchive writes its
				// central directory on disposal. Reading the stream earlier would give an
				// incomplete zip.
				zipA.Dispose();
				if (intern)
				{
					TempLogFileReady = true;
					MyData.AddRange(memoryStream.ToArray());
				}
				else
				{
					File.WriteAllBytes(location, memoryStream.ToArray());
				}
			}
		}

		/// <summary>
		/// Returns false without starting any work if a remote controller is offline. Otherwise it
		/// starts a background task and returns true at once. The real outcome arrives only through
		/// CopyLogsDone, so callers must subscribe before calling.
		/// </summary>
		public async Task<bool> CopyPDFs(string directory)
		{
			bool pc6done = false;
			string pc6FileName = "";
			if (MSRInterface.GetInstance is MSRRemote && !MSRInterface.GetInstance.IsOnline)
			{
				return false;
			}
			if (OptionsManagement.GetInstance.IsParaControl(true) && !(MSRInterface.GetInstance is MSRSimulation) && MSRInterface.GetInstance is MSRRemote && !MSRRemote.Instance.IsOnline)
			{
				return false;
			}
			// Not awaited. Every failure inside is caught and turned into a CopyLogsDone event
			// rather than an exception for the caller.
			Task.Run(async delegate
			{
				try
				{
					if (MSRInterface.GetInstance is MSRRemote)
					{
						// Remote path: asks the controller to prepare the service PDF archive,
						// then pulls it in requests of up to 8192 bytes. The ref parameters state,
						// data and remainingLen are overwritten on every File_Get call.
						MSRRemote.Instance.file_PrepareFile(coscomParaControl_Service_DeviceImplementation.FileTypeEnum.ServicePDFs);
						MyData.Clear();
						long FileLen = -1L;
						uint len = 8192u;
						byte state = 0;
						byte[] data = new byte[1];
						uint remainingLen = 0u;
						MSRRemote.Instance.File_Get(len, ref state, ref data, ref remainingLen);
						// State 1 means not ready yet, so the code polls every 300 ms until the
						// state changes.
						while (state == 1)
						{
							await Task.Delay(300);
							MSRRemote.Instance.File_Get(len, ref state, ref data, ref remainingLen);
						}
						// State 0 means a chunk has arrived. The current chunk is appended before
						// the next one is fetched, so the data from the call that ends the loop is
						// handled after it.
						while (state == 0)
						{
							MyData.AddRange(data);
							MSRRemote.Instance.File_Get(len, ref state, ref data, ref remainingLen);
							// The total length is taken from the first remainingLen seen after a
							// fetch and serves as the 100 percent reference for progress.
							if (FileLen == -1L)
							{
								FileLen = remainingLen;
							}
							// Percent done is 100 minus the remaining share. For example, FileLen
							// 81920 and remainingLen 40960 give 100 - 50 = 50.
							this.CopyLogsProgress?.Invoke(this, new EventArgsProgress((byte)(100 - (byte)((double)remainingLen / (double)FileLen * 100.0))));
						}
						// State 3 carries the final chunk. Only this state saves the archive and
						// raises CopyLogsDone on the remote path.
						if (state == 3)
						{
							MyData.AddRange(data);
							pc6FileName = SaveLogData(directory);
							pc6done = true;
							this.CopyLogsDone?.Invoke(this, new EventArgsCopyLog(pc6done, pc6FileName, successLocal: true, directory));
						}
					}
					else
					{
						// Local path: zips the whole Checks folder directly into the target
						// directory. CopyLogsDone reports the zip path after a fixed 3 second
						// delay.
						try
						{
							string customerName = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value;
							customerName = customerName.Replace(".", "_");
							customerName = customerName.Replace(",", "_");
							// Unlike SaveLogData, an underscore separates the timestamp from the
							// serial number here.
							string fileLocation = Path.Combine(directory, DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + "_" + customerName + "_Check_Reports.zip");
							CreateZipFile(fileLocation, intern: false);
							await Task.Delay(3000);
							this.CopyLogsDone?.Invoke(this, new EventArgsCopyLog(pc6done, pc6FileName, successLocal: true, fileLocation));
						}
						catch (Exception ex)
						{
							Logger.Instance.Log(Logger.LogLevel.ShortTerm, "error copying log 3: " + ex.Message + ", " + ex.StackTrace);
							this.CopyLogsDone?.Invoke(this, new EventArgsCopyLog(pc6done, pc6FileName, successLocal: false, "3"));
						}
					}
				}
				catch (Exception ex2)
				{
					// Catches failures from the remote path and from anything outside the inner
					// try, and reports them with code "5".
					Logger.Instance.Log(Logger.LogLevel.ShortTerm, "error copying log 3: " + ex2.Message + ", " + ex2.StackTrace);
					this.CopyLogsDone?.Invoke(this, new EventArgsCopyLog(pc6done, pc6FileName, successLocal: false, "5"));
				}
			});
			return true;
		}

		/// <summary>
		/// Builds the self-check report on A4-style pages: a logo, a title, the device identity,
		/// one section per selected check in enum order, and a fixed options table. It then saves
		/// the report and returns the path from Print.Save, or an empty or null value if saving
		/// failed. Transfer or copy errors after saving are swallowed and do not change the return
		/// value.
		/// </summary>
		public async Task<string> CreatePDF(string fileName)
		{
			PdfPen pen = new PdfPen(PdfBrushes.Black, (float)0.1);
			PdfStandardFont font = new PdfStandardFont(PdfFontFamily.TimesRoman, (float)8.0);
			PdfStandardFont boldFont = new PdfStandardFont(PdfFontFamily.TimesRoman, (float)8.0, PdfFontStyle.Bold);
			PdfStandardFont normalFont = new PdfStandardFont(PdfFontFamily.Courier, (float)8.0);
			PdfFont titleFont = new PdfStandardFont(font, (float)16.0);
			// The grey 79 is reused as the header background of every table. The grey 143 (color)
			// is the background of alternate table rows.
			PdfBrush footerBrush = new PdfSolidBrush(new PdfColor(79, 79, 79));
			PdfBrush color = new PdfSolidBrush(new PdfColor(143, 143, 143));
			PdfBrush backBrush = PdfBrushes.White;
			PdfDocument pdfDocument = new PdfDocument();
			PdfPage pdfPage = pdfDocument.Pages.Add();
			// The footer band is the bottom 30 points of the page. It is attached as the
			// document's bottom template, so it repeats on every page, including pages added by
			// table pagination.
			PdfPageTemplateElement pdfPageTemplateElement = new PdfPageTemplateElement(new RectangleF(new PointF(0f, pdfDocument.PageSettings.Height - 30f), new SizeF(pdfDocument.PageSettings.Width, 30f)));
			PdfPageNumberField pageNumberField = new PdfPageNumberField(font, footerBrush);
			PdfPageCountField pageCountField = new PdfPageCountField(font, footerBrush);
			PdfCompositeField pdfCompositeField = new PdfCompositeField(font, footerBrush, GuiHelper.GetString("Page") + " {0} " + GuiHelper.GetString("of") + " {1}", pageNumberField, pageCountField);
			((PdfAutomaticField)pdfCompositeField).Bounds = pdfPageTemplateElement.Bounds;
			// The footer is split into four quarter-width columns. The "Page x of y" field goes in
			// the fourth column at x = 3W/4. The fields are resolved for each page when the page
			// is rendered.
			pdfCompositeField.Draw(pdfPageTemplateElement.Graphics, new PointF(pdfPageTemplateElement.Width - pdfPageTemplateElement.Width / 4f, 15f));
			float columnWidth = pdfPageTemplateElement.Width / 4f;
			PdfStringFormat pdfStringFormat = new PdfStringFormat(PdfTextAlignment.Center);
			pdfPageTemplateElement.Graphics.DrawString("© " + DateTime.Now.Year + "Example Devices Ltd", font, footerBrush, new RectangleF(0f, 15f, columnWidth, pdfPageTemplateElement.Height - 15f), pdfStringFormat);
			pdfPageTemplateElement.Graphics.DrawString("service@vendor.example", font, footerBrush, new RectangleF(pdfPageTemplateElement.Width - 3f * (pdfPageTemplateElement.Width / 4f), 15f, columnWidth, pdfPageTemplateElement.Height - 15f), pdfStringFormat);
			pdfPageTemplateElement.Graphics.DrawString(GuiHelper.GetString("created") + " " + DateTime.Now.Day.ToString("00") + "." + DateTime.Now.Month.ToString("00") + "." + DateTime.Now.Year, font, footerBrush, new RectangleF(pdfPageTemplateElement.Width - 2f * (pdfPageTemplateElement.Width / 4f), 15f, columnWidth, pdfPageTemplateElement.Height - 15f), pdfStringFormat);
			pdfDocument.Template.Bottom = pdfPageTemplateElement;
			float logoWidth = 100f;
			PdfBitmap pdfBitmap = null;
			// The logo is loaded from a WPF pack resource embedded in the application assembly.
			Stream stream = Application.GetResourceStream(new Uri("pack://application:,,,/MCU_VI;Component/Files/quasano_logo.jpg")).Stream;
			pdfBitmap = new PdfBitmap(Image.FromStream(stream));
			// Page graphics start inside the left margin, so subtracting that margin centres the
			// logo on the physical page. The height keeps the bitmap's aspect ratio: a 400x100
			// bitmap drawn 100 wide becomes 25 high.
			pdfPage.Graphics.DrawImage(pdfBitmap, pdfPage.Size.Width / 2f - logoWidth / 2f - pdfDocument.PageSettings.Margins.Left, 5f, logoWidth, logoWidth / pdfBitmap.Width * pdfBitmap.Height);
			// cursorY is the vertical cursor. It starts 10 points below the logo, advances 15 per
			// text line and 25 after the title, and each table adds 5 above and 10 below.
			float cursorY = 10f + logoWidth / pdfBitmap.Width * pdfBitmap.Height;
			// Centred text rectangles span the page width minus both margins, which is the
			// drawable width of the page graphics.
			pdfPage.Graphics.DrawString(GuiHelper.GetString("SelfCheck"), titleFont, PdfBrushes.Black, new RectangleF(0f, cursorY, pdfPage.Size.Width - pdfDocument.PageSettings.Margins.Left - pdfDocument.PageSettings.Margins.Right, 25f), pdfStringFormat);
			cursorY += 25f;
			pdfPage.Graphics.DrawString(GuiHelper.GetString("TreadmillSerialNumberAndModelName") + ": " + OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof(OptionString)).ValueToString() + " sn. " + ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof(OptionString))).Value, font, PdfBrushes.Black, new PointF(0f, cursorY));
			cursorY += 15f;
			pdfPage.Graphics.DrawString(GuiHelper.GetString("CreationDate") + " " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), font, PdfBrushes.Black, new PointF(0f, cursorY));
			cursorY += 15f;
			PdfGrid pdfGrid;
			bool flag = true;
			// The sort fixes the section order as TouchText, KeysTest, DisplayTest, EStoppTest,
			// ElevationTest, SpeedTest, whatever order the checks were selected in.
			MyChecksToDo.Sort();
			// Each check reads its results from its own test singleton. Checks that were never run
			// still print whatever values those singletons hold.
			foreach (SelfCheck check in MyChecksToDo)
			{
				RectangleF bounds;
				switch (check)
				{
				case SelfCheck.SpeedTest:
				{
					pdfPage.Graphics.DrawString(GuiHelper.GetString("SpeedTestHeader"), boldFont, PdfBrushes.Black, new RectangleF(0f, cursorY, pdfPage.Size.Width - pdfDocument.PageSettings.Margins.Left - pdfDocument.PageSettings.Margins.Right, 25f), pdfStringFormat);
					cursorY += 15f;
					pdfPage.Graphics.DrawString(GuiHelper.GetString("BeltLength") + ": " + SpeedTest.Instance.BeltLength_mm + " cm", boldFont, PdfBrushes.Black, new RectangleF(0f, cursorY, pdfPage.Size.Width - pdfDocument.PageSettings.Margins.Left - pdfDocument.PageSettings.Margins.Right, 25f), pdfStringFormat);
					cursorY += 15f;
					// The two 260-point columns make the table 520 points wide. The same layout is
					// used for the key, touch and e-stop tables.
					pdfGrid = new PdfGrid();
					pdfGrid.Columns.Add(2);
					pdfGrid.Columns[0].Width = 260f;
					pdfGrid.Columns[1].Width = 260f;
					flag = true;
					pdfGrid.Headers.Add(1);
					PdfGridRow pdfGridRow = pdfGrid.Headers[0];
					pdfGridRow.Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(79, 79, 79));
					pdfGridRow.Style.TextBrush = new PdfSolidBrush(new PdfColor(byte.MaxValue, byte.MaxValue, byte.MaxValue));
					pdfGridRow.Cells[0].Value = GuiHelper.GetString("Speed");
					pdfGridRow.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
					pdfGridRow.Cells[0].Style.Borders.All = pen;
					pdfGridRow.Cells[1].Value = GuiHelper.GetString("MeasuredSpeed");
					pdfGridRow.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
					pdfGridRow.Cells[1].Style.Borders.All = pen;
					flag = true;
					// One row per measured target speed. The first column shows the target speed
					// in km/h with one decimal.
					foreach (SpeedValue key in SpeedTest.Instance.MeasuredSpeeds.Keys)
					{
						PdfGridRow pdfGridRow2 = pdfGrid.Rows.Add();
						// flag alternates after each row. True gives a white background with black
						// text, false gives grey with white text, so rows stripe starting with
						// white under the header.
						pdfGridRow2.Style.BackgroundBrush = (flag ? backBrush : color);
						pdfGridRow2.Style.TextBrush = (flag ? PdfBrushes.Black : PdfBrushes.White);
						pdfGridRow2.Cells[0].Value = key.GetValueString(SpeedValue.UnitType.kmh, 1) + " km/h";
						((PdfGridStyleBase)pdfGridRow2.Cells[0].Style).Font = normalFont;
						pdfGridRow2.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
						pdfGridRow2.Cells[0].Style.Borders.All = pen;
						// Measured values typed in by hand are labelled as manual input.
						// Otherwise, when the speed sensor option is on, the value is labelled as
						// a sensor reading.
						if (SpeedTest.Instance.MeasuredSpeeds[key].ManualInput)
						{
							pdfGridRow2.Cells[1].Value = SpeedTest.Instance.MeasuredSpeeds[key].SpeedValue.GetValueString(SpeedValue.UnitType.kmh, 1) + " km/h (" + GuiHelper.GetString("ManualInput") + ")";
						}
						else if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_SpeedSensor_146))
						{
							pdfGridRow2.Cells[1].Value = SpeedTest.Instance.MeasuredSpeeds[key].SpeedValue.GetValueString(SpeedValue.UnitType.kmh, 1) + " km/h (" + GuiHelper.GetString("SpeedSensorValue") + ")";
						}
						((PdfGridStyleBase)pdfGridRow2.Cells[1].Style).Font = normalFont;
						pdfGridRow2.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
						pdfGridRow2.Cells[1].Style.Borders.All = pen;
						flag = !flag;
					}
					// FitPage with Paginate lets a long table flow onto new pages. The header row
					// is repeated there because it is a grid header.
					PdfLightTableLayoutFormat pdfLightTableLayoutFormat = new PdfLightTableLayoutFormat();
					pdfLightTableLayoutFormat.Break = PdfLayoutBreakType.FitPage;
					pdfLightTableLayoutFormat.Layout = PdfLayoutType.Paginate;
					// The table starts 5 points below the cursor, leaving a gap under the section
					// heading.
					PdfLayoutResult pdfLayoutResult = pdfGrid.Draw(pdfPage, new PointF(0f, 5f + cursorY), pdfLightTableLayoutFormat);
					// Drawing may have added pages, so the page where the table ended becomes the
					// current page. Later text would otherwise land on an earlier page.
					pdfPage = pdfLayoutResult.Page;
					bounds = pdfLayoutResult.Bounds;
					// The cursor moves to 10 points below the table bottom on that last page,
					// ready for the next section.
					cursorY = bounds.Bottom + 10f;
					break;
				}
				case SelfCheck.DisplayTest:
					pdfPage.Graphics.DrawString(GuiHelper.GetString("DisplayTest"), boldFont, PdfBrushes.Black, new RectangleF(0f, cursorY, pdfPage.Size.Width - pdfDocument.PageSettings.Margins.Left - pdfDocument.PageSettings.Margins.Right, 25f), pdfStringFormat);
					cursorY += 15f;
					pdfPage.Graphics.DrawString("Testergebnis: " + (Displaytest.Instance.CheckOK ? GuiHelper.GetString("OK") : GuiHelper.GetString("NOK")), boldFont, PdfBrushes.Black, new RectangleF(0f, cursorY, pdfPage.Size.Width - pdfDocument.PageSettings.Margins.Left - pdfDocument.PageSettings.Margins.Right, 25f), pdfStringFormat);
					cursorY += 15f;
					break;
				case SelfCheck.EStoppTest:
				{
					pdfPage.Graphics.DrawString(GuiHelper.GetString("EStoppTest"), boldFont, PdfBrushes.Black, new RectangleF(0f, cursorY, pdfPage.Size.Width - pdfDocument.PageSettings.Margins.Left - pdfDocument.PageSettings.Margins.Right, 25f), pdfStringFormat);
					cursorY += 15f;
					pdfGrid = new PdfGrid();
					pdfGrid.Columns.Add(2);
					pdfGrid.Columns[0].Width = 260f;
					pdfGrid.Columns[1].Width = 260f;
					flag = true;
					pdfGrid.Headers.Add(1);
					PdfGridRow pdfGridRow = pdfGrid.Headers[0];
					pdfGridRow.Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(79, 79, 79));
					pdfGridRow.Style.TextBrush = new PdfSolidBrush(new PdfColor(byte.MaxValue, byte.MaxValue, byte.MaxValue));
					pdfGridRow.Cells[0].Value = GuiHelper.GetString("Function");
					pdfGridRow.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
					pdfGridRow.Cells[0].Style.Borders.All = pen;
					pdfGridRow.Cells[1].Value = GuiHelper.GetString("NoOccured");
					pdfGridRow.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
					pdfGridRow.Cells[1].Style.Borders.All = pen;
					flag = true;
					// The e-stop table always has four fixed rows: the e-stop count and the counts
					// for QS 1 to QS 3, each read from the e-stop test singleton.
					PdfGridRow pdfGridRow2 = pdfGrid.Rows.Add();
					pdfGridRow2.Style.BackgroundBrush = (flag ? backBrush : color);
					pdfGridRow2.Style.TextBrush = (flag ? PdfBrushes.Black : PdfBrushes.White);
					pdfGridRow2.Cells[0].Value = GuiHelper.GetString("EStop");
					((PdfGridStyleBase)pdfGridRow2.Cells[0].Style).Font = normalFont;
					pdfGridRow2.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
					pdfGridRow2.Cells[0].Style.Borders.All = pen;
					pdfGridRow2.Cells[1].Value = EStopptest.Instance.CountE_Stopp.ToString();
					((PdfGridStyleBase)pdfGridRow2.Cells[1].Style).Font = normalFont;
					pdfGridRow2.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
					pdfGridRow2.Cells[1].Style.Borders.All = pen;
					flag = !flag;
					PdfGridRow pdfGridRow3 = pdfGrid.Rows.Add();
					pdfGridRow3.Style.BackgroundBrush = (flag ? backBrush : color);
					pdfGridRow3.Style.TextBrush = (flag ? PdfBrushes.Black : PdfBrushes.White);
					pdfGridRow3.Cells[0].Value = "QS 1";
					((PdfGridStyleBase)pdfGridRow3.Cells[0].Style).Font = normalFont;
					pdfGridRow3.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
					pdfGridRow3.Cells[0].Style.Borders.All = pen;
					pdfGridRow3.Cells[1].Value = EStopptest.Instance.CountQS1.ToString();
					((PdfGridStyleBase)pdfGridRow3.Cells[1].Style).Font = normalFont;
					pdfGridRow3.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
					pdfGridRow3.Cells[1].Style.Borders.All = pen;
					flag = !flag;
					PdfGridRow pdfGridRow4 = pdfGrid.Rows.Add();
					pdfGridRow4.Style.BackgroundBrush = (flag ? backBrush : color);
					pdfGridRow4.Style.TextBrush = (flag ? PdfBrushes.Black : PdfBrushes.White);
					pdfGridRow4.Cells[0].Value = "QS 2";
					((PdfGridStyleBase)pdfGridRow4.Cells[0].Style).Font = normalFont;
					pdfGridRow4.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
					pdfGridRow4.Cells[0].Style.Borders.All = pen;
					pdfGridRow4.Cells[1].Value = EStopptest.Instance.CountQS2.ToString();
					((PdfGridStyleBase)pdfGridRow4.Cells[1].Style).Font = normalFont;
					pdfGridRow4.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
					pdfGridRow4.Cells[1].Style.Borders.All = pen;
					flag = !flag;
					PdfGridRow pdfGridRow5 = pdfGrid.Rows.Add();
					pdfGridRow5.Style.BackgroundBrush = (flag ? backBrush : color);
					pdfGridRow5.Style.TextBrush = (flag ? PdfBrushes.Black : PdfBrushes.White);
					pdfGridRow5.Cells[0].Value = "QS 3";
					((PdfGridStyleBase)pdfGridRow5.Cells[0].Style).Font = normalFont;
					pdfGridRow5.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
					pdfGridRow5.Cells[0].Style.Borders.All = pen;
					pdfGridRow5.Cells[1].Value = EStopptest.Instance.CountQS3.ToString();
					((PdfGridStyleBase)pdfGridRow5.Cells[1].Style).Font = normalFont;
					pdfGridRow5.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
					pdfGridRow5.Cells[1].Style.Borders.All = pen;
					flag = !flag;
					PdfLightTableLayoutFormat pdfLightTableLayoutFormat = new PdfLightTableLayoutFormat();
					pdfLightTableLayoutFormat.Break = PdfLayoutBreakType.FitPage;
					pdfLightTableLayoutFormat.Layout = PdfLayoutType.Paginate;
					PdfLayoutResult pdfLayoutResult = pdfGrid.Draw(pdfPage, new PointF(0f, 5f + cursorY), pdfLightTableLayoutFormat);
					pdfPage = pdfLayoutResult.Page;
					bounds = pdfLayoutResult.Bounds;
					cursorY = bounds.Bottom + 10f;
					break;
				}
				case SelfCheck.KeysTest:
				{
					pdfPage.Graphics.DrawString(GuiHelper.GetString("KeyTestHeader"), boldFont, PdfBrushes.Black, new RectangleF(0f, cursorY, pdfPage.Size.Width - pdfDocument.PageSettings.Margins.Left - pdfDocument.PageSettings.Margins.Right, 25f), pdfStringFormat);
					cursorY += 15f;
					pdfGrid = new PdfGrid();
					pdfGrid.Columns.Add(2);
					pdfGrid.Columns[0].Width = 260f;
					pdfGrid.Columns[1].Width = 260f;
					flag = true;
					pdfGrid.Headers.Add(1);
					PdfGridRow pdfGridRow = pdfGrid.Headers[0];
					pdfGridRow.Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(79, 79, 79));
					pdfGridRow.Style.TextBrush = new PdfSolidBrush(new PdfColor(byte.MaxValue, byte.MaxValue, byte.MaxValue));
					pdfGridRow.Cells[0].Value = GuiHelper.GetString("Key");
					pdfGridRow.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
					pdfGridRow.Cells[0].Style.Borders.All = pen;
					pdfGridRow.Cells[1].Value = GuiHelper.GetString("Triggered");
					pdfGridRow.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
					pdfGridRow.Cells[1].Style.Borders.All = pen;
					flag = true;
					// One row per key in TestOrder. The two state members WaitingForDone and
					// TestDone are skipped, and the key name is the enum member name, not
					// localized text.
					foreach (object value in Enum.GetValues(typeof(KeysTest.TestOrder)))
					{
						KeysTest.TestOrder key2 = (KeysTest.TestOrder)value;
						if (key2 != KeysTest.TestOrder.WaitingForDone && key2 != KeysTest.TestOrder.TestDone)
						{
							PdfGridRow pdfGridRow2 = pdfGrid.Rows.Add();
							pdfGridRow2.Style.BackgroundBrush = (flag ? backBrush : color);
							pdfGridRow2.Style.TextBrush = (flag ? PdfBrushes.Black : PdfBrushes.White);
							pdfGridRow2.Cells[0].Value = key2.ToString();
							((PdfGridStyleBase)pdfGridRow2.Cells[0].Style).Font = normalFont;
							pdfGridRow2.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
							pdfGridRow2.Cells[0].Style.Borders.All = pen;
							pdfGridRow2.Cells[1].Value = GuiHelper.GetString(KeysTest.Instance.Dones[key2] ? "yes" : "no");
							((PdfGridStyleBase)pdfGridRow2.Cells[1].Style).Font = normalFont;
							pdfGridRow2.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
							pdfGridRow2.Cells[1].Style.Borders.All = pen;
							flag = !flag;
						}
					}
					PdfLightTableLayoutFormat pdfLightTableLayoutFormat = new PdfLightTableLayoutFormat();
					pdfLightTableLayoutFormat.Break = PdfLayoutBreakType.FitPage;
					pdfLightTableLayoutFormat.Layout = PdfLayoutType.Paginate;
					PdfLayoutResult pdfLayoutResult = pdfGrid.Draw(pdfPage, new PointF(0f, 5f + cursorY), pdfLightTableLayoutFormat);
					pdfPage = pdfLayoutResult.Page;
					bounds = pdfLayoutResult.Bounds;
					cursorY = bounds.Bottom + 10f;
					break;
				}
				case SelfCheck.TouchText:
				{
					pdfPage.Graphics.DrawString(GuiHelper.GetString("TestTouchHeader"), boldFont, PdfBrushes.Black, new RectangleF(0f, cursorY, pdfPage.Size.Width - pdfDocument.PageSettings.Margins.Left - pdfDocument.PageSettings.Margins.Right, 25f), pdfStringFormat);
					cursorY += 15f;
					pdfGrid = new PdfGrid();
					pdfGrid.Columns.Add(2);
					pdfGrid.Columns[0].Width = 260f;
					pdfGrid.Columns[1].Width = 260f;
					flag = true;
					pdfGrid.Headers.Add(1);
					PdfGridRow pdfGridRow = pdfGrid.Headers[0];
					pdfGridRow.Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(79, 79, 79));
					pdfGridRow.Style.TextBrush = new PdfSolidBrush(new PdfColor(byte.MaxValue, byte.MaxValue, byte.MaxValue));
					pdfGridRow.Cells[0].Value = GuiHelper.GetString("Testpoint");
					pdfGridRow.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
					pdfGridRow.Cells[0].Style.Borders.All = pen;
					pdfGridRow.Cells[1].Value = GuiHelper.GetString("Coordinates");
					pdfGridRow.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
					pdfGridRow.Cells[1].Style.Borders.All = pen;
					flag = true;
					// One row per touch point in TestState, excluding Done. Each row shows whether
					// the touch was accepted, followed by its recorded X and Y coordinates.
					foreach (object stateValue in Enum.GetValues(typeof(TouchTest.TestState)))
					{
						TouchTest.TestState state = (TouchTest.TestState)stateValue;
						// The position labels here are fixed strings and are not passed through
						// GuiHelper.GetString, so they do not follow the interface language.
						if (state != TouchTest.TestState.Done)
						{
							PdfGridRow pdfGridRow2 = pdfGrid.Rows.Add();
							pdfGridRow2.Style.BackgroundBrush = (flag ? backBrush : color);
							pdfGridRow2.Style.TextBrush = (flag ? PdfBrushes.Black : PdfBrushes.White);
							string text = "";
							switch (state)
							{
							case TouchTest.TestState.UL:
								text = "Oben links";
								break;
							case TouchTest.TestState.UM:
								text = "Oben mitte";
								break;
							case TouchTest.TestState.UR:
								text = "Oben rechts";
								break;
							case TouchTest.TestState.BL:
								text = "Unten links";
								break;
							case TouchTest.TestState.MM:
								text = "Mitte mitte";
								break;
							case TouchTest.TestState.BR:
								text = "Unten rechts";
								break;
							case TouchTest.TestState.BM:
								text = "Unten mitte";
								break;
							}
							pdfGridRow2.Cells[0].Value = text;
							((PdfGridStyleBase)pdfGridRow2.Cells[0].Style).Font = normalFont;
							pdfGridRow2.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
							pdfGridRow2.Cells[0].Style.Borders.All = pen;
							pdfGridRow2.Cells[1].Value = GuiHelper.GetString(TouchTest.Instance.TouchesOk[state].Value ? "yes" : "no") + " (" + TouchTest.Instance.Touches[state].X + ", " + TouchTest.Instance.Touches[state].Y + ")";
							((PdfGridStyleBase)pdfGridRow2.Cells[1].Style).Font = normalFont;
							pdfGridRow2.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
							pdfGridRow2.Cells[1].Style.Borders.All = pen;
							flag = !flag;
						}
					}
					PdfLightTableLayoutFormat pdfLightTableLayoutFormat = new PdfLightTableLayoutFormat();
					pdfLightTableLayoutFormat.Break = PdfLayoutBreakType.FitPage;
					pdfLightTableLayoutFormat.Layout = PdfLayoutType.Paginate;
					PdfLayoutResult pdfLayoutResult = pdfGrid.Draw(pdfPage, new PointF(0f, 5f + cursorY), pdfLightTableLayoutFormat);
					pdfPage = pdfLayoutResult.Page;
					bounds = pdfLayoutResult.Bounds;
					cursorY = bounds.Bottom + 10f;
					break;
				}
				case SelfCheck.ElevationTest:
					pdfPage.Graphics.DrawString(GuiHelper.GetString("ElevationTest"), boldFont, PdfBrushes.Black, new RectangleF(0f, cursorY, pdfPage.Size.Width - pdfDocument.PageSettings.Margins.Left - pdfDocument.PageSettings.Margins.Right, 25f), pdfStringFormat);
					cursorY += 15f;
					// The unit suffix follows the elevation test's unit setting. Values are
					// formatted with two decimals, for example 12.5 becomes "12.50".
					pdfPage.Graphics.DrawString(GuiHelper.GetString("MinElevation") + " " + ElevationTest.Instance.MinElevationValue.ToString("N2") + " " + ((ElevationTest.Instance.ElevationUnit == ElevationTest.ElevationUnitTest.mm) ? "mm" : "%"), boldFont, PdfBrushes.Black, new RectangleF(0f, cursorY, pdfPage.Size.Width - pdfDocument.PageSettings.Margins.Left - pdfDocument.PageSettings.Margins.Right, 25f), pdfStringFormat);
					cursorY += 15f;
					pdfPage.Graphics.DrawString(GuiHelper.GetString("IncrementsAtMin") + ": " + ElevationTest.Instance.MinActualElevationIncrements, boldFont, PdfBrushes.Black, new RectangleF(0f, cursorY, pdfPage.Size.Width - pdfDocument.PageSettings.Margins.Left - pdfDocument.PageSettings.Margins.Right, 25f), pdfStringFormat);
					cursorY += 15f;
					pdfPage.Graphics.DrawString(GuiHelper.GetString("MaxElevation") + " " + ElevationTest.Instance.MaxElevationValue.ToString("N2") + " " + ((ElevationTest.Instance.ElevationUnit == ElevationTest.ElevationUnitTest.mm) ? "mm" : "%"), boldFont, PdfBrushes.Black, new RectangleF(0f, cursorY, pdfPage.Size.Width - pdfDocument.PageSettings.Margins.Left - pdfDocument.PageSettings.Margins.Right, 25f), pdfStringFormat);
					cursorY += 15f;
					pdfPage.Graphics.DrawString(GuiHelper.GetString("IncrementsAtMax") + ": " + ElevationTest.Instance.MaxActualElevationIncrements, boldFont, PdfBrushes.Black, new RectangleF(0f, cursorY, pdfPage.Size.Width - pdfDocument.PageSettings.Margins.Left - pdfDocument.PageSettings.Margins.Right, 25f), pdfStringFormat);
					cursorY += 15f;
					break;
				}
			}
			pdfPage.Graphics.DrawString(GuiHelper.GetString("Options"), boldFont, PdfBrushes.Black, new RectangleF(0f, cursorY, pdfPage.Size.Width - pdfDocument.PageSettings.Margins.Left - pdfDocument.PageSettings.Margins.Right, 25f), pdfStringFormat);
			cursorY += 15f;
			// The options table lists a fixed set of twelve options in this order, whichever
			// checks were selected.
			List<Option> list = new List<Option>();
			list.Add(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MSR_TotalDistance_114));
			list.Add(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MSR_TotallUpNUC_111));
			list.Add(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MSR_TotalRunTimeBeltOnly_110));
			list.Add(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersion_001));
			list.Add(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersionMSR_002));
			list.Add(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ImageVersion_004));
			list.Add(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_SpeedSensor_146));
			list.Add(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_SpeedIncrements_149));
			list.Add(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_OilIntervall_130));
			list.Add(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_ServiceInterval_131));
			list.Add(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MSR_TotalElevationTime_112));
			list.Add(OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxFUSpeed_144));
			pdfGrid = new PdfGrid();
			// Only the first and third column widths are set. The name column gets the remaining
			// width.
			pdfGrid.Columns.Add(3);
			pdfGrid.Columns[0].Width = 55f;
			pdfGrid.Columns[2].Width = 95f;
			pdfGrid.Headers.Add(1);
			PdfGridRow pdfGridRow6 = pdfGrid.Headers[0];
			pdfGridRow6.Style.BackgroundBrush = new PdfSolidBrush(new PdfColor(79, 79, 79));
			pdfGridRow6.Style.TextBrush = new PdfSolidBrush(new PdfColor(byte.MaxValue, byte.MaxValue, byte.MaxValue));
			pdfGridRow6.Cells[0].Value = GuiHelper.GetString("Number");
			pdfGridRow6.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
			pdfGridRow6.Cells[0].Style.Borders.All = pen;
			pdfGridRow6.Cells[1].Value = GuiHelper.GetString("Name");
			pdfGridRow6.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
			pdfGridRow6.Cells[1].Style.Borders.All = pen;
			pdfGridRow6.Cells[2].Value = GuiHelper.GetString("Value");
			pdfGridRow6.Cells[2].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
			pdfGridRow6.Cells[2].Style.Borders.All = pen;
			flag = true;
			foreach (Option item in list)
			{
				PdfGridRow pdfGridRow7 = pdfGrid.Rows.Add();
				pdfGridRow7.Style.BackgroundBrush = (flag ? backBrush : color);
				pdfGridRow7.Style.TextBrush = (flag ? PdfBrushes.Black : PdfBrushes.White);
				// The option number is zero-padded to three digits, so option 7 prints as "007".
				pdfGridRow7.Cells[0].Value = ((int)item.OptionNumber).ToString("000");
				pdfGridRow7.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
				pdfGridRow7.Cells[0].Style.Borders.All = pen;
				// The name is shown in the current display language. If the option has no name in
				// that language, the cell is left empty.
				pdfGridRow7.Cells[1].Value = (item.OptionName.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage) ? item.OptionName[DisplayOptionsManagement.GetInstance.CurrentLanguage] : "");
				pdfGridRow7.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
				pdfGridRow7.Cells[1].Style.Borders.All = pen;
				pdfGridRow7.Cells[2].Value = item.ValueToString();
				pdfGridRow7.Cells[2].Style.CellPadding = new PdfPaddings(5f, 0f, 0f, 0f);
				pdfGridRow7.Cells[2].Style.Borders.All = pen;
				flag = !flag;
			}
			PdfLightTableLayoutFormat pdfLightTableLayoutFormat2 = new PdfLightTableLayoutFormat();
			pdfLightTableLayoutFormat2.Break = PdfLayoutBreakType.FitPage;
			pdfLightTableLayoutFormat2.Layout = PdfLayoutType.Paginate;
			// Unlike the check tables, this grid starts right at the cursor, without the extra
			// 5-point gap.
			PdfLayoutResult pdfLayoutResult2 = pdfGrid.Draw(pdfPage, new PointF(0f, cursorY), pdfLightTableLayoutFormat2);
			pdfPage = pdfLayoutResult2.Page;
			string savedPath = string.Empty;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				// The document is serialized into memory before Close releases it. The same bytes
				// are then handed to Print.Save and, on non-UT devices, streamed to the remote
				// controller.
				pdfDocument.Save(memoryStream);
				pdfDocument.Close(completely: true);
				// Print.Save is called with usbPath set. Its returned path decides whether any
				// transfer or copy follows.
				savedPath = await Print.Save(memoryStream, fileName, usbPath: true);
				try
				{
					if (savedPath != null && savedPath != "")
					{
						// Non-UT devices send the PDF to the remote controller. UT devices instead
						// copy the saved file into the local Checks folder, where a later
						// CreateZipFile archive picks it up.
						if (!OptionsManagement.GetInstance.IsUT)
						{
							// The file name is sent first as a separate transfer with marker 99,
							// before any content block.
							MSRRemote.Instance.Update_TransferUpdateFile(Encoding.UTF8.GetBytes(new FileInfo(savedPath).Name), 99, 4, null);
							byte[] pdfBytes = memoryStream.ToArray();
							uint offset = 0u;
							// Content goes out in 102400-byte blocks. A 250000-byte PDF is sent as
							// a full block with marker 0, a full block with marker 1, and a final
							// 45200-byte block with marker 2.
							byte[] block = new byte[102400];
							while (offset < pdfBytes.Length)
							{
								if (MSRRemote.Instance.IsOnline)
								{
									// The last block is the one that reaches or passes the end of
									// the file. It is cut to the exact remaining size. A PDF of
									// 102400 bytes or less goes out as a single block with marker
									// 2.
									if (offset + 102400 >= pdfBytes.Length)
									{
										block = new byte[pdfBytes.Length - offset];
										Array.Copy(pdfBytes, offset, block, 0L, pdfBytes.Length - offset);
										MSRRemote.Instance.Update_TransferUpdateFile(block, 2, 4, null);
										offset = (uint)pdfBytes.Length;
									}
									else
									{
										Array.Copy(pdfBytes, offset, block, 0L, 102400L);
										// Marker 0 is used only for the block at offset 0. Every
										// later full block is sent with marker 1.
										MSRRemote.Instance.Update_TransferUpdateFile(block, (byte)((offset != 0) ? 1 : 0), 4, null);
										offset += 102400;
									}
									continue;
								}
								// The loop stops as soon as the controller reports offline. Blocks
								// already sent stay sent, and no final block follows.
								break;
							}
						}
						else
						{
							// File.Copy does not overwrite, so an existing file of the same name
							// throws. The empty catch below swallows that exception, and the path
							// is still returned.
							File.Copy(savedPath, Path.Combine(MainFolderPath, new FileInfo(savedPath).Name));
						}
					}
				}
				catch (Exception)
				{
				}
				// The path from Print.Save is returned whether or not the transfer or copy
				// succeeded.
				return savedPath;
			}
		}
	}
}
