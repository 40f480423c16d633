using System;
using System.Text;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Galvavio.Ultrascale.UI
{
	/// <summary>
	/// Provides a mean to integrate the Editor Control user interface functionality in user application process.
	/// </summary>
	[ToolboxBitmap(typeof(XFViewerCtrl), "XFViewerControl.ico")]
	public class XFEditorCtrl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Handle of the native editor, zero until Load succeeds. A load call may replace it with a
		/// different handle.
		/// </summary>
		private IntPtr ctrl;
		private string baseUrl;

		private UserInterfaceOptions uioptions;

		public XFEditorCtrl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Content requested before the native control exists. It is applied once on Load and then
		/// cleared, and only the latest call of each kind is kept.
		/// </summary>
		string xmlFileToLoadOnInitialize = null;
		string xmlToLoadOnInitialize = null;
		string xmlToLoadOnInitializeBaseUrl = null;

		public void LoadFile(string fileName)
		{
			// Before Load the file is queued instead of loaded, so no error is reported until
			// Load.
			if (ctrl == IntPtr.Zero)
			{
				xmlFileToLoadOnInitialize = fileName;
			}
			else
			{
				string errorInformation;
				IntPtr loaded = Imports.XFLoadFile(ctrl, fileName, uioptions, out errorInformation);
				if (loaded == IntPtr.Zero)
				{
					throw new System.Exception("Cannot load file: " + errorInformation);
				}
				// The native side can return a new handle for the loaded document; the new window
				// is sized to this control straight away.
				if (loaded != ctrl)
				{
					ctrl = loaded;
					Imports.XFResizeCtrl(ctrl, Width, Height);
				}
			}
		}
		
		public void LoadXml(string xml, string baseUrl)
		{
			// Queued like LoadFile. If both a file and XML are queued, only the file is loaded on
			// Load.
			if (ctrl == IntPtr.Zero)
			{
				xmlToLoadOnInitialize = xml;
				xmlToLoadOnInitializeBaseUrl = baseUrl;
			}
			else
			{
				string errorInformation;
				IntPtr loaded = Imports.XFLoadBuffer(ctrl, xml, baseUrl, uioptions, out errorInformation);
				if (loaded == IntPtr.Zero)
				{
					throw new System.Exception("Cannot load buffer: " + errorInformation);
				}
				if (loaded != ctrl)
				{
					ctrl = loaded;
					Imports.XFResizeCtrl(ctrl, Width, Height);
				}
			}

		}

		public void InsertXml(string xml)
		{
			// Before Load the XML is discarded rather than queued.
			if (ctrl == IntPtr.Zero)
			{
				return;
			}
			else
			{
				string errorInformation;
				Imports.XFInsertXml(ctrl, xml, out errorInformation);
				if (errorInformation != null && errorInformation.Length > 0)
				{
					throw new System.Exception("Cannot insert XML: " + errorInformation);
				}
			}
		}


		/// <summary>
		/// All toolbar methods require Load to have run and throw otherwise; the returned bool
		/// comes from the native call.
		/// </summary>
		public bool ToolbarDeleteButton(int buttonIdx)
		{
			if (ctrl == IntPtr.Zero)
			{
				throw new Exception("Viewer control is not initialized.");
			}

			string errorInformation;
			return Imports.CtrlToolbarDeleteButton(ctrl, buttonIdx, out errorInformation);
		}

		public bool ToolbarEnableButton(int buttonIdx, bool enable)
		{
			if (ctrl == IntPtr.Zero)
			{
				throw new Exception("Viewer control is not initialized.");
			}

			string errorInformation;
			return Imports.CtrlToolbarEnableButton(ctrl, buttonIdx, enable, out errorInformation);
		}

		public bool ToolbarHideButton(int buttonIdx, bool hide)
		{
			if (ctrl == IntPtr.Zero)
			{
				throw new Exception("Viewer control is not initialized.");
			}

			string errorInformation;
			return Imports.CtrlToolbarHideButton(ctrl, buttonIdx, hide, out errorInformation);
		}

		public bool ToolbarEnableFontType(bool enable)
		{
			if (ctrl == IntPtr.Zero)
			{
				throw new Exception("Viewer control is not initialized.");
			}

			string errorInformation;
			return Imports.CtrlToolbarEnableFontType(ctrl, enable, out errorInformation);
		}

		public bool ToolbarHideFontType(bool hide)
		{
			if (ctrl == IntPtr.Zero)
			{
				throw new Exception("Viewer control is not initialized.");
			}

			string errorInformation;
			return Imports.CtrlToolbarHideFontType(ctrl, hide, out errorInformation);
		}


		public bool ToolbarEnableFontSize(bool enable)
		{
			if (ctrl == IntPtr.Zero)
			{
				throw new Exception("Viewer control is not initialized.");
			}

			string errorInformation;
			return Imports.CtrlToolbarEnableFontSize(ctrl, enable, out errorInformation);
		}

		public bool ToolbarHideFontSize(bool hide)
		{
			if (ctrl == IntPtr.Zero)
			{
				throw new Exception("Viewer control is not initialized.");
			}

			string errorInformation;
			return Imports.CtrlToolbarHideFontSize(ctrl, hide, out errorInformation);
		}


		/// <summary>
		/// Initializes the control on Load event.
		/// </summary>
		/// <param name="sender"> Component that raised the event.</param>
		/// <param name="e"> Event arguments.</param>
		private void XFEditorCtrl_Load(object sender, System.EventArgs e)
		{
			// In the designer no native control is created, so every other member sees a zero
			// handle or returns early.
			if (DesignMode)
			{
				return;
			}

			string errorInformation;
			string language = LanguageUtil.getLanguageString(Settings.UILanguage);

			// Language and license key are read here once; later changes to Settings do not reach
			// this control.
			ctrl = Imports.XFCreateFOEditorCtrl(Handle, Settings.LicenseKey, language, uioptions, out errorInformation);
			if (ctrl == IntPtr.Zero)
			{
				throw new System.Exception("Editor control could not be initialized: " + errorInformation);
			}

			if (xmlFileToLoadOnInitialize != null && xmlFileToLoadOnInitialize.Length > 0)
			{
				// ctrl is set by now, so LoadFile loads directly rather than queueing again.
				// Clearing afterwards keeps a later Load from reloading it.
				LoadFile(xmlFileToLoadOnInitialize);

				xmlFileToLoadOnInitialize = null;
			}
			else if (xmlToLoadOnInitialize != null && xmlToLoadOnInitialize.Length > 0)
			{
				LoadXml(xmlToLoadOnInitialize, xmlToLoadOnInitializeBaseUrl);

				xmlToLoadOnInitialize = null;
				xmlToLoadOnInitializeBaseUrl = null;
			}

			// Sizes the native window to this control, also when nothing was loaded.
			Imports.XFResizeCtrl(ctrl, Width, Height);
		}

		private void XFEditorCtrl_Resize(object sender, EventArgs e)
		{
			if (DesignMode)
			{
				return;
			}

			if (ctrl == IntPtr.Zero)
			{
				return;
			}

			Imports.XFResizeCtrl(ctrl, Width, Height);
		}

		protected override bool IsInputChar(char ch)
		{
			// return true in any case
			// we let the control to look after this char and assign the proper behavior
			// default behavior handles only simple chars
			return true;
		}

		/// <summary>
		/// Because Tab is claimed too, it reaches the native editor instead of moving focus to the
		/// next control.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			// return true anyway
			// we let the control to identify if the key will be truly treated
			// default behavior handles only simple keys: Tab, cursor keys
			return true;
		}

		/// <summary>
		/// Hooked to Enter: forwards keyboard focus to the native window whenever this control is
		/// entered.
		/// </summary>
		private void XFEditorCtrl_Focus(object sender, EventArgs e)
		{
			if (DesignMode)
			{
				return;
			}

			if (ctrl != IntPtr.Zero)
			{
				Imports.SetFocus(ctrl);
			}
		}
		DateTime lastIdle = DateTime.Now;


		private void XFEditorCtrl_OnIdle(object sender, EventArgs e)
		{
			if (DesignMode)
			{
				return;
			}

			if (ctrl == IntPtr.Zero)
			{
				return;
			}

			TimeSpan span = DateTime.Now.Subtract(lastIdle);

			// Application.Idle can fire many times per second; native idle work runs at most once
			// per 250 ms. lastIdle starts at construction, so the first call comes no sooner than
			// 250 ms after that.
			if (span.TotalMilliseconds >= 250)
			{
				Imports.XFOnIdle(ctrl);
				lastIdle = DateTime.Now;
			}
			
		}

		public Hashtable AutoTextEntries
		{
			get
			{
				Hashtable autotextData = new Hashtable();
				if (DesignMode)
				{
					return autotextData;
				}

				string data = String.Empty;

				Imports.XFGetAutotextEntries(out data);

				// One entry per CRLF-terminated line in the form helper=expression, with line
				// breaks inside an entry written as the two characters \n.
				string[] entryLines = data.Split(new string[] {"\r\n"}, System.StringSplitOptions.None);

				foreach (string rawEntryLine in entryLines)
				{
					string entryLine = rawEntryLine.Replace("\\n", "\n");
					int equalIndex = entryLine.IndexOf("=", 0);
					// Lines without '=' are skipped, including the empty piece after the final
					// CRLF. The helper ends at the first '=', so an expression may contain '=' but
					// a helper may not. For example, the line Sig=x=1\ny gives key Sig and value
					// "x=1", a line break, "y".
					if (equalIndex != -1)
					{
						string helper = entryLine.Substring(0, equalIndex);
						string expression = entryLine.Substring(equalIndex + 1, entryLine.Length - (equalIndex + 1));

						// For duplicate helpers the later line wins.
						autotextData[helper] = expression;
					}
				}

				return autotextData;
			}

			set
			{
				if (DesignMode)
				{
					return;
				}

				string EndOfLine = "\r\n";

				StringBuilder helpers = new StringBuilder();


				foreach (string helper in value.Keys)
				{
					string helpervalue = helper;
					// Keys and values must be non-null strings; anything else throws here or at
					// the Replace calls below.
					string exprvalue = (string)(value[helper]);

					// CRLF is replaced before LF so that a CRLF becomes one \n escape, not a stray
					// CR followed by one. Reading back turns each escape into a bare LF, and a
					// helper containing '=' is split at that '=' when read back.
					helpervalue = helpervalue.Replace("\r\n", "\\n");
					helpervalue = helpervalue.Replace("\n", "\\n");

					exprvalue = exprvalue.Replace("\r\n", "\\n");
					exprvalue = exprvalue.Replace("\n", "\\n");

					helpers.Append(helpervalue);
					helpers.Append("=");
					helpers.Append(exprvalue);
					helpers.Append(EndOfLine);
				}

				Imports.XFSetAutotextEntries(helpers.ToString());
			}
		}


		[Bindable(true)]
		public string Xml
		{
			get
			{
				// Before Load there is no native control, and so no document, yet.
				if (DesignMode || ctrl == IntPtr.Zero)
				{
					return "";
				}

				string result;
				Imports.XFSaveToBuffer(ctrl, out result);

				return result;
			}
			set
			{
				if (DesignMode)
				{
					return;
				}
				
				// null is ignored. Other values go through LoadXml with the current BaseUrl, so
				// set BaseUrl first; before Load the XML is queued.
				if (value != null)
				{
					LoadXml(value, BaseUrl);
				}
			}
		}

		public string BaseUrl
		{
			get { return baseUrl; }
			set { baseUrl = value; }
		}


		public Galvavio.Ultrascale.UI.UserInterfaceOptions UIOptions
		{
			get { return uioptions; }
			set { uioptions = value; }
		}



		#region Component Designer generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{

            SuspendLayout();

            Application.Idle += new EventHandler(XFEditorCtrl_OnIdle);
			// 
			// XFEditorCtrl
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Name = "XFEditorCtrl";
            Size = new System.Drawing.Size(606, 458);
            Load += new System.EventHandler(XFEditorCtrl_Load);
			Resize += new System.EventHandler(XFEditorCtrl_Resize);
			Enter += new System.EventHandler(XFEditorCtrl_Focus);

            ResumeLayout(false);
        }
		#endregion

		/// <summary>
		/// Release any used resources.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// The static Idle event would otherwise keep this control alive and calling.
				Application.Idle -= new EventHandler(XFEditorCtrl_OnIdle);
			}

			base.Dispose(disposing);
		}

	}

    /// <summary>
    /// Specifies the options used for the customization of the UI.
    /// </summary>
    [Flags]
    public enum UserInterfaceOptions
    {
        /// <summary>
        /// Provide the default behaviour.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Disable the MS Word export button.
        /// </summary>
        DisableWordExport = 0x0002,

        /// <summary>
        /// Hide the toolbar from the compound control.
        /// </summary>
        HideToolbar = 0x0004,

        /// <summary>
        /// Prevent the user from editing the autotexts.
        /// </summary>
        DisableAutotextEditing = 0x0008,

        /// <summary>
        /// Prevent the user from changing the image resources. 
        /// All the images from the XSL-FO or XML will be embeded into the main document.
        /// </summary>
        AllowOnlyEmbededImages = 0x0010,

        /// <summary>
        /// Prevent the user from editing the images from a barcode.
        /// </summary>
        DisableBarcodeEditing = 0x0020
    }
}
