/*
 * Holds the program-wide display and user settings as one lazily created instance: measurement
 * units, the three changeable display slots, language and culture, sound volume, maximum heart
 * rate, an IP address string and the current user's body data. Each unit or volume setter stores
 * the value and raises its own change event, while the language setter also switches the thread
 * cultures and the shared number format. Load reads the values from config.xml in the user data
 * folder and falls back to SetDefaultValues when the file is missing or reading fails. Save writes
 * them back, and it also runs when the application announces it is closing. The nested UserData
 * keeps sex, weight, height, age and an externally supplied ID and name, updates the last two from
 * protocol and control events, and exchanges all fields as one semicolon-separated string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using MCU_VI.GUI.Common;
using static MCU_VI.GUI.Controls.ChangeableDisplay;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Communication.Protocols;
using MCU_VI.Logic.Communication.Protocols.ExtendedRemote;
using MCU_VI.Logic.Control;

namespace MCU_VI.Logic.Service
{
	/// <summary>
	/// Only one instance exists, created through GetInstance; the constructor is private.
	/// </summary>
	public class DisplayOptionsManagement
	{
		/// <summary>
		/// The member names serve as culture names when Languages is built and as the text stored
		/// in the Language element of the settings file, so renaming a member changes both.
		/// </summary>
		public enum Language
		{
			cn,
			da,
			en,
			fi,
			fr,
			de,
			nl,
			no,
			sk,
			sl,
			es,
			sv,
			tr
		}

		/// <summary>
		/// The instance constructor fills this once with one culture per Language member; the
		/// CurrentLanguage setter indexes it without a check.
		/// </summary>
		public static Dictionary<Language, CultureInfo> Languages = new Dictionary<Language, CultureInfo>();

		/// <summary>
		/// Returns the member name, e.g. Language.fr gives "fr"; for cn this is "cn", not the
		/// "zh-CN" culture name used in Languages.
		/// </summary>
		internal static string GetLanguageCode(Language language)
		{
			return language.ToString();
		}

		/// <summary>
		/// This is the culture in effect before any language is applied; the constructor installs
		/// it as the thread and default culture, and the CurrentLanguage setter replaces it.
		/// </summary>
		internal static CultureInfo MyCurrentCulture = new CultureInfo("de");

		/// <summary>
		/// Changed is raised only when the remote ID or name changes or when FireChanged is called;
		/// edits to sex, weight, height or age raise nothing by themselves.
		/// </summary>
		public class UserData
		{
			public enum Sex
			{
				Male,
				Female,
				Diverse
			}

			public Sex MyCurrentSex;
			public Sex CurrentSex
			{
				get
				{
					return this.MyCurrentSex;
				}
				set
				{
					this.MyCurrentSex = value;
				}
			}
			public event EventHandler Changed;
			/// <summary>
			/// Lets callers announce changes made through the plain fields and properties, which
			/// raise no event of their own.
			/// </summary>
			public void FireChanged()
			{
				if (this.Changed != null)
					this.Changed(this, new EventArgs());
			}
			private WeightValue MyWeight;
			public WeightValue Weight
			{
				get { return this.MyWeight; }
				set
				{
					this.MyWeight = value;
				}
			}

			public int BodyHeight;
			public int Age;
			public string ExtendedRemoteName, ExtendedRemoteID;
			/// <summary>
			/// Besides storing the values, every instance subscribes to protocol creation and to
			/// active-control switches. If a control instance already exists, the switch handler is
			/// called at once with no old instance, so profile-state events are received from the
			/// start.
			/// </summary>
			public UserData(Sex isMale, WeightValue weight, int bodyHeight, int age, string extendedRemoteName = "", string extendedRemoteID = "")
			{
				this.CurrentSex = isMale;
				this.MyWeight = weight;
				this.BodyHeight = bodyHeight;
				this.Age = age;
				this.ExtendedRemoteName = extendedRemoteName;
				this.ExtendedRemoteID = extendedRemoteID;
				ProtocolManagement.Instance.ExternalProtocolCreated += Instance_ExternalProtocolCreated;
				RMControl.ActiveInstanceChanged += RMControl_ActiveInstanceChanged;
				if (RMControl.InstanceCreated())
					RMControl_ActiveInstanceChanged(this, new RMControl.EventArgsInstanceChanged(null, RMControl.GetInstance));
			}

			/// <summary>
			/// Moves the profile-state subscription from the old control instance to the new one,
			/// so only the active instance's events reach this object; either side may be null.
			/// </summary>
			private void RMControl_ActiveInstanceChanged(object sender, RMControl.EventArgsInstanceChanged e)
			{
				if (e.OldInstance != null)
					e.OldInstance.CurrentProfileStateChanged -= OldInstance_CurrentProfileStateChanged;
				if (e.NewInstance != null)
					e.NewInstance.CurrentProfileStateChanged += OldInstance_CurrentProfileStateChanged;
			}

			/// <summary>
			/// When the profile stops, the remote ID and name are cleared to empty strings and
			/// Changed is raised, whatever their previous values.
			/// </summary>
			private void OldInstance_CurrentProfileStateChanged(object sender, ProfileStateChangedEventArgs e)
			{
				if(e.NewState == ProfileState.Stopped)
				{
					this.ExtendedRemoteID = this.ExtendedRemoteName = "";
					this.Changed?.Invoke(this, EventArgs.Empty);
				}
			}

			/// <summary>
			/// Only protocols of type coscomv4_Service_DeviceImplementation are hooked, so that
			/// their extended-remote person data flows into this object; other protocols are
			/// ignored.
			/// </summary>
			private void Instance_ExternalProtocolCreated(object sender, ExternalProtocolCreatedEventArgs e)
			{
				if (e.Protocol is coscomv4_Service_DeviceImplementation)
					((coscomv4_Service_DeviceImplementation)e.Protocol).MyExtendedRemote.PersonDataChanged += MyExtendedRemote_PersonDataChanged;
			}

			/// <summary>
			/// Copies the received ID and name unconditionally and raises Changed even if both are
			/// unchanged.
			/// </summary>
			private void MyExtendedRemote_PersonDataChanged(object sender, ExtendedRemote_Service_IDevice.PersonDataEventArgs e)
			{
				this.ExtendedRemoteID = e.PatienID;
				this.ExtendedRemoteName = e.Name;
				if (this.Changed != null)
					this.Changed(this, EventArgs.Empty);
			}

			/// <summary>
			/// Builds "sex;weight;height;age;ID;name", with sex as M, F or D and weight converted
			/// to kg with two decimals in the GuiHelper.ifo format. For example, a female user with
			/// height 177, age 32 and empty ID and name gives "F;&lt;weight&gt;;177;32;;".
			/// SetFromXDOP reads the same layout.
			/// </summary>
			internal string GetXDOPString()
			{
				return (this.CurrentSex == Sex.Male ? "M" : (this.CurrentSex == Sex.Female ? "F" : "D")) + ";" 
					+ this.MyWeight.GetValue(WeightValue.WeightUnitEnum.kg).ToString("N2", GuiHelper.ifo) + ";" 
					+ this.BodyHeight.ToString() + ";" + this.Age.ToString() + ";" + this.ExtendedRemoteID + ";" + this.ExtendedRemoteName;
			}

			/// <summary>
			/// Sex, weight, height and age are overwritten silently, and Changed fires only when
			/// the ID or name differs from the stored value. Any parse failure or a string with
			/// fewer than six fields is logged and swallowed, and fields assigned before the
			/// failing one stay updated.
			/// </summary>
			internal void SetFromXDOP(string newData)
			{
				bool changed = false;
				try
				{
					// A name containing ';' is split into extra fields, so only its first part
					// lands in split[5]; any further fields are ignored.
					string[] split = newData.Split(new char[] { ';' });
					// Any text other than "M" or "F", including an empty field, maps to Diverse.
					this.CurrentSex = (split[0] == "M" ? Sex.Male : (split[0] == "F" ? Sex.Female : Sex.Diverse));
					// The weight text must use the GuiHelper.ifo number format, matching what
					// GetXDOPString writes; int.Parse for height and age uses the current thread
					// culture.
					this.MyWeight = new WeightValue(double.Parse(split[1], GuiHelper.ifo));
					this.BodyHeight = int.Parse(split[2]);
					this.Age = int.Parse(split[3]);
					// For example, a stored ID "A1" with an incoming "A1" leaves changed false,
					// while an incoming "B2" replaces it and sets changed.
					if (!this.ExtendedRemoteID.Equals(split[4]))
					{
						this.ExtendedRemoteID = split[4];
						changed = true;
					}
					if (!string.Equals(this.ExtendedRemoteName, split[5]))
					{
						this.ExtendedRemoteName = split[5];
						changed = true;
					}
					if (changed)
						this.Changed?.Invoke(this, new EventArgs());
				}
				catch(Exception ex)
				{
					// The raw input is logged so that a malformed string can be inspected.
					Logger.Instance.Log(Logger.LogLevel.LongTermError, "Error setting new user data: " + ex.Message + ", data: " + newData);
				}
			}
		}


		/// <summary>
		/// Saved and loaded as plain text in the MSRIP element, with no format check.
		/// </summary>
		public string MSRIP = "127.0.0.1";
		// Nutzerdaten:
		public UserData CurrentUserData = new UserData(UserData.Sex.Male, new WeightValue(75), 177, 32);





		// Display-Einstellungen:
		public ChangeableDisplayParameter ChangeDisplayLeftParameter;
		public ChangeableDisplayParameter ChangeDisplayMiddleParameter = ChangeableDisplayParameter.Distance;
		public ChangeableDisplayParameter ChangeDisplayRightParameter = ChangeableDisplayParameter.EnergyConsumption;
		private static DisplayOptionsManagement TheInstance = null;
		private static object LockGetInstance = new Object();
		/// <summary>
		/// The lock ensures that concurrent first calls create only one instance; later calls still
		/// take the lock before returning the stored one.
		/// </summary>
		public static DisplayOptionsManagement GetInstance
		{
			get
			{
				lock (LockGetInstance)
				{
					if (TheInstance == null)
					{
						TheInstance = new DisplayOptionsManagement();
					}
				}
				return TheInstance;
			}
		}
		/// <summary>
		/// Save writes this as the double's text, and Load reads it back with int.Parse, so a
		/// stored fractional value such as 230.5 throws and Load falls back to defaults.
		/// </summary>
		public double MaxHeartRate=230;

		// Einheiten
		private ElevationValue.ElevationUnitEnum MyCurrentElevationUnit;
		private SpeedValue.UnitType MyCurrentSpeedUnit;
		private EnergyValue.EnergyUnitEnum MyCurrentEnergyConsumptionUnit;
		/// <summary>
		/// Starts as de, matching MyCurrentCulture, so assigning de before any other language
		/// changes nothing and raises no LanguageChanged.
		/// </summary>
		private Language MyCurrentLanguage = Language.de;
		public DistanceValue.DistanceUnitEnum MyCurrentDistanceUnit;
		private int MyCurrentSoundVolume = 50;

		public event EventHandler<EventArgs> ElevationUnitChanged;
		public event EventHandler<EventArgs> SpeedUnitChanged;
		/// <summary>
		/// This setter and the other unit and volume setters raise their event on every assignment,
		/// even when the value is unchanged.
		/// </summary>
		public ElevationValue.ElevationUnitEnum CurrentElevationUnit
		{
			get
			{
				return MyCurrentElevationUnit;
			}
			set
			{
				MyCurrentElevationUnit = value;
				if (this.ElevationUnitChanged != null)
					this.ElevationUnitChanged(this, new EventArgs());
			}
		}

		public SpeedValue.UnitType CurrentSpeedUnit
		{
			get
			{
				return MyCurrentSpeedUnit;
			}
			set
			{
				MyCurrentSpeedUnit = value;
				if (this.SpeedUnitChanged != null)
					this.SpeedUnitChanged(this, new EventArgs());
			}
		}
		public event EventHandler<EventArgs> EnergyUnitChanged;

		/// <summary>
		/// Internal, unlike the other unit properties; it raises EnergyUnitChanged on every
		/// assignment.
		/// </summary>
		internal EnergyValue.EnergyUnitEnum CurrentEnergyConsumptionUnit
		{
			get
			{
				return MyCurrentEnergyConsumptionUnit;
			}
			set
			{
				MyCurrentEnergyConsumptionUnit = value;
				if (this.EnergyUnitChanged != null)
					this.EnergyUnitChanged(this, new EventArgs());
			}
		}
		public event EventHandler<EventArgs> DistanceUnitChanged;
		public DistanceValue.DistanceUnitEnum CurrentDistanceUnit
		{
			get
			{
				return MyCurrentDistanceUnit;
			}
			set
			{
				MyCurrentDistanceUnit = value;
				if (this.DistanceUnitChanged != null)
					this.DistanceUnitChanged(this, new EventArgs());
			}
		}
		public event EventHandler CurrentSoundVolumeChanged;
		/// <summary>
		/// There is no range check, so any int read from SoundVolume is accepted.
		/// </summary>
		public int CurrentSoundVolume
		{
			get
			{
				return MyCurrentSoundVolume;
			}
			set
			{
				MyCurrentSoundVolume = value;
				if (this.CurrentSoundVolumeChanged != null)
					this.CurrentSoundVolumeChanged(this, new EventArgs());
			}
		}
		public event EventHandler<EventArgs> WeightUnitChanged;

		/// <summary>
		/// Assigning this public backing field directly skips WeightUnitChanged; this class never
		/// saves or loads the weight unit.
		/// </summary>
		public WeightValue.WeightUnitEnum MyCurrentWeightUnit;
		public WeightValue.WeightUnitEnum CurrentWeightUnit
		{
			get
			{
				return MyCurrentWeightUnit;
			}
			set
			{
				MyCurrentWeightUnit = value;
				if (this.WeightUnitChanged != null)
					this.WeightUnitChanged(this, new EventArgs());
			}
		}
		public event EventHandler LanguageChanged;
		public Language CurrentLanguage
		{
			get
			{
				return MyCurrentLanguage;
			}
			set
			{
				// Assigning the current language is a no-op, so the cultures and the event are
				// only touched on a real change.
				if (MyCurrentLanguage != value)
				{
					MyCurrentLanguage = value;
					MyCurrentCulture = Languages[value];
					// The default cultures apply to threads started later, and the next two lines
					// switch the calling thread too; threads already running elsewhere keep their
					// culture.
					CultureInfo.DefaultThreadCurrentCulture = MyCurrentCulture;
					CultureInfo.DefaultThreadCurrentUICulture = MyCurrentCulture;
					Thread.CurrentThread.CurrentCulture = MyCurrentCulture;
					Thread.CurrentThread.CurrentUICulture = MyCurrentCulture;
					// Only the decimal separator is copied, and grouping is disabled, so 1234.5
					// with format N1 under de gives "1234,5".
					this.CurrentNumberIfo.NumberDecimalSeparator = MyCurrentCulture.NumberFormat.NumberDecimalSeparator;
					this.CurrentNumberIfo.NumberGroupSeparator = "";
					if (this.LanguageChanged != null)
						this.LanguageChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Shared number format for displayed values; it starts invariant and then takes the
		/// culture's decimal separator with an empty group separator.
		/// </summary>
		public NumberFormatInfo CurrentNumberIfo = new NumberFormatInfo();

		public PowerValue.PowerUnitEnum MyCurrentPowerUnit;
		public AccelerationValue.AccelerationUnitEnum CurrentAccelerationUnit;

		public PowerValue.PowerUnitEnum CurrentPowerUnit
		{
			get
			{
				return MyCurrentPowerUnit;
			}
			set
			{
				MyCurrentPowerUnit = value;
				if (this.SpeedUnitChanged != null)
					this.SpeedUnitChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Installs MyCurrentCulture for the current and future threads, prepares CurrentNumberIfo,
		/// registers Save for application close and fills Languages.
		/// </summary>
		private DisplayOptionsManagement()
		{
			System.Globalization.CultureInfo.DefaultThreadCurrentCulture = DisplayOptionsManagement.MyCurrentCulture;
			System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = DisplayOptionsManagement.MyCurrentCulture;
			Thread.CurrentThread.CurrentCulture = DisplayOptionsManagement.MyCurrentCulture;
			Thread.CurrentThread.CurrentUICulture = DisplayOptionsManagement.MyCurrentCulture;

			this.CurrentNumberIfo.NumberDecimalSeparator = DisplayOptionsManagement.MyCurrentCulture.NumberFormat.NumberDecimalSeparator;
			this.CurrentNumberIfo.NumberGroupSeparator = "";


			GuiHelper.AppIsClosing += GuiHelper_AppIsClosing;

			// cn maps to the "zh-CN" culture, and every other member name is used directly as a
			// culture name. Add would throw on a repeated key, and this private constructor is
			// reached only through GetInstance's single creation.
			foreach (Language lang in Enum.GetValues(typeof(Language)))
				if (lang == Language.cn)
					Languages.Add(lang, new CultureInfo("zh-CN"));
				else
					Languages.Add(lang, new CultureInfo(lang.ToString()));
		}

		/// <summary>
		/// Raised at the end of every Load, whether the values came from the file or from defaults.
		/// </summary>
		public event EventHandler Loaded;

		/// <summary>
		/// Load sets this to true; nothing in this class resets it.
		/// </summary>
		internal bool IsLoaded = false;

		/// <summary>
		/// Saves on application close; an exception from Save propagates to the code that raised
		/// the event.
		/// </summary>
		private void GuiHelper_AppIsClosing(object sender, EventArgs e)
		{
			this.Save();
		}

		/// <summary>
		/// Writes the settings as indented XML under a Root element to config.xml in the user data
		/// folder, overwriting the file. The weight unit, power unit and the remote ID and name are
		/// not written.
		/// </summary>
		internal void Save()
		{
			// The thread cultures are captured here so the finally block can restore them after
			// the temporary switch to en-us.
			CultureInfo old = System.Threading.Thread.CurrentThread.CurrentCulture;
			CultureInfo oldd = Thread.CurrentThread.CurrentUICulture;
			try
			{
				// Under en-us, double text such as MaxHeartRate and Weight uses '.' as the decimal
				// separator, which matches Load parsing under the same culture.
				System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-us");
				System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				StringBuilder xmlString = new StringBuilder();
				// The writer targets a StringBuilder, so the file is written in a single call only
				// after the document is complete; an exception before that leaves the existing
				// file untouched.
				XmlWriter writer = XmlWriter.Create(xmlString, settings);

				writer.WriteStartDocument();
				writer.WriteStartElement("Root");

				writer.WriteStartElement("AccelerationUnit");
				writer.WriteValue(this.CurrentAccelerationUnit.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("DistanceUnit");
				writer.WriteValue(this.CurrentDistanceUnit.ToString());
				writer.WriteEndElement();
				writer.WriteStartElement("ElevationUnit");
				writer.WriteValue(this.CurrentElevationUnit.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("ChangeLeft");
				writer.WriteValue(this.ChangeDisplayLeftParameter.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("ChangeMiddle");
				writer.WriteValue(this.ChangeDisplayMiddleParameter.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("ChangeRight");
				writer.WriteValue(this.ChangeDisplayRightParameter.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement("EnergyConsumptionUnit");
				writer.WriteValue(this.CurrentEnergyConsumptionUnit.ToString());
				writer.WriteEndElement();
				writer.WriteStartElement("SoundVolume");
				writer.WriteValue(this.MyCurrentSoundVolume);
				writer.WriteEndElement();
				writer.WriteStartElement("Language");
				writer.WriteValue(this.CurrentLanguage.ToString());
				writer.WriteEndElement();
				writer.WriteStartElement("SpeedUnit");
				writer.WriteValue(this.CurrentSpeedUnit.ToString());
				writer.WriteEndElement();
				writer.WriteStartElement("MaxHeartRate");
				writer.WriteValue(this.MaxHeartRate.ToString());
				writer.WriteEndElement();
				writer.WriteStartElement("MSRIP");
				writer.WriteValue(MSRIP);
				writer.WriteEndElement();

				writer.WriteStartElement("UserData");
				writer.WriteStartElement("IsMale");
				// The element is named IsMale but holds M, F or D, as in GetXDOPString.
				writer.WriteValue(this.CurrentUserData.CurrentSex == UserData.Sex.Male ? "M" : (this.CurrentUserData.CurrentSex == UserData.Sex.Female ? "F" : "D"));
				writer.WriteEndElement();
				writer.WriteStartElement("Age");
				writer.WriteValue(this.CurrentUserData.Age);
				writer.WriteEndElement();
				writer.WriteStartElement("BodyHeight");
				writer.WriteValue(this.CurrentUserData.BodyHeight);
				writer.WriteEndElement();
				writer.WriteStartElement("Weight");
				// Weight is always stored in kg, converted from whatever unit the WeightValue
				// holds.
				writer.WriteValue(this.CurrentUserData.Weight.GetValue(MCU_VI.Logic.BaseUnits.WeightValue.WeightUnitEnum.kg).ToString());
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndDocument();
				// The flush is required before reading the StringBuilder, otherwise buffered
				// output would be missing from the file.
				writer.Flush();
				System.IO.File.WriteAllText(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, this.SettingsFileName), xmlString.ToString());
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				// Restores the caller's cultures even when writing failed.
				System.Threading.Thread.CurrentThread.CurrentCulture = old;
				Thread.CurrentThread.CurrentUICulture = oldd;
			}
		}
		/// <summary>
		/// Save, Load and SneekPreviewLanguage all use this name under
		/// CommonFunctions.GetBasicUserDataFolderPath.
		/// </summary>
		private string SettingsFileName = "config.xml";
		/// <summary>
		/// Resets units, language, display slots, volume, speed unit, user data and maximum heart
		/// rate; MSRIP, the weight unit and the power unit are left as they are. The language is en
		/// unless a config.xml under data\mcu6 in the application directory names another one.
		/// </summary>
		private void SetDefaultValues()
		{
			Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Setting display options default values");

			CurrentAccelerationUnit = AccelerationValue.AccelerationUnitEnum.Level;
			CurrentDistanceUnit = DistanceValue.DistanceUnitEnum.km;
			CurrentElevationUnit = ElevationValue.ElevationUnitEnum.Percent;
			CurrentEnergyConsumptionUnit = EnergyValue.EnergyUnitEnum.kcal;
			// Each assignment raises the matching change event, and this one also switches
			// cultures unless en is already current.
			CurrentLanguage = Language.en;
			string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data\\mcu6\\config.xml");
			if (File.Exists(configFile))
			{
				try
				{
					// Lines are scanned as text, not as XML: the first line containing "<Language"
					// supplies the two characters after its first '>'. For
					// "<Language>fr</Language>" that is "fr", which gives Language.fr. A short
					// line, an unknown code or different casing throws inside the try and leaves
					// en in place.
					foreach (string line in File.ReadAllLines(configFile))
					{
						if (line.Contains("<Language"))
						{
							string lang = line.Substring(line.IndexOf(">") + 1, 2);
							this.CurrentLanguage = (Language)Enum.Parse(typeof(Language), lang);
							break;
						}
					}
				}
				catch (Exception)
				{ }
			}

			// The middle default depends on whether the device is a bicycle ergometer, matching
			// the fallbacks Load uses for Ergo values.
			ChangeDisplayLeftParameter = ChangeableDisplayParameter.Time;
			if (OptionsManagement.IsBicycleErgometer)
				ChangeDisplayMiddleParameter = ChangeableDisplayParameter.ErgoTorque;
			else
				ChangeDisplayMiddleParameter = ChangeableDisplayParameter.Distance;
			ChangeDisplayRightParameter = ChangeableDisplayParameter.EnergyConsumption;

			CurrentSoundVolume = 50;

			CurrentSpeedUnit = MCU_VI.Logic.BaseUnits.SpeedValue.UnitType.kmh;
			// This replaces the user data with a new instance that uses the default-weight option
			// in kg. Handlers attached to the previous instance's Changed event stay on that old
			// object.
			this.CurrentUserData = new UserData(UserData.Sex.Male, new WeightValue(OptionsManagement.GetInstance.GetOptionDoubleValue(OptionsManagement.AvailableOptions.Basic_DefaultWeight_205), WeightValue.WeightUnitEnum.kg), 177, 32);
			this.MaxHeartRate = 230;
			// Changed is raised on the new user data only when IsParaControl(false) returns false.
			if(!OptionsManagement.GetInstance.IsParaControl(false))
				this.CurrentUserData.FireChanged();
		}

		/// <summary>
		/// Applies and returns the Language element of the user config.xml without reading other
		/// settings. It returns de, with CurrentLanguage untouched, if the file or element is
		/// missing or reading throws first.
		/// </summary>
		internal Language SneekPreviewLanguage()
		{
			Language currentlang = Language.de;


			string configFile = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, this.SettingsFileName);
			CultureInfo old = System.Threading.Thread.CurrentThread.CurrentCulture;
			CultureInfo oldd = Thread.CurrentThread.CurrentUICulture;
			try
			{
				if (System.IO.File.Exists(configFile))
				{
					System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-us");
					System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");
					System.Xml.XmlDocument doc = new XmlDocument();
					System.Xml.XmlReaderSettings settings = new XmlReaderSettings();
					// The resolver is removed and DTDs are prohibited, so the file can neither
					// declare entities nor pull in external ones.
					settings.XmlResolver = null;
					settings.DtdProcessing = DtdProcessing.Prohibit;
					using (System.IO.StringReader sreader = new System.IO.StringReader(System.IO.File.ReadAllText(configFile)))
					using (XmlReader reader = System.Xml.XmlReader.Create(sreader, settings))
						doc.Load(reader);
					System.Xml.XmlNodeList nodes;


					// GetElementsByTagName searches all descendants of Root, so the first Language
					// element anywhere in the file is used.
					nodes = doc.DocumentElement.GetElementsByTagName("Language");
					if(nodes.Count > 0)
					{
						// On unparsable text, TryParse sets currentlang to the zero member cn,
						// which is then applied and returned; numeric text is also accepted.
						Enum.TryParse(nodes[0].InnerText, out currentlang);
						// The setter switches the current thread culture, but the finally block
						// resets the current thread to the cultures captured at entry.
						// MyCurrentCulture, the default cultures for new threads and
						// CurrentNumberIfo keep the new language.
						this.CurrentLanguage = currentlang;
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = old;
				Thread.CurrentThread.CurrentUICulture = oldd;
			}
			return currentlang;
		}

		/// <summary>
		/// Starts from a fresh default UserData and, if the user config.xml exists, overrides each
		/// setting whose element is present and parses; absent elements or unparsable enum text
		/// keep the current value. A missing file gets defaults, which are saved immediately. Any
		/// exception, such as a non-integer Age, applies defaults without saving.
		/// </summary>
		internal void Load()
		{
			// Handlers attached to an earlier CurrentUserData stay on that object and do not
			// follow to this new one.
			this.CurrentUserData = new UserData(UserData.Sex.Male, new WeightValue(OptionsManagement.GetInstance.GetOptionDoubleValue(OptionsManagement.AvailableOptions.Basic_DefaultWeight_205), WeightValue.WeightUnitEnum.kg), 177, 32);

			string configFile = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, this.SettingsFileName);
			Logger.Instance.Log(Logger.LogLevel.Internal, "DisplayOptions location: " + configFile);
			CultureInfo old = System.Threading.Thread.CurrentThread.CurrentCulture;
			CultureInfo oldd = Thread.CurrentThread.CurrentUICulture;
			try
			{
				if (System.IO.File.Exists(configFile))
				{
					// The numeric parses below rely on en-us '.' decimals, matching what Save
					// writes.
					System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-us");
					System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");
					System.Xml.XmlDocument doc = new XmlDocument();
					System.Xml.XmlReaderSettings settings = new XmlReaderSettings();
					settings.XmlResolver = null;
					settings.DtdProcessing = DtdProcessing.Prohibit;
					using (System.IO.StringReader sreader = new System.IO.StringReader(System.IO.File.ReadAllText(configFile)))
					using (XmlReader reader = System.Xml.XmlReader.Create(sreader, settings))
						doc.Load(reader);
					System.Xml.XmlNodeList nodes;
					nodes = doc.DocumentElement.GetElementsByTagName("AccelerationUnit");
					AccelerationValue.AccelerationUnitEnum accUnit;
					if (nodes.Count > 0)
						if (Enum.TryParse(nodes[0].InnerText, out accUnit))
							this.CurrentAccelerationUnit = accUnit;
					nodes = doc.DocumentElement.GetElementsByTagName("DistanceUnit");
					DistanceValue.DistanceUnitEnum distUnit;
					if (nodes.Count > 0)
						if (Enum.TryParse(nodes[0].InnerText, out distUnit))
							this.CurrentDistanceUnit = distUnit;
					nodes = doc.DocumentElement.GetElementsByTagName("ChangeLeft");
					ChangeableDisplayParameter chnLeft;
					if (nodes.Count > 0 && Enum.TryParse(nodes[0].InnerText, out chnLeft))
					{
						// ErgoSpeed and ErgoTorque are kept only on a bicycle ergometer. Otherwise
						// the slot falls back to its SetDefaultValues default: Time here, Distance
						// for the middle slot and EnergyConsumption for the right slot.
						if (chnLeft == ChangeableDisplayParameter.ErgoSpeed || chnLeft == ChangeableDisplayParameter.ErgoTorque)
						{
							if (OptionsManagement.IsBicycleErgometer)// falsch gestellte Werte aus alten Config-Dateien korrigieren
								ChangeDisplayLeftParameter = chnLeft;
							else
								ChangeDisplayLeftParameter = ChangeableDisplayParameter.Time;
						}
						else
							ChangeDisplayLeftParameter = chnLeft;
					}
					nodes = doc.DocumentElement.GetElementsByTagName("ChangeMiddle");
					ChangeableDisplayParameter chnMid;
					if (nodes.Count > 0 && Enum.TryParse(nodes[0].InnerText, out chnMid))
					{
						if (chnMid == ChangeableDisplayParameter.ErgoSpeed || chnMid == ChangeableDisplayParameter.ErgoTorque)
						{
							if (OptionsManagement.IsBicycleErgometer)// falsch gestellte Werte aus alten Config-Dateien korrigieren
								ChangeDisplayMiddleParameter = chnMid;
							else
								ChangeDisplayMiddleParameter = ChangeableDisplayParameter.Distance;
						}
						else
							ChangeDisplayMiddleParameter = chnMid;
					}
					nodes = doc.DocumentElement.GetElementsByTagName("ChangeRight");
					ChangeableDisplayParameter chnRght;
					if (nodes.Count > 0 && Enum.TryParse(nodes[0].InnerText, out chnRght))
					{
						if (chnRght == ChangeableDisplayParameter.ErgoSpeed || chnRght == ChangeableDisplayParameter.ErgoTorque)
						{
							if (OptionsManagement.IsBicycleErgometer)// falsch gestellte Werte aus alten Config-Dateien korrigieren
								ChangeDisplayRightParameter = chnRght;
							else
								ChangeDisplayRightParameter = ChangeableDisplayParameter.EnergyConsumption;
						}
						else
							ChangeDisplayRightParameter = chnRght;
					}
					nodes = doc.DocumentElement.GetElementsByTagName("EnergyConsumptionUnit");
					EnergyValue.EnergyUnitEnum engConUnit;
					if (nodes.Count > 0 && Enum.TryParse(nodes[0].InnerText, out engConUnit))
						this.CurrentEnergyConsumptionUnit = engConUnit;
					nodes = doc.DocumentElement.GetElementsByTagName("SpeedUnit");
					SpeedValue.UnitType spUnitType;
					if (nodes.Count > 0 && Enum.TryParse(nodes[0].InnerText, out spUnitType))
						this.CurrentSpeedUnit = spUnitType;
					nodes = doc.DocumentElement.GetElementsByTagName("ElevationUnit");
					ElevationValue.ElevationUnitEnum elevUnit;
					if (nodes.Count > 0 && Enum.TryParse(nodes[0].InnerText, out elevUnit))
						this.CurrentElevationUnit = elevUnit;
					nodes = doc.DocumentElement.GetElementsByTagName("MaxHeartRate");
					// "230" loads, but a fractional text throws and sends Load to the defaults.
					if (nodes.Count > 0)
						this.MaxHeartRate = int.Parse(nodes[0].InnerText);

					nodes = doc.DocumentElement.GetElementsByTagName("SoundVolume");
					if (nodes.Count > 0)
						this.CurrentSoundVolume = int.Parse(nodes[0].InnerText);

					// If the stored language differs from the current one, the setter switches the
					// current thread culture. Age, BodyHeight and Weight below are then parsed
					// under that language's culture instead of en-us, until the finally block
					// restores the entry culture.
					nodes = doc.DocumentElement.GetElementsByTagName("Language");
					Language lang;
					if (nodes.Count > 0 && Enum.TryParse(nodes[0].InnerText, out lang))
						this.CurrentLanguage = lang;


					// Anything other than "M" or "F" yields Diverse.
					nodes = doc.DocumentElement.GetElementsByTagName("IsMale");
					if (nodes.Count > 0)
						this.CurrentUserData.CurrentSex = nodes[0].InnerText == "M" ? UserData.Sex.Male : (nodes[0].InnerText == "F" ? UserData.Sex.Female : UserData.Sex.Diverse);
					nodes = doc.DocumentElement.GetElementsByTagName("Age");
					if (nodes.Count > 0)
						this.CurrentUserData.Age = int.Parse(nodes[0].InnerText);
					nodes = doc.DocumentElement.GetElementsByTagName("BodyHeight");
					if (nodes.Count > 0)
						this.CurrentUserData.BodyHeight = int.Parse(nodes[0].InnerText);
					nodes = doc.DocumentElement.GetElementsByTagName("Weight");
					if (nodes.Count > 0)
						this.CurrentUserData.Weight = new WeightValue(float.Parse(nodes[0].InnerText));
					nodes = doc.DocumentElement.GetElementsByTagName("MSRIP");
					if (nodes.Count > 0)
						MSRIP = nodes[0].InnerText;
				}
				else
				{
					// On a first run, a complete config.xml is written from the defaults.
					SetDefaultValues();
					Save();
				}
			}
			catch (Exception)
			{
				// Values already read from the file, except MSRIP, are overwritten by defaults,
				// and the file is not rewritten.
				SetDefaultValues();
			}
			finally
			{
				// Restores the caller's cultures, which also undoes the current-thread part of any
				// language switch made above.
				System.Threading.Thread.CurrentThread.CurrentCulture = old;
				Thread.CurrentThread.CurrentUICulture = oldd;
			}
			// Marks loading as done and raises Loaded, even after a fallback to defaults.
			this.IsLoaded = true;
			if (this.Loaded != null)
				this.Loaded(this, new EventArgs());
		}
	}
}
