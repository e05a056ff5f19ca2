/*
 * Plays the application's local sounds through WPF media players and passes beep requests on to
 * the connected hardware. Instance creates the single object on first use, and Init then opens the
 * startup and metronome sound files. The timer only starts rewinding the metronome sound after
 * that file has opened, so SetMetronom makes no sound until Init has run. The timer is shared by
 * SetMetronom, the metronome media-failure handler, the application-exit handler and Init's error
 * path. Each of the last three disposes it and sets it to null, after which SetMetronom only
 * records the rate.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace MCU_VI.Logic.Control
{
    using MCU_VI.Logic.Service;
    using System.Threading;

    public class Sounds
    {
        /// <summary>
        /// Created on the first read of Instance while LockGetInstance is held, and never reset
        /// afterwards.
        /// </summary>
        private static Sounds TheInstance = null;
        private static object LockGetInstance = new object();

        /// <summary>
        /// Last rate passed to SetMetronom; it is stored even when the timer is gone and nothing
        /// plays.
        /// </summary>
        private int MetronomBPM;

        private System.Windows.Media.MediaPlayer sStartUp = new System.Windows.Media.MediaPlayer();
        private System.Windows.Media.MediaPlayer sMetronom = new System.Windows.Media.MediaPlayer();

        /// <summary>
        /// Each tick rewinds the metronome sound to its start. Once disposed it is set to null,
        /// which SetMetronom checks before touching it.
        /// </summary>
        private System.Timers.Timer tMetronom = new System.Timers.Timer();
        /// <summary>
        /// Zero-length position used to rewind sMetronom to its beginning.
        /// </summary>
        private TimeSpan nullspan = new TimeSpan(0);

        /// <summary>
        /// Reads Application.Current, so the first read of Instance needs a running WPF Application
        /// or the constructor throws.
        /// </summary>
        private Sounds()
        {
            System.Windows.Application.Current.Exit += Current_Exit;
        }

        /// <summary>
        /// Stops and releases the metronome timer on application exit so it no longer ticks. A
        /// failure here is only printed to the debug output.
        /// </summary>
        private void Current_Exit(object sender, System.Windows.ExitEventArgs e)
        {
            try
            {
                if (tMetronom != null)
                {
                    tMetronom.Stop();
                    tMetronom.Dispose();
                    tMetronom = null;
                }
            }
            catch (Exception exc)
            {
                Debug.Print(exc.ToString());
            }
        }

        /// <summary>
        /// A metronome file that cannot be played disables the metronome: the timer is disposed,
        /// and later SetMetronom calls only store the rate.
        /// </summary>
        private void SMetronom_MediaFailed(object sender, System.Windows.Media.ExceptionEventArgs e)
        {
            if (tMetronom != null)
            {
                tMetronom.Stop();
                tMetronom.Dispose();
                tMetronom = null;
            }
        }

        private void SMetronom_MediaEnded(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs on a timer thread, so the rewind is sent to the player's own dispatcher. Setting
        /// Position to zero restarts the sound that is already playing, which gives one click per
        /// interval.
        /// </summary>
        private void TMetronom_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            sMetronom.Dispatcher.Invoke(new Action(() =>
            {
                sMetronom.Position = nullspan;
            }));
        }

        public static Sounds Instance
        {
            get
            {
                // The lock makes sure concurrent first reads create only one object.
                lock (LockGetInstance)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new Sounds();
                    }
                }

                return TheInstance;
            }
        }

        public class BeepChangedEventArgs : EventArgs
        {
            public int Ms;

            public BeepChangedEventArgs(int ms)
            {
                this.Ms = ms;
            }
        }
        public event EventHandler<BeepChangedEventArgs> BeepChanged;

        /// <summary>
        /// Sends the beep to each active output in turn. Example: with the remote control type and
        /// onlyLocal true, only the MSRMini beep happens, and the method returns before the
        /// ergometer, MSRInterface and the event.
        /// </summary>
        public void Beep(int ms, bool onlyLocal = false, bool force = false, bool raiseEvent = true)
        {
            if (OptionsManagement.GetInstance.ParaControlType == OptionsManagement.ParaControlTypeEnum.Remote)
            {
                MCU_VI.Logic.Control.MSR.MSRMini.GetInstance.Beep(ms, force);
            }
            if (onlyLocal)
                return;
            if (OptionsManagement.IsBicycleErgometer)
            {
                // The ErgolineHBS beep takes no duration, so ms does not reach this output.
                if (Control.Bicycle.HBSInterface.Instance is Control.Bicycle.ErgolineHBS)
                {
                    (Control.Bicycle.HBSInterface.Instance as Control.Bicycle.ErgolineHBS).Beep();
                }

            }
            MSRInterface.GetInstance.Beep(ms, force);
            // BeepChanged reports the requested duration. It is skipped when raiseEvent is false
            // or when nobody has subscribed.
            if (raiseEvent)
                if (this.BeepChanged != null)
                    this.BeepChanged(this, new BeepChangedEventArgs(ms));
        }

        /// <summary>
        /// Stores the rate, then starts or stops the timer and the player together. Example: 120
        /// bpm gives an interval of 60000 / 120 = 500 ms. Integer division truncates, so 7 bpm
        /// gives 8571 ms.
        /// </summary>
        public void SetMetronom(int beatsPerMinute)
        {
            this.MetronomBPM = beatsPerMinute;
            if (this.tMetronom != null)
            {
                // Zero stops both the ticking and the sound that is currently playing.
                if (beatsPerMinute == 0)
                {
                    tMetronom.Stop();
                    sMetronom.Stop();
                }
                else
                {
                    tMetronom.Interval = 60000 / this.MetronomBPM;
                    tMetronom.AutoReset = true;
                    tMetronom.Start();
                    sMetronom.Play();
                }
            }
        }

        public void Init()
        {
            // Dispatcher.CurrentDispatcher belongs to the calling thread, so Invoke runs this body
            // synchronously on that thread.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
            {
                try
                {
                    // Handlers are attached before Open so the opened and failed events for this
                    // load are caught.
                    this.sStartUp.MediaOpened += SStartUp_MediaOpened;
                    this.sStartUp.MediaFailed += SStartUp_MediaFailed;

                    this.sMetronom.MediaEnded += SMetronom_MediaEnded;
                    this.sMetronom.MediaFailed += SMetronom_MediaFailed;
                    this.sMetronom.MediaOpened += SMetronom_MediaOpened;

                    // Paths are built from the application base directory, not from the working
                    // directory that the startup failure log prints.
                    this.sStartUp.Open(new Uri(AppDomain.CurrentDomain.BaseDirectory + "Sounds\\StartUp.mp3"));
                    this.sMetronom.Open(new Uri(AppDomain.CurrentDomain.BaseDirectory + "Sounds\\Metronom.mp3"));
                }
                catch (Exception exc)
                {
                    Debug.Print(exc.ToString());
                    // Any failure during setup disables the metronome by disposing its timer. A
                    // failing Dispose is only printed.
                    if (tMetronom != null)
                    {
                        try
                        {
                            tMetronom.Dispose();
                        }
                        catch (Exception e)
                        {
                            Debug.Print(e.ToString());
                        }
                        tMetronom = null;
                    }
                }

            }));
        }

        private void SMetronom_MediaOpened(object sender, EventArgs e)
        {
            // The tick handler is attached only here, so the timer does nothing until the
            // metronome file has opened.
            tMetronom.Elapsed += TMetronom_Elapsed;
        }

        private void SStartUp_MediaFailed(object sender, System.Windows.Media.ExceptionEventArgs e)
        {
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "play startup failed (" + Directory.GetCurrentDirectory() + "): " + (e.ErrorException != null ? e.ErrorException.Message : ""));
            // StartupFinished is raised on failure as well, so code waiting for it carries on
            // without the sound.
            StartupFinished?.Invoke(this, new EventArgs());

        }
        public event EventHandler StartupFinished;

        private void SStartUp_MediaOpened(object sender, EventArgs e)
        {
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "play startup started");
            // Raised when the file has loaded, not when playback ends.
            StartupFinished?.Invoke(this, new EventArgs());
        }

        public enum AvailableSounds
        {
            Startup = 0
        }

        public void PlaySound(AvailableSounds sound)
        {
            // Only the startup sound exists; any other value does nothing.
            switch (sound)
            {
                case AvailableSounds.Startup:
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "start play startup");
                    sStartUp.Play();
                    break;
            }
        }

        public int MetronomVolume
        {
            get
            {
                // Reads back the squared value set by SetVolume, truncated. Example:
                // SetVolume(Metronom, 50) sets 0.25, which reads here as 25.
                return (int)(this.sMetronom.Volume * 100);
            }
        }

        public enum VolumeEnum
        {
            General = 0,
            Metronom
        }

        public void SetVolume(VolumeEnum sound, double vol)
        {
            // Maps vol on a 0 to 100 scale to a quadratic player volume. Example: 50 gives
            // (50/100)^2 = 0.25, and 100 gives 1.
            double percentage = Math.Pow(vol / (double)100, 2);
            switch (sound)
            {
                case VolumeEnum.General:
                    this.sStartUp.Volume = percentage;
                    break;


                case VolumeEnum.Metronom:
                    // The metronome player is only touched from its dispatcher thread. A call from
                    // any other thread reruns itself there and then returns.
                    if (this.sMetronom.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                    {
                        sMetronom.Dispatcher.Invoke(new Action(() =>
                        {
                            this.SetVolume(sound, vol);
                        }));
                        return;
                    }
                    this.sMetronom.Volume = percentage;
                    break;
            }
        }


        /// <summary>
        /// Updated only when a beep is actually sent. It starts at construction time, so a call
        /// within 100 ms of creating the instance is dropped.
        /// </summary>
        DateTime LastBeep = DateTime.Now;
        /// <summary>
        /// the Method is used to discard beeps if a beep just occered
        /// </summary>
        /// <param name="onlyLocal"></param>
        public void Beep(bool onlyLocal = false)
        {
            DateTime now = DateTime.Now;
            double ms = now.Subtract(this.LastBeep).TotalMilliseconds;
            // Example: calls at 0, 50 and 120 ms beep at 0 and 120 only, because the dropped 50 ms
            // call does not move LastBeep. A negative gap, as after the clock is set back, also
            // beeps, so a backward clock change cannot block beeps.
            if (ms > 100 || ms < 0) // falls negativ
            {
                // Fixed 10 ms beep, sent without force and with the event raised.
                this.Beep(10, onlyLocal);
                this.LastBeep = now;
            }
        }

    }
}
