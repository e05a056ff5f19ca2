/*
 * Shows a waiting window while it checks Windows Firewall block rules and then runs the updater.
 * The constructor reads the display language from the user settings file, then starts a background
 * task. That task makes sure rules named "UDP Block" and "TCP Block" exist for both directions
 * with one fixed port list, rewriting port lists that differ and adding any rules that are
 * missing. It then runs the Updater and closes the window. Every status text is queued to the UI
 * thread through the Dispatcher, and picks German or English from the static CurrentLanguage,
 * which SneekPreviewLanguage may change before the task starts.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace UpdateMCU
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The member names must match the text of the Language element in the settings file
        /// exactly, because SneekPreviewLanguage parses that text into this enum; de is value 0 and
        /// so also the enum's default.
        /// </summary>
        public enum Language { de, en }
        /// <summary>
        /// Stays English unless SneekPreviewLanguage finds a Language element in the settings file;
        /// every status message reads it.
        /// </summary>
        public static Language CurrentLanguage = Language.en;
        /// <summary>
        /// A bare file name, combined with GetBasicUserDataFolderPath to locate the settings.
        /// </summary>
        private string SettingsFileName = "config.xml";
        public MainWindow()
        {
            this.InitializeComponent();
            // The animation runs until the background task ends it on the UI thread, just before
            // the window closes.
            MyDots.StartAnimation();
            // In this mode the window becomes a normal, resizable, bordered window; otherwise it
            // keeps what InitializeComponent set up.
            if(App.IsPC6WindowMode)
            {
                this.WindowState = WindowState.Normal;
                this.WindowStyle = WindowStyle.ThreeDBorderWindow;
                this.ResizeMode = ResizeMode.CanResize;
            }
           
            // Any failure while reading the language is swallowed, so the window still opens with
            // the current CurrentLanguage.
            try { this.SneekPreviewLanguage(); this.MainText.Text = ""; } catch (Exception) { }
            // Both static Updater events are subscribed before the task starts, so events raised
            // during TryStart or TryStartPC6 reach this window.
            Updater.HideMain += Updater_HideMain;
            Updater.UpdateMustBeDone += Updater_UpdateMustBeDone;
            // The whole check runs off the UI thread, so every text change goes through
            // Dispatcher.InvokeAsync without waiting for it; the Task.Delay calls only keep each
            // message on screen for a moment.
            Task.Run(async () =>
            {
                var result = "";
                // Existing rules are compared to this string with an exact Equals, so the same
                // ports written with spaces or in another order still count as different and get
                // rewritten.
                var portRange = "1-52,54-66,69-101,103-10004,10007-65535";
                try
                {
                    var UDPInboundFound = false;
                    var TCPInboundFound = false;
                    var UDPOutboundFound = false;
                    var TCPOutboundFound = false;
                    var firewallPolicy = (NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(
                                     Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                    // Rules are matched only by name, and each one's direction sets a found flag;
                    // a name match with either direction counts, whatever protocol it has.
                    foreach (var firewallRule in firewallPolicy.Rules.OfType<NetFwTypeLib.INetFwRule>().Where(x => x.Name == "UDP Block"))
                    {
                        var LocalPorts = firewallRule.LocalPorts;
                        var RemotePorts = firewallRule.RemotePorts;
                        if (firewallRule.Direction == NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN)
                        {
                            UDPInboundFound = true;
                        }
                        if (firewallRule.Direction == NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT)
                        {
                            UDPOutboundFound = true;
                        }
                        // If a rule's port list is null, Equals throws; the catch below then shows
                        // the failure message and skips every later firewall step, but the update
                        // still runs afterwards.
                        if (!RemotePorts.Equals(portRange))
                        {
                            firewallRule.RemotePorts = portRange;
                            var ThisUDPDirInfo = firewallRule.Direction == NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN ? "udp in" : "udp out";
                            Dispatcher.InvokeAsync(() =>
                            {
                                this.MainText.Text = (CurrentLanguage == Language.en ? "Updating firewall rule (" + ThisUDPDirInfo + ").\r\nplease wait..." : "Firewall Einstellungen werden aktualisiert (" + ThisUDPDirInfo + ").\r\nbitte warten...");
                            });
                            await Task.Delay(2000);
                        }
                        if (!LocalPorts.Equals(portRange))
                        {
                            firewallRule.LocalPorts = portRange;
                            var ThisUDPDirInfo = firewallRule.Direction == NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN ? "udp in" : "udp out";
                            Dispatcher.InvokeAsync(() =>
                            {
                                this.MainText.Text = (CurrentLanguage == Language.en ? "Updating firewall rule (" + ThisUDPDirInfo + ").\r\nplease wait..." : "Firewall Einstellungen werden aktualisiert (" + ThisUDPDirInfo + ").\r\nbitte warten...");
                            });
                            await Task.Delay(2000);
                        }
                    }
                    // An outbound UDP block rule is added only if no rule named "UDP Block" had
                    // the outbound direction in the loop above.
                    if (!UDPOutboundFound)
                    {
                        Dispatcher.InvokeAsync(() =>
                        {
                            this.MainText.Text = (CurrentLanguage == Language.en ? "Firewall must be updated (udp out)." : "Firewall muss aktualisiert werden (udp out).");
                        });
                        await Task.Delay(2000);
                        // A separate policy object is created only to read CurrentProfileTypes, so
                        // the new rule covers just the firewall profiles that are active right
                        // now.
                        int currentProfiles = ((NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(
                                      Type.GetTypeFromProgID("HNetCfg.FwPolicy2"))).CurrentProfileTypes;
                        NetFwTypeLib.INetFwRule2 inboundRule = (NetFwTypeLib.INetFwRule2)Activator.CreateInstance(
                                           Type.GetTypeFromProgID("HNetCfg.FWRule"));
                        inboundRule.Enabled = true;
                        inboundRule.Action = NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
                        inboundRule.Direction = NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT;
                        // 17 is the IANA protocol number for UDP.
                        inboundRule.Protocol = 17;
                        inboundRule.LocalPorts = portRange;
                        inboundRule.RemotePorts = portRange;
                        inboundRule.Name = "UDP Block";
                        inboundRule.Profiles = currentProfiles;
                        firewallPolicy.Rules.Add(inboundRule);
                    }
                    // Same as the outbound case, but for the inbound direction.
                    if (!UDPInboundFound)
                    {
                        Dispatcher.InvokeAsync(() =>
                        {
                            this.MainText.Text = (CurrentLanguage == Language.en ? "Firewall must be updated (udp in)." : "Firewall muss aktualisiert werden (udp in).");
                        });
                        await Task.Delay(2000);
                        int currentProfiles = ((NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(
                                      Type.GetTypeFromProgID("HNetCfg.FwPolicy2"))).CurrentProfileTypes;
                        NetFwTypeLib.INetFwRule2 inboundRule = (NetFwTypeLib.INetFwRule2)Activator.CreateInstance(
                                           Type.GetTypeFromProgID("HNetCfg.FWRule"));
                        inboundRule.Enabled = true;
                        inboundRule.Action = NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
                        inboundRule.Direction = NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                        inboundRule.Protocol = 17;
                        inboundRule.LocalPorts = portRange;
                        inboundRule.RemotePorts = portRange;
                        inboundRule.Name = "UDP Block";
                        inboundRule.Profiles = currentProfiles;
                        firewallPolicy.Rules.Add(inboundRule);
                    }
                    // This loop runs after the UDP rules are added; those rules have a different
                    // name, so they never match here.
                    foreach (var firewallRule in firewallPolicy.Rules.OfType<NetFwTypeLib.INetFwRule>().Where(x => x.Name == "TCP Block"))
                    {
                        var RemotePorts = firewallRule.RemotePorts;
                        if (firewallRule.Direction == NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN)
                        {
                            TCPInboundFound = true;
                        }
                        if (firewallRule.Direction == NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT)
                        {
                            TCPOutboundFound = true;
                        }
                        // Remote and local port lists are checked one after the other, so a rule
                        // where both differ shows the message and waits twice.
                        if (!RemotePorts.Equals(portRange))
                        {
                            firewallRule.RemotePorts = portRange;
                            var ThisUDPDirInfo = firewallRule.Direction == NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN ? "tcp in" : "tcp out";
                            Dispatcher.InvokeAsync(() =>
                            {
                                this.MainText.Text = (CurrentLanguage == Language.en ? "Updating firewall rule (" + ThisUDPDirInfo + ").\r\nplease wait..." : "Firewall Einstellungen werden aktualisiert (" + ThisUDPDirInfo + ").\r\nbitte warten...");
                            });
                            await Task.Delay(2000);
                        }
                        if (!firewallRule.LocalPorts.Equals(portRange))
                        {
                            firewallRule.LocalPorts = portRange;
                            var ThisUDPDirInfo = firewallRule.Direction == NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN ? "tcp in" : "tcp out";
                            Dispatcher.InvokeAsync(() =>
                            {
                                this.MainText.Text = (CurrentLanguage == Language.en ? "Updating firewall rule (" + ThisUDPDirInfo + ").\r\nplease wait..." : "Firewall Einstellungen werden aktualisiert (" + ThisUDPDirInfo + ").\r\nbitte warten...");
                            });
                            await Task.Delay(2000);
                        }
                    }

                    // Unlike the UDP branches, the rule is added first and the message is shown
                    // afterwards, with a three-second pause.
                    if (!TCPOutboundFound)
                    {
                        int currentProfiles = ((NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(
                                      Type.GetTypeFromProgID("HNetCfg.FwPolicy2"))).CurrentProfileTypes;
                        NetFwTypeLib.INetFwRule2 inboundRule = (NetFwTypeLib.INetFwRule2)Activator.CreateInstance(
                                           Type.GetTypeFromProgID("HNetCfg.FWRule"));
                        inboundRule.Enabled = true;
                        inboundRule.Action = NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
                        inboundRule.Direction = NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT;
                        // 6 is the IANA protocol number for TCP.
                        inboundRule.Protocol = 6;
                        inboundRule.LocalPorts = portRange;
                        inboundRule.RemotePorts = portRange;
                        inboundRule.Name = "TCP Block";
                        inboundRule.Profiles = currentProfiles;
                        firewallPolicy.Rules.Add(inboundRule);
                        var ThisUDPDirInfo = "tcp out";
                        Dispatcher.InvokeAsync(() =>
                        {
                            this.MainText.Text = (CurrentLanguage == Language.en ? "Updating firewall rule (" + ThisUDPDirInfo + ").\r\nplease wait..." : "Firewall Einstellungen werden aktualisiert (" + ThisUDPDirInfo + ").\r\nbitte warten...");
                        });
                        await Task.Delay(3000);
                    }
                    if (!TCPInboundFound)
                    {
                        int currentProfiles = ((NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(
                                      Type.GetTypeFromProgID("HNetCfg.FwPolicy2"))).CurrentProfileTypes;
                        NetFwTypeLib.INetFwRule2 inboundRule = (NetFwTypeLib.INetFwRule2)Activator.CreateInstance(
                                           Type.GetTypeFromProgID("HNetCfg.FWRule"));
                        inboundRule.Enabled = true;
                        inboundRule.Action = NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
                        inboundRule.Direction = NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                        inboundRule.Protocol = 6;
                        inboundRule.LocalPorts = portRange;
                        inboundRule.RemotePorts = portRange;
                        inboundRule.Name = "TCP Block";
                        inboundRule.Profiles = currentProfiles;
                        firewallPolicy.Rules.Add(inboundRule);
                        var ThisUDPDirInfo = "tcp in";
                        Dispatcher.InvokeAsync(() =>
                        {
                            this.MainText.Text = (CurrentLanguage == Language.en ? "Updating firewall rule (" + ThisUDPDirInfo + ").\r\nplease wait..." : "Firewall Einstellungen werden aktualisiert (" + ThisUDPDirInfo + ").\r\nbitte warten...");
                        });
                        await Task.Delay(3000);
                    }
                }
                catch (Exception) { Dispatcher.InvokeAsync(() =>
                {
                    this.MainText.Text = (CurrentLanguage == Language.en ? "Updating firewall not possible" :"Firewall konnte nicht aktualisiert werden");
                }); await Task.Delay(2000); }
                // In PC6 mode the update file from App is passed on and the returned text becomes
                // the final message; the other path leaves result empty.
                if(App.IsPC6WindowMode)
                {
                    var PC6UpdateResultInfo = await Updater.TryStartPC6(App.PC6UpdateFile);
                    result = PC6UpdateResultInfo;
                }
                else
                {
                    await Updater.TryStart();
                }
                // Both dispatcher calls are queued in order, so the text is set before the
                // animation stops and the window closes.
                Dispatcher.InvokeAsync(() =>
                {
                    this.MainText.Text = result;
                });
                Dispatcher.InvokeAsync(() =>
                {
                    this.MyDots.EndAnimation();
                    this.Close();
                });
                return;
            });
        }

        /// <summary>
        /// Raised by the Updater, possibly from a non-UI thread; it is marshalled to the Dispatcher
        /// before MainText is touched.
        /// </summary>
        private void Updater_UpdateMustBeDone(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                this.MainText.Text = (CurrentLanguage == Language.en ? "Applying updates\r\nplease wait..." : "Updates werden installiert\r\nbitte warten...");
            });
        }

        /// <summary>
        /// An empty string means the path has not been worked out yet; after the first call it
        /// holds the absolute path.
        /// </summary>
        private static string MyBasicUserDataFolderPath = "";
        /// <summary>
        /// Example: with BaseDirectory C:\App\bin\ and no override file, the path resolves to
        /// C:\App\data\mcu6, and that result is cached for later calls.
        /// </summary>
        public static string GetBasicUserDataFolderPath
        {
            get
            {
                if (MyBasicUserDataFolderPath != "")
                {
                    return MyBasicUserDataFolderPath;
                }
                else
                {
                    var BasicUserDataFolderPath = "";
                    
                    // Both the override file and the default folder are found relative to the
                    // executable's folder, not the working directory.
                    if (!System.IO.File.Exists(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"../mcuvi/BasicUserFolder.txt")))
                    {
                        BasicUserDataFolderPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"../data/mcu6");
                    }
                    else
                    {
                        // Only trailing CR and LF are trimmed; DirectoryInfo resolves a relative
                        // path read from the file against the process's current directory.
                        BasicUserDataFolderPath = System.IO.File.ReadAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"../mcuvi/BasicUserFolder.txt")).TrimEnd('\r', '\n');
                    }
                    var di = new System.IO.DirectoryInfo(BasicUserDataFolderPath);
                    MyBasicUserDataFolderPath = di.FullName;
                    return di.FullName;
                }
            }
        }
        /// <summary>
        /// Returns de when the file is missing, unreadable, or has no Language element, and in
        /// those cases leaves CurrentLanguage unchanged; the constructor ignores the return value.
        /// </summary>
        internal Language SneekPreviewLanguage()
        {
            var filepath = System.IO.Path.Combine(GetBasicUserDataFolderPath, SettingsFileName);
            // Both thread cultures are saved here so that the finally block can restore them even
            // when loading the XML throws.
            var callchanged = System.Threading.Thread.CurrentThread.CurrentCulture;
            var oldLCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            var lang = Language.de;

            try
            {
                if (System.IO.File.Exists(filepath))
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-us");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-us");
                    System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                    xDoc.LoadXml(System.IO.File.ReadAllText(filepath));
                    System.Xml.XmlElement root = xDoc.DocumentElement;
                    // Language elements are found at any depth under the root, and only the first
                    // one is used.
                    var LanguageNodes = root.GetElementsByTagName("Language");
                    if (LanguageNodes.Count > 0)
                    {
                        // On a failed parse, TryParse sets lang to default(Language), which is de.
                        // So a value such as "EN" or "fr" switches the UI to German, because the
                        // comparison is case-sensitive.
                        Enum.TryParse(LanguageNodes[0].InnerText, out lang);
                        CurrentLanguage = lang;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = callchanged;
                System.Threading.Thread.CurrentThread.CurrentUICulture = oldLCulture;
            }
            return lang;
        }

        /// <summary>
        /// Collapses the window on the UI thread when the Updater asks; the background task still
        /// closes it later.
        /// </summary>
        private void Updater_HideMain(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                this.Visibility = Visibility.Collapsed;
            });
        }
    }
}
