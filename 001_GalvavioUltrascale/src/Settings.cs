using System;
using System.Configuration;
using System.Xml;

namespace Galvavio.Ultrascale
{
	/// <summary>
	/// Represents the Galvavio Ultrascale UltraScale settings.
	/// </summary>
	public class Settings
{
    /// <summary>
    /// Read only when a viewer or editor control handles its Load event, so a change affects only
    /// controls loaded afterwards.
    /// </summary>
    private static Language language = Language.English;

		/// <summary>
		/// Passed to the native control when it is created on Load, so set it before any control
		/// loads.
		/// </summary>
		private static string licenseKey;
		/// <summary>
		/// Gets or sets the UltrasSale server license key.
		/// </summary>
		public static string LicenseKey
		{
			get { return licenseKey; }
			set { licenseKey = value; }
		}

		/// <summary>
		/// Gets or sets the language in which Viewer Control UI is rendered
		/// </summary>
		public static Language UILanguage
		{
			set
			{
				language = value;
			}
			get
			{
				return language;
			}
		}

		static LogSettings log = new LogSettings();
		/// <summary>
		/// Gets the log settings instance.
		/// </summary>
		public static LogSettings Log
		{
			get { return log; }
		}

		
		/// <summary>
		/// Initializes settings values.
		/// </summary>
		static Settings()
		{
			// Runs once, on first access to any static member of Settings, so the config section
			// is read before Log is first returned.
			loadConfiguration();
		}

		/// <summary>
		/// Loads the configuration settings defined in the .config file.
		/// </summary>
		static void loadConfiguration()
		{
			try
			{
				object xmlSettings = System.Configuration.ConfigurationSettings.GetConfig("xfConfig");
				if(xmlSettings==null)
				{
					// With no xfConfig section, log keeps the defaults of a new LogSettings.
					return;
				}

                // Throws if the section is registered with a handler other than
                // XFConfigurationHandler; the catch below turns that into a warning.
                XFConfigurationSettings xfSettings = (XFConfigurationSettings)xmlSettings;

				// A section with no log element still overwrites all three values: both names
				// become null and the level becomes None.
				log.LogFileName = xfSettings.defaultLogFileName;
				log.LogFile = xfSettings.defaultLogFilePath;
				log.LogLevel = xfSettings.defaultLogLevel;
				
			} 
			catch(Exception ex)
			{
				// Failures are logged rather than thrown, because an exception escaping the static
				// constructor would leave the Settings type unusable for the rest of the process.
				Galvavio.Ultrascale.Log.Warning(string.Format("Could not load application configuration file; Error details: {0}", ex.Message));
			}
		}

		/// <summary>
		/// Fixed loopback host and port; these are not read from the configuration file.
		/// </summary>
		static string DefaultDASServer = "127.0.0.1";

		/// <summary>
		/// Gets the default DAS server to use with licensing the DA instances.
		/// </summary>
		internal static string DASServer
		{
			get { return DefaultDASServer; }
		}

		static int DefaultDASServerPort = 50000;

		/// <summary>
		/// Gets the default DAS server port.
		/// </summary>
		internal static int DASServerPort
		{
			get { return DefaultDASServerPort; }
		}
	}

	class XFConfigurationSettings
	{
		public string defaultLogFilePath;
		public LogLevel defaultLogLevel;
		public string defaultLogFileName;

		public void initLog(string path, string level, string fileName)
		{
			defaultLogFilePath = path;
			defaultLogFileName = fileName;

			// Matching is case-sensitive. Any other value, including a missing level, leaves the
			// previous value, which is LogLevel.None unless an earlier log element set one.
			switch(level)
			{
				case "None": defaultLogLevel = LogLevel.None;
					return;
				case "Errors": defaultLogLevel = LogLevel.Errors;
					return;
				case "ErrorsAndWarnings": defaultLogLevel = LogLevel.ErrorsAndWarnings;
					return;
				case "AllExceptTrace": defaultLogLevel = LogLevel.AllExceptTrace;
					return;
				case "All": defaultLogLevel = LogLevel.All;
					return;
                default: return;
			}
		}
	}

	/// <summary>
	/// Implements tag based settings processor for XFConfigurationSettings object.
	/// </summary>
	public class XFConfigurationHandler : IConfigurationSectionHandler
	{
        #region IConfigurationSectionHandler Members

        /// <summary>
        /// Loads the configuration settings processor.
        /// </summary>
        /// <param name="parent">Parent configuration settings object.</param>
        /// <param name="configContext"> Configuration context object.</param>
        /// <param name="section">XML node set with configuration definitions.</param>
        /// <returns>Configuration object filled appropriately.</returns>
		public object Create(object parent, object configContext, XmlNode section)
		{
			XFConfigurationSettings result = new XFConfigurationSettings();

			// Non-element nodes such as comments are skipped, as are elements other than log. Each
			// log element overwrites the last, so only the final one counts.
			foreach(XmlNode child in section) 
			{
				if(child.NodeType==XmlNodeType.Element) 
				{
					switch(child.Name) 
					{
						case "log":
							// Missing attributes are passed on as null.
							string path=null, fileName=null, level=null;
						
							if (child.Attributes["path"]!=null)
							{
								path = child.Attributes["path"].Value;
							}

                            if (child.Attributes["fileName"]!=null)
                            {
                                fileName = child.Attributes["fileName"].Value;
                            }

							if (child.Attributes["level"]!=null)
							{
								level = child.Attributes["level"].Value;
							}

							result.initLog(path,level,fileName);
							break;
					}
				}
			}

			return result;
		}

        #endregion
    }
}
