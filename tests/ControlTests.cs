/*
 * Drives the viewer and editor controls through their public members, using reflection where the
 * behaviour under test is private. Each test checks what a control does before and after it is
 * shown in a form. xUnit makes a new instance for each test, so the Files field gives every test
 * its own folder.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Galvavio.Ultrascale.UI;
using Xunit;

namespace Galvavio.Tests
{
	/// <summary>
	/// The viewer and the editor hosted in a form, under Xvfb, on the renderer's stand-in.
	/// </summary>
	public class ControlTests
	{
		Files f = new Files();

		/// <summary>
		/// DoEvents handles the messages queued by Show, so a control's Load has run before the
		/// test goes on.
		/// </summary>
		static void Show(Control control)
		{
			Form form = new Form();
			form.Controls.Add(control);
			form.Show();
			Application.DoEvents();
		}

		[Fact]
		public void ViewerLoadsOnlyAfterItsLoad()
		{
			XFViewerCtrl viewer = new XFViewerCtrl();
			string file = System.IO.Path.Combine(f.Dir, f.Write("a.fo", Files.FO));
			// Before the control is shown, file, text and toolbar calls all throw. Only the first
			// message is checked word for word.
			Assert.Equal("Viewer control is not initialized.", Assert.Throws<Exception>(() => viewer.LoadFile(file)).Message);
			Assert.Throws<Exception>(() => viewer.LoadXml(Files.FO, f.Dir));
			Assert.Throws<Exception>(() => viewer.ToolbarEnableButton(0, false));

			Show(viewer);
			viewer.LoadFile(file);
			viewer.LoadXml(Files.FO, f.Dir);
			Assert.StartsWith("Cannot load file:", Assert.Throws<Exception>(() => viewer.LoadFile(file + ".missing")).Message);

			Assert.True(viewer.ToolbarEnableButton(0, false));
			Assert.True(viewer.ToolbarHideButton(15, true));
			Assert.True(viewer.ToolbarDeleteButton(15));
			Assert.False(viewer.ToolbarDeleteButton(-1));
		}

		[Fact]
		public void EditorQueuesLoadsUntilItsLoadAndTheFileWins()
		{
			XFEditorCtrl editor = new XFEditorCtrl();
			// Both loads are kept until Load. The file, asked for second, is what Xml gives
			// afterwards.
			editor.LoadXml("<doc>queued</doc>", f.Dir);
			editor.LoadFile(System.IO.Path.Combine(f.Dir, f.Write("a.fo", Files.FO)));
			Assert.Throws<Exception>(() => editor.ToolbarEnableFontType(false));
			Show(editor);
			Assert.Equal(Files.FO, editor.Xml);

			XFEditorCtrl second = new XFEditorCtrl();
			second.Xml = "<doc>queued</doc>";
			Show(second);
			Assert.Equal("<doc>queued</doc>", second.Xml);
		}

		[Fact]
		public void EditorEditsItsDocument()
		{
			XFEditorCtrl editor = new XFEditorCtrl();
			// Unlike a load, an insert made before showing is not kept: after Show and a new Xml,
			// no <lost/> appears.
			editor.InsertXml("<lost/>");
			Show(editor);
			editor.Xml = "<doc><a/></doc>";
			editor.InsertXml("<b>new</b>");
			Assert.Equal("<doc><a/><b>new</b></doc>", editor.Xml);
			Assert.StartsWith("Cannot load file: ", Assert.Throws<Exception>(() => editor.LoadFile(f.Dir + "/missing.fo")).Message);

			Assert.True(editor.ToolbarEnableFontType(false));
			Assert.True(editor.ToolbarHideFontType(true));
			Assert.True(editor.ToolbarEnableFontSize(false));
			Assert.True(editor.ToolbarHideFontSize(true));
			Assert.False(editor.ToolbarEnableButton(16, true));
		}

		[Fact]
		public void AutoTextEntriesComeBackAsSet()
		{
			XFEditorCtrl editor = new XFEditorCtrl();
			Hashtable entries = new Hashtable();
			// The CRLF inside this entry comes back as a bare LF, hence "x=1\ny" below.
			entries["Sig"] = "x=1\r\ny";
			entries["Date"] = "today";
			editor.AutoTextEntries = entries;
			Hashtable read = editor.AutoTextEntries;
			Assert.Equal(2, read.Count);
			Assert.Equal("x=1\ny", read["Sig"]);
			Assert.Equal("today", read["Date"]);
		}

		[Fact]
		public void DisposedControlsGetNoMoreIdleCalls()
		{
			foreach (Control control in new Control[] { new XFViewerCtrl(), new XFEditorCtrl() })
			{
				FieldInfo lastIdle = control.GetType().GetField("lastIdle", BindingFlags.NonPublic | BindingFlags.Instance);
				Show(control);
				// Setting the private field to MinValue and raising Idle shows whether the
				// control's Idle handler still runs. The handler writes the field while the form
				// lives and leaves it alone once the form is disposed.
				lastIdle.SetValue(control, DateTime.MinValue);
				Application.RaiseIdle(EventArgs.Empty);
				Assert.NotEqual(DateTime.MinValue, lastIdle.GetValue(control));

				control.FindForm().Dispose();
				lastIdle.SetValue(control, DateTime.MinValue);
				Application.RaiseIdle(EventArgs.Empty);
				Assert.Equal(DateTime.MinValue, lastIdle.GetValue(control));
			}
		}

		[DllImport("libGalvavioRenderer.so")]
		static extern IntPtr SetFocus(IntPtr window);

		[Fact]
		public void EnteringTheEditorFocusesItsNativeWindow()
		{
			XFEditorCtrl editor = new XFEditorCtrl();
			Show(editor);
			// The first SetFocus call clears the focus. The second call's result, the window that
			// had focus, must equal the editor's native handle taken from the private ctrl field.
			// OnEnter is protected, so it is invoked through reflection.
			SetFocus(IntPtr.Zero);
			typeof(Control).GetMethod("OnEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { EventArgs.Empty });
			IntPtr native = (IntPtr)typeof(XFEditorCtrl).GetField("ctrl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
			Assert.NotEqual(IntPtr.Zero, native);
			Assert.Equal(native, SetFocus(IntPtr.Zero));
		}
	}
}
