/*
 * Gives each test its own folder under the temporary path, the sample documents as text constants,
 * and helpers to write and read files there. Run and RunExe start the program with mono in that
 * folder as its working directory. They keep its output in Out and Err for the assertions that
 * follow.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Galvavio.Tests
{
	/// <summary>
	/// A fresh folder a test, the sample documents, and the program run as a user runs it.
	/// </summary>
	public class Files
	{
		public const string FO = "<?xml version=\"1.0\"?>\n<fo:root xmlns:fo=\"http://www.w3.org/1999/XSL/Format\"><fo:block>Hello</fo:block></fo:root>\n";
		public const string XML = "<?xml version=\"1.0\"?>\n<greeting><name>World</name></greeting>\n";
		public const string XSL = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" xmlns:fo=\"http://www.w3.org/1999/XSL/Format\">"
			+ "<xsl:param name=\"who\"/><xsl:param name=\"XFCrtLocalDate\"/><xsl:param name=\"XFCrtUTCDateTime\"/>"
			+ "<xsl:template match=\"/\"><fo:root><fo:block>Hello <xsl:value-of select=\"greeting/name\"/> from <xsl:value-of select=\"$who\"/>"
			+ " on <xsl:value-of select=\"$XFCrtLocalDate\"/> at <xsl:value-of select=\"$XFCrtUTCDateTime\"/></fo:block></fo:root></xsl:template></xsl:stylesheet>";
		public const string XFD = "<xfd:document xmlns:xfd=\"http://www.galvavio.com/xfd/1.0\" xmlns:fo=\"http://www.w3.org/1999/XSL/Format\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">"
			+ "<fo:root><fo:block xml:lang=\"en\">Hello <xsl:value-of select=\"greeting/name\"/></fo:block>"
			+ "<fo:block xml:lang=\"fr\">Bonjour <xsl:value-of select=\"greeting/name\"/></fo:block></fo:root></xfd:document>";

		/// <summary>
		/// The test assembly's folder, where RunExe expects the program's executable.
		/// </summary>
		public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "galvavio-" + Guid.NewGuid().ToString("N"));
		public string Out, Err;

		public Files()
		{
			Directory.CreateDirectory(Dir);
		}

		public string Write(string name, string text)
		{
			File.WriteAllText(Path.Combine(Dir, name), text);
			// Only the bare name is returned, so a test can pass it on as a relative path. The
			// program resolves that path against Dir.
			return name;
		}

		public string Read(string name)
		{
			return File.ReadAllText(Path.Combine(Dir, name));
		}

		/// <summary>
		/// Runs the program (or a copy of it under another name) with mono in this folder.
		/// </summary>
		public void Run(params string[] args)
		{
			RunExe("XFDesktopEngineSample.exe", args);
		}

		public void RunExe(string exe, params string[] args)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\"" + string.Concat(args.Select(a => " \"" + a + "\"")));
			start.WorkingDirectory = Dir;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			using (Process p = Process.Start(start))
			{
				// Standard error is read in the background while standard output is read to its
				// end. This way a full pipe on either side cannot stall the child process, and
				// WaitForExit comes only after both are drained.
				var err = p.StandardError.ReadToEndAsync();
				Out = p.StandardOutput.ReadToEnd();
				Err = err.Result;
				p.WaitForExit();
			}
		}
	}
}
