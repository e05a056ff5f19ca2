/*
 * Records a workout as a stream of timed samples and turns them into files, tables and profiles. A
 * background task started in the constructor takes a sample every 100 ms or every second while
 * recording is on. Each sample goes through AddRecordData, which appends it to the in-memory list,
 * folds it into running totals for the whole run and for the current profile step, adds an XML
 * line and writes a CSV row. Profile state events from the running-machine controller open the
 * per-run CSV at start, build a block of step summary lines for the monthly all-time log during
 * the run, and write that block and close the CSV at stop. When the machine is driven remotely,
 * samples and log files come from the remote unit instead and are pulled in chunks into a shared
 * byte buffer. The stored records also feed PDF tables, profile conversion and zip exports to a
 * USB folder.
 */
using MCU_VI.GUI.Common;
using MCU_VI.GUI.Common.ValueConverter;
using MCU_VI.GUI.Screens;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication.Protocols.Remote;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Basic;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.HeartRate;
using MCU_VI.Logic.Service;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Grid;
using Syncfusion.Pdf.Graphics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace MCU_VI.Logic.Recording
{
  /// <summary>
  /// Recording of a workout
  /// </summary>
  public class WorkoutRecording
  {
    /// <summary>
    /// When true the sampling task runs every 100 ms, and CSV and PDF times are written in tenths
    /// of a second; when false it runs once per second. WorkoutRecording_ValueChanged keeps it in
    /// step with the high-frequency option.
    /// </summary>
    public bool FastRecording;
    /// <summary>
    /// Background sampling loop started in the constructor; it ends when AbortTask is set, and app
    /// close waits for it.
    /// </summary>
    private Task TimeStampTask;
    private bool AbortTask;
    /// <summary>
    /// Shared by every read, copy and write of the all-time log and its backup, so a read never
    /// meets a file that is being replaced.
    /// </summary>
    private static object LockAllTimeLogFile = new object();
    /// <summary>
    /// Text of the all-time log files fetched from the remote unit, keyed by zip entry name; the
    /// year and month lists read these keys as backslash-separated paths. Static, so every reader
    /// sees the last download.
    /// </summary>
    private static Dictionary<string, string> AllTimeLogPC6 = new Dictionary<string, string>();
    /// <summary>
    /// Collects the lines of the running workout's all-time log block; at stop the block goes into
    /// the file in one piece and is then cleared.
    /// </summary>
    private StringBuilder CurrentWorkoutAllTimeLog;
    private int LastTotalTimeWritten_Test;
    /// <summary>
    /// Set when a pause or stop happened while the machine reported an emergency stop or quick
    /// stop; at stop it adds a quick-stop marker under the last step line.
    /// </summary>
    public bool PauseOrStopWasWith_EStop_or_Quickstop;
    /// <summary>
    /// Starts as the Workouts root; at each new run it is replaced by that run's timestamped
    /// subfolder, where the CSV file is created.
    /// </summary>
    internal DirectoryInfo MyDirectoryInfoWorkout;
    /// <summary>
    /// Open CSV file of the current run, null between runs; AddRecordData writes rows only while it
    /// is set.
    /// </summary>
    private StreamWriter MyCSVStreamWriter;
    /// <summary>
    /// One &lt;rec&gt; line per sample in the remote string format; cleared at start and at stop.
    /// </summary>
    private StringBuilder MyCSVXML;
    /// <summary>
    /// Target commands received during the run, in order of profile time; used to rebuild a profile
    /// and cleared at stop.
    /// </summary>
    private List<WorkoutRecording.cCommands> ControlCommands;
    private uint LatestHeartRate;
    /// <summary>
    /// RR intervals and step lengths arrive by event between samples; they are gathered here under
    /// lock(this), and each sample takes and empties both lists, so each value is stored with the
    /// next sample taken.
    /// </summary>
    private List<ushort> RRIntervallsSinceLastTimeStamp;
    private List<ushort> StepLengthssSinceLastTimeStamp;
    private bool MyIsRecording;
    /// <summary>
    /// Sample being built or just stored; AddRecordData reads this field, so it is assigned right
    /// before every call to it.
    /// </summary>
    private WorkoutRecord CurrentRecord;
    /// <summary>
    /// All samples of the current run in arrival order; GetRecordAt and GetRecordAtDistance search
    /// it on the assumption that times and distances do not fall along the list.
    /// </summary>
    private List<WorkoutRecord> CurrentRecords;
    /// <summary>
    /// Slot 0 holds totals for the whole run; slot i + 1 holds totals for profile step i. Rebuilt
    /// with one slot per profile step at start, on a profile change and on Reset; the removal loops
    /// stop at one, so slot 0 is never removed.
    /// </summary>
    internal List<CurrentWorkoutValuesType> CurrentSummValues;
    /// <summary>
    /// Totals gathered while the controller is in cooldown, kept apart from the step slots and
    /// written as a CD line at stop.
    /// </summary>
    internal CurrentWorkoutValuesType CurrentCooldown;
    /// <summary>
    /// Bytes of the last file downloaded from the remote unit; the chunk loops fill it and SaveData
    /// writes it out. Static and shared by every download, so two downloads at once would mix their
    /// data.
    /// </summary>
    internal static List<byte> MyData = new List<byte>();
    /// <summary>
    /// Guards CurrentRecords and the totals fed with it against the sampling task, remote records
    /// and readers such as printing.
    /// </summary>
    private object LockObjectRecords;
    /// <summary>
    /// Separator between record strings in getAllRecords and AddRecordsFromTerminal.
    /// </summary>
    private char ETX = '\u0003';
    /// <summary>
    /// Number of run folders that CheckWorkoutCount keeps under Workouts.
    /// </summary>
    private int MaxWorkoutDirs = 20;
    private bool MyTempLogFileReady;
    private static WorkoutRecording TheInstance = (WorkoutRecording) null;
    /// <summary>
    /// Makes the null check and creation in GetInstance one step, so two threads cannot each build
    /// an instance.
    /// </summary>
    private static object LockGetInstance = new object();

    /// <summary>
    /// Raised after each sample is stored, from the sampling task or from the remote record
    /// handler, with the new record as argument.
    /// </summary>
    public event EventHandler<WorkoutRecording.NewWorkoutRecordEventArgs> NewWorkoutRecord;

    /// <summary>
    /// Private, so the one instance comes from GetInstance. Subscribes to heart rate, app close,
    /// machine interface, controller, step and rating events, creates the data folders, and starts
    /// the sampling task, which keeps running until app close.
    /// </summary>
    private WorkoutRecording()
    {
      this.FastRecording = true;
      this.CurrentWorkoutAllTimeLog = new StringBuilder();
      this.MyCSVXML = new StringBuilder();
      this.ControlCommands = new List<WorkoutRecording.cCommands>();
      this.RRIntervallsSinceLastTimeStamp = new List<ushort>();
      this.StepLengthssSinceLastTimeStamp = new List<ushort>();
      this.CurrentRecords = new List<WorkoutRecord>();
      this.LockObjectRecords = new object();
      HeartRateManager.Instance.HeartRateChanged += new EventHandler<HeartRateEventArgs>(this.Heartrate_HeartRateChanged);
      GuiHelper.AppIsClosing += new EventHandler(this.GuiHelper_AppIsClosing);
      this.CurrentSummValues = new List<CurrentWorkoutValuesType>();
      this.CurrentSummValues.Add(new CurrentWorkoutValuesType());
      this.CurrentCooldown = new CurrentWorkoutValuesType();
      MSRInterface.ActiveInstanceChanged += new EventHandler<MSRInterface.EventArgsInstanceChanged>(this.MSRInterface_ActiveInstanceChanged);
      // Calls the handler with the current interface as both old and new so the first instance
      // gets hooked up; removing a handler that was never added has no effect, so the unsubscribe
      // half does nothing here.
      this.MSRInterface_ActiveInstanceChanged((object) this, new MSRInterface.EventArgsInstanceChanged(MSRInterface.GetInstance, MSRInterface.GetInstance));
      RMControl.ActiveInstanceChanged += new EventHandler<RMControl.EventArgsInstanceChanged>(this.RMControl_ActiveInstanceChanged);
      // Same start-up call for the controller; the handler skips the unsubscribe when the old
      // instance is null.
      this.RMControl_ActiveInstanceChanged((object) this, new RMControl.EventArgsInstanceChanged(RMControl.GetInstance, RMControl.GetInstance));
      WorkoutSteps.Instance.StepsChanged += new EventHandler<WorkoutSteps.StepsEventArgs>(this.Instance_StepsChanged);
      RatingScale.Instance.PointAdded += new EventHandler<RatingScale.EventAgsRating>(this.Instance_PointAdded);
      RatingScale.Instance.PointRemoved += new EventHandler<RatingScale.EventAgsRating>(this.Instance_PointRemoved);
      // Folder creation errors are only logged; the log path getters create the folders again when
      // they are needed.
      try
      {
        this.MyDirectoryInfoWorkout = new DirectoryInfo(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Workouts"));
        if (!this.MyDirectoryInfoWorkout.Exists)
          this.MyDirectoryInfoWorkout.Create();
        DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog"));
        if (!directoryInfo.Exists)
          directoryInfo.Create();
      }
      catch (Exception ex)
      {
        Logger.Instance.Log(Logger.LogLevel.ErrorLog, "error creating data folder: " + ex.Message);
      }
      // Follows later changes of the high-frequency option; the next line reads its value at
      // construction.
      OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_HighFrequency_WorkoutData_360).ValueChanged += new EventHandler(this.WorkoutRecording_ValueChanged);
      this.FastRecording = OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_HighFrequency_WorkoutData_360);
      DateTime start;
      // Sampling loop: every pass takes a sample when recording is on and then sleeps out the rest
      // of the period, so samples keep a steady rate. With FastRecording a pass that took 30 ms
      // sleeps 70 ms; a pass slower than the period does not sleep at all.
      this.TimeStampTask = new Task((Action) (() =>
      {
        int lastTime = 0;
        while (!this.AbortTask)
        {
          start = DateTime.Now;
          if (this.IsRecording)
          {
            // MakeTimeStamp runs under lock(this), and the Pulse wakes a thread waiting in
            // AddRecordIfNotDoneYet once the new sample is stored.
            lock (this)
            {
              this.MakeTimeStamp(ref lastTime);
              Monitor.Pulse((object) this);
            }
          }
          // The period is read on every pass, so a change of FastRecording takes effect on the
          // next sample.
          int sleepTime = (int) ((this.FastRecording ? 100 : 1000) - DateTime.Now.Subtract(start).TotalMilliseconds);
          if (sleepTime > 0)
            Thread.Sleep(sleepTime);
        }
      }));
      this.TimeStampTask.Start();
    }

    private void WorkoutRecording_ValueChanged(object sender, EventArgs e)
    {
      this.FastRecording = OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_HighFrequency_WorkoutData_360);
    }

    /// <summary>
    /// Ends the sampling loop on app close: the flag stops further passes, and the wait gives the
    /// current pass up to one second to finish before the task reference is dropped.
    /// </summary>
    private void GuiHelper_AppIsClosing(object sender, EventArgs e)
    {
      this.AbortTask = true;
      lock (this)
      {
        if (this.TimeStampTask != null)
        {
          this.TimeStampTask.Wait(1000);
          this.TimeStampTask = (Task) null;
        }
      }
    }

    /// <summary>
    /// A removed rating clears the rating of the record found for one second before the rating's
    /// time; when no record is found there is nothing to clear.
    /// </summary>
    private void Instance_PointRemoved(object sender, RatingScale.EventAgsRating e)
    {
      WorkoutRecord recordAt = this.GetRecordAt(e.NewBorgValue.Time - 1);
      if (recordAt == null)
        return;
      recordAt.Borg = (RatingValue) null;
    }

    /// <summary>
    /// Mirrors Instance_PointRemoved: the new rating is put on the record found for one second
    /// before its time.
    /// </summary>
    private void Instance_PointAdded(object sender, RatingScale.EventAgsRating e)
    {
      WorkoutRecord recordAt = this.GetRecordAt(e.NewBorgValue.Time - 1);
      if (recordAt == null)
        return;
      recordAt.Borg = e.NewBorgValue;
    }

    /// <summary>
    /// Moves subscriptions to the new interface: record events only when the interface is a remote
    /// one, target events for any interface.
    /// </summary>
    private void MSRInterface_ActiveInstanceChanged(
      object sender,
      MSRInterface.EventArgsInstanceChanged e)
    {
      if (e.OldInstance is MSRRemote)
        ((MSRRemote) e.OldInstance).NewWorkoutRecord -= new EventHandler<WorkoutRecordEventArgs>(this.Instance_NewWorkoutRecord);
      if (e.NewInstance is MSRRemote)
        ((MSRRemote) e.NewInstance).NewWorkoutRecord += new EventHandler<WorkoutRecordEventArgs>(this.Instance_NewWorkoutRecord);
      e.OldInstance.NewTarget -= new EventHandler<NewTargetEventArgs>(this.GetInstance_NewTarget);
      e.NewInstance.NewTarget += new EventHandler<NewTargetEventArgs>(this.GetInstance_NewTarget);
    }

    /// <summary>
    /// Moves the profile-state and step-change subscriptions to the new controller; any exception
    /// here is swallowed.
    /// </summary>
    private void RMControl_ActiveInstanceChanged(object sender, RMControl.EventArgsInstanceChanged e)
    {
      try
      {
        if (e.OldInstance != null)
          e.OldInstance.CurrentProfileStateChanged -= new EventHandler<ProfileStateChangedEventArgs>(this.GetInstance_CurrentProfileStateChanged);
        e.NewInstance.CurrentProfileStateChanged += new EventHandler<ProfileStateChangedEventArgs>(this.GetInstance_CurrentProfileStateChanged);
        if (e.OldInstance != null)
          e.OldInstance.ProfileStepChanged -= new EventHandler(this.Instance_ProfileStepChanged);
        e.NewInstance.ProfileStepChanged += new EventHandler(this.Instance_ProfileStepChanged);
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Path of this month's all-time log, AllTimeLog\year\month\Log.txt, creating missing folders
    /// on the way; the month has no leading zero, so March gives folder 3.
    /// </summary>
    private string getAllTimeLogFileName
    {
      get
      {
        if (!Directory.Exists(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog")))
          Directory.CreateDirectory(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog"));
        if (!Directory.Exists(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog", DateTime.Now.Year.ToString())))
          Directory.CreateDirectory(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog", DateTime.Now.Year.ToString()));
        if (!Directory.Exists(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog", DateTime.Now.Year.ToString(), ((int) (byte) DateTime.Now.Month).ToString())))
          Directory.CreateDirectory(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog", DateTime.Now.Year.ToString(), ((int) (byte) DateTime.Now.Month).ToString()));
        return Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog", DateTime.Now.Year.ToString(), ((int) (byte) DateTime.Now.Month).ToString(), "Log.txt");
      }
    }

    /// <summary>
    /// Same layout under AllTimeLog_backup; AddLineToAllTimeLog copies the log there before each
    /// replacement, so it holds the version before the last write.
    /// </summary>
    private string getAllTimeLogFileNameBackup
    {
      get
      {
        if (!Directory.Exists(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog_backup")))
          Directory.CreateDirectory(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog_backup"));
        if (!Directory.Exists(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog_backup", DateTime.Now.Year.ToString())))
          Directory.CreateDirectory(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog_backup", DateTime.Now.Year.ToString()));
        if (!Directory.Exists(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog_backup", DateTime.Now.Year.ToString(), ((int) (byte) DateTime.Now.Month).ToString())))
          Directory.CreateDirectory(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog_backup", DateTime.Now.Year.ToString(), ((int) (byte) DateTime.Now.Month).ToString()));
        return Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog_backup", DateTime.Now.Year.ToString(), ((int) (byte) DateTime.Now.Month).ToString(), "Log.txt");
      }
    }

    /// <summary>
    /// Downloads the all-time log archive from the remote unit into MyData and unpacks each zip
    /// entry into AllTimeLogPC6 as UTF-8 text. Errors end the download silently, keeping whatever
    /// entries were stored so far.
    /// </summary>
    public async Task LoadPC6_AllTimeLog()
    {
      try
      {
        WorkoutRecording.AllTimeLogPC6.Clear();
        MSRRemote.Instance.file_PrepareFile(coscomParaControl_Service_DeviceImplementation.FileTypeEnum.AllTime);
        WorkoutRecording.MyData.Clear();
        long FileLen = -1;
        byte LastSendProgress = 0;
        await Task.Run(async () =>
        {
          try
          {
            // Chunks of up to 8192 bytes are asked for; File_Get fills state, data and
            // remainingLen through its ref parameters.
            uint requestLength = 8192;
            byte state = 0;
            byte[] data = new byte[1];
            uint remainingLen = 0;
            MSRRemote.Instance.File_Get(requestLength, ref state, ref data, ref remainingLen);
            // While state is 1 the loop waits 300 ms and asks again, without keeping the data of
            // that call.
            while (state == (byte) 1)
            {
              await Task.Delay(300);
              MSRRemote.Instance.File_Get(requestLength, ref state, ref data, ref remainingLen);
            }
            // State 0 delivers a chunk that is kept before the next request. The first
            // remainingLen seen becomes FileLen, the base for progress: with FileLen 81920 and
            // 40960 left, the inner cast gives 50 and progress reports 50. The event is raised
            // only when the whole percent changes.
            while (state == (byte) 0)
            {
              WorkoutRecording.MyData.AddRange((IEnumerable<byte>) data);
              MSRRemote.Instance.File_Get(requestLength, ref state, ref data, ref remainingLen);
              if (FileLen == -1L)
                FileLen = (long) remainingLen;
              byte progress = (byte) (100.0 - (double) (byte) ((double) remainingLen / (double) FileLen * 100.0));
              if ((int) progress != (int) LastSendProgress)
              {
                LastSendProgress = progress;
                this.CopyWorkoutsProgress?.Invoke((object) this, new EventArgsProgress(progress));
              }
            }
            // State 3 delivers the last chunk; only then is the buffer read as a zip. Any other
            // state ends the download without storing anything.
            if (state == (byte) 3)
            {
              WorkoutRecording.MyData.AddRange((IEnumerable<byte>) data);
              using (MemoryStream zipFileStream = new MemoryStream(WorkoutRecording.MyData.ToArray()))
              {
                using (ZipArchive zipArchive = new ZipArchive((Stream) zipFileStream, ZipArchiveMode.Read))
                {
                  foreach (ZipArchiveEntry entry in zipArchive.Entries)
                  {
                    Stream open = entry.Open();
                    byte[] buffer = new byte[entry.Length];
                    open.Read(buffer, 0, buffer.Length);
                    // Add throws on a repeated entry name; the catch around it then ends the load
                    // with the entries stored so far.
                    WorkoutRecording.AllTimeLogPC6.Add(entry.FullName, Encoding.UTF8.GetString(buffer));
                  }
                }
              }
            }
          }
          catch (Exception ex)
          {
          }
        });
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Fills ProfileTable with the log of one month and returns its text, or an empty string when
    /// there is none. In remote mode the text comes from the last download; otherwise it comes from
    /// the local file, with the backup tried when the file holds NUL characters.
    /// </summary>
    public static string GetAllTimeLogFileContent(
      int year,
      int month,
      ref Grid ProfileTable)
    {
      FontFamily fontFamily = new FontFamily("Arial");
      string path = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog", year.ToString(), month.ToString(), "Log.txt");
      string allText = "";
      // In remote mode the dictionary key that ends the local-style path is used; a NUL in its
      // text means no usable log, and a message row takes the table's place.
      if (OptionsManagement.GetInstance.IsParaControl())
      {
        foreach (string key in WorkoutRecording.AllTimeLogPC6.Keys)
        {
          if (path.EndsWith(key))
          {
            allText = WorkoutRecording.AllTimeLogPC6[key];
            if (allText.Contains("\0"))
            {
              allText = "";
              Logger.Instance.Log(Logger.LogLevel.ErrorLog, "Detected null bytes: in sent all time log file!");
              ProfileTable.RowDefinitions.Add(new RowDefinition());
              TextBlock element = new TextBlock();
              element.FontFamily = fontFamily;
              element.FontWeight = FontWeights.Bold;
              element.HorizontalAlignment = HorizontalAlignment.Left;
              element.FontStretch = FontStretches.Condensed;
              element.FontSize = 20.0;
              element.SetValue(Grid.ColumnSpanProperty, (object) 10);
              element.SetValue(Grid.RowProperty, (object) (ProfileTable.RowDefinitions.Count - 1));
              element.SetValue(Grid.ColumnProperty, (object) 0);
              element.Text = GuiHelper.GetString("WorkoutLogDataMissingCheckMainTerminal");
              ProfileTable.Children.Add((UIElement) element);
            }
            break;
          }
        }
      }
      else if (File.Exists(path))
      {
        // Read under the shared lock so AddLineToAllTimeLog cannot replace the file mid-read.
        lock (WorkoutRecording.LockAllTimeLogFile)
          allText = File.ReadAllText(path);
        // A NUL character marks a damaged file; the backup of the same month is tried instead.
        if (allText.Contains("\0"))
        {
          string fileNameBackup = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog_backup", year.ToString(), month.ToString(), "Log.txt");
          if (File.Exists(fileNameBackup))
          {
            lock (WorkoutRecording.LockAllTimeLogFile)
              allText = File.ReadAllText(fileNameBackup);
            // A backup with NUL characters gives no text and a message row; a clean backup is
            // shown as the log and a popup is raised.
            if (allText.Contains("\0"))
            {
              allText = "";
              Logger.Instance.Log(Logger.LogLevel.ErrorLog, "Detected null bytes: Alltime log backup file used!");
              ProfileTable.RowDefinitions.Add(new RowDefinition());
              TextBlock element = new TextBlock();
              element.FontFamily = fontFamily;
              element.FontWeight = FontWeights.Bold;
              element.HorizontalAlignment = HorizontalAlignment.Left;
              element.FontStretch = FontStretches.Condensed;
              element.FontSize = 20.0;
              element.SetValue(Grid.ColumnSpanProperty, (object) 10);
              element.SetValue(Grid.RowProperty, (object) (ProfileTable.RowDefinitions.Count - 1));
              element.SetValue(Grid.ColumnProperty, (object) 0);
              element.Text = GuiHelper.GetString("WorkoutLogDataMissingNoBackup");
              ProfileTable.Children.Add((UIElement) element);
            }
            else
            {
              Logger.Instance.Log(Logger.LogLevel.ErrorLog, "Detected null bytes: Alltime log backup file also corrupted!");
              GuiHelper.SetPopup(GuiHelper.GetString("WorkoutLogDataMissingNoBackup"), 8U);
            }
          }
          else
          {
            // No backup file: no text and a message row spanning the table.
            allText = "";
            Logger.Instance.Log(Logger.LogLevel.ErrorLog, "Detected null bytes: No log backup file found!");
            ProfileTable.RowDefinitions.Add(new RowDefinition());
            TextBlock element = new TextBlock();
            element.FontFamily = fontFamily;
            element.FontWeight = FontWeights.Bold;
            element.HorizontalAlignment = HorizontalAlignment.Left;
            element.FontStretch = FontStretches.Condensed;
            element.FontSize = 20.0;
            element.SetValue(Grid.ColumnSpanProperty, (object) 10);
            element.SetValue(Grid.RowProperty, (object) (ProfileTable.RowDefinitions.Count - 1));
            element.SetValue(Grid.ColumnProperty, (object) 0);
            element.Text = GuiHelper.GetString("WorkoutLogDataMissingNoBackup");
            ProfileTable.Children.Add((UIElement) element);
          }
        }
      }
      if (allText != "")
      {
        foreach (string block in allText.Split(new string[1]{ Environment.NewLine + Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
        {
          ProfileTable.RowDefinitions.Add(new RowDefinition());
          string[] lines = block.Split(new string[1]{ Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
          if (lines.Length > 1)
          {
            System.Windows.Shapes.Rectangle headerRectangle = new System.Windows.Shapes.Rectangle();
            headerRectangle.Fill = GuiHelper.BrushTableHeaderRow;
            headerRectangle.SetValue(Grid.ColumnSpanProperty, (object) 10);
            headerRectangle.SetValue(Grid.RowProperty, (object) (ProfileTable.RowDefinitions.Count - 1));
            ProfileTable.Children.Add((UIElement) headerRectangle);
            TextBlock element = new TextBlock();
            element.FontFamily = fontFamily;
            element.FontWeight = FontWeights.Bold;
            element.HorizontalAlignment = HorizontalAlignment.Left;
            element.FontStretch = FontStretches.Condensed;
            element.FontSize = 20.0;
            element.SetValue(Grid.ColumnSpanProperty, (object) 10);
            element.SetValue(Grid.RowProperty, (object) (ProfileTable.RowDefinitions.Count - 1));
            element.SetValue(Grid.ColumnProperty, (object) 0);
            element.Text = lines[0];
            ProfileTable.Children.Add((UIElement) element);
            ProfileTable.RowDefinitions.Add(new RowDefinition());
            int column = 0;
            int rowCounter = 0;
            foreach (string text in lines[1].Split(';'))
            {
              TextBlock textBlock = new TextBlock();
              textBlock.FontFamily = fontFamily;
              textBlock.FontStretch = FontStretches.Condensed;
              textBlock.FontSize = 20.0;
              textBlock.FontWeight = FontWeights.Bold;
              textBlock.HorizontalAlignment = HorizontalAlignment.Center;
              textBlock.SetValue(Grid.RowProperty, (object) (ProfileTable.RowDefinitions.Count - 1));
              textBlock.SetValue(Grid.ColumnProperty, (object) column++);
              textBlock.Text = text;
              ProfileTable.Children.Add((UIElement) textBlock);
            }
            for (int index = 2; index < lines.Length; ++index)
            {
              ProfileTable.RowDefinitions.Add(new RowDefinition());
              column = 0;
              ++rowCounter;
              // rowCounter is 1 for the first data row, so rows 1, 3, 5 get the light rectangle;
              // it is added before the row's text so it sits behind it.
              if (rowCounter % 2 == 1)
              {
                System.Windows.Shapes.Rectangle rowRectangle = new System.Windows.Shapes.Rectangle();
                rowRectangle.Fill = GuiHelper.BrushTableAlternateRowLight;
                rowRectangle.SetValue(Grid.ColumnSpanProperty, (object) 10);
                rowRectangle.SetValue(Grid.RowProperty, (object) (ProfileTable.RowDefinitions.Count - 1));
                ProfileTable.Children.Add((UIElement) rowRectangle);
              }
              foreach (string text in lines[index].Split(';'))
              {
                TextBlock textBlock = new TextBlock();
                textBlock.FontFamily = fontFamily;
                textBlock.FontStretch = FontStretches.Condensed;
                textBlock.FontSize = 20.0;
                textBlock.HorizontalAlignment = HorizontalAlignment.Center;
                textBlock.SetValue(Grid.RowProperty, (object) (ProfileTable.RowDefinitions.Count - 1));
                textBlock.SetValue(Grid.ColumnProperty, (object) column++);
                textBlock.Text = text;
                ProfileTable.Children.Add((UIElement) textBlock);
              }
            }
            ProfileTable.RowDefinitions.Add(new RowDefinition());
            // The spacer row's height is fixed at 15 to set blocks apart.
            Enumerable.Last<RowDefinition>((IEnumerable<RowDefinition>) ProfileTable.RowDefinitions).Height = new GridLength(15.0);
          }
        }
        return allText;
      }
      return "";
    }

    /// <summary>
    /// Years that have a log, sorted as strings. In remote mode they are the first path segment of
    /// each downloaded entry name; otherwise they are the folder names under AllTimeLog, and a
    /// missing folder gives an empty list.
    /// </summary>
    public static List<string> getAllTimeLogYears
    {
      get
      {
        List<string> list = new List<string>();
        if (OptionsManagement.GetInstance.IsParaControl())
        {
          foreach (string key in WorkoutRecording.AllTimeLogPC6.Keys)
          {
            string str = key.Substring(0, key.IndexOf("\\"));
            if (!list.Contains(str))
              list.Add(str);
          }
        }
        else
        {
          if (!Directory.Exists(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog")))
            return list;
          foreach (string directory in Directory.GetDirectories(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog")))
            list.Add(new DirectoryInfo(directory).Name);
        }
        list.Sort();
        return list;
      }
    }

    /// <summary>
    /// Months that have a log for the given year, as folder names or, in remote mode, as the second
    /// path segment of matching entry names; a missing year folder gives an empty list.
    /// </summary>
    public static List<string> GetAllTimeLogMonths(int year)
    {
      List<string> stringList = new List<string>();
      if (OptionsManagement.GetInstance.IsParaControl())
      {
        foreach (string key in WorkoutRecording.AllTimeLogPC6.Keys)
        {
          if (key.Contains(year.ToString()))
          {
            // The text between the first and second backslash of the key is the month.
            string afterYear = key.Substring(key.IndexOf("\\") + 1);
            string month = afterYear.Substring(0, afterYear.IndexOf("\\"));
            if (!stringList.Contains(month))
              stringList.Add(month);
          }
        }
      }
      else
      {
        if (!Directory.Exists(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog", year.ToString())))
          return stringList;
        foreach (string directory in Directory.GetDirectories(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog", year.ToString())))
          stringList.Add(new DirectoryInfo(directory).Name);
      }
      // Sorted as numbers so 10 follows 9 and not 1; nulls come first, and a name that does not
      // parse as a number compares as smaller.
      stringList.Sort((Comparison<string>) ((x, y) =>
      {
        if (x == null)
        {
          if (y == null)
            return 0;
          return -1;
        }
        if (y == null)
          return 1;
        try
        {
          int first = int.Parse(x.ToString());
          int second = int.Parse(y.ToString());
          if (first == second)
            return 0;
          return first >= second ? 1 : -1;
        }
        catch
        {
          return -1;
        }
      }));
      return stringList;
    }

    /// <summary>
    /// On a step change, appends the summary line of the step just left to the workout's all-time
    /// block; nothing is written when logging is off, the machine is remote-controlled or the
    /// controller is in cooldown, and errors are swallowed.
    /// </summary>
    private void Instance_ProfileStepChanged(object sender, EventArgs e)
    {
      if (!OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_WriteAllTimeLogFile_700) || OptionsManagement.GetInstance.IsParaControl())
        return;
      try
      {
        if (RMControl.GetInstance.IsInCoolDown)
          return;
        string separator = ";";
        // Fewer than two slots means no profile steps were set up, so there is no step line to
        // write.
        if (this.CurrentSummValues.Count < 2)
          return;
        if (this.CurrentSummValues.Count > RMControl.GetInstance.CurrentProfileStepIndex + 1)
        {
          // The new step is at CurrentProfileStepIndex, so its totals live in slot
          // CurrentProfileStepIndex + 1, and slot CurrentProfileStepIndex holds the step just
          // left. The run time is the sum of TimeInStep over slots 1 up to that slot: entering
          // step 2 after steps of 60 s and 90 s gives 150 s.
          CurrentWorkoutValuesType currentSummValue = this.CurrentSummValues[RMControl.GetInstance.CurrentProfileStepIndex];
          int totalTime = 0;
          for (int index = 1; index < RMControl.GetInstance.CurrentProfileStepIndex + 1; ++index)
            totalTime += this.CurrentSummValues[index].TimeInStep;
          this.LastTotalTimeWritten_Test = totalTime;
          // Fields in the order of the block's header line: run time, step time, total and step
          // distance in metres, average heart rate, average speed in m/s and km/h, and average
          // elevation in degrees and percent.
          string text = TimeValueConverter.FormatTime(totalTime) + separator + TimeValueConverter.FormatTime(currentSummValue.TimeInStep) + separator + RMControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceValue.DistanceUnitEnum.m).ToString("0000") + separator + currentSummValue.MyDistance_m.ToString("0000") + separator + currentSummValue.AvgHeartRate.ToString("000") + separator + currentSummValue.AvgSpeed.GetValue(SpeedValue.UnitType.ms).ToString("00.00") + separator + currentSummValue.AvgSpeed.GetValue(SpeedValue.UnitType.kmh).ToString("00.00") + separator + currentSummValue.AvgElevation.GetValue(ElevationValue.ElevationUnitEnum.grade).ToString("00.00") + separator + currentSummValue.AvgElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent).ToString("00.00");
          this.CurrentWorkoutAllTimeLog.AppendLine(text);
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// All &lt;rec&gt; lines of the current run as one string.
    /// </summary>
    public string GetCSVXML()
    {
      return this.MyCSVXML.ToString();
    }

    /// <summary>
    /// Full path of the open CSV file, or empty when none is open; the writer is created from a
    /// path, so its base stream is a FileStream.
    /// </summary>
    public string GetCSVFileName
    {
      get
      {
        return this.MyCSVStreamWriter == null ? "" : ((FileStream) this.MyCSVStreamWriter.BaseStream).Name;
      }
    }

    /// <summary>
    /// Each reported step length waits here for the next sample.
    /// </summary>
    private void Instance_StepsChanged(object sender, WorkoutSteps.StepsEventArgs e)
    {
      this.StepLengthssSinceLastTimeStamp.Add((ushort) e.StepLength);
    }

    /// <summary>
    /// Reacts to the controller's profile state. A start from Stopped, or a profile change, resets
    /// per-run state, opens the all-time block and rebuilds the step slots; a real start also opens
    /// a new CSV file. Stopped writes out the all-time block and closes the CSV. Paused records
    /// whether an emergency or quick stop caused it.
    /// </summary>
    private void GetInstance_CurrentProfileStateChanged(
      object sender,
      ProfileStateChangedEventArgs e)
    {
      if (e.NewState == ProfileState.Running && e.OldState == ProfileState.Stopped || e.ProfileChanged)
      {
        this.CurrentCooldown.Reset();
        this.PauseOrStopWasWith_EStop_or_Quickstop = false;
        if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_WriteAllTimeLogFile_700) && !OptionsManagement.GetInstance.IsParaControl())
        {
          string separator = ";";
          // Block title of timestamp and profile name, then the column header line; the
          // step-change handler and the stop branch add lines in the same column order.
          string startLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " - start: " + RMControl.GetInstance.CurrentProfile.DefaultName;
          this.CurrentWorkoutAllTimeLog.AppendLine(startLine + Environment.NewLine + "Time in run [mm:ss]" + separator + "Time in step [mm:ss]" + separator + "Total distance [m]" + separator + "Distance [m]" + separator + "Avg. HR [bpm]" + separator + "Avg. speed [m/s]" + separator + "Avg. speed [km/h]" + separator + "Avg. elevation [°]" + separator + "Avg. elevation [%]");
        }
        // Locked because AddRecordData writes into these slots from the sampling task.
        lock (this.CurrentSummValues)
        {
          while (this.CurrentSummValues.Count > 1)
            this.CurrentSummValues.RemoveAt(1);
          if (BasicControl.GetInstance.CurrentProfile != null)
          {
            for (int index = 0; index < BasicControl.GetInstance.CurrentProfile.ProfileSteps.Count; ++index)
              this.CurrentSummValues.Add(new CurrentWorkoutValuesType());
          }
        }
        // In remote mode no local CSV is opened; the remote unit delivers the records and files.
        if (OptionsManagement.GetInstance.IsParaControl() && MSRInterface.GetInstance is MSRRemote)
          return;
        // A profile change during a run keeps the CSV already open; only a start from Stopped
        // creates a new folder and file.
        if (!e.ProfileChanged)
        {
          this.MyDirectoryInfoWorkout = new DirectoryInfo(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Workouts"));
          if (!this.MyDirectoryInfoWorkout.Exists)
            this.MyDirectoryInfoWorkout.Create();
          // One folder per run, named by date and time to the minute; a second start within the
          // same minute reuses the existing folder, since CreateSubdirectory accepts one that
          // already exists.
          this.MyDirectoryInfoWorkout = this.MyDirectoryInfoWorkout.CreateSubdirectory(DateTime.Now.ToString("yyyyMMdd_HH-mm"));
          try
          {
            // File name: timestamp, machine type, model, serial and start mode with line breaks,
            // spaces and slashes turned into underscores; the file is opened for append.
            this.MyCSVStreamWriter = new StreamWriter(Path.Combine(this.MyDirectoryInfoWorkout.FullName, DateTime.Now.ToString("yyyyMMdd_HH-mm") + "_quasano_" + (OptionsManagement.IsTreadmill ? "treadmill_" : (OptionsManagement.IsBicycleErgometer ? "bicycle_" : "ladder_")) + ((OptionString) OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof (OptionString))).Value + "_" + ((OptionString) OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof (OptionString))).Value + "_" + BasicControl.GetInstance.StartModeString.Replace(Environment.NewLine, " ").Replace(" ", "_").Replace("/", "_")) + ".csv", true);
            this.MyCSVXML.Clear();
            string csvSeparator = ";";
            if (OptionsManagement.IsTreadmill || OptionsManagement.IsLadderErgometer)
            {
              // Header columns match the row layout written by AddRecordData for treadmill and
              // ladder; the time unit follows FastRecording at the moment the file is opened.
              string header = GuiHelper.GetStringLocaleIfNotChinese("Time") + (this.FastRecording ? " [1/10 s]" : " [s]") + csvSeparator + GuiHelper.GetStringLocaleIfNotChinese("Speed") + " [" + SpeedValue.GetCurrentUnitString() + "]" + csvSeparator + GuiHelper.GetStringLocaleIfNotChinese("Elevation") + " [" + ElevationValue.GetCurrentUnitString() + "]" + csvSeparator + GuiHelper.GetStringLocaleIfNotChinese("HeartRate") + " [bpm]" + csvSeparator + GuiHelper.GetStringLocaleIfNotChinese("Power") + " [W]" + csvSeparator + GuiHelper.GetStringLocaleIfNotChinese("Distance") + " [" + DistanceValue.GetCurrentUnitString() + "]" + csvSeparator + GuiHelper.GetStringLocaleIfNotChinese("EnergyConsumption") + " [" + EnergyValue.GetCurrentUnitString() + "]" + csvSeparator + "MET" + csvSeparator + GuiHelper.GetStringLocaleIfNotChinese("Steps") + csvSeparator + GuiHelper.GetStringLocaleIfNotChinese("Cadence") + " [1/min]" + csvSeparator + GuiHelper.GetStringLocaleIfNotChinese("FootStepLength") + " [cm]" + csvSeparator + GuiHelper.GetStringLocaleIfNotChinese("RRIntervals") + " [ms]" + csvSeparator + "modified Borg" + csvSeparator + "Borg" + csvSeparator + "Pain scale";
              // Umlauts are spelled out as ae, oe and ue in the file.
              string cleanedHeader = header.Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue");
              this.MyCSVStreamWriter.WriteLine(cleanedHeader);
            }
            else if (OptionsManagement.IsBicycleErgometer)
            {
              string header = GuiHelper.GetStringLocaleIfNotChinese("Time") + " [s]" + csvSeparator + GuiHelper.GetStringLocaleIfNotChinese("Power") + " [" + PowerValue.GetCurrentUnitString() + "]" + csvSeparator + "rpm" + csvSeparator + GuiHelper.GetStringLocaleIfNotChinese("Torque") + " [Nm]" + csvSeparator + GuiHelper.GetStringLocaleIfNotChinese("HeartRate") + " [bpm]" + csvSeparator + GuiHelper.GetStringLocaleIfNotChinese("EnergyConsumption") + " [" + EnergyValue.GetCurrentUnitString() + "]" + csvSeparator + "MET" + csvSeparator + "RPM " + GuiHelper.GetStringLocaleIfNotChinese("Target") + csvSeparator + GuiHelper.GetStringLocaleIfNotChinese("RRIntervals") + " [ms]" + csvSeparator + "modified Borg" + csvSeparator + "Borg" + csvSeparator + "Pain scale";
              string cleanedHeader = header.Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue");
              this.MyCSVStreamWriter.WriteLine(cleanedHeader);
            }
          }
          catch (Exception ex)
          {
            // A failure to open the file or write its header is logged and raised as a machine
            // error, with a separate error code for the bicycle.
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "Error writing CSV: " + ex.Message);
            if (OptionsManagement.IsBicycleErgometer)
              ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E154, ex.Message, -1.0, true, "");
            else
              ErrorManagement.GetInstance.AddError(ErrorManagement.RunningMachineError.E153, ex.Message, -1.0, true, "");
          }
        }
      }
      if (e.NewState == ProfileState.Stopped)
      {
        this.LastTotalTimeWritten_Test = 0;
        // Also set when the machine reports an emergency or quick stop at the moment of stopping;
        // a flag set by an earlier pause is kept.
        if (MSRInterface.GetInstance.CurrentQuickStopAndEStop.EStop || MSRInterface.GetInstance.CurrentQuickStopAndEStop.QS)
          this.PauseOrStopWasWith_EStop_or_Quickstop = true;
        if (OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.Basic_WriteAllTimeLogFile_700) && !OptionsManagement.GetInstance.IsParaControl())
        {
          string str = ";";
          if (this.CurrentSummValues.Count < 2)
            return;
          if (this.CurrentSummValues.Count > RMControl.GetInstance.CurrentProfileStepIndex + 1)
          {
            // At stop the current step is still CurrentProfileStepIndex, so its totals are in slot
            // index + 1, and the run time adds its TimeInStep to the earlier steps: steps of 60 s
            // and 90 s with 40 s in the third give 190 s.
            CurrentWorkoutValuesType currentSummValue = this.CurrentSummValues[RMControl.GetInstance.CurrentProfileStepIndex + 1];
            int totalTime = 0;
            for (int index = 1; index <= RMControl.GetInstance.CurrentProfileStepIndex; ++index)
              totalTime += this.CurrentSummValues[index].TimeInStep;
            int totalTimeWritten_Test = totalTime + currentSummValue.TimeInStep;
            string text = TimeValueConverter.FormatTime(totalTimeWritten_Test) + str + TimeValueConverter.FormatTime(currentSummValue.TimeInStep) + str + RMControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceValue.DistanceUnitEnum.m).ToString("0000") + str + currentSummValue.MyDistance_m.ToString("0000") + str + currentSummValue.AvgHeartRate.ToString("000") + str + currentSummValue.AvgSpeed.GetValue(SpeedValue.UnitType.ms).ToString("00.00") + str + currentSummValue.AvgSpeed.GetValue(SpeedValue.UnitType.kmh).ToString("00.00") + str + currentSummValue.AvgElevation.GetValue(ElevationValue.ElevationUnitEnum.grade).ToString("00.00") + str + currentSummValue.AvgElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent).ToString("00.00") + (this.PauseOrStopWasWith_EStop_or_Quickstop ? Environment.NewLine + " quick stop" : "");
            this.CurrentWorkoutAllTimeLog.AppendLine(text);
            // A cooldown with time in it gets its own CD line with the controller's profile time;
            // either way the block ends with an empty line, which separates workouts in the file.
            if (this.CurrentCooldown.TimeInStep > 0)
            {
              currentSummValue = this.CurrentCooldown;
              string cooldownLine = "CD " + TimeValueConverter.FormatTime(RMControl.GetInstance.CurrentWorkoutInfo.CurrentProfileTime) + str + TimeValueConverter.FormatTime(currentSummValue.TimeInStep) + str + RMControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceValue.DistanceUnitEnum.m).ToString("0000") + str + currentSummValue.MyDistance_m.ToString("0000") + str + currentSummValue.AvgHeartRate.ToString("000") + str + currentSummValue.AvgSpeed.GetValue(SpeedValue.UnitType.ms).ToString("00.00") + str + currentSummValue.AvgSpeed.GetValue(SpeedValue.UnitType.kmh).ToString("00.00") + str + currentSummValue.AvgElevation.GetValue(ElevationValue.ElevationUnitEnum.grade).ToString("00.00") + str + currentSummValue.AvgElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent).ToString("00.00") + Environment.NewLine;
              this.CurrentWorkoutAllTimeLog.AppendLine(cooldownLine);
              this.CurrentCooldown.Reset();
            }
            else
              this.CurrentWorkoutAllTimeLog.AppendLine(Environment.NewLine);
            // The finished block goes into the monthly file, and the buffer is emptied for the
            // next run.
            this.AddLineToAllTimeLog(this.CurrentWorkoutAllTimeLog.ToString());
            this.CurrentWorkoutAllTimeLog.Clear();
          }
        }
        // Per-run command and XML data are dropped at stop.
        this.ControlCommands.Clear();
        this.MyCSVXML.Clear();
        if (this.MyCSVStreamWriter == null)
          return;
        // The summary text is appended after the last data row before the file is closed.
        this.MyCSVStreamWriter.WriteLine(this.GetCSVSumText());
        this.MyCSVStreamWriter.Close();
        this.MyCSVStreamWriter = (StreamWriter) null;
      }
      else
      {
        if (e.NewState != ProfileState.Paused)
          return;
        // Recomputed at every pause, so a later normal pause clears a flag set by an earlier
        // emergency or quick stop.
        this.PauseOrStopWasWith_EStop_or_Quickstop = MSRInterface.GetInstance.CurrentQuickStopAndEStop.EStop || MSRInterface.GetInstance.CurrentQuickStopAndEStop.QS;
      }
    }

    /// <summary>
    /// Puts textToAdd in front of this month's all-time log, so the newest workout comes first. The
    /// old content comes from the file, or from the backup when the file is missing or holds NUL
    /// characters. New text plus old content go to a temp file, the current log is copied to the
    /// backup, and the temp file then replaces the log; all file work happens under
    /// LockAllTimeLogFile.
    /// </summary>
    private void AddLineToAllTimeLog(string textToAdd)
    {
      try
      {
        string content = "";
        string fileName = this.getAllTimeLogFileName;
        // A missing log with an existing backup is restored from the backup and the user is told;
        // without a backup an empty log is created so the copies below have a source.
        if (!File.Exists(fileName))
        {
          string fileNameBackup = this.getAllTimeLogFileNameBackup;
          if (File.Exists(fileNameBackup))
          {
            lock (WorkoutRecording.LockAllTimeLogFile)
              File.Copy(fileNameBackup, fileName);
            Logger.Instance.Log(Logger.LogLevel.ErrorLog, "Alltime log backup file used!");
            GuiHelper.SetPopup(GuiHelper.GetString("WorkoutLogDataMissing"), 8U);
            lock (WorkoutRecording.LockAllTimeLogFile)
            {
              using (StreamReader streamReader = new StreamReader(fileName))
                content = streamReader.ReadToEnd();
            }
          }
          else
            lock (WorkoutRecording.LockAllTimeLogFile)
              File.Create(fileName).Close();
        }
        else
        {
          lock (WorkoutRecording.LockAllTimeLogFile)
          {
            using (StreamReader streamReader = new StreamReader(fileName))
              content = streamReader.ReadToEnd();
          }
        }
        bool backupUsed = false;
        // A NUL character marks damage, and the backup content is used instead, with NUL
        // characters stripped when the backup has them too. When a backup existed, backupUsed is
        // true after this block.
        if (content.Contains("\0"))
        {
          string fileNameBackup = this.getAllTimeLogFileNameBackup;
          if (File.Exists(fileNameBackup))
          {
            lock (WorkoutRecording.LockAllTimeLogFile)
            {
              content = File.ReadAllText(fileNameBackup);
              if (content.Contains("\0"))
              {
                content = content.Replace("\0", "");
                backupUsed = false;
                Logger.Instance.Log(Logger.LogLevel.ErrorLog, "Detected null bytes: Alltime log backup file also corrupted!");
                GuiHelper.SetPopup(GuiHelper.GetString("WorkoutLogDataMissingNoBackup"), 8U);
              }
            }
            backupUsed = true;
            Logger.Instance.Log(Logger.LogLevel.ErrorLog, "Detected null bytes: Alltime log backup file used to write new data!");
            GuiHelper.SetPopup(GuiHelper.GetString("WorkoutLogDataMissing"), 8U);
          }
        }
        // Writing to a temp file first means the log is only replaced by a complete copy.
        string tempFileName = Path.GetTempFileName();
        lock (WorkoutRecording.LockAllTimeLogFile)
        {
          using (StreamWriter streamWriter = new StreamWriter(tempFileName))
          {
            streamWriter.Write(textToAdd);
            streamWriter.Write(content);
            streamWriter.Flush();
          }
          // Copying the current log to the backup before replacing it keeps the previous version;
          // it is skipped when the content came from the backup, so a damaged log does not
          // overwrite it.
          if (!backupUsed)
            File.Copy(fileName, this.getAllTimeLogFileNameBackup, true);
          File.Copy(tempFileName, fileName, true);
        }
      }
      catch (Exception ex)
      {
        // Any failure is only logged, so a recording never stops because of the all-time log.
        Logger.Instance.Log(Logger.LogLevel.ErrorLog, "error writing all time log: " + ex.Message);
      }
    }

    /// <summary>
    /// Returns the CSV file of the current or last run with the summary text appended, or no bytes
    /// when the file does not exist.
    /// </summary>
    public byte[] GetCSVBytes()
    {
      FileInfo fileInfo = new FileInfo(this.GetCSVFileName);
      if (!fileInfo.Exists)
        return new byte[0];
      List<byte> byteList = new List<byte>();
      // An open writer is flushed and closed so the file can be read in full, then reopened in
      // append mode so recording continues into the same file.
      if (this.MyCSVStreamWriter != null)
      {
        this.MyCSVStreamWriter.Flush();
        this.MyCSVStreamWriter.Close();
        byteList.AddRange((IEnumerable<byte>) File.ReadAllBytes(fileInfo.FullName));
        this.MyCSVStreamWriter = new StreamWriter(fileInfo.FullName, true);
      }
      else
        byteList.AddRange((IEnumerable<byte>) File.ReadAllBytes(fileInfo.FullName));
      // The summary is added to the returned bytes only, not to the file.
      byteList.AddRange((IEnumerable<byte>) Encoding.UTF8.GetBytes(WorkoutRecording.GetInstance.GetCSVSumText()));
      return byteList.ToArray();
    }

    /// <summary>
    /// Builds the summary block appended to the CSV: machine, date, start time, distance, time,
    /// heart rate and HRV extremes and averages from slot 0, steps, cadence, step length, start
    /// mode and average pace. Empty in remote mode.
    /// </summary>
    public string GetCSVSumText()
    {
      if (MSRInterface.GetInstance is MSRRemote)
        return "";
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.AppendLine();
      string machineLine = (OptionsManagement.IsLadderErgometer ? GuiHelper.GetStringLocaleIfNotChinese("Ladder") : (OptionsManagement.IsBicycleErgometer ? GuiHelper.GetStringLocaleIfNotChinese("Bicycle") : GuiHelper.GetStringLocaleIfNotChinese("Treadmill"))) + " " + ((OptionString) OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ModelName_101, typeof (OptionString))).Value + ", " + GuiHelper.GetStringLocaleIfNotChinese("SerialNumber") + ": " + ((OptionString) OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_341, typeof (OptionString))).Value;
      stringBuilder.AppendLine(machineLine);
      stringBuilder.AppendLine(GuiHelper.GetStringLocaleIfNotChinese("Date") + ": " + DateTime.Now.ToString("dd.MM.yyyy hh:mm:ss"));
      stringBuilder.AppendLine(GuiHelper.GetStringLocaleIfNotChinese("pExerciseStartTime") + " " + (RMControl.GetInstance.CurrentWorkoutInfo.StartOfRun.HasValue ? RMControl.GetInstance.CurrentWorkoutInfo.StartOfRun.Value.ToString("dd.MM.yyyy hh:mm:ss") : ""));
      string unitString1 = DistanceValue.GetUnitString(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit);
      // Decimals follow the display unit: 3 for km, 0 for m, 2 for any other unit. Before the
      // first sample GetLastRecord gives a zero record, so this still works.
      stringBuilder.AppendLine(GuiHelper.GetStringLocaleIfNotChinese("TotalDistance") + " " + this.GetLastRecord.Distance.GetValueStringForCurrentUnit(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.km ? 3 : (DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.m ? 0 : 2)) + " " + unitString1);
      stringBuilder.AppendLine(GuiHelper.GetStringLocaleIfNotChinese("Time") + ": " + TimeValueConverter.FormatTime(BasicControl.GetInstance.CurrentProfileTimeInThisRun) + " " + TimeValueConverter.GetUnitStringForTime((uint) BasicControl.GetInstance.CurrentProfileTimeInThisRun));
      stringBuilder.AppendLine(GuiHelper.GetStringLocaleIfNotChinese("pMinHR_HRV") + this.CurrentSummValues[0].MinHeartRate.ToString() + " bpm / " + this.CurrentSummValues[0].MinHRV.ToString() + " ms");
      stringBuilder.AppendLine(GuiHelper.GetStringLocaleIfNotChinese("pMaxHR_HRV") + this.CurrentSummValues[0].MaxHeartRate.ToString() + " bpm / " + this.CurrentSummValues[0].MaxHRV.ToString() + " ms");
      stringBuilder.AppendLine(GuiHelper.GetStringLocaleIfNotChinese("pAVG_HRV") + this.CurrentSummValues[0].AvgHeartRate.ToString() + " bpm / " + this.CurrentSummValues[0].AvgHRV.ToString() + " ms");
      stringBuilder.AppendLine(GuiHelper.GetStringLocaleIfNotChinese("Steps") + ": " + this.GetLastRecord.Steps.ToString());
      stringBuilder.AppendLine(GuiHelper.GetStringLocaleIfNotChinese("Cadence") + ": min: " + this.CurrentSummValues[0].MinStepCadence.ToString() + " 1/min, " + GuiHelper.GetStringLocaleIfNotChinese("avgAsText") + ": " + this.CurrentSummValues[0].AvgStepCadence.ToString("N0") + " 1/m, max: " + this.CurrentSummValues[0].MaxStepCadence.ToString() + " 1/m");
      stringBuilder.AppendLine(GuiHelper.GetStringLocaleIfNotChinese("FootStepLength") + ": min: " + this.CurrentSummValues[0].MinStepLength.ToString() + " cm, " + GuiHelper.GetStringLocaleIfNotChinese("avgAsText") + ": " + this.CurrentSummValues[0].AvgStepLength.ToString("N0") + " cm, max: " + this.CurrentSummValues[0].MaxStepLength.ToString() + " cm");
      stringBuilder.AppendLine(GuiHelper.GetStringLocaleIfNotChinese("pModeStart") + " " + BasicControl.GetInstance.StartModeString.Replace(Environment.NewLine, " "));
      string pace = "";
      // Pace is seconds per kilometre from the average speed, taken as an absolute value and
      // rounded to 0.1 km/h: 10.0 km/h is about 2.78 m/s, and 1000 / 2.78 gives 360 s. Zero speed
      // gives n/a instead of a division by zero.
      double speedKmh = Math.Round(Math.Abs(this.CurrentSummValues[0].AvgSpeed.GetValue(SpeedValue.UnitType.kmh)), 1);
      double speedMs = speedKmh / 3.6;
      if (speedMs == 0.0)
      {
        pace = "n/a";
      }
      else
      {
        uint time = (uint) Math.Round(1000.0 / speedMs, 0);
        pace = TimeValueConverter.FormatTime((int) time);
        pace += " " + TimeValueConverter.GetUnitStringForTime(time);
      }
      stringBuilder.AppendLine(GuiHelper.GetStringLocaleIfNotChinese("AVGPace") + ": " + pace);
      stringBuilder.AppendLine();
      // Umlauts are spelled out, and the Ø sign becomes a localized average word: the upper-case
      // form at the start of a line, the lower-case form elsewhere.
      return stringBuilder.ToString().Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue").Replace("\nØ", "\n" + GuiHelper.GetStringLocaleIfNotChinese("avgTextUpper")).Replace("Ø", GuiHelper.GetStringLocaleIfNotChinese("avgTextLower"));
    }

    /// <summary>
    /// Keeps at most one command per profile second. A hold target changes only the speed and
    /// elevation of the last command; a target in the same second as the last command fills in the
    /// values it carries; any other target adds a new command with the current profile time and
    /// distance.
    /// </summary>
    private void GetInstance_NewTarget(object sender, NewTargetEventArgs e)
    {
      if (e.IsHoldTarget)
      {
        // A hold target with no command yet has nothing to change and is dropped.
        if (this.ControlCommands.Count <= 0)
          return;
        if (e.Speed != (SpeedValue) null)
          this.ControlCommands[this.ControlCommands.Count - 1].Speed = e.Speed;
        if (!(e.Elevation != (ElevationValue) null))
          return;
        this.ControlCommands[this.ControlCommands.Count - 1].Elevation = e.Elevation;
      }
      else if (this.ControlCommands.Count > 0 && (long) this.ControlCommands[this.ControlCommands.Count - 1].Time == (long) RMControl.GetInstance.CurrentWorkoutInfo.CurrentProfileTime)
      {
        // Same profile second as the last command: values that are null in the event leave the
        // stored ones as they are.
        if (e.Speed != (SpeedValue) null)
          this.ControlCommands[this.ControlCommands.Count - 1].Speed = e.Speed;
        if (e.Elevation != (ElevationValue) null)
          this.ControlCommands[this.ControlCommands.Count - 1].Elevation = e.Elevation;
        if (e.ElevationSpeed != null)
          this.ControlCommands[this.ControlCommands.Count - 1].ElevationSpeed = e.ElevationSpeed;
        if (!(e.Acceleration != (AccelerationValue) null))
          return;
        this.ControlCommands[this.ControlCommands.Count - 1].Acceleration = e.Acceleration;
      }
      else
      {
        int currentProfileTime = RMControl.GetInstance.CurrentWorkoutInfo.CurrentProfileTime;
        double distance = RMControl.GetInstance.CurrentWorkoutInfo.CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m);
        SpeedValue speed = e.Speed;
        AccelerationValue acceleration = e.Acceleration;
        ElevationValue elevation = e.Elevation;
        ElevationSpeed elevationSpeed = e.ElevationSpeed;
        // The uint cast cuts the distance in metres to a whole number.
        WorkoutRecording.cCommands cCommands = new WorkoutRecording.cCommands((uint) currentProfileTime, (uint) distance, speed, acceleration, elevation, elevationSpeed);
        this.ControlCommands.Add(cCommands);
      }
    }

    /// <summary>
    /// Takes a record sent by the remote unit, stores it through AddRecordData and passes its step
    /// data on to WorkoutSteps, all under the records lock; the event is raised after the lock is
    /// released.
    /// </summary>
    private void Instance_NewWorkoutRecord(object sender, WorkoutRecordEventArgs e)
    {
      lock (this.LockObjectRecords)
      {
        this.CurrentRecord = WorkoutRecord.FromParaControl(e.Record, true);
        this.AddRecordData();
        WorkoutSteps.Instance.SetStepsFromPC6(this.CurrentRecord.Steps, this.CurrentRecord.StepLengths, this.CurrentRecord.Cadence);
      }
      WorkoutRecording.NewWorkoutRecordEventArgs e1 = new WorkoutRecording.NewWorkoutRecordEventArgs(this.CurrentRecord);
      if (this.NewWorkoutRecord == null)
        return;
      this.NewWorkoutRecord((object) this, e1);
    }

    /// <summary>
    /// The latest rate is always kept; RR intervals are only buffered while recording, so intervals
    /// from before the start are not written.
    /// </summary>
    private void Heartrate_HeartRateChanged(object sender, HeartRateEventArgs e)
    {
      this.LatestHeartRate = e.NewHeartRate.Value;
      if (!this.IsRecording)
        return;
      lock (this)
      {
        if (e.NewHeartRate.RRIntervalls == null)
          return;
        this.RRIntervallsSinceLastTimeStamp.AddRange((IEnumerable<ushort>) e.NewHeartRate.RRIntervalls);
      }
    }

    /// <summary>
    /// Read by the sampling task on every pass; StartRecording and StopRecording set it.
    /// </summary>
    public bool IsRecording
    {
      get
      {
        return this.MyIsRecording;
      }
      set
      {
        this.MyIsRecording = value;
      }
    }

    /// <summary>
    /// Creates the instance on first use; the constructor starts the sampling task and hooks up all
    /// events.
    /// </summary>
    public static WorkoutRecording GetInstance
    {
      get
      {
        lock (WorkoutRecording.LockGetInstance)
        {
          if (WorkoutRecording.TheInstance == null)
            WorkoutRecording.TheInstance = new WorkoutRecording();
        }
        return WorkoutRecording.TheInstance;
      }
    }

    /// <summary>
    /// Last stored sample, or a zero record of the current machine type when nothing is stored yet,
    /// so the summary text can be built before the first sample.
    /// </summary>
    internal WorkoutRecord GetLastRecord
    {
      get
      {
        return this.CurrentRecords.Count > 0 ? this.CurrentRecords[this.CurrentRecords.Count - 1] : (!OptionsManagement.IsBicycleErgometer ? new WorkoutRecord(0, new DistanceValue(0.0f), new ElevationValue(0.0), new SpeedValue(0.0, SpeedValue.UnitType.ms), 0U, new ushort[0], 0.0, new EnergyValue(0.0), 0.0, 0U, 0U, new ushort[0], 0, 0, (RatingValue) null, -1) : new WorkoutRecord(0, new PowerValue(0.0), 0.0, 0.0, 0U, new ushort[0], 0.0, new EnergyValue(0.0), new DistanceValue(0.0f), 0, new SpeedValue(0.0, SpeedValue.UnitType.kmh), (RatingValue) null, -1, -1));
      }
    }

    /// <summary>
    /// Returns the record at the given time
    /// </summary>
    /// <param name="time">time in seconds</param>
    internal WorkoutRecord GetRecordAt(int time)
    {
      // The search starts where the record would sit if samples were exactly periodic: second 5 at
      // index 50 with FastRecording, index 5 without. It then walks forward while the record is
      // earlier than requested and back while it is later, in steps of 9 or 1, clamping the index
      // to the list.
      int requestedTime = time;
      if (this.FastRecording)
        time *= 10;
      // A list that does not yet reach the start index gives null, so a rating ahead of the
      // recorded data finds no record.
      if (this.CurrentRecords.Count <= time)
        return (WorkoutRecord) null;
      while (this.CurrentRecords.Count > time && this.CurrentRecords[time].Time < requestedTime)
        time += this.FastRecording ? 9 : 1;
      if (time >= this.CurrentRecords.Count)
        time = this.CurrentRecords.Count - 1;
      while (time >= 0 && this.CurrentRecords[time].Time > requestedTime)
        time -= this.FastRecording ? 9 : 1;
      if (time < 0)
        time = 0;
      if (time >= this.CurrentRecords.Count)
        time = this.CurrentRecords.Count - 1;
      return this.CurrentRecords[time];
    }

    /// <summary>
    /// Binary search for the record at distance_m; null with fewer than two records or when the
    /// target lies beyond the last distance. Each bound moves by at least one per pass, so the loop
    /// ends. With distances 0, 10, 20, 30, 40 and a target of 25, lower goes to 2, upper to 3,
    /// lower to 3, and the record at 30 m is returned.
    /// </summary>
    internal WorkoutRecord GetRecordAtDistance(double distance_m)
    {
      if (this.CurrentRecords.Count < 2)
        return (WorkoutRecord) null;
      if (Enumerable.Last<WorkoutRecord>((IEnumerable<WorkoutRecord>) this.CurrentRecords).Distance.GetValue(DistanceValue.DistanceUnitEnum.m) < distance_m)
        return (WorkoutRecord) null;
      int lower = 0;
      int upper = this.CurrentRecords.Count - 1;
      while (lower != upper)
      {
        double middleDistance = this.CurrentRecords[lower + (upper - lower) / 2].Distance.GetValue(DistanceValue.DistanceUnitEnum.m);
        if (middleDistance == distance_m)
          return this.CurrentRecords[lower + (upper - lower) / 2];
        if (lower >= upper)
          return this.CurrentRecords[lower];
        if (middleDistance < distance_m)
        {
          int previousLower = lower;
          // The new bound is the midpoint rounded half up; if that leaves it unchanged it moves by
          // one.
          lower = (int) ((double) lower + ((double) (upper - lower) / 2.0 + 0.5));
          if (previousLower == lower)
            ++lower;
        }
        else
        {
          int previousUpper = upper;
          upper = (int) ((double) lower + ((double) (upper - lower) / 2.0 + 0.5));
          if (previousUpper == upper)
            --upper;
        }
      }
      return this.CurrentRecords[lower];
    }

    /// <summary>
    /// Averages HeartRate over up to countSeconds records from the end of the list, one record per
    /// count whatever FastRecording is; 120, 122 and 124 over three records give 122, with the
    /// result truncated to int.
    /// </summary>
    public int GetAverageHR(int countSeconds)
    {
      uint sum = 0;
      int index;
      for (index = 0; index < countSeconds && this.CurrentRecords.Count > index; ++index)
        sum += this.CurrentRecords[this.CurrentRecords.Count - 1 - index].HeartRate;
      return (int) ((double) sum / (double) index);
    }

    /// <summary>
    /// Builds one sample from the current machine, heart rate and controller values, stores it
    /// through AddRecordData and raises NewWorkoutRecord. lastTime carries the profile second of
    /// the previous call from one loop pass to the next.
    /// </summary>
    private void MakeTimeStamp(ref int lastTime)
    {
      ushort[] rrIntervals;
      ushort[] stepLengths;
      // The buffers are copied and cleared in one locked step, so events arriving meanwhile go to
      // the next sample.
      lock (this)
      {
        rrIntervals = this.RRIntervallsSinceLastTimeStamp.ToArray();
        this.RRIntervallsSinceLastTimeStamp.Clear();
        stepLengths = this.StepLengthssSinceLastTimeStamp.ToArray();
        this.StepLengthssSinceLastTimeStamp.Clear();
      }
      int profileTimeInThisRun = BasicControl.GetInstance.CurrentProfileTimeInThisRun;
      // Bicycle samples hold power, torque, rpm and speed; other machines hold distance,
      // elevation, speed, power and step data. On a ladder the elevation is the configured ladder
      // elevation; with a speed sensor set to show measured speed, the measured speed is recorded.
      if (OptionsManagement.IsBicycleErgometer)
        this.CurrentRecord = new WorkoutRecord(profileTimeInThisRun, HBSInterface.Instance.ActualPower.Copy(), HBSInterface.Instance.ActualTorque, HBSInterface.Instance.ActualRPM, HeartRateManager.Instance.CurrentHeartRate.Value, rrIntervals, BasicControl.GetInstance.CurrentMET, BasicControl.GetInstance.CurrentEnergyConsumption.Copy(), BasicControl.GetInstance.CurrentWorkoutDistance, RMControl.GetInstance.CurrentProfileStepIndex, new SpeedValue(BEControl.GetInstance.CurrentWorkoutInfo.BE_CurrentSpeed_ms, SpeedValue.UnitType.ms), RatingScale.Instance.GetPainOrBorg(profileTimeInThisRun), RMControl.GetInstance.CurrentProfileTimeInThisRun1_10s, -1);
      else
        this.CurrentRecord = new WorkoutRecord(profileTimeInThisRun, BasicControl.GetInstance.CurrentWorkoutDistance.Copy(), OptionsManagement.IsLadderErgometer ? new ElevationValue(((OptionDouble) OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.LE_LadderElevation_370, typeof (OptionDouble))).Value) : MSRInterface.GetInstance.ActualElevationGrade.Copy(), OptionsManagement.GetInstance.GetOptionBoolValue(OptionsManagement.AvailableOptions.RM_SpeedSensor_146) && OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.RM_SpeedIndication_170) == 1 ? MSRInterface.GetInstance.DisplayMeasuredSpeed.Copy() : MSRInterface.GetInstance.ActualSpeed.Copy(), HeartRateManager.Instance.CurrentHeartRate.Value, rrIntervals, BasicControl.GetInstance.CurrentMET, BasicControl.GetInstance.CurrentEnergyConsumption.Copy(), BasicControl.GetInstance.CurrentPower.GetValue(PowerValue.PowerUnitEnum.W), WorkoutSteps.Instance.Steps, WorkoutSteps.Instance.GetCadence, stepLengths, RMControl.GetInstance.CurrentProfileStepIndex, RMControl.GetInstance.CurrentWorkoutInfo.CurrentProfileTime - RMControl.GetInstance.CurrentWorkoutInfo.StartSecondOfCurrentStep, RatingScale.Instance.GetPainOrBorg(profileTimeInThisRun), RMControl.GetInstance.CurrentProfileTimeInThisRun1_10s);
      // The rating is set only on the first sample of each new profile second, so with
      // FastRecording one of about ten samples carries it.
      if (lastTime != profileTimeInThisRun)
      {
        RatingValue painOrBorg = RatingScale.Instance.GetPainOrBorg(profileTimeInThisRun);
        if (painOrBorg != null)
          this.CurrentRecord.Borg = painOrBorg;
      }
      lastTime = profileTimeInThisRun;
      this.AddRecordData();
      WorkoutRecording.NewWorkoutRecordEventArgs e = new WorkoutRecording.NewWorkoutRecordEventArgs(this.CurrentRecord);
      if (this.NewWorkoutRecord == null)
        return;
      this.NewWorkoutRecord((object) this, e);
    }

    /// <summary>
    /// Stores CurrentRecord and feeds the totals: slot 0 for the whole run, slot ProfileStepIndex +
    /// 1 for its step when that slot exists, or, on non-bicycle machines during cooldown,
    /// CurrentCooldown. Then it adds the XML line and, when a CSV file is open, writes one row for
    /// treadmill and ladder or one or more rows for the bicycle.
    /// </summary>
    private void AddRecordData()
    {
      lock (this.LockObjectRecords)
      {
        this.CurrentRecords.Add(this.CurrentRecord);
        if (OptionsManagement.IsBicycleErgometer)
        {
          this.CurrentSummValues[0].AddValues(this.CurrentRecord.BE_Power, this.CurrentRecord.BE_Torque.Value, this.CurrentRecord.BE_RPM.Value, this.CurrentRecord.HeartRate, this.CurrentRecord.MET, this.CurrentRecord.RRIntervals, BasicControl.GetInstance.CurrentProfileTime, this.CurrentRecord.Speed);
          lock (this.CurrentSummValues)
          {
            // A step index with no slot, e.g. after the profile changed, adds only to the run
            // totals.
            if (this.CurrentSummValues.Count > this.CurrentRecord.ProfileStepIndex + 1)
              this.CurrentSummValues[this.CurrentRecord.ProfileStepIndex + 1].AddValues(this.CurrentRecord.BE_Power, this.CurrentRecord.BE_Torque.Value, this.CurrentRecord.BE_RPM.Value, this.CurrentRecord.HeartRate, this.CurrentRecord.MET, this.CurrentRecord.RRIntervals, this.CurrentRecord.TimeInStep, this.CurrentRecord.Speed);
          }
        }
        else
        {
          this.CurrentSummValues[0].AddValues(this.CurrentRecord.ElevationGrade, this.CurrentRecord.Speed, this.CurrentRecord.HeartRate, this.CurrentRecord.MET, this.CurrentRecord.RRIntervals, this.CurrentRecord.Cadence, this.CurrentRecord.StepLengths, this.CurrentRecord.Distance.GetValue(DistanceValue.DistanceUnitEnum.m), BasicControl.GetInstance.CurrentWorkoutAltitudeDifference.GetValue(DistanceValue.DistanceUnitEnum.m), BasicControl.GetInstance.CurrentEnergyConsumption.GetValue(EnergyValue.EnergyUnitEnum.kcal), BasicControl.GetInstance.CurrentProfileTime);
          lock (this.CurrentSummValues)
          {
            if (!RMControl.GetInstance.IsInCoolDown && this.CurrentSummValues.Count > this.CurrentRecord.ProfileStepIndex + 1)
            {
              // Step totals get distance, altitude and energy relative to their values at the
              // start of the step: 1450 m in total with the step starting at 1200 m counts 250 m.
              this.CurrentSummValues[this.CurrentRecord.ProfileStepIndex + 1].AddValues(this.CurrentRecord.ElevationGrade, this.CurrentRecord.Speed, this.CurrentRecord.HeartRate, this.CurrentRecord.MET, this.CurrentRecord.RRIntervals, this.CurrentRecord.Cadence, this.CurrentRecord.StepLengths, this.CurrentRecord.Distance.GetValue(DistanceValue.DistanceUnitEnum.m) - RMControl.GetInstance.StartDistanceOfCurrentStep, BasicControl.GetInstance.CurrentWorkoutAltitudeDifference.GetValue(DistanceValue.DistanceUnitEnum.m) - BasicControl.GetInstance.StartAltitudeOfCurrentStep, BasicControl.GetInstance.CurrentEnergyConsumption.GetValue(EnergyValue.EnergyUnitEnum.kcal) - BasicControl.GetInstance.CurrentWorkoutInfo.StartEnergyConsumptionOfCurrentStep, this.CurrentRecord.TimeInStep);
              // Each step length stands for one step, so their count is added to the step's step
              // total.
              this.CurrentSummValues[this.CurrentRecord.ProfileStepIndex + 1].StepsInStep += (uint) this.CurrentRecord.StepLengths.Length;
            }
          }
          if (RMControl.GetInstance.IsInCoolDown)
            this.CurrentCooldown.AddValues(this.CurrentRecord.ElevationGrade, this.CurrentRecord.Speed, this.CurrentRecord.HeartRate, this.CurrentRecord.MET, this.CurrentRecord.RRIntervals, this.CurrentRecord.Cadence, this.CurrentRecord.StepLengths, this.CurrentRecord.Distance.GetValue(DistanceValue.DistanceUnitEnum.m) - RMControl.GetInstance.StartDistanceOfCurrentStep, BasicControl.GetInstance.CurrentWorkoutAltitudeDifference.GetValue(DistanceValue.DistanceUnitEnum.m) - BasicControl.GetInstance.StartAltitudeOfCurrentStep, BasicControl.GetInstance.CurrentEnergyConsumption.GetValue(EnergyValue.EnergyUnitEnum.kcal) - BasicControl.GetInstance.CurrentWorkoutInfo.StartEnergyConsumptionOfCurrentStep, this.CurrentRecord.TimeInStep);
        }
      }
      this.MyCSVXML.AppendLine("<rec>" + this.CurrentRecord.GetParaControlString() + "</rec>");
      string str = ";";
      if ((OptionsManagement.IsTreadmill || OptionsManagement.IsLadderErgometer) && this.MyCSVStreamWriter != null)
      {
        // Columns follow the header written at start: time in tenths with FastRecording or else in
        // seconds, then speed, elevation, heart rate, power, distance, energy, MET, steps and
        // cadence.
        this.MyCSVStreamWriter.Write((this.FastRecording ? this.CurrentRecord.Time_1_10s : this.CurrentRecord.Time).ToString() + str + this.CurrentRecord.Speed.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsSpeed) + str + this.CurrentRecord.ElevationGrade.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation) + str + this.CurrentRecord.HeartRate.ToString() + str + this.CurrentRecord.Power.Value.ToString("N0") + str + this.CurrentRecord.Distance.GetValueStringForCurrentUnit(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.km ? 3 : (DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.m ? 0 : 2)) + str + this.CurrentRecord.EnergyConsumption.GetValueStringForCurrentUnit(1) + str + this.CurrentRecord.MET.ToString("N0") + str + this.CurrentRecord.Steps.ToString() + str + this.CurrentRecord.Cadence.ToString());
        // Step lengths and then RR intervals each fill one column as a comma-separated list, left
        // empty when there are none.
        if (this.CurrentRecord.StepLengths.Length == 0)
        {
          this.MyCSVStreamWriter.Write(str);
        }
        else
        {
          this.MyCSVStreamWriter.Write(str);
          for (int index = 0; index < this.CurrentRecord.StepLengths.Length; ++index)
          {
            if (index != 0)
              this.MyCSVStreamWriter.Write(", ");
            this.MyCSVStreamWriter.Write(this.CurrentRecord.StepLengths[index].ToString());
          }
        }
        this.MyCSVStreamWriter.Write(str);
        if (this.CurrentRecord.RRIntervals.Length != 0)
        {
          for (int index = 0; index < this.CurrentRecord.RRIntervals.Length; ++index)
          {
            if (index != 0)
              this.MyCSVStreamWriter.Write(", ");
            this.MyCSVStreamWriter.Write(this.CurrentRecord.RRIntervals[index].ToString());
          }
        }
        this.MyCSVStreamWriter.Write(str);
        // Rating columns are modified Borg, Borg and pain; the point goes into the column of its
        // scale. Both branches write the same number of separators, so every row has the same
        // column count.
        if (this.CurrentRecord.Borg != null)
        {
          if (this.CurrentRecord.Borg.Scale == RatingScale.Scale.ModifiedBorg)
            this.MyCSVStreamWriter.Write(this.CurrentRecord.Borg.Point);
          this.MyCSVStreamWriter.Write(str);
          if (this.CurrentRecord.Borg.Scale == RatingScale.Scale.Borg)
            this.MyCSVStreamWriter.Write(this.CurrentRecord.Borg.Point);
          this.MyCSVStreamWriter.Write(str);
          if (this.CurrentRecord.Borg.Scale == RatingScale.Scale.RatingScalePain)
            this.MyCSVStreamWriter.Write(this.CurrentRecord.Borg.Point);
        }
        else
        {
          this.MyCSVStreamWriter.Write(str);
          this.MyCSVStreamWriter.Write(str);
        }
        this.MyCSVStreamWriter.Write(str);
        this.MyCSVStreamWriter.WriteLine();
      }
      else if (OptionsManagement.IsBicycleErgometer && this.MyCSVStreamWriter != null)
      {
        // Bicycle row; the first RR interval ends this line, and each further one gets its own
        // line with eight separators in front, which puts it in the same RR column.
        this.MyCSVStreamWriter.Write(this.CurrentRecord.Time.ToString() + str + this.CurrentRecord.BE_Power.GetValueStringForCurrentUnit(1) + str + this.CurrentRecord.BE_RPM.Value.ToString("N0") + str + this.CurrentRecord.BE_Torque.Value.ToString("N0") + str + this.CurrentRecord.HeartRate.ToString() + str + this.CurrentRecord.EnergyConsumption.GetValueStringForCurrentUnit(1) + str + this.CurrentRecord.MET.ToString("N0") + str + this.CurrentRecord.RPMDisplayTarget.ToString());
        if (this.CurrentRecord.RRIntervals.Length == 0)
        {
          this.MyCSVStreamWriter.WriteLine();
        }
        else
        {
          this.MyCSVStreamWriter.WriteLine(str + this.CurrentRecord.RRIntervals[0].ToString());
          for (int index = 1; index < this.CurrentRecord.RRIntervals.Length; ++index)
            this.MyCSVStreamWriter.WriteLine(str + str + str + str + str + str + str + str + this.CurrentRecord.RRIntervals[index].ToString());
        }
      }
      if (this.MyCSVStreamWriter == null)
        return;
      // Flushed after every sample so the file on disk keeps up with the run.
      this.MyCSVStreamWriter.Flush();
    }

    /// <summary>
    /// Every record as its remote string followed by ETX, the format AddRecordsFromTerminal splits
    /// again.
    /// </summary>
    public string getAllRecords()
    {
      StringBuilder stringBuilder = new StringBuilder();
      lock (this.LockObjectRecords)
      {
        foreach (WorkoutRecord currentRecord in this.CurrentRecords)
          stringBuilder.Append(currentRecord.GetParaControlString() + this.ETX.ToString());
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Replaces the stored run with records sent as one ETX-separated string and redraws the chart
    /// from them; locks are taken records first, chart second.
    /// </summary>
    public void AddRecordsFromTerminal(string records)
    {
      lock (this.LockObjectRecords)
      {
        lock (Run.GetChart().LockRemoteUpdate)
        {
          this.CurrentRecords.Clear();
          // Only slot 0 is reset before the records are replayed through AddRecordData.
          this.CurrentSummValues[0].Reset();
          // Chart drawing is switched off during the replay and back on afterwards, also when
          // parsing fails, since the catch swallows the error.
          Run.GetChart().SetVisualState(false);
          try
          {
            Run.GetChart().Reset();
            int lastTime = -1;
            foreach (string record in records.Split(new char[1]{ this.ETX }, StringSplitOptions.RemoveEmptyEntries))
            {
              this.CurrentRecord = WorkoutRecord.FromParaControl(record, true);
              this.AddRecordData();
              // Only the first record of each profile second reaches the chart, so tenth-second
              // samples still plot one point per second.
              if (this.CurrentRecord.Time != lastTime)
                Run.GetChart().InternalAct(false, this.CurrentRecord.Speed.GetValue(SpeedValue.UnitType.kmh), this.CurrentRecord.ElevationGrade.GetValue(ElevationValue.ElevationUnitEnum.Percent), this.CurrentRecord.BE_Torque.HasValue ? this.CurrentRecord.BE_Torque.Value : 0.0, this.CurrentRecord.HeartRate, this.CurrentRecord.Distance.GetValue(DistanceValue.DistanceUnitEnum.m), false, false, -1);
              lastTime = this.CurrentRecord.Time;
            }
            Run.GetChart().ProfileStepsSecondsSkipped(0);
          }
          catch
          {
          }
          Run.GetChart().SetVisualState(true);
        }
      }
    }

    /// <summary>
    /// Switches sampling on; the start time of slot 0 is set only while it still holds
    /// DateTime.MinValue, so resuming after a pause keeps the first start time.
    /// </summary>
    public void StartRecording()
    {
      this.IsRecording = true;
      if (!(this.CurrentSummValues[0].StartTimeRecording == DateTime.MinValue))
        return;
      this.CurrentSummValues[0].StartTimeRecording = DateTime.Now;
    }

    /// <summary>
    /// Stops sampling and clears the records and all totals, rebuilding one empty slot per step of
    /// the current profile.
    /// </summary>
    public void Reset()
    {
      this.StopRecording();
      lock (this.LockObjectRecords)
      {
        this.CurrentRecords.Clear();
        this.CurrentSummValues[0].Reset();
        lock (this.CurrentSummValues)
        {
          while (this.CurrentSummValues.Count > 1)
            this.CurrentSummValues.RemoveAt(1);
          if (BasicControl.GetInstance.CurrentProfile != null)
          {
            for (int index = 0; index < BasicControl.GetInstance.CurrentProfile.ProfileSteps.Count; ++index)
              this.CurrentSummValues.Add(new CurrentWorkoutValuesType());
          }
        }
      }
    }

    public void StopRecording()
    {
      this.IsRecording = false;
    }

    /// <summary>
    /// Builds a profile that replays the run: from target commands or the remote unit for treadmill
    /// and ladder, from averaged samples for the bicycle; null for any other machine type.
    /// </summary>
    public BasicProfile ConvertCurrentWorkoutToProfile(WorkoutRecording.ShowProfileMode mode)
    {
      if (OptionsManagement.IsTreadmill || OptionsManagement.IsLadderErgometer)
        return this.ConvertToProfileTreadmillLadder(mode);
      return OptionsManagement.IsBicycleErgometer ? this.ConvertToProfileBicycle(mode) : (BasicProfile) null;
    }

    /// <summary>
    /// Averages power or torque over blocks of 10 records into steps of interval 10, and merges a
    /// block into the previous step when its average is exactly equal. Records left after the last
    /// full block become one shorter step. 25 records all at 100 W give one step of 20 and then a
    /// step of 5 at 100 W; no records give null.
    /// </summary>
    private BasicProfile ConvertToProfileBicycle(WorkoutRecording.ShowProfileMode mode)
    {
      if (this.CurrentRecords.Count == 0)
        return (BasicProfile) null;
      ObservableCollection<BasicProfileStep> profileSteps = new ObservableCollection<BasicProfileStep>();
      int lastStepTime = 0;
      double sum = 0.0;
      int count = 0;
      for (int index = 0; index <= this.CurrentRecords.Count - 1; ++index)
      {
        ++count;
        WorkoutRecord currentRecord = this.CurrentRecords[index];
        // A missing torque or power counts as 0 in the average.
        sum += mode == WorkoutRecording.ShowProfileMode.Torque ? (currentRecord.BE_Torque.HasValue ? currentRecord.BE_Torque.Value : 0.0) : (currentRecord.BE_Power != (PowerValue) null ? currentRecord.BE_Power.GetValue(PowerValue.PowerUnitEnum.W) : 0.0);
        if (count % 10 == 0)
        {
          bool merged = false;
          if (mode == WorkoutRecording.ShowProfileMode.Power)
          {
            if (profileSteps.Count > 0 && ((BEProfileStepStandard) profileSteps[profileSteps.Count - 1]).PowerValue.Value == sum / 10.0)
            {
              merged = true;
              ((BEProfileStepStandard) profileSteps[profileSteps.Count - 1]).Interval.Value = ((BEProfileStepStandard) profileSteps[profileSteps.Count - 1]).Interval.Value + 10;
            }
          }
          else if (mode == WorkoutRecording.ShowProfileMode.Torque && profileSteps.Count > 0 && ((BEProfileStepStandard) profileSteps[profileSteps.Count - 1]).TorqueValue.Value == sum / 10.0)
          {
            merged = true;
            ((BEProfileStepStandard) profileSteps[profileSteps.Count - 1]).Interval.Value = ((BEProfileStepStandard) profileSteps[profileSteps.Count - 1]).Interval.Value + 10;
          }
          if (!merged)
          {
            IntervalType intervalType = new IntervalType(IntervalType.TypeEnum.Time, 10, new int?(), new int?());
            BasicProfileStep.PhaseEnum phase = BasicProfileStep.PhaseEnum.Main;
            PowerValue powerValueOrNull = mode == WorkoutRecording.ShowProfileMode.Power ? new PowerValue(sum / 10.0) : (PowerValue) null;
            double? valueOrNull = mode == WorkoutRecording.ShowProfileMode.Torque ? new double?(sum / 10.0) : new double?();
            int? resistanceValueOrNull = new int?();
            int? triggerTimeOrNull = new int?();
            byte? cooldownBeforeOrNull = new byte?();
            BEProfileStepStandard.StepControlMode controlMode = mode == WorkoutRecording.ShowProfileMode.Power ? BEProfileStepStandard.StepControlMode.Power : BEProfileStepStandard.StepControlMode.Torque;
            profileSteps.Add((BasicProfileStep) new BEProfileStepStandard(intervalType, phase, powerValueOrNull, valueOrNull, resistanceValueOrNull, triggerTimeOrNull, false, controlMode, cooldownBeforeOrNull));
          }
          sum = 0.0;
          lastStepTime = currentRecord.Time;
        }
      }
      // lastStepTime equal to the last record's time means the records ended on a full block, so
      // no remainder step is added.
      if (lastStepTime != this.CurrentRecords[this.CurrentRecords.Count - 1].Time)
      {
        IntervalType intervalType = new IntervalType(IntervalType.TypeEnum.Time, count % 10, new int?(), new int?());
        BasicProfileStep.PhaseEnum phase = BasicProfileStep.PhaseEnum.Main;
        PowerValue powerValueOrNull = mode == WorkoutRecording.ShowProfileMode.Power ? new PowerValue(sum / (double) (count % 10)) : (PowerValue) null;
        double? valueOrNull = mode == WorkoutRecording.ShowProfileMode.Torque ? new double?(sum / (double) (count % 10)) : new double?();
        int? resistanceValueOrNull = new int?();
        int? triggerTimeOrNull = new int?();
        byte? cooldownBeforeOrNull = new byte?();
        BEProfileStepStandard.StepControlMode controlMode = mode == WorkoutRecording.ShowProfileMode.Power ? BEProfileStepStandard.StepControlMode.Power : BEProfileStepStandard.StepControlMode.Torque;
        BasicProfileStep basicProfileStep = (BasicProfileStep) new BEProfileStepStandard(intervalType, phase, powerValueOrNull, valueOrNull, resistanceValueOrNull, triggerTimeOrNull, false, controlMode, cooldownBeforeOrNull);
        profileSteps.Add(basicProfileStep);
      }
      return new BasicProfile(new Dictionary<string, string>(), new Dictionary<string, string>()
      {
        {
          "de",
          "Konvertiertes Profil"
        },
        {
          "en",
          "converted profile"
        }
      }, profileSteps, "MCU6 Terminal", DateTime.Now.ToString("R"), BasicProfile.SpecialProfile.None, -1, new Key?(), true, false);
    }

    /// <summary>
    /// Locally the profile is built from the recorded target commands; with a remote interface the
    /// remote unit converts the run and returns profile text, and a missing, empty or unreadable
    /// reply gives null.
    /// </summary>
    private BasicProfile ConvertToProfileTreadmillLadder(WorkoutRecording.ShowProfileMode mode)
    {
      if (!(MSRInterface.GetInstance is MSRRemote))
      {
        ObservableCollection<BasicProfileStep> profileSteps = new ObservableCollection<BasicProfileStep>();
        if (mode == WorkoutRecording.ShowProfileMode.Time)
        {
          // Time mode: each command lasts until the next one, the last until the current profile
          // time, and zero-length commands are dropped. Commands at 0, 30 and 90 s with the run at
          // 120 s give steps of 30, 60 and 30 s.
          for (int index = 0; index < this.ControlCommands.Count; ++index)
          {
            WorkoutRecording.cCommands controlCommand = this.ControlCommands[index];
            uint durationInS;
            if (index < this.ControlCommands.Count - 1)
              durationInS = this.ControlCommands[index + 1].Time - controlCommand.Time;
            else
              durationInS = (uint) (RMControl.GetInstance.CurrentWorkoutInfo.CurrentProfileTime - (long) controlCommand.Time);
            if (durationInS > 0U)
              profileSteps.Add((BasicProfileStep) new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, (int) durationInS, new int?(), new int?()), BasicProfileStep.PhaseEnum.Main, false, controlCommand.Speed != (SpeedValue) null ? controlCommand.Speed.Copy() : (SpeedValue) null, controlCommand.Elevation != (ElevationValue) null ? controlCommand.Elevation.Copy() : (ElevationValue) null, controlCommand.Acceleration != (AccelerationValue) null ? controlCommand.Acceleration.Copy() : (AccelerationValue) null, controlCommand.ElevationSpeed != null ? new ElevationSpeed(controlCommand.ElevationSpeed.SpeedinGpS) : (ElevationSpeed) null, false));
          }
        }
        else
        {
          // Distance mode: a step starts only where the elevation differs from the previous step's
          // elevation, compared with !=, and commands without elevation are skipped. Its length
          // runs to the next command's distance, or to the current workout distance for the last
          // one; the first step starts at 0 m and carries a speed of 0.5 km/h, signed by the
          // running direction, and acceleration 2.
          for (int index = 0; index < this.ControlCommands.Count; ++index)
          {
            WorkoutRecording.cCommands controlCommand = this.ControlCommands[index];
            if (profileSteps.Count == 0 || ((RMProfileStepStandard) profileSteps[profileSteps.Count - 1]).ElevationValue != controlCommand.Elevation)
            {
              if (controlCommand.Elevation != (ElevationValue) null)
              {
                uint distance_m;
                if (profileSteps.Count > 0)
                  distance_m = (uint) (this.ControlCommands.Count > index + 1 ? (double) this.ControlCommands[index + 1].DistanceInM : RMControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceValue.DistanceUnitEnum.m)) - controlCommand.DistanceInM;
                else
                  distance_m = this.ControlCommands.Count > index + 1 ? this.ControlCommands[index + 1].DistanceInM : (uint) RMControl.GetInstance.CurrentWorkoutDistance.GetValue(DistanceValue.DistanceUnitEnum.m);
                profileSteps.Add((BasicProfileStep) new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, (int) distance_m, new int?(), new int?()), BasicProfileStep.PhaseEnum.Main, false, profileSteps.Count == 0 ? new SpeedValue(OptionsManagement.GetInstance.RunningDirectionIsForward ? 0.5 : -0.5, SpeedValue.UnitType.kmh) : (SpeedValue) null, controlCommand.Elevation != (ElevationValue) null ? controlCommand.Elevation.Copy() : (ElevationValue) null, profileSteps.Count == 0 ? new AccelerationValue(2f) : (controlCommand.Acceleration != (AccelerationValue) null ? controlCommand.Acceleration.Copy() : (AccelerationValue) null), controlCommand.ElevationSpeed != null ? new ElevationSpeed(controlCommand.ElevationSpeed.SpeedinGpS) : (ElevationSpeed) null, false));
              }
            }
          }
        }
        return new BasicProfile(new Dictionary<string, string>(), new Dictionary<string, string>()
        {
          {
            "de",
            "Konvertiertes Profil"
          },
          {
            "en",
            "converted profile"
          }
        }, profileSteps, "MCU6 Terminal", DateTime.Now.ToString("R"), BasicProfile.SpecialProfile.None, -1, new Key?(), true, false);
      }
      string ReceivedText = MSRRemote.Instance.ConvertProfile(mode);
      if (ReceivedText == null || !(ReceivedText != ""))
        return (BasicProfile) null;
      try
      {
        return BasicProfile.LoadFromText(ReceivedText, false, true, false);
      }
      catch (Exception ex)
      {
        return (BasicProfile) null;
      }
    }

    internal event EventHandler<PrintEventArgs> PrintProgress;

    /// <summary>
    /// Builds an 8-column PDF table from the given records, printing the first record and then
    /// every printStep-th: 5 normally, 10 above 3600 records, 20 above 10800. Returns an empty grid
    /// when aborted, and reports progress through percentCallback.
    /// </summary>
    public PdfGrid PrintRecords(
      Func<byte, int> percentCallback,
      List<WorkoutRecord> recordsToPrint,
      AbortPDF abortSettings,
      int minPercent,
      int maxPercent)
    {
      PdfPen pdfPen = new PdfPen(PdfBrushes.Black, 0.1f);
      PdfBrush pdfBrush = (PdfBrush) new PdfSolidBrush(new PdfColor((byte) 143, (byte) 143, (byte) 143));
      PdfBrush brush = PdfBrushes.White;
      PdfGrid pdfGrid = new PdfGrid();
      pdfGrid.Columns.Add(8);
      pdfGrid.Columns[0].Width = 45f;
      pdfGrid.Columns[1].Width = 70f;
      pdfGrid.Columns[2].Width = 50f;
      pdfGrid.Columns[3].Width = 50f;
      pdfGrid.Columns[4].Width = 50f;
      pdfGrid.Columns[5].Width = 80f;
      pdfGrid.Columns[6].Width = 35f;
      pdfGrid.Columns[7].Width = 60f;
      pdfGrid.Headers.Add(1);
      PdfGridRow header = pdfGrid.Headers[0];
      header.Style.BackgroundBrush = (PdfBrush) new PdfSolidBrush(new PdfColor((byte) 79, (byte) 79, (byte) 79));
      header.Style.TextBrush = (PdfBrush) new PdfSolidBrush(new PdfColor(byte.MaxValue, byte.MaxValue, byte.MaxValue));
      header.Cells[0].Value = (object) (GuiHelper.GetStringLocaleIfNotChinese("Time") + "\r\n[s]");
      header.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
      header.Cells[0].Style.Borders.All = pdfPen;
      if (OptionsManagement.IsBicycleErgometer)
      {
        header.Cells[1].Value = (object) (GuiHelper.GetStringLocaleIfNotChinese("Power") + "\r\n[" + PowerValue.GetCurrentUnitString() + "]");
        header.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
        header.Cells[1].Style.Borders.All = pdfPen;
        header.Cells[2].Value = (object) (GuiHelper.GetStringLocaleIfNotChinese("Torque") + "\r\n[Nm]");
        header.Cells[2].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
        header.Cells[2].Style.Borders.All = pdfPen;
        header.Cells[3].Value = (object) GuiHelper.GetStringLocaleIfNotChinese("RPMSummary");
        header.Cells[3].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
        header.Cells[3].Style.Borders.All = pdfPen;
      }
      else
      {
        header.Cells[1].Value = (object) (GuiHelper.GetStringLocaleIfNotChinese("Speed") + "\r\n[" + SpeedValue.GetCurrentUnitString() + "]");
        header.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
        header.Cells[1].Style.Borders.All = pdfPen;
        header.Cells[2].Value = (object) (GuiHelper.GetStringLocaleIfNotChinese("Elevation") + "\r\n[" + ElevationValue.GetCurrentUnitString() + "]");
        header.Cells[2].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
        header.Cells[2].Style.Borders.All = pdfPen;
        header.Cells[3].Value = (object) (GuiHelper.GetStringLocaleIfNotChinese("Power") + "\r\n[W]");
        header.Cells[3].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
        header.Cells[3].Style.Borders.All = pdfPen;
      }
      header.Cells[4].Value = (object) (GuiHelper.GetStringLocaleIfNotChinese("Distance") + "\r\n[" + DistanceValue.GetCurrentUnitString() + "]");
      header.Cells[4].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
      header.Cells[4].Style.Borders.All = pdfPen;
      header.Cells[5].Value = (object) (GuiHelper.GetStringLocaleIfNotChinese("EnergyConsumption") + "\r\n[" + EnergyValue.GetCurrentUnitString() + "]");
      header.Cells[5].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
      header.Cells[5].Style.Borders.All = pdfPen;
      header.Cells[6].Value = (object) "MET";
      header.Cells[6].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
      header.Cells[6].Style.Borders.All = pdfPen;
      header.Cells[7].Value = (object) (GuiHelper.GetStringLocaleIfNotChinese("HeartRate") + "\r\n[bpm]");
      header.Cells[7].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
      header.Cells[7].Style.Borders.All = pdfPen;
      bool lightRow = true;
      double printedRows = 0.0;
      int printStep = 5;
      if (recordsToPrint.Count > 10800)
        printStep = 20;
      else if (recordsToPrint.Count > 3600)
        printStep = 10;
      int recordCounter = 1;
      // Number of rows that will be printed: 12 records at step 5 print records 1, 5 and 10
      // counted from 1, and 12 / 5 + 1 gives 3.
      int totalRows = printStep == 0 ? recordsToPrint.Count : recordsToPrint.Count / printStep + (recordsToPrint.Count % printStep != 0 ? 1 : 0);
      lock (this.LockObjectRecords)
      {
        foreach (WorkoutRecord workoutRecord in recordsToPrint)
        {
          // recordCounter is one-based and advances on every record, so the first record and each
          // record whose position is a multiple of printStep are printed.
          if (printStep == 0 || recordCounter % printStep == 0 || recordCounter == 1)
          {
            ++recordCounter;
            if (abortSettings.Abort)
              return new PdfGrid();
            PdfGridRow row = pdfGrid.Rows.Add();
            // Rows alternate white with black text and grey with white text.
            row.Style.BackgroundBrush = lightRow ? brush : pdfBrush;
            row.Style.TextBrush = lightRow ? PdfBrushes.Black : PdfBrushes.White;
            // With FastRecording the time column shows tenths of a second.
            row.Cells[0].Value = (object) (this.FastRecording ? TimeValueConverter.FormatTime1_10s(workoutRecord.Time_1_10s) : TimeValueConverter.FormatTime(workoutRecord.Time));
            row.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
            row.Cells[0].Style.Borders.All = pdfPen;
            if (OptionsManagement.IsBicycleErgometer)
            {
              row.Cells[1].Value = (object) (workoutRecord.BE_Power != (PowerValue) null ? workoutRecord.BE_Power.GetValueStringForCurrentUnit(1) : "0");
              row.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
              row.Cells[1].Style.Borders.All = pdfPen;
              row.Cells[2].Style.Borders.All = pdfPen;
              row.Cells[2].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
              row.Cells[2].Value = (object) (workoutRecord.BE_Torque.HasValue ? workoutRecord.BE_Torque.Value.ToString("N1") : "0");
              row.Cells[3].Style.Borders.All = pdfPen;
              row.Cells[3].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
              row.Cells[3].Value = (object) (workoutRecord.BE_RPM.HasValue ? workoutRecord.BE_RPM.Value.ToString("N1") : "0");
            }
            else
            {
              row.Cells[1].Value = (object) (workoutRecord.Speed != (SpeedValue) null ? workoutRecord.Speed.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsSpeed) : "-");
              row.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
              row.Cells[1].Style.Borders.All = pdfPen;
              row.Cells[2].Style.Borders.All = pdfPen;
              row.Cells[2].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
              row.Cells[2].Value = (object) (workoutRecord.ElevationGrade != (ElevationValue) null ? workoutRecord.ElevationGrade.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation) : "-");
              row.Cells[3].Style.Borders.All = pdfPen;
              row.Cells[3].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
              row.Cells[3].Value = (object) (!workoutRecord.Power.HasValue ? "-" : workoutRecord.Power.Value.ToString("N0"));
            }
            row.Cells[4].Style.Borders.All = pdfPen;
            row.Cells[4].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
            row.Cells[4].Value = (object) (workoutRecord.Distance != (DistanceValue) null ? workoutRecord.Distance.GetValueStringForCurrentUnit(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.km ? 3 : (DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.m ? 0 : 2)) : "-");
            row.Cells[5].Style.Borders.All = pdfPen;
            row.Cells[5].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
            row.Cells[5].Value = (object) (workoutRecord.EnergyConsumption != (EnergyValue) null ? workoutRecord.EnergyConsumption.GetValueStringForCurrentUnit(1) : "-");
            row.Cells[6].Style.Borders.All = pdfPen;
            row.Cells[6].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
            row.Cells[6].Value = (object) workoutRecord.MET.ToString("N0");
            row.Cells[7].Value = (object) workoutRecord.HeartRate.ToString();
            row.Cells[7].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
            row.Cells[7].Style.Borders.All = pdfPen;
            lightRow = !lightRow;
            ++printedRows;
            // Percent is rows done over rows expected times maxPercent, kept between minPercent
            // and maxPercent: 3 of 6 rows with maxPercent 80 gives 40.
            byte percent = (byte) (printedRows / (double) totalRows * (double) maxPercent);
            if ((int) percent > maxPercent)
              percent = (byte) maxPercent;
            if ((int) percent < minPercent)
              percent = (byte) minPercent;
            percentCallback(percent);
          }
          else
            ++recordCounter;
        }
      }
      return pdfGrid;
    }

    /// <summary>
    /// Same table built from CurrentRecords, with headers through GetString and times always in
    /// whole seconds.
    /// </summary>
    public PdfGrid PrintRecords(
      Func<byte, int> percentCallback,
      AbortPDF abortSettings,
      int minPercent,
      int maxPercent)
    {
      PdfPen pdfPen = new PdfPen(PdfBrushes.Black, 0.1f);
      PdfBrush pdfBrush = (PdfBrush) new PdfSolidBrush(new PdfColor((byte) 143, (byte) 143, (byte) 143));
      PdfBrush brush = PdfBrushes.White;
      PdfGrid pdfGrid = new PdfGrid();
      pdfGrid.Columns.Add(8);
      pdfGrid.Columns[0].Width = 45f;
      pdfGrid.Columns[1].Width = 70f;
      pdfGrid.Columns[2].Width = 50f;
      pdfGrid.Columns[3].Width = 50f;
      pdfGrid.Columns[4].Width = 50f;
      pdfGrid.Columns[5].Width = 80f;
      pdfGrid.Columns[6].Width = 35f;
      pdfGrid.Columns[7].Width = 60f;
      pdfGrid.Headers.Add(1);
      PdfGridRow header = pdfGrid.Headers[0];
      header.Style.BackgroundBrush = (PdfBrush) new PdfSolidBrush(new PdfColor((byte) 79, (byte) 79, (byte) 79));
      header.Style.TextBrush = (PdfBrush) new PdfSolidBrush(new PdfColor(byte.MaxValue, byte.MaxValue, byte.MaxValue));
      header.Cells[0].Value = (object) (GuiHelper.GetString("Time") + "\r\n[s]");
      header.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
      header.Cells[0].Style.Borders.All = pdfPen;
      if (OptionsManagement.IsBicycleErgometer)
      {
        header.Cells[1].Value = (object) (GuiHelper.GetString("Power") + "\r\n[" + PowerValue.GetCurrentUnitString() + "]");
        header.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
        header.Cells[1].Style.Borders.All = pdfPen;
        header.Cells[2].Value = (object) (GuiHelper.GetString("Torque") + "\r\n[Nm]");
        header.Cells[2].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
        header.Cells[2].Style.Borders.All = pdfPen;
        header.Cells[3].Value = (object) GuiHelper.GetString("RPMSummary");
        header.Cells[3].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
        header.Cells[3].Style.Borders.All = pdfPen;
      }
      else
      {
        header.Cells[1].Value = (object) (GuiHelper.GetString("Speed") + "\r\n[" + SpeedValue.GetCurrentUnitString() + "]");
        header.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
        header.Cells[1].Style.Borders.All = pdfPen;
        header.Cells[2].Value = (object) (GuiHelper.GetString("Elevation") + "\r\n[" + ElevationValue.GetCurrentUnitString() + "]");
        header.Cells[2].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
        header.Cells[2].Style.Borders.All = pdfPen;
        header.Cells[3].Value = (object) (GuiHelper.GetString("Power") + "\r\n[W]");
        header.Cells[3].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
        header.Cells[3].Style.Borders.All = pdfPen;
      }
      header.Cells[4].Value = (object) (GuiHelper.GetString("Distance") + "\r\n[" + DistanceValue.GetCurrentUnitString() + "]");
      header.Cells[4].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
      header.Cells[4].Style.Borders.All = pdfPen;
      header.Cells[5].Value = (object) (GuiHelper.GetString("EnergyConsumption") + "\r\n[" + EnergyValue.GetCurrentUnitString() + "]");
      header.Cells[5].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
      header.Cells[5].Style.Borders.All = pdfPen;
      header.Cells[6].Value = (object) "MET";
      header.Cells[6].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
      header.Cells[6].Style.Borders.All = pdfPen;
      header.Cells[7].Value = (object) (GuiHelper.GetString("HeartRate") + "\r\n[bpm]");
      header.Cells[7].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
      header.Cells[7].Style.Borders.All = pdfPen;
      bool lightRow = true;
      double printedRows = 0.0;
      int printStep = 5;
      if (this.CurrentRecords.Count > 10800)
        printStep = 20;
      else if (this.CurrentRecords.Count > 3600)
        printStep = 10;
      int recordCounter = 1;
      int totalRows = this.CurrentRecords.Count / printStep + (this.CurrentRecords.Count % printStep != 0 ? 1 : 0);
      lock (this.LockObjectRecords)
      {
        foreach (WorkoutRecord currentRecord in this.CurrentRecords)
        {
          if (recordCounter % printStep == 0 || recordCounter == 1)
          {
            ++recordCounter;
            if (abortSettings.Abort)
              return new PdfGrid();
            PdfGridRow row = pdfGrid.Rows.Add();
            row.Style.BackgroundBrush = lightRow ? brush : pdfBrush;
            row.Style.TextBrush = lightRow ? PdfBrushes.Black : PdfBrushes.White;
            row.Cells[0].Value = (object) TimeValueConverter.FormatTime(currentRecord.Time);
            row.Cells[0].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
            row.Cells[0].Style.Borders.All = pdfPen;
            if (OptionsManagement.IsBicycleErgometer)
            {
              row.Cells[1].Value = (object) (currentRecord.BE_Power != (PowerValue) null ? currentRecord.BE_Power.GetValueStringForCurrentUnit(1) : "0");
              row.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
              row.Cells[1].Style.Borders.All = pdfPen;
              row.Cells[2].Style.Borders.All = pdfPen;
              row.Cells[2].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
              row.Cells[2].Value = (object) (currentRecord.BE_Torque.HasValue ? currentRecord.BE_Torque.Value.ToString("N1") : "0");
              row.Cells[3].Style.Borders.All = pdfPen;
              row.Cells[3].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
              row.Cells[3].Value = (object) (currentRecord.BE_RPM.HasValue ? currentRecord.BE_RPM.Value.ToString("N1") : "0");
            }
            else
            {
              row.Cells[1].Value = (object) currentRecord.Speed.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsSpeed);
              row.Cells[1].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
              row.Cells[1].Style.Borders.All = pdfPen;
              row.Cells[2].Style.Borders.All = pdfPen;
              row.Cells[2].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
              row.Cells[2].Value = (object) currentRecord.ElevationGrade.GetValueStringForCurrentUnit(OptionsManagement.GetInstance.DecimalsElevation);
              row.Cells[3].Style.Borders.All = pdfPen;
              row.Cells[3].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
              row.Cells[3].Value = (object) (!currentRecord.Power.HasValue ? "-" : currentRecord.Power.Value.ToString("N0"));
            }
            row.Cells[4].Style.Borders.All = pdfPen;
            row.Cells[4].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
            row.Cells[4].Value = (object) currentRecord.Distance.GetValueStringForCurrentUnit(DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.km ? 3 : (DisplayOptionsManagement.GetInstance.CurrentDistanceUnit == DistanceValue.DistanceUnitEnum.m ? 0 : 2));
            row.Cells[5].Style.Borders.All = pdfPen;
            row.Cells[5].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
            row.Cells[5].Value = (object) currentRecord.EnergyConsumption.GetValueStringForCurrentUnit(1);
            row.Cells[6].Style.Borders.All = pdfPen;
            row.Cells[6].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
            row.Cells[6].Value = (object) currentRecord.MET.ToString("N0");
            row.Cells[7].Value = (object) currentRecord.HeartRate.ToString();
            row.Cells[7].Style.CellPadding = new PdfPaddings(5f, 0.0f, 0.0f, 0.0f);
            row.Cells[7].Style.Borders.All = pdfPen;
            lightRow = !lightRow;
            ++printedRows;
            byte percent = (byte) (printedRows / (double) totalRows * (double) maxPercent);
            if ((int) percent > maxPercent)
              percent = (byte) maxPercent;
            if ((int) percent < minPercent)
              percent = (byte) minPercent;
            percentCallback(percent);
          }
          else
            ++recordCounter;
        }
      }
      return pdfGrid;
    }

    public void SaveRecords()
    {
    }

    /// <summary>
    /// Deletes run folders under Workouts, oldest creation time first, until at most MaxWorkoutDirs
    /// remain: with 23 folders the 3 oldest go.
    /// </summary>
    internal void CheckWorkoutCount()
    {
      DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Workouts"));
      if (!directoryInfo.Exists)
        return;
      int length = directoryInfo.GetDirectories().Length;
      if (length <= this.MaxWorkoutDirs)
        return;
      DirectoryInfo[] array = Enumerable.ToArray<DirectoryInfo>((IEnumerable<DirectoryInfo>) Enumerable.OrderBy<DirectoryInfo, DateTime>((IEnumerable<DirectoryInfo>) directoryInfo.GetDirectories(), (Func<DirectoryInfo, DateTime>) (p => p.CreationTime)));
      for (int index = 0; index < array.Length; ++index)
      {
        DirectoryInfo directoryInfo1 = array[index];
        directoryInfo1.Delete(true);
        --length;
        if (length <= this.MaxWorkoutDirs)
          break;
      }
    }

    /// <summary>
    /// Set false when a zip export starts and true once it is written; each change is logged with a
    /// stack trace.
    /// </summary>
    public bool TempLogFileReady
    {
      get
      {
        return this.MyTempLogFileReady;
      }
      set
      {
        this.MyTempLogFileReady = value;
        Logger.Instance.Log(Logger.LogLevel.ShortTerm, "set temp file ready: " + value.ToString() + ", stack " + Environment.StackTrace);
      }
    }

    /// <summary>
    /// One temp zip path next to the user data folder, shared by both prepare methods, so each
    /// export replaces the last one.
    /// </summary>
    public string TempWorkoutsFileLocation
    {
      get
      {
        return Path.Combine(new DirectoryInfo(CommonFunctions.GetBasicUserDataFolderPath).Parent.FullName, "tempWorkouts.zip");
      }
    }

    /// <summary>
    /// Starts a workouts export to the temp zip on a worker thread and returns at once;
    /// TempLogFileReady tells when it is done. CreateZipFileLastWorkouts contains no await, so it
    /// runs to the end inside this task.
    /// </summary>
    public void PrepareWorkoutsToCopy()
    {
      this.TempLogFileReady = false;
      Task.Run((Action) (() =>
      {
        if (File.Exists(this.TempWorkoutsFileLocation))
          File.Delete(this.TempWorkoutsFileLocation);
        this.CreateZipFileLastWorkouts(this.TempWorkoutsFileLocation);
      }));
    }

    /// <summary>
    /// Same as PrepareWorkoutsToCopy for the all-time logs.
    /// </summary>
    public void PrepareAllTimeLogsToCopy()
    {
      this.TempLogFileReady = false;
      Task.Run((Action) (() =>
      {
        if (File.Exists(this.TempWorkoutsFileLocation))
          File.Delete(this.TempWorkoutsFileLocation);
        this.CreateZipFileAllTimeLogs(this.TempWorkoutsFileLocation);
      }));
    }

    /// <summary>
    /// Zips the Workouts folder to location, turning each XML workout into a PDF, then sets
    /// TempLogFileReady; a missing Workouts folder is created first so the zip step has a folder to
    /// read.
    /// </summary>
    public async Task CreateZipFileLastWorkouts(string location)
    {
      if (File.Exists(location))
        File.Delete(location);
      DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Workouts"));
      if (!directoryInfo.Exists)
        directoryInfo.Create();
      this.CompressFolder_XML(directoryInfo.FullName, location);
      this.TempLogFileReady = true;
    }

    /// <summary>
    /// Zips the all-time log folder to location and then sets TempLogFileReady.
    /// </summary>
    public async Task CreateZipFileAllTimeLogs(string location)
    {
      if (File.Exists(location))
        File.Delete(location);
      this.CompressAllTimeLogFolder(location);
      this.TempLogFileReady = true;
    }

    /// <summary>
    /// First renders every XML file to an in-memory PDF, keeping only those that succeed. The zip
    /// is built in memory: all non-XML files under their path relative to folder, then each PDF
    /// under its XML path with .pdf in place of .xml, so run\a.xml becomes run\a.pdf. Progress
    /// counts files done against all files found.
    /// </summary>
    private void CompressFolder_XML(string folder, string targetFilename)
    {
      string[] files = Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories);
      Dictionary<string, MemoryStream> dictionary = new Dictionary<string, MemoryStream>();
      AbortPDF abortSettings = new AbortPDF();
      foreach (string str in files)
      {
        MemoryStream outpdfByteStream;
        if (str.EndsWith(".xml") && Print.Instance.CreateRunPDFFromXML(str, abortSettings, out outpdfByteStream, false))
          dictionary.Add(str, outpdfByteStream);
      }
      int totalFiles = files.Length;
      int doneFiles = 0;
      this.CopyWorkoutsProgress?.Invoke((object) this, new EventArgsProgress((byte) 0));
      string folderPrefix = folder + "\\";
      MemoryStream memoryStream = new MemoryStream();
      // The archive leaves memoryStream open when disposed, so the finished zip, completed on
      // dispose, can then be copied to the target file.
      using (ZipArchive zip = new ZipArchive((Stream) memoryStream, ZipArchiveMode.Create, true))
      {
        foreach (string fileName in files)
        {
          if (!fileName.EndsWith(".xml"))
          {
            string entryName = fileName.Replace(folderPrefix, "");
            ZipFileExtensions.CreateEntryFromFile(zip, fileName, entryName);
            ++doneFiles;
            this.CopyWorkoutsProgress?.Invoke((object) this, new EventArgsProgress((byte) ((double) doneFiles / (double) totalFiles * 100.0)));
          }
        }
        foreach (string key in dictionary.Keys)
        {
          string relativeName = new FileInfo(key).FullName.Replace(folderPrefix, "");
          using (Stream outfileStream = zip.CreateEntry(relativeName.Substring(0, relativeName.Length - 4) + ".pdf").Open())
          {
            dictionary[key].Seek(0L, SeekOrigin.Begin);
            dictionary[key].CopyTo(outfileStream);
          }
          ++doneFiles;
          this.CopyWorkoutsProgress?.Invoke((object) this, new EventArgsProgress((byte) ((double) doneFiles / (double) totalFiles * 100.0)));
        }
      }
      using (FileStream fileStream = new FileStream(targetFilename, FileMode.Create))
      {
        memoryStream.Seek(0L, SeekOrigin.Begin);
        memoryStream.CopyTo((Stream) fileStream);
      }
    }

    /// <summary>
    /// Zips every file under AllTimeLog with its path relative to that folder, such as
    /// year\month\Log.txt, reporting progress per file; errors are swallowed.
    /// </summary>
    public void CompressAllTimeLogFolder(string targetFilename)
    {
      try
      {
        if (File.Exists(targetFilename))
          File.Delete(targetFilename);
        string logFolder = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog");
        string[] files = Directory.GetFiles(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "AllTimeLog"), "*.*", SearchOption.AllDirectories);
        int totalFiles = files.Length;
        int doneFiles = 0;
        this.CopyWorkoutsProgress?.Invoke((object) this, new EventArgsProgress((byte) 0));
        string folderPrefix = logFolder + "\\";
        MemoryStream memoryStream = new MemoryStream();
        using (ZipArchive zipArchive = new ZipArchive((Stream) memoryStream, ZipArchiveMode.Create, true))
        {
          foreach (string path in files)
          {
            string entryName = new FileInfo(path).FullName.Replace(folderPrefix, "");
            using (Stream stream = zipArchive.CreateEntry(entryName).Open())
            {
              byte[] buffer = File.ReadAllBytes(path);
              stream.Write(buffer, 0, buffer.Length);
            }
            ++doneFiles;
            this.CopyWorkoutsProgress?.Invoke((object) this, new EventArgsProgress((byte) ((double) doneFiles / (double) totalFiles * 100.0)));
          }
        }
        using (FileStream fileStream = new FileStream(targetFilename, FileMode.Create))
        {
          memoryStream.Seek(0L, SeekOrigin.Begin);
          memoryStream.CopyTo((Stream) fileStream);
        }
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Writes the downloaded bytes in MyData to fileName or, when that is empty, to serial plus
    /// fileEnding plus .zip in ifo. Dots and commas in the serial become underscores, so serial
    /// AB.1 with ending _x gives AB_1_x.zip. Returns the written path, or the string 2 on any
    /// failure.
    /// </summary>
    public string SaveData(DirectoryInfo ifo, string fileName, string fileEnding)
    {
      try
      {
        string serialNumber = ((OptionString) OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof (OptionString))).Value;
        serialNumber = serialNumber.Replace(".", "_");
        serialNumber = serialNumber.Replace(",", "_");
        string targetFileName = fileName;
        if (targetFileName == null || targetFileName == "")
          targetFileName = Path.Combine(ifo.FullName, serialNumber + fileEnding + ".zip");
        string path = CommonFunctions.EscapeFileName(targetFileName, true);
        File.WriteAllBytes(path, WorkoutRecording.MyData.ToArray());
        return path;
      }
      catch (Exception ex)
      {
        return "2";
      }
    }

    /// <summary>
    /// Reports the end of a copy to USB; the first two arguments carry a remote result and its file
    /// name, the last two a local result and its file location.
    /// </summary>
    public event EventHandler<EventArgsCopyLog> CopyLogsDone;

    /// <summary>
    /// Percent from 0 to 100, for downloads from the remote unit and for zip creation.
    /// </summary>
    public event EventHandler<EventArgsProgress> CopyWorkoutsProgress;

    /// <summary>
    /// Copies a log or workout archive to the selected folder. With a remote interface it downloads
    /// the file in the background and returns true at once, and the result comes through
    /// CopyLogsDone. Locally it waits for the zip to be written. Returns false only when the remote
    /// unit is offline.
    /// </summary>
    internal async Task<bool> StartCopyToUSB(
      DirectoryInfo selectedUSBStick,
      string fileName,
      coscomParaControl_Service_DeviceImplementation.FileTypeEnum fileType)
    {
      string pc6FileName = "";
      if (MSRInterface.GetInstance is MSRRemote)
      {
        if (!MSRRemote.Instance.IsOnline)
          return false;
        try
        {
          MSRRemote.Instance.file_PrepareFile(fileType);
          WorkoutRecording.MyData.Clear();
          long FileLen = -1;
          byte LastSendProgress = 0;
          // Not awaited: the download runs on after the method returns, and MyData is cleared just
          // before it starts.
          Task.Run((Func<Task>) (async () =>
          {
            try
            {
              uint requestLength = 8192;
              byte state = 0;
              byte[] data = new byte[1];
              uint remainingLen = 0;
              MSRRemote.Instance.File_Get(requestLength, ref state, ref data, ref remainingLen);
              while (state == (byte) 1)
              {
                await Task.Delay(300);
                MSRRemote.Instance.File_Get(requestLength, ref state, ref data, ref remainingLen);
              }
              // Same chunk loop as in LoadPC6_AllTimeLog: state 1 waits, state 0 keeps a chunk,
              // state 3 ends with the last chunk.
              while (state == (byte) 0)
              {
                WorkoutRecording.MyData.AddRange((IEnumerable<byte>) data);
                MSRRemote.Instance.File_Get(requestLength, ref state, ref data, ref remainingLen);
                if (FileLen == -1L)
                  FileLen = (long) remainingLen;
                byte progress = (byte) (100.0 - (double) (byte) ((double) remainingLen / (double) FileLen * 100.0));
                if ((int) progress != (int) LastSendProgress)
                {
                  LastSendProgress = progress;
                  this.CopyWorkoutsProgress?.Invoke((object) this, new EventArgsProgress(progress));
                }
              }
              if (state == (byte) 3)
              {
                WorkoutRecording.MyData.AddRange((IEnumerable<byte>) data);
                // The all-time file gets _overview in front of the file ending.
                string prefix = fileType == coscomParaControl_Service_DeviceImplementation.FileTypeEnum.AllTime ? "_overview" : "";
                pc6FileName = this.SaveData(selectedUSBStick, fileName, prefix + "_remote_WorkoutsFile");
                this.CopyLogsDone?.Invoke((object) this, new EventArgsCopyLog(true, pc6FileName, false, ""));
              }
              else
              {
                this.CopyLogsDone?.Invoke((object) this, new EventArgsCopyLog(false, "", false, ""));
              }
            }
            catch (Exception ex)
            {
              this.CopyLogsDone?.Invoke((object) this, new EventArgsCopyLog(false, "", false, ""));
            }
          }));
        }
        catch (Exception ex)
        {
        }
      }
      else
      {
        // Awaited, so the local copy is finished and reported before the method returns.
        await Task.Run((Func<Task>) (async () =>
        {
          string fileLocation;
          try
          {
            string serialNumber = ((OptionString) OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof (OptionString))).Value;
            serialNumber = serialNumber.Replace(".", "_");
            serialNumber = serialNumber.Replace(",", "_");
            if (fileType == coscomParaControl_Service_DeviceImplementation.FileTypeEnum.AllTime)
            {
              fileLocation = Path.Combine(selectedUSBStick.FullName, serialNumber + "_AllTimeLog.zip");
              fileLocation = CommonFunctions.EscapeFileName(fileLocation, true);
              await this.CreateZipFileAllTimeLogs(fileLocation);
            }
            else
            {
              fileLocation = Path.Combine(selectedUSBStick.FullName, serialNumber + "_local_WorkoutsFile.zip");
              fileLocation = CommonFunctions.EscapeFileName(fileLocation, true);
              await this.CreateZipFileLastWorkouts(fileLocation);
            }
          }
          catch (Exception ex)
          {
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Error copying workouts: " + ex.Message);
            this.CopyLogsDone?.Invoke((object) this, new EventArgsCopyLog(false, "", false, ""));
            return;
          }
          this.CopyLogsDone?.Invoke((object) this, new EventArgsCopyLog(false, "", true, fileLocation));
        }));
        return true;
      }
      return true;
    }

    /// <summary>
    /// Same as StartCopyToUSB for the workouts archive, with the branch chosen by the ParaControl
    /// check instead of the interface type; here neither branch awaits its task, so the method
    /// returns true right after starting it unless the remote unit is offline.
    /// </summary>
    internal async Task<bool> StartCopyToUSB_FromXML(
      DirectoryInfo selectedUSBStick,
      string fileName)
    {
      string pc6FileName = "";
      if (OptionsManagement.GetInstance.IsParaControl(true))
      {
        if (!MSRRemote.Instance.IsOnline)
          return false;
        try
        {
          MSRRemote.Instance.file_PrepareFile(coscomParaControl_Service_DeviceImplementation.FileTypeEnum.Workouts);
          WorkoutRecording.MyData.Clear();
          long FileLen = -1;
          byte LastSendProgress = 0;
          Task.Run((Func<Task>) (async () =>
          {
            try
            {
              uint requestLength = 8192;
              byte state = 0;
              byte[] data = new byte[1];
              uint remainingLen = 0;
              MSRRemote.Instance.File_Get(requestLength, ref state, ref data, ref remainingLen);
              while (state == (byte) 1)
              {
                await Task.Delay(300);
                MSRRemote.Instance.File_Get(requestLength, ref state, ref data, ref remainingLen);
              }
              while (state == (byte) 0)
              {
                WorkoutRecording.MyData.AddRange((IEnumerable<byte>) data);
                MSRRemote.Instance.File_Get(requestLength, ref state, ref data, ref remainingLen);
                if (FileLen == -1L)
                  FileLen = (long) remainingLen;
                byte progress = (byte) (100.0 - (double) (byte) ((double) remainingLen / (double) FileLen * 100.0));
                if ((int) progress != (int) LastSendProgress)
                {
                  LastSendProgress = progress;
                  this.CopyWorkoutsProgress?.Invoke((object) this, new EventArgsProgress(progress));
                }
              }
              if (state == (byte) 3)
              {
                WorkoutRecording.MyData.AddRange((IEnumerable<byte>) data);
                pc6FileName = this.SaveData(selectedUSBStick, fileName, "_remote_WorkoutsFile");
                this.CopyLogsDone?.Invoke((object) this, new EventArgsCopyLog(true, pc6FileName, false, ""));
              }
              else
              {
                this.CopyLogsDone?.Invoke((object) this, new EventArgsCopyLog(false, "", false, ""));
              }
            }
            catch (Exception ex)
            {
              this.CopyLogsDone?.Invoke((object) this, new EventArgsCopyLog(false, "", false, ""));
            }
          }));
        }
        catch (Exception ex)
        {
        }
      }
      else
      {
        Task.Run((Func<Task>) (async () =>
        {
          string fileLocation;
          try
          {
            string serialNumber = ((OptionString) OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SerialNumber_103, typeof (OptionString))).Value;
            serialNumber = serialNumber.Replace(".", "_");
            serialNumber = serialNumber.Replace(",", "_");
            fileLocation = Path.Combine(selectedUSBStick.FullName, serialNumber + "_local_WorkoutsFile.zip");
            await this.CreateZipFileLastWorkouts(fileLocation);
          }
          catch (Exception ex)
          {
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Error copying workouts: " + ex.Message);
            this.CopyLogsDone?.Invoke((object) this, new EventArgsCopyLog(false, "", false, ""));
            return;
          }
          this.CopyLogsDone?.Invoke((object) this, new EventArgsCopyLog(false, "", true, fileLocation));
        }));
        return true;
      }
      return true;
    }

    /// <summary>
    /// Blocks the caller until the sampling task pulses after storing a sample, or for at most 5000
    /// ms, so a caller can wait for one more sample before reading the records.
    /// </summary>
    internal void AddRecordIfNotDoneYet()
    {
      lock (this)
        Monitor.Wait((object) this, 5000);
    }

    /// <summary>
    /// There are different modes to show the profile
    /// </summary>
    public enum ShowProfileMode
    {
      /// <summary>
      /// Time and Distance select how treadmill and ladder profiles are built; Torque and Power
      /// select which value the bicycle conversion averages.
      /// </summary>
      Time,
      Distance,
      Torque,
      Power,
    }

    public enum DetailToShow
    {
      HR,
      Speed,
      Elevation,
      Power,
      RPM,
      Torque,
    }

    public class NewWorkoutRecordEventArgs
    {
      /// <summary>
      /// The sample that was just stored.
      /// </summary>
      public WorkoutRecord wr;

      public NewWorkoutRecordEventArgs(WorkoutRecord wr)
      {
        this.wr = wr;
      }
    }

    /// <summary>
    /// Snapshot of one target command: profile second, whole metres, and the target values, where
    /// null means the command did not set that value.
    /// </summary>
    internal class cCommands
    {
      public uint Time;
      public uint DistanceInM;
      public SpeedValue Speed;
      public AccelerationValue Acceleration;
      public ElevationValue Elevation;
      public ElevationSpeed ElevationSpeed;

      public cCommands(
        uint time,
        uint distance,
        SpeedValue speed,
        AccelerationValue accel,
        ElevationValue elevation,
        ElevationSpeed eSpeed)
      {
        this.DistanceInM = distance;
        this.Time = time;
        this.Speed = speed;
        this.Acceleration = accel;
        this.Elevation = elevation;
        this.ElevationSpeed = eSpeed;
      }
    }
  }
}
