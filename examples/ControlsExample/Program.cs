using System;
using System.Windows.Forms;
using Galvavio.Ultrascale.UI;

namespace ControlsExample
{
	/// <summary>
	/// Hosts the viewer and the editor in one form and loads the file given on the command line
	/// into both.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Form form = new Form();
			form.Text = args[0];
			form.Width = 1000;
			form.Height = 600;

			XFViewerCtrl viewer = new XFViewerCtrl();
			viewer.Dock = DockStyle.Left;
			viewer.Width = 500;
			XFEditorCtrl editor = new XFEditorCtrl();
			editor.Dock = DockStyle.Fill;
			form.Controls.Add(editor);
			form.Controls.Add(viewer);

			// The editor keeps the file until its Load; the viewer takes it once it is loaded.
			editor.LoadFile(args[0]);
			form.Shown += delegate { viewer.LoadFile(args[0]); };

			Application.Run(form);
		}
	}
}
