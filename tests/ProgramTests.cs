/*
 * Each test writes its inputs into a fresh folder, runs the program there, and asserts on the
 * files left behind, on Out and Err, or on a log. The argument forms covered are the -fo, -in and
 * -xml flags, bare positional names, and the -parameters: list of key=value pairs split by
 * semicolons.
 */
using System;
using System.IO;
using Xunit;

namespace Galvavio.Tests
{
	/// <summary>
	/// The program, run with mono as a user runs it; the renderer's stand-in writes a header line
	/// naming what reached it, then the document it was given.
	/// </summary>
	public class ProgramTests
	{
		Files f = new Files();

		[Fact]
		public void NoArgumentsPrintsUsage()
		{
			f.Run();
			Assert.Contains("USAGE:", f.Err);
			// With no arguments only the short usage appears, on standard error, and standard
			// output stays empty.
			Assert.DoesNotContain("EXAMPLES:", f.Err);
			Assert.Equal("", f.Out);
		}

		[Fact]
		public void HelpPrintsExamplesAndParameters()
		{
			f.Run("-help");
			Assert.Contains("EXAMPLES:", f.Err);
			Assert.Contains("xsltparameters=(param1,value1)(param2,value2)", f.Err);
		}

		[Fact]
		public void RendersAFileToTheOutputNamedOrByDefault()
		{
			f.Write("a.fo", Files.FO);
			f.Run("-fo", "a.fo", "-pdf", "a.pdf");
			Assert.StartsWith("RENDER input=1 output=1 ", f.Read("a.pdf"));
			Assert.EndsWith("\n" + Files.FO, f.Read("a.pdf"));
			// The base URL is the input's folder, here Dir, because a.fo is given as a relative
			// name.
			Assert.Contains("baseUrl=" + f.Dir + "\n", f.Read("a.pdf"));

			f.Run("-in", "a.fo", "-out", "b.tiff");
			Assert.StartsWith("RENDER input=1 output=7 ", f.Read("b.tiff"));

			f.Run("a.fo", "c.xps");
			// The output extension picks the format: .pdf gives 1, .tiff 7 and .xps 6, whether the
			// names follow -in/-out or stand alone.
			Assert.StartsWith("RENDER input=1 output=6 ", f.Read("c.xps"));

			File.Delete(Path.Combine(f.Dir, "a.pdf"));
			// With no output named, the input's name with .pdf is used.
			f.Run("-fo", "a.fo");
			Assert.StartsWith("RENDER input=1 output=1 ", f.Read("a.pdf"));
			Assert.Contains("Document(s) rendered successfully", f.Out);
		}

		[Fact]
		public void XmlThroughAStylesheetGetsItsParametersAndTheDates()
		{
			f.Write("d.xml", Files.XML);
			f.Write("t.xsl", Files.XSL);
			f.Run("-xml", "d.xml", "-xsl", "t.xsl", "-pdf", "o.pdf", "-parameters:xsltparameters=(who,me)");
			string output = f.Read("o.pdf");
			// The stylesheet makes XSL-FO, detected again after the transform.
			Assert.StartsWith("RENDER input=1 output=1 ", output);
			// The date parameters are the local date as yyyy-MM-dd and the UTC date and time. Only
			// the UTC date and its T are checked.
			Assert.Contains("Hello World from me on " + DateTime.Now.ToString("yyyy-MM-dd") + " at " + DateTime.UtcNow.ToString("yyyy-MM-dd") + "T", output);
		}

		[Fact]
		public void XmlThroughAFormTemplateKeepsTheLanguageAsked()
		{
			f.Write("d.xml", Files.XML);
			f.Write("t.xfd", Files.XFD);
			f.Run("-xml", "d.xml", "-xsl", "t.xfd", "-pdf", "o.pdf", "-parameters:languageid=fr");
			string output = f.Read("o.pdf");
			Assert.StartsWith("RENDER input=1 ", output);
			Assert.Contains("Bonjour World", output);
			Assert.DoesNotContain("Hello", output);
		}

		[Fact]
		public void SaxonRunsAStylesheetOnTheInputStrippedOfWhitespace()
		{
			f.Write("d.xml", "<greeting>\n  <name>World</name>\n</greeting>");
			// count(greeting/node()) shows the whitespace policy. With whitespace-only text nodes
			// stripped, greeting holds only name and gives 1; if they were kept it would give 3.
			f.Write("t.xsl", Files.XSL.Replace(" on <xsl:value-of", " #<xsl:value-of select=\"count(greeting/node())\"/> on <xsl:value-of"));
			f.Run("-xml", "d.xml", "-xsl", "t.xsl", "-pdf", "o.pdf", "-parameters:xsltengine=SAXON;xsltparameters=(who,saxon)");
			Assert.StartsWith("RENDER input=1 ", f.Read("o.pdf"));
			Assert.Contains("Hello World from saxon #1 on " + DateTime.Now.ToString("yyyy-MM-dd"), f.Read("o.pdf"));
		}

		[Fact]
		public void SaxonRunsAFormTemplate()
		{
			f.Write("d.xml", Files.XML);
			f.Write("t.xfd", Files.XFD);
			f.Run("-xml", "d.xml", "-xsl", "t.xfd", "-pdf", "o.pdf", "-parameters:xsltengine=SAXON;languageid=en");
			Assert.StartsWith("RENDER input=1 ", f.Read("o.pdf"));
			Assert.Contains("Hello World", f.Read("o.pdf"));
			Assert.DoesNotContain("Bonjour", f.Read("o.pdf"));
		}

		[Fact]
		public void MergeAppendsEveryInputInOneContext()
		{
			f.Write("a.fo", Files.FO);
			f.Write("b.fo", Files.FO.Replace("Hello", "Second"));
			f.Run("-in", "a.fo;b.fo", "-parameters:merge=true");
			string[] headers = Array.FindAll(f.Read("a.pdf").Split('\n'), l => l.StartsWith("RENDER"));
			Assert.Equal(2, headers.Length);
			// The 42 characters from "merge=" on hold the context ID. Both headers must carry the
			// same one, with last=0 on the first document and last=1 on the second.
			string merge = headers[0].Substring(headers[0].IndexOf("merge="), 42);
			Assert.Contains(merge + " last=0", headers[0]);
			Assert.Contains(merge + " last=1", headers[1]);
			Assert.Contains("Second", f.Read("a.pdf"));
		}

		[Fact]
		public void RenderingParametersReachTheRenderer()
		{
			f.Write("a.fo", Files.FO);
			f.Run("-fo", "a.fo", "-pdf", "a.pdf", "-parameters:pdfconformance=PDFA_1B;pdfconformance=PDF1.4;pdfpermissions=AllowCopy,AllowPrinting;imageerrors=throw;preloaddocument=true;pdfuserpassword=secret");
			// pdfconformance is given twice here. With a user password and no strength named, the
			// header shows encryption=40, and the password itself never appears.
			Assert.StartsWith("RENDER input=1 output=1 pdfFlags=18 permissions=2068 encryption=40 imageErrors=0 preload=1 ", f.Read("a.pdf"));
			Assert.DoesNotContain("secret", f.Read("a.pdf"));
		}

		[Fact]
		public void EncryptionStrengthReachesTheRenderer()
		{
			f.Write("a.fo", Files.FO);
			f.Run("-fo", "a.fo", "-pdf", "a.pdf", "-parameters:pdfencryptionstrength=128");
			Assert.Contains(" encryption=128 ", f.Read("a.pdf"));
		}

		[Fact]
		public void AListIsDetectedFileByFile()
		{
			f.Write("Hello1.fo", Files.FO);
			f.Write("Hello2.fo", Files.FO);
			f.Write("Hello3.docx", "docx");
			f.Run("-in", "Hello1.fo;Hello2.fo;Hello3.docx", "-pdf", "HelloWorld.pdf", "-parameters:merge=true");
			string[] headers = Array.FindAll(f.Read("HelloWorld.pdf").Split('\n'), l => l.StartsWith("RENDER"));
			// "RENDER input=" is 13 characters, so character 13 is the one-digit format. The .fo
			// files give 1 and the .docx file gives 5, though its content is the plain text docx.
			Assert.Equal(new[] { 1, 1, 5 }, Array.ConvertAll(headers, h => int.Parse(h.Substring(13, 1))));

			// Without -in, the first argument is the list.
			f.Run("Hello2.fo;Hello3.docx", "Both.pdf", "-parameters:merge=true");
			Assert.StartsWith("RENDER input=1 ", f.Read("Both.pdf"));
		}

		[Fact]
		public void LogFileGetsTheMessagesOfItsLevel()
		{
			f.Write("a.fo", Files.FO);
			f.Run("-fo", "a.fo", "-pdf", "a.pdf", "-parameters:logfile=" + Path.Combine(f.Dir, "all.log") + ";loglevel=all");
			Assert.Contains("TRACE:Preprocessing input data started.", f.Read("all.log"));
			Assert.Contains("INFO :Finished the in-proc processing of 'a.fo'.", f.Read("all.log"));

			f.Run("-fo", "a.fo", "-pdf", "a.pdf", "-parameters:logfile=" + Path.Combine(f.Dir, "errors.log") + ";loglevel=errors");
			// At the errors level a successful run writes nothing, not even the log file. The
			// empty input then logs its ERR line and no INFO.
			Assert.False(File.Exists(Path.Combine(f.Dir, "errors.log")));
			f.Write("e.fo", "");
			f.Run("-fo", "e.fo", "-pdf", "e.pdf", "-parameters:logfile=" + Path.Combine(f.Dir, "errors.log") + ";loglevel=errors");
			Assert.Contains("ERR  :Error: The input stream is empty.", f.Read("errors.log"));
			Assert.DoesNotContain("INFO", f.Read("errors.log"));
		}

		[Fact]
		public void PrinterNameSendsTheDocumentToThePrinter()
		{
			f.Write("a.fo", Files.FO);
			f.Run("-fo", "a.fo", "-parameters:printername=LP1");
			// With a printer named and no output file, the document goes to LP1.prn in the working
			// folder and no a.pdf is made.
			Assert.StartsWith("RENDER input=1 output=1 ", f.Read("LP1.prn"));
			Assert.False(File.Exists(Path.Combine(f.Dir, "a.pdf")));
		}

		[Fact]
		public void ServerTemplatePassesTheXmlThroughUntransformed()
		{
			f.Write("d.xml", Files.XML);
			f.Run("-xml", "d.xml", "-pdf", "s.pdf", "-parameters:servertemplateid=invoice");
			// The server template leaves the XML untouched and sends it as format 3. "RENDER
			// input=3" is the first 14 characters.
			Assert.Equal("RENDER input=3", f.Read("s.pdf").Substring(0, 14));
			Assert.EndsWith("\n" + Files.XML, f.Read("s.pdf"));

			// Without any template, XML goes to the renderer as WordML.
			f.Run("-xml", "d.xml", "-pdf", "w.pdf");
			Assert.StartsWith("RENDER input=4 ", f.Read("w.pdf"));
		}

		[Fact]
		public void ErrorsAreReported()
		{
			f.Write("d.xml", Files.XML);
			f.Write("e.fo", "");
			// Each of these gives its own error on standard error: a -xsl with no value after it,
			// unknown output and input extensions, an empty input, and a missing file.
			f.Run("-xml", "d.xml", "-xsl");
			Assert.Contains("Could not set XSL template.", f.Err);
			f.Run("d.xml", "out.foo");
			Assert.Contains("Error: Unrecognized output file extension.", f.Err);
			f.Run("d.foo", "out.pdf");
			Assert.Contains("Error: Unrecognized input file extension.", f.Err);
			f.Run("-fo", "e.fo", "-pdf", "e.pdf");
			Assert.Contains("Error: The input stream is empty.", f.Err);
			f.Run("-fo", "missing.fo", "-pdf", "m.pdf");
			Assert.Contains("Error: Could not find file", f.Err);
		}
	}
}
