/*
 * Holds the options of one remote desktop connection as bindable properties and turns them into
 * two outputs: a .ica launch file in the temp folder, and a saved INI-style section that Load can
 * read back. Each setter stores its field and raises PropertyChanged under its own name. Most
 * user-editable setters also recompute saveEnabled, which is true only while both connectionName
 * and hostName hold non-blank text. Enum-backed options have a string view for the files and an
 * integer view for list controls, and both views share one field. The resolution list is built
 * before anything else, because desktop_selected_size indexes it and Load maps stored sizes back
 * onto it.
 */
namespace CitrixPlugin
{
	using Microsoft.Win32;
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Security.Cryptography;
	using System.Windows.Forms;
	using System.IO;
	using System.Collections.Generic;

	/// <summary>
	/// Both constructors build the resolution list first. One then applies built-in defaults, and
	/// the other loads a stored section by name.
	/// </summary>
	public class settings :INotifyPropertyChanged
	{

		#region Notify

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged with the given name, or does nothing when there are no
		/// subscribers. The names passed in must match property names exactly, or bound controls
		/// will not refresh.
		/// </summary>
		protected void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

		#region


		#region Session Management

		/// <summary>
		/// Path of the client executable. Only Load assigns it, either from a protocol_exe key or
		/// from a Program Files search. write does not save it, and its setter leaves saveEnabled
		/// alone.
		/// </summary>
		string _protocol_exe;
		public string protocol_exe
		{
			get { return _protocol_exe; }
			set
			{
				_protocol_exe = value;
				NotifyPropertyChanged("protocol_exe");
			}
		}

		/// <summary>
		/// The options initialised to true (audio, COM, clipboard, multimedia, auto logon, smart
		/// card) match the defaults Load uses when their keys are missing.
		/// </summary>
		bool _clientAudio = true;
		public bool clientAudio
		{
			get
			{
				return _clientAudio;
			}
			set
			{
				_clientAudio = value;
				NotifyPropertyChanged("clientAudio");
				EnableSave();
			}
		}

		bool _comAllowed = true;
		public bool comAllowed
		{
			get
			{
				return _comAllowed;
			}
			set
			{
				_comAllowed = value;
				NotifyPropertyChanged("comAllowed");
				EnableSave();
			}
		}

		/// <summary>
		/// Port written into the launch file, with no range check. Both LoadDefaultSettings and
		/// Load fall back to 1494.
		/// </summary>
		int _ICAPortNumber;

		public int ICAPortNumber
		{
			get
			{
				return _ICAPortNumber;
			}
			set
			{
				_ICAPortNumber = value;
				NotifyPropertyChanged("ICAPortNumber");
				EnableSave();
			}
		}

		/// <summary>
		/// Member order fixes the integers proxyTypeIndex exposes: none 0, auto 1, script 2, secure
		/// 3. Reordering the members changes which list entry maps to which type.
		/// </summary>
		enum proxyTypes
		{
			none,
			auto,
			script,
			secure,
		}
		proxyTypes _proxyType;

		/// <summary>
		/// String view used in both files. The getter reports "none" for any field value outside
		/// the four members. The setter matches case-insensitively, so "Secure" selects secure,
		/// while unknown text, including the empty string Load passes for a missing key, selects
		/// none. A null value throws at ToLower.
		/// </summary>
		public string proxyType
		{
			get
			{
				if (_proxyType == proxyTypes.none)
					return "none";
				if (_proxyType == proxyTypes.auto)
					return "auto";
				if (_proxyType == proxyTypes.script)
					return "script";
				if (_proxyType == proxyTypes.secure)
					return "secure";
				return "none";
			}
			set
			{
				switch (value.ToLower())
				{
				case "none":
					_proxyType = proxyTypes.none;
					break;
				case "auto":
					_proxyType = proxyTypes.auto;
					break;
				case "script":
					_proxyType = proxyTypes.script;
					break;
				case "secure":
					_proxyType = proxyTypes.secure;
					break;
				default:
					_proxyType = proxyTypes.none;
					break;
				}
				// Both views of the shared field are announced, so a list control bound to the
				// index follows a string assignment.
				NotifyPropertyChanged("proxyTypeIndex");
				NotifyPropertyChanged("proxyType");
			}
		}

		/// <summary>
		/// Integer view for a list control. The setter casts the number straight to the enum. It
		/// also announces proxyHostEnable, because that value is derived from the same field.
		/// </summary>
		public int proxyTypeIndex
		{
			get
			{
				return (int)_proxyType;
			}
			set
			{
				_proxyType = (proxyTypes)value;
				NotifyPropertyChanged("proxyTypeIndex");
				NotifyPropertyChanged("proxyHostEnable");
				EnableSave();
			}
		}

		/// <summary>
		/// True only for the secure type.
		/// </summary>
		public bool proxyHostEnable
		{
			get
			{
				return _proxyType == proxyTypes.secure;
			}
		}

		/// <summary>
		/// Written to both files whatever proxy type is selected.
		/// </summary>
		string _proxyHost;

		public string proxyHost
		{
			get
			{
				return _proxyHost;
			}
			set
			{
				_proxyHost = value;
				NotifyPropertyChanged("proxyHost");
				EnableSave();
			}
		}

		int _proxyPort;
		public int proxyPort
		{
			get
			{
				return _proxyPort;
			}
			set
			{
				// A value outside 1..65535 is dropped silently with no notification, and the field
				// keeps its earlier value. Load's 0 for a missing key therefore leaves the port
				// unchanged.
				if (value>0 && value<65536)
				{
					_proxyPort = value;
					NotifyPropertyChanged("proxyPort");
					EnableSave();
				}
			}
		}

		bool _speedScreenMMA = true;
		public bool speedScreenMMA
		{
			get
			{
				return _speedScreenMMA;
			}
			set
			{
				_speedScreenMMA = value;
				NotifyPropertyChanged("speedScreenMMA");
				EnableSave();
			}
		}

		/// <summary>
		/// Order gives keyPassThroughSelectedIndex its values: Local 0, Remote 1, FullScreenOnly 2.
		/// </summary>
		enum keyPassThroughOptions
		{
			Local,
			Remote,
			FullScreenOnly,
		}

		keyPassThroughOptions _keyPassThroughSelectedOption;
		/// <summary>
		/// String view written as TransparentKeyPassthrough. The setter compares
		/// case-insensitively. Anything other than remote or local, including the empty string Load
		/// uses for a missing key, becomes FullScreenOnly, which is also what LoadDefaultSettings
		/// sets.
		/// </summary>
		public string transparentKeyPassthrough
		{
			get
			{
				if (_keyPassThroughSelectedOption == keyPassThroughOptions.Remote)
				{
					return "Remote";
				}
				else if (_keyPassThroughSelectedOption == keyPassThroughOptions.Local)
				{
					return "Local";
				}
				else
				{
					return "FullScreenOnly";
				}
			}
			set
			{
				if (value.ToLower().Equals("remote"))
				{
					_keyPassThroughSelectedOption = keyPassThroughOptions.Remote;
				}
				else if (value.ToLower().Equals("local"))
				{
					_keyPassThroughSelectedOption = keyPassThroughOptions.Local;
				}
				else
				{
					_keyPassThroughSelectedOption = keyPassThroughOptions.FullScreenOnly;
				}
				NotifyPropertyChanged("transparentKeyPassthrough");
				EnableSave();
			}
		}

		/// <summary>
		/// Integer view of the same field for a list control. The setter casts without checking the
		/// range.
		/// </summary>
		public int keyPassThroughSelectedIndex
		{
			get
			{
				return (int)_keyPassThroughSelectedOption;
			}
			set
			{
				_keyPassThroughSelectedOption = (keyPassThroughOptions)value;
				NotifyPropertyChanged("keyPassThroughSelectedIndex");
				EnableSave();
			}
		}

		/// <summary>
		/// Derived, not stored: "On" whenever initialProgram holds at least one character, "Off"
		/// for null or empty. It is written to both the launch file and the saved section, but Load
		/// never reads it back.
		/// </summary>
		string TWIMode
		{
			get
			{
				if (initialProgram != null && initialProgram.Length != 0)
				{
					return "On";
				}
				else
				{
					return "Off";
				}
			}
		}
		#endregion

		#region Desktop

		string _hostName;
		public string hostName
		{
			get
			{
				return _hostName;
			}
			set
			{
				_hostName = value;
				NotifyPropertyChanged("hostName");
				EnableSave();
			}
		}

		bool _clipBoardAllowed = true;
		public bool clipBoardAllowed
		{
			get
			{
				return _clipBoardAllowed;
			}
			set
			{
				_clipBoardAllowed = value;
				NotifyPropertyChanged("clipBoardAllowed");
				EnableSave();
			}
		}

		/// <summary>
		/// Four color depths, exposed as list indexes 0 to 3 by desiredColor and as the codes 1, 2,
		/// 4, 8 by dcolorConvert.
		/// </summary>
		enum colorSettings
		{
			sixteen,
			twoFiftySix,
			High,
			True,
		}
		colorSettings _desiredColor = colorSettings.True;
		/// <summary>
		/// Index view for a list control; for example, True gives 3. The setter maps 0 to 3 onto
		/// the members in order and any other number to sixteen.
		/// </summary>
		public int desiredColor
		{
			get
			{
				if (_desiredColor == colorSettings.sixteen)
				{
					return 0;
				}
				else if (_desiredColor == colorSettings.twoFiftySix)
				{
					return 1;
				}
				else if (_desiredColor == colorSettings.High)
				{
					return 2;
				}
				else if (_desiredColor == colorSettings.True)
				{
					return 3;
				}
				return 3;
			}
			set
			{
				if (value == 0)
				{
					_desiredColor = colorSettings.sixteen;
				}
				else if (value == 1)
				{
					_desiredColor = colorSettings.twoFiftySix;
				}
				else if (value == 2)
				{
					_desiredColor = colorSettings.High;
				}
				else if (value == 3)
				{
					_desiredColor = colorSettings.True;
				}
				else
				{
					_desiredColor = colorSettings.sixteen;
				}
				NotifyPropertyChanged("desiredColor");
				EnableSave();
			}
		}
		/// <summary>
		/// Code view used by both files and by Load: sixteen 1, twoFiftySix 2, High 4, True 8. The
		/// setter maps any other code, such as 3, to sixteen. It announces only dcolorConvert, so a
		/// control bound to desiredColor is not told of the change.
		/// </summary>
		public int dcolorConvert
		{
			get
			{
				if (_desiredColor == colorSettings.sixteen)
				{
					return 1;
				}
				else if (_desiredColor == colorSettings.twoFiftySix)
				{
					return 2;
				}
				else if (_desiredColor == colorSettings.High)
				{
					return 4;
				}
				else if (_desiredColor == colorSettings.True)
				{
					return 8;
				}
				return 1;
			}
			set
			{
				if (value == 1)
				{
					_desiredColor = colorSettings.sixteen;
				}
				else if (value == 2)
				{
					_desiredColor = colorSettings.twoFiftySix;
				}
				else if (value == 4)
				{
					_desiredColor = colorSettings.High;
				}
				else if (value == 8)
				{
					_desiredColor = colorSettings.True;
				}
				else
				{
					_desiredColor = colorSettings.sixteen;
				}
				NotifyPropertyChanged("dcolorConvert");
			}
		}

		/// <summary>
		/// Width as text, copied into the launch file as it is. desktop_selected_size and Load set
		/// it, and so does desiredVRES below for the height.
		/// </summary>
		string _desiredHRES;
		public string desiredHRES
		{
			get
			{
				return _desiredHRES;
			}
			set
			{
				_desiredHRES = value;
				NotifyPropertyChanged("desiredHRES");
			}
		}

		string _desiredVRES;
		public string desiredVRES
		{
			get
			{
				return _desiredVRES;
			}
			set
			{
				_desiredVRES = value;
				NotifyPropertyChanged("desiredVRES");
			}
		}

		/// <summary>
		/// Also decides TWIMode and whether the launch file gets an InitialProgram line.
		/// </summary>
		string _initialProgram;
		public string initialProgram
		{
			get
			{
				return _initialProgram;
			}
			set
			{
				_initialProgram = value;
				NotifyPropertyChanged("initialProgram");
				EnableSave();
			}
		}

		string _initialProgramCommandLineArgs;
		public string initialProgramCommandLineArgs
		{
			get
			{
				return _initialProgramCommandLineArgs;
			}
			set
			{
				_initialProgramCommandLineArgs = value;
				NotifyPropertyChanged("initialProgramCommandLineArgs");
				EnableSave();
			}
		}

		bool _autoLogonAllowed = true;
		public bool autoLogonAllowed
		{
			get
			{
				return _autoLogonAllowed;
			}
			set
			{
				_autoLogonAllowed = value;
				NotifyPropertyChanged("autoLogonAllowed");
				EnableSave();
			}
		}

		bool _smartCardAllowed = true;
		public bool smartCardAllowed
		{
			get
			{
				return _smartCardAllowed;
			}
			set
			{
				_smartCardAllowed = value;
				NotifyPropertyChanged("smartCardAllowed");
				EnableSave();
			}
		}

		string _userName;
		public string userName
		{
			get
			{
				return _userName;
			}
			set
			{
				_userName = value;
				NotifyPropertyChanged("userName");
				EnableSave();
			}
		}

		string _domain;
		public string domain
		{
			get
			{
				return _domain;
			}
			set
			{
				_domain = value;
				NotifyPropertyChanged("domain");
				EnableSave();
			}
		}

		/// <summary>
		/// Held in plain text in memory; write encrypts it and Load decrypts it. The launch file
		/// never carries it.
		/// </summary>
		string _password;
		public string password
		{
			get
			{
				return _password;
			}
			set
			{
				_password = value;
				NotifyPropertyChanged("password");
			}
		}

		#endregion

		#region connection

		/// <summary>
		/// Names the saved section, and is one of the two values EnableSave requires. Load replaces
		/// it with the first section's name.
		/// </summary>
		string _connectionName;
		public string connectionName
		{
			get
			{
				return _connectionName;
			}
			set
			{
				_connectionName = value;
				NotifyPropertyChanged("connectionName");
				EnableSave();
			}
		}

		/// <summary>
		/// This option and the ones down to exitAction are saved and loaded by write and Load, but
		/// never written to the launch file.
		/// </summary>
		bool _autoLaunch = false;
		public bool autoLaunch
		{
			get
			{
				return _autoLaunch;
			}
			set
			{
				_autoLaunch = value;
				NotifyPropertyChanged("autoLaunch");
				EnableSave();
			}
		}

		bool _waitForNetwork = false;
		public bool WaitForNetwork
		{
			get
			{
				return _waitForNetwork;
			}
			set
			{
				_waitForNetwork = value;
				NotifyPropertyChanged("WaitForNetwork");
				EnableSave();
			}
		}

		bool _waitForInternet = false;
		public bool WaitForInternet
		{
			get
			{
				return _waitForInternet;
			}
			set
			{
				_waitForInternet = value;
				NotifyPropertyChanged("WaitForInternet");
				EnableSave();
			}
		}

		bool _persistent;
		public bool persistent
		{
			get
			{
				return _persistent;
			}
			set
			{
				_persistent = value;
				NotifyPropertyChanged("persistent");
				EnableSave();
			}
		}

		int _exitAction;
		/// <summary>
		/// Stored as an integer with no range check. Load reads it with Convert.ToInt32, which
		/// throws on non-numeric text and ends the load there.
		/// </summary>
		public int exitAction
		{
			get
			{
				return _exitAction;
			}
			set
			{
				_exitAction = value;
				NotifyPropertyChanged("exitAction");
				EnableSave();
			}
		}

		/// <summary>
		/// Index into resolutions. The setter derives desiredHRES and desiredVRES from the chosen
		/// entry, so the list must be filled first, and an index outside it throws.
		/// </summary>
		int _desktop_selected_size = 0;
		public int desktop_selected_size
		{
			get
			{
				return _desktop_selected_size;
			}
			set
			{
				_desktop_selected_size = value;
				// The fullscreen entry has no width-by-height form, so both sizes get a marker
				// value. Load recognises that marker to select this entry again.
				if(resolutions[value].Equals(Properties.Resources.ComboItem_Resolution_fullscreen))
				{
					desiredHRES = "4294967295";
					desiredVRES = "4294967295";
				}
				else
				{
					// Example: "1440x900" splits on 'x' into "1440" and "900".
					string[] data = resolutions[value].Split(new[] { 'x' });
					desiredHRES = data[0];
					desiredVRES = data[1];
				}
				NotifyPropertyChanged("desktop_selected_size");
				NotifyPropertyChanged("desiredHRES");
				NotifyPropertyChanged("desiredVRES");
				EnableSave();
			}
		}

		/// <summary>
		/// Filled by setResolutions. desktop_selected_size looks entries up by index, and Load
		/// looks them up by exact text.
		/// </summary>
		List<string> _resolutions;
		public List<string> resolutions
		{
			get
			{
				return _resolutions;
			}
			set
			{
				_resolutions = value;
				NotifyPropertyChanged("resolutions");
				EnableSave();
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Order matters: setResolutions selects the fullscreen entry, then the defaults apply.
		/// saveEnabled ends false because connectionName and hostName are still null.
		/// </summary>
		public settings()
		{
			setResolutions();
			LoadDefaultSettings();
		}

		/// <summary>
		/// Only the port, key passthrough and exit action are set; every other option keeps its
		/// field initialiser. Key passthrough is set through its field, so it raises no
		/// notification.
		/// </summary>
		private void LoadDefaultSettings()
		{
			ICAPortNumber = 1494;
			_keyPassThroughSelectedOption = keyPassThroughOptions.FullScreenOnly;
			exitAction = 0;
		}

		/// <summary>
		/// The list must exist before Load runs, because Load finishes by looking up the stored
		/// size in it.
		/// </summary>
		public settings(string connection_name)
		{
			setResolutions();
			connectionName = connection_name;
			Load(connection_name);
		}

		/// <summary>
		/// Offers only sizes whose width fits the primary screen; height is not compared. Each
		/// threshold adds its sizes, then the fullscreen entry is always appended and selected.
		/// Example: a 1366-pixel-wide screen gets 640x480, 800x600, 1024x768 and the three 1280
		/// sizes, then fullscreen, giving seven entries with index 6 selected.
		/// </summary>
		private void setResolutions()
		{
			resolutions = new List<string>();
			Rectangle ScreenBounds = Screen.PrimaryScreen.Bounds;
			double DesktopWidth = ScreenBounds.Width;
			if (DesktopWidth >= 640)
				resolutions.Add("640x480");
			if (DesktopWidth >= 800)
				resolutions.Add("800x600");
			if (DesktopWidth >= 1024)
				resolutions.Add("1024x768");
			if (DesktopWidth >= 1280)
			{
				resolutions.Add("1280x720");
				resolutions.Add("1280x768");
				resolutions.Add("1280x1024");
			}
			if (DesktopWidth >= 1440)
			{
				resolutions.Add("1440x900");
				resolutions.Add("1440x1050");
			}
			if (DesktopWidth >= 1600)
				resolutions.Add("1600x1200");
			if (DesktopWidth >= 1680)
				resolutions.Add("1680x1050");
			if (DesktopWidth >= 1920)
			{
				resolutions.Add("1920x1080");
				resolutions.Add("1920x1200");
			}
			if (DesktopWidth >= 2048)
				resolutions.Add("2048x1536");
			if (DesktopWidth >= 2560)
				resolutions.Add("2560x1600");
			resolutions.Add(Properties.Resources.ComboItem_Resolution_fullscreen);

			// Selecting the last entry sets both sizes to the fullscreen marker.
			desktop_selected_size = resolutions.Count -1;
		}

		/// <summary>
		/// Recomputed by EnableSave after most edits, and can also be assigned directly.
		/// </summary>
		bool _saveEnabled;
		public bool saveEnabled
		{
			get
			{
				return _saveEnabled;
			}
			set
			{
				_saveEnabled = value;
				NotifyPropertyChanged("saveEnabled");
			}
		}

		/// <summary>
		/// True only when both connectionName and hostName have non-blank text; for example, a set
		/// name with hostName "   " gives false. Setters that skip this call leave the flag as it
		/// was.
		/// </summary>
		private void EnableSave()
		{
			if (!string.IsNullOrWhiteSpace(connectionName) && !string.IsNullOrWhiteSpace(hostName))
			{
				saveEnabled = true;
			}
			else
			{
				saveEnabled = false;
			}
		}

		/// <summary>
		/// Formats one launch-file line as a tab, the key, '=' and the value. Carriage returns and
		/// line feeds are removed so that a value cannot start a new line or key, and null becomes
		/// empty. Example: ("Address", "srv\r\n") gives "\tAddress=srv".
		/// </summary>
		private static string concatOption(string s1, string s2)
		{
			string value = s2 == null ? "" : s2.Replace("\r", "").Replace("\n", "");
			return "\t" + s1 + "=" + value;
		}

        /// <summary>
        /// Writes a fresh launch file for the current settings into the temp folder and returns its
        /// path. Any exception is swallowed, so the returned path may name a missing or partly
        /// written file, or be empty if building the path itself failed.
        /// </summary>
        public string getConnectionFile(string ica_connectionName)
        {
            string path = "";

            try
            {

                // Spaces become underscores and other characters are kept. For example, "Office
                // PC" gives Office_PC.ica in the temp folder, so the same name overwrites the
                // earlier file.
                path = Path.GetTempPath() + "\\" + (ica_connectionName + ".ica").Replace(" ", "_");

                // false opens the file to overwrite it, not to append.
                using (StreamWriter writer = new StreamWriter(path, false))
                {
                    writer.AutoFlush = true;
                    // Client-wide section: fixed values mixed with the audio, COM, port, proxy,
                    // multimedia, key passthrough and window-mode settings.
                    writer.WriteLine("[WFCLIENT]");
                    writer.WriteLine(concatOption("WinStationDriver", "ICA 3.0"));
                    writer.WriteLine(concatOption("AudioBandWidthLimit", "2"));
                    writer.WriteLine(concatOption("ClientAudio", clientAudio ? "On" : "Off"));
                    writer.WriteLine(concatOption("COMAllowed", comAllowed ? "On" : "Off"));
                    writer.WriteLine(concatOption("Compress", "On"));
                    writer.WriteLine(concatOption("DisableCtrlAltDelt", "On"));
                    writer.WriteLine(concatOption("DoNotUserDefaultCSL", "0"));
                    writer.WriteLine(concatOption("EnableAudioInputMode", "0"));
                    writer.WriteLine(concatOption("EncryptionLevelSession", "Basic"));
                    writer.WriteLine(concatOption("tendIFDCD", "1273602853437"));
                    writer.WriteLine(concatOption("FileExtension", ""));
                    writer.WriteLine(concatOption("ICAPortNumber", ICAPortNumber.ToString()));
                    writer.WriteLine(concatOption("Launcher", "PN"));
                    writer.WriteLine(concatOption("LVBMode", "Off"));
                    writer.WriteLine(concatOption("PanCustomX", "0"));
                    writer.WriteLine(concatOption("PanCustomY", "0"));
                    writer.WriteLine(concatOption("PanningPosition", "0"));
                    writer.WriteLine(concatOption("PersistantCacheEnabled", "Off"));
                    writer.WriteLine(concatOption("ProxyType", proxyType));
                    writer.WriteLine(concatOption("ProxyHost", proxyHost));
                    writer.WriteLine(concatOption("ProxyPort", proxyPort.ToString()));
                    writer.WriteLine(concatOption("SpeedScreenMMA", speedScreenMMA ? "1" : "0"));
                    writer.WriteLine(concatOption("SSLEnable", "Off"));
                    writer.WriteLine(concatOption("SSLProxyHost", "*:443"));
                    writer.WriteLine(concatOption("SSLNoCACerts", "0"));
                    writer.WriteLine(concatOption("#StartCmdLineArgs", ""));
                    writer.WriteLine(concatOption("StartExe", "WFLaunch"));
                    writer.WriteLine(concatOption("StartIFCD", "12736028534528"));
                    writer.WriteLine(concatOption("StartSCD", "1273597021224"));
                    writer.WriteLine(concatOption("TAPIDevice", "Off"));
                    writer.WriteLine(concatOption("TransparentKeyPassthrough", transparentKeyPassthrough));
                    writer.WriteLine(concatOption("TransportDriver", "TCP/IP"));
                    writer.WriteLine(concatOption("TWIMode", TWIMode));
                    writer.WriteLine(concatOption("UserAlternadeAddress", "Off"));
                    writer.WriteLine(concatOption("CPMAllowed", "On"));
                    writer.WriteLine(concatOption("VSLAllowed", "On"));
                    writer.WriteLine(concatOption("ZLKeyboardMode", "2"));
                    writer.WriteLine(concatOption("ZLMouseMode", "2"));
                    writer.WriteLine();
                    // The Desktop entry listed here names the [Desktop] section written next.
                    writer.WriteLine("[ApplicationServers]");
                    writer.WriteLine(concatOption("Desktop", ""));
                    writer.WriteLine();
                    writer.WriteLine("[Desktop]");
                    writer.WriteLine(concatOption("Address", hostName));
                    writer.WriteLine(concatOption("AudioBandwidthLimit", "2"));
                    writer.WriteLine(concatOption("CGPAddress", ""));
                    writer.WriteLine(concatOption("Compress", "On"));
                    writer.WriteLine(concatOption("ClipboardAllowed", clipBoardAllowed ? "1" : "0"));
                    writer.WriteLine(concatOption("Description", "none"));
                    // Written as the 1, 2, 4 or 8 code, not the list index.
                    writer.WriteLine(concatOption("DesiredColor", dcolorConvert.ToString()));
                    writer.WriteLine(concatOption("DesiredHRES", desiredHRES));
                    writer.WriteLine(concatOption("DesiredVRES", desiredVRES));
                    // With no initial program, the key is written as #InitialProgram instead, so
                    // no line carries the InitialProgram key itself.
                    if (initialProgram != null && initialProgram.Length > 0)
                    {
                        writer.WriteLine(concatOption("InitialProgram", initialProgram));
                    }
                    else
                    {
                        writer.WriteLine(concatOption("#InitialProgram", "#Desktop"));
                    }
                    // The arguments are wrapped in double quotes. A null or empty value yields
                    // just the two quote marks.
                    writer.WriteLine(concatOption("LongCommandLine", "\"" + initialProgramCommandLineArgs  + "\""));
                    writer.WriteLine(concatOption("Launcher", "WI"));
                    writer.WriteLine(concatOption("TransportDriver", "TCP/IP"));
                    writer.WriteLine(concatOption("AutoLogonAllowed", autoLogonAllowed ? "On" : "Off"));
                    writer.WriteLine(concatOption("SmartCardAllowed", smartCardAllowed ? "On" : "Off"));
                    writer.WriteLine(concatOption("Username", userName));
                    writer.WriteLine(concatOption("Domain", domain));
                    writer.WriteLine(concatOption("Password", ""));
                    writer.WriteLine(concatOption("SessionSharingKey", ""));
                    writer.WriteLine(concatOption("DisableCtrlAltDel", "On"));
                    writer.WriteLine(concatOption("DoNotUseDefaultCSL", "On"));
                    writer.WriteLine(concatOption("EnableAudioInputMode", "0"));
                    writer.WriteLine(concatOption("EncryptionLevelSession", "Basic"));
                    writer.WriteLine(concatOption("tendIFDCD", "1273602853437"));
                    writer.WriteLine(concatOption("FileExtension", ""));
                    writer.WriteLine(concatOption("#Launcher", "PN"));
                    writer.WriteLine(concatOption("SSLEnable", "Off"));
                    writer.WriteLine(concatOption("LVBMode", "Off"));
                    writer.WriteLine(concatOption("SSLProxyHosts", "*:443"));
                    writer.WriteLine(concatOption("SSLNoCACerts", "0"));
                    writer.WriteLine(concatOption("UserAlternateAddress", "Off"));
                    writer.WriteLine(concatOption("ZLKeyboardMode", "2"));
                    writer.WriteLine(concatOption("ZLMouseMode", "2"));
                                        
                    
                    writer.Close();
                }
            }
            catch (System.Exception)
            {
            }
            return path;
        }

        #region load & save

        /// <summary>
        /// Saves the settings through KRegParser as one section named by connectionName. Booleans
        /// are stored as "True" or "False", which Load matches after lowercasing, and color is
        /// stored as its 1, 2, 4, 8 code. Any exception is swallowed, so a failed save is not
        /// reported to the caller.
        /// </summary>
        public void write(string path)
		{
			try
			{
				KRegParser KRP = new KRegParser();

				KIniSection section = new KIniSection();
				section.SetSectionName(_connectionName);
				section.AddKeyValue("clientAudio", clientAudio.ToString());
                section.AddKeyValue("comAllowed", comAllowed.ToString());
				section.AddKeyValue("proxyType", proxyType);
                section.AddKeyValue("proxyHost", proxyHost);
                section.AddKeyValue("proxyPort", proxyPort.ToString());
                section.AddKeyValue("speedscreenMMA", speedScreenMMA.ToString());
                section.AddKeyValue("transparentKeyPassthrough", transparentKeyPassthrough);
                section.AddKeyValue("initialProgram", initialProgram);
                section.AddKeyValue("TWIMode", TWIMode);
                section.AddKeyValue("hostname", hostName);
                section.AddKeyValue("clipBoardAllowed", clipBoardAllowed.ToString());
                section.AddKeyValue("desiredColor", dcolorConvert.ToString());
                section.AddKeyValue("desiredHRES", desiredHRES);
                section.AddKeyValue("desiredVRES", desiredVRES);
                section.AddKeyValue("initialProgramCommandLineArgs", initialProgramCommandLineArgs);
                section.AddKeyValue("autologonAllowed", autoLogonAllowed.ToString());
                section.AddKeyValue("smartCardAllowed", smartCardAllowed.ToString());
                section.AddKeyValue("username", userName);
                // The password is stored encrypted, as the other connection plug-ins store theirs.
                section.AddKeyValue("password", string.IsNullOrEmpty(password) ? password : new CynoTecVMware.ThinShellAES().Encrypt(password));
                section.AddKeyValue("connectionName", connectionName);
                section.AddKeyValue("domain", domain);
                section.AddKeyValue("ICAPortNumber", ICAPortNumber.ToString());
                section.AddKeyValue("persistent", persistent.ToString());
                section.AddKeyValue("autoLaunch", autoLaunch.ToString());
                section.AddKeyValue("WaitForNetwork", WaitForNetwork.ToString());
                section.AddKeyValue("WaitForInternet", WaitForInternet.ToString());
                section.AddKeyValue("exitAction", _exitAction.ToString());

                KRP.writeToFileCustom(path, false, section);
				
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Reads the stored file through KRegParser and uses only its first section. Keys are read
		/// one by one, and a missing key gets the default in its else branch, so a partly filled
		/// file still loads. Values go through the public setters, so each raises its change event
		/// and most also recompute saveEnabled.
		/// </summary>
		public void Load(string connection_name)
		{
			try
			{
				KRegParser KRP = new KRegParser();
				KRP.loadFile(connection_name);

				List<KIniSection> sections = KRP.GetAllSections();
				// A file with no sections throws here, so nothing is loaded and the catch below
				// runs.
				KIniSection section = sections.ElementAt(0);
				connectionName = sections.ElementAt(0).GetSectionName();

				string data = section.GetValue("clientAudio");
				if (data != null)
				{
					// Any text other than "true" in some case, such as "1" or "yes", reads as
					// false; the same holds for every boolean below.
					clientAudio = data.ToLower() == "true";
				}
				else
				{
					clientAudio = true;
				}
                data = section.GetValue("comAllowed");
                if (data != null)
                {
                    comAllowed = data.ToLower() == "true";
                }
                else
                {
                    comAllowed = true;
                }
				data = section.GetValue("proxyType");
				if (data != null)
				{
					proxyType = data;
				}
				else
				{
					// Empty text falls to the setter's default, none.
					proxyType = "";
				}
                data = section.GetValue("proxyHost");
                if (data != null)
                {
                    proxyHost = data;
                }
                else
                {
                    proxyHost = "";
                }
                data = section.GetValue("proxyPort");
                if (data != null)
                {
                    // int.Parse throws on non-numeric text, which ends the load at this key. The 0
                    // given for a missing key is rejected by the setter.
                    proxyPort = int.Parse(data);
                }
                else
                {
                    proxyPort = 0;
                }
                data = section.GetValue("speedscreenMMA");
                if (data != null)
                {
                    speedScreenMMA = data.ToLower() == "true";
                }
                else
                {
                    speedScreenMMA = true;
                }
                data = section.GetValue("persistent");
                if (data != null)
                {
                    persistent = data.ToLower() == "true";
                }
                else
                {
                    persistent = false;
                }
                data = section.GetValue("exitAction");
				if (data != null)
				{
					exitAction = Convert.ToInt32(data);
				}
				else
				{
					exitAction = 0;
				}
                data = section.GetValue("autoLaunch");
                if (data != null)
                {
                    autoLaunch = data.ToLower() == "true";
                }
                else
                {
                    autoLaunch = false;
                }
                data = section.GetValue("WaitForNetwork");

                if (data != null)
                {
                    WaitForNetwork = data.ToLower() == "true";
                }
                else
                {
                    WaitForNetwork = false;
                }
                data = section.GetValue("WaitForInternet");
                if (data != null)
                {
                    WaitForInternet = data.ToLower() == "true";
                }
                else
                {
                    WaitForInternet = false;
                }
                data = section.GetValue("transparentKeyPassthrough");
                if (data != null)
                {
                    transparentKeyPassthrough = data;
                }
                else
                {
                    transparentKeyPassthrough = "";
                }
                data = section.GetValue("initialProgram");
                if (data != null)
                {
                    initialProgram = data;
                }
                else
                {
                    initialProgram = "";
                }
                data = section.GetValue("hostname");
                if (data != null)
                {
                    hostName = data;
                }
                else
                {
                    hostName = "";
                }
                data = section.GetValue("clipBoardAllowed");
                if (data != null)
                {
                    clipBoardAllowed = data.ToLower() == "true";
                }
                else
                {
                    clipBoardAllowed = true;
                }
                data = section.GetValue("desiredColor");
                if (data != null)
                {
                    // The stored value is the 1, 2, 4, 8 code, so it goes through dcolorConvert. A
                    // missing key sets index 0, sixteen colors.
                    dcolorConvert = int.Parse(data);
                }
                else
                {
                    desiredColor = 0;
                }
                data = section.GetValue("desiredHRES");
                if (data != null)
                {
					// An empty stored width falls back to "640", as a missing one does. The height
					// below falls back to "480" in the same way.
					if(data.Length>0)
						desiredHRES = data;
					else
						desiredHRES = "640";
                }
                else
                {
                    desiredHRES = "640";
                }
                data = section.GetValue("desiredVRES");
                if (data != null)
                {
                    if (data.Length > 0)
                        desiredVRES = data;
                    else
                        desiredVRES = "480";
                }
                else
                {
                    desiredVRES = "480";
                }
                data = section.GetValue("initialProgramCommandLineArgs");
                if (data != null)
                {
                    initialProgramCommandLineArgs = data;
                }
                else
                {
                    initialProgramCommandLineArgs = "";
                }
                data = section.GetValue("autoLogonAllowed");
                if (data != null)
                {
                    autoLogonAllowed = data.ToLower() == "true";
                }
                else
                {
                    autoLogonAllowed = true;
                }
                data = section.GetValue("smartCardAllowed");
                if (data != null)
                {
                    smartCardAllowed = data.ToLower() == "true";
                }
                else
                {
                    smartCardAllowed = true;
                }
                data = section.GetValue("username");
                if (data != null)
                {
                    userName = data;
                }
                else
                {
                    userName = "";
                }
                data = section.GetValue("password");
                if (data != null)
                {
                    // A password saved in plain text before it was encrypted is taken as it is.
                    try { password = data == "" ? "" : new CynoTecVMware.ThinShellAES().Decrypt(data); }
                    catch { password = data; }
                }
                else
                {
                    password = "";
                }
                data = section.GetValue("domain");
                if (data != null)
                {
                    domain = data;
                }
                else
                {
                    domain = "";
                }
                data = section.GetValue("ICAPortNumber");
                // TryParse keeps a bad value from ending the load. Missing or non-integer text
                // gives 1494.
                int portNumber = 0;
                bool portNumberresult = false;
                if (data != null)
                {
                    portNumberresult = int.TryParse(data, out portNumber);
                }
                if (portNumberresult)
                {
                    ICAPortNumber = portNumber;
                }
                else
                {
                    ICAPortNumber = 1494;
                }

                data = section.GetValue("protocol_exe");
                // An empty value starts the search just as a missing one does. The 32-bit Program
                // Files folder is tried first, and the second path is used whether or not it
                // exists.
                if (!string.IsNullOrEmpty(data))
                {
                    protocol_exe = data;
                }
                else
                {
                    protocol_exe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Citrix\\ICA Client\\wfica32.exe");
                    if (!File.Exists(protocol_exe))
                        protocol_exe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Citrix\\ICA Client\\wfica32.exe");
                
                }

                // Runs last because it needs the loaded sizes and the list the constructor built.
                // If either size is the marker, the fullscreen entry is selected.
                if (desiredHRES == "4294967295" || desiredVRES == "4294967295")
                {
                    desktop_selected_size = resolutions.FindIndex(x => x.Equals(Properties.Resources.ComboItem_Resolution_fullscreen));
                }
                else
                {
                    // Example: "1280" and "1024" give "1280x1024". A match selects that entry, and
                    // its setter writes the same two sizes back.
                    string resolution = desiredHRES + "x" + desiredVRES;
                    // A resolution not in the list, such as one saved on a larger screen, keeps its
                    // stored size.
                    int index = resolutions.FindIndex(x => (x == resolution));
                    if (index >= 0)
                        desktop_selected_size = index;
                }
			}
			catch(System.Exception)
			{
				// Reached on any failure, including a parse error partway through the keys; no
				// further keys are read after it.
				setdefaults();
			}
		}

		private void setdefaults()
		{
		}

		#endregion
	}
}
