using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Galvavio.Ultrascale.UI
{
	/// <summary>
	/// Provides a mean to integrate the Viewer Control user interface functionality in user application process.
	/// </summary>
	[ToolboxBitmap(typeof(XFViewerCtrl), "XFViewerControl.ico")]
	public class XFViewerCtrl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Handle of the native viewer, zero until Load succeeds, and replaced when a load returns
		/// a different handle.
		/// </summary>
		private IntPtr ctrl;
		private UserInterfaceOptions uioptions;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public XFViewerCtrl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Loads a document file into the viewer.
		/// </summary>
		/// <param name="fileName"> XML input file name.</param>
		public void LoadFile(string fileName)
		{
			// Unlike the editor, the viewer does not queue content: loading before the Load event
			// throws.
			if (ctrl == IntPtr.Zero)
			{
				throw new System.Exception("Viewer control is not initialized.");
			}
			string errorInformation;
			IntPtr loaded = Imports.XFLoadFile(ctrl, fileName, uioptions, out errorInformation);
			if (loaded == IntPtr.Zero)
			{
				throw new System.Exception("Cannot load file:" + errorInformation);
			}

			// The native side can return a different handle for the new document; that window is
			// sized to this control straight away.
			if (loaded != ctrl)
			{
				ctrl = loaded;
				Imports.XFResizeCtrl(ctrl, Width, Height);
			}
		}
		
		/// <summary>
		/// Loads a document from an XML string into the viewer.
		/// </summary>
		/// <param name="xml"> XML input content.</param>
		/// <param name="baseUrl">Complete URI to XML document, to enable relative addressing
		/// in the XML document resources.</param>
		public void LoadXml(string xml, string baseUrl)
		{
			if (ctrl == IntPtr.Zero)
			{
				throw new System.Exception("Viewer control is not initialized.");
			}
			string errorInformation;
			IntPtr loaded = Imports.XFLoadBuffer(ctrl, xml, baseUrl, uioptions, out errorInformation);
			if (loaded == IntPtr.Zero)
			{
				throw new System.Exception("Cannot load file:" + errorInformation);
			}

			if (loaded != ctrl)
			{
				ctrl = loaded;
				Imports.XFResizeCtrl(ctrl, Width, Height);
			}
		}

		/// <summary>
		/// Deletes theViewer Control toolbar button at the specific index.
		/// </summary>
		/// <param name="buttonIdx"> Toolbar button index.</param>
		public bool ToolbarDeleteButton(int buttonIdx)
		{
			if (ctrl == IntPtr.Zero)
			{
				throw new Exception("Viewer control is not initialized.");
			}

			string errorInformation;
			return Imports.CtrlToolbarDeleteButton(ctrl,buttonIdx,out errorInformation);
		}

		/// <summary>
		/// Activates or deactivates the viewer control toolbar button at the specific index. 
		/// </summary>
		/// <param name="buttonIdx"> Toolbar button index.</param>
		/// <param name="enable"> Enables or disables the toolbar button if true or respectively false.</param>
		public bool ToolbarEnableButton(int buttonIdx, bool enable)
		{
			if (ctrl == IntPtr.Zero)
			{
				throw new Exception("Viewer control is not initialized.");
			}

			string errorInformation;
			return Imports.CtrlToolbarEnableButton(ctrl, buttonIdx, enable, out errorInformation);
		}

		/// <summary>
		/// Hides or shows the viewer control toolbar button at the specific index. 
		/// </summary>
		/// <param name="buttonIdx"> Toolbar button index.</param>
		/// <param name="hide"> Hides or shows the toolbar button if true or respectively false.</param>
		public bool ToolbarHideButton(int buttonIdx, bool hide)
		{
			if (ctrl == IntPtr.Zero)
			{
				throw new Exception("Viewer control is not initialized.");
			}

			string errorInformation;
			return Imports.CtrlToolbarHideButton(ctrl, buttonIdx, hide, out errorInformation);
		}

		/// <summary>
		/// Entry point for customizing the UI options of this control.
		/// </summary>
		public Galvavio.Ultrascale.UI.UserInterfaceOptions UIOptions
		{
			get { return uioptions; }
			set { uioptions = value; }
		}


		/// <summary>
		/// Initializes the control on Load event.
		/// </summary>
		/// <param name="sender"> Component that raised the event.</param>
		/// <param name="e"> Event arguments.</param>
		private void XFViewerCtrl_Load(object sender, EventArgs e)
		{
			
			// No native viewer is created in the designer; with ctrl left at zero the other
			// members throw or return early.
			if (DesignMode)
			{
				return;
			}
			
			string errorInformation;
			string language = LanguageUtil.getLanguageString(Settings.UILanguage);
			
			// Language and license key are read once here; later changes to Settings do not reach
			// this control.
			ctrl = Imports.XFCreateViewerCtrl(Handle, Settings.LicenseKey, language, uioptions, out errorInformation);
			if (ctrl == IntPtr.Zero)
			{
				throw new System.Exception("Viewer control could not be initialized: " + errorInformation);
			}

			// The native window starts at this control's current size.
			Imports.XFResizeCtrl(ctrl, Width, Height);
		}

		/// <summary>
		/// Resizes the native viewer together with this control.
		/// </summary>
		/// <param name="sender"> Component that raised the event.</param>
		/// <param name="e"> Event arguments.</param>
		private void XFViewerCtrl_Resize(object sender, EventArgs e)
		{
			if (DesignMode)
			{
				return;
			}
			
			// Resize can arrive before Load has created the native window, when there is nothing
			// to size yet.
			if (ctrl == IntPtr.Zero)
			{
				return;
			}
			
			Imports.XFResizeCtrl(ctrl, Width, Height);
		}

		/// <summary>
		/// Set at construction, so native idle work first runs at least 250 ms after the control is
		/// created.
		/// </summary>
		DateTime lastIdle = DateTime.Now;

		private void XFViewerCtrl_OnIdle(object sender, EventArgs e)
		{
			if (DesignMode)
			{
				return;
			}
			
			if (ctrl != IntPtr.Zero)
			{
				TimeSpan span = DateTime.Now.Subtract(lastIdle);
			
				// Application.Idle may fire many times per second; this limits native idle work to
				// once per 250 ms per control.
				if (span.TotalMilliseconds >= 250)
				{
					Imports.XFOnIdle(ctrl);
					lastIdle = DateTime.Now;
				}
			}
			
		}

		#region Component Designer generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();

			Application.Idle +=new EventHandler(XFViewerCtrl_OnIdle);
			//
			// XFViewerCtrl
			//
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Name = "XFViewerCtrl";
			Size = new System.Drawing.Size(606, 458);
			Load += new System.EventHandler(XFViewerCtrl_Load);
			Resize += new System.EventHandler(XFViewerCtrl_Resize);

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
				Application.Idle -= new EventHandler(XFViewerCtrl_OnIdle);
			}

			base.Dispose(disposing);
		}
	}
}
