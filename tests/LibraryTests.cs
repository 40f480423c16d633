/*
 * Calls Engine.Render in this process and reads back what reached the renderer. That output is a
 * header line with the input and output formats and settings, followed by the document. The tests
 * cover format detection, short reads, refused parameters, migration of obsolete members, local
 * and form templates, and a log set by an xfConfig section.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Galvavio.Ultrascale;
using Xunit;

namespace Galvavio.Tests
{
	/// <summary>
	/// The library called in this process, as a program that uses it would.
	/// </summary>
	public class LibraryTests
	{
		static Stream Text(string text)
		{
			return new MemoryStream(Encoding.UTF8.GetBytes(text));
		}

		static string Render(IDataSource data, RenderingParameters p)
		{
			MemoryStream output = new MemoryStream();
			new Engine().Render(data, output, p);
			// ReadToEnd starts at the stream's current position, so these helpers rely on Render
			// leaving output rewound.
			return new StreamReader(output).ReadToEnd();
		}

		static string Render(string input, RenderingParameters p)
		{
			return Render(new XmlDataSource(Text(input), Engine.InputFormat.XML), p);
		}

		static RenderingParameters Pdf()
		{
			RenderingParameters p = new RenderingParameters();
			p.OutputFormat = Engine.OutputFormat.PDF;
			return p;
		}

		[Theory]
		[InlineData(Files.FO, Engine.InputFormat.XML, 1)]
		[InlineData("<?mso-application progid=\"Word.Document\"?><x/>", Engine.InputFormat.XML, 4)]
		[InlineData("<w:wordDocument xmlns:w=\"http://schemas.microsoft.com/office/word/2003/wordml\"/>", Engine.InputFormat.XML, 4)]
		[InlineData("<xfj:job xmlns:xfj=\"http://www.galvavio.com/xfj/1.0\"/>", Engine.InputFormat.XML, 9)]
		[InlineData("<svg xmlns=\"http://www.w3.org/2000/svg\"/>", Engine.InputFormat.XML, 2)]
		[InlineData("<HTML><body/></HTML>", Engine.InputFormat.XML, 7)]
		[InlineData("<fo:root/>", Engine.InputFormat.XML, 3)]
		[InlineData(Files.FO, Engine.InputFormat.DocX, 5)]
		public void RenderDetectsOnlyGenericXml(string input, Engine.InputFormat given, int detected)
		{
			string output = Render(new XmlDataSource(Text(input), given), Pdf());
			// For a one-digit input number the prefix is 24 characters: "RENDER " (7), "input=1"
			// (7), a space, "output=1" (8) and a space. Given XML, the content picks the format;
			// given DocX, 5 is passed on unchanged.
			Assert.Equal("RENDER input=" + detected + " output=1 ", output.Substring(0, 24));
			Assert.EndsWith("\n" + input, output);
		}

		/// <summary>
		/// A stream that gives at most five bytes a read, as a network or compressed stream may.
		/// </summary>
		class Trickle : MemoryStream
		{
			public Trickle(string text) : base(Encoding.UTF8.GetBytes(text)) {}

			public override int Read(byte[] buffer, int offset, int count)
			{
				// Capping each read at five bytes breaks any reader that treats one Read as the
				// whole stream. Such a reader would pass on only the start of the document.
				return base.Read(buffer, offset, Math.Min(count, 5));
			}
		}

		[Fact]
		public void RenderReadsAStreamThatGivesLessThanAsked()
		{
			Assert.EndsWith("\n" + Files.FO, Render(new XmlDataSource(new Trickle(Files.FO), Engine.InputFormat.XSLFO), Pdf()));
		}

		[Fact]
		public void RenderRefusesWhatTheRendererRefuses()
		{
			Exception e = Assert.Throws<Exception>(() => Render(Files.FO, new RenderingParameters()));
			Assert.Equal("No output format was given.", e.Message);
			e = Assert.Throws<Exception>(() => new Engine().Render((IDataSource)null, new MemoryStream(), Pdf()));
			Assert.Equal("No input data specified.", e.Message);
		}

		[Fact]
		public void ObsoleteTemplateMembersAreMigrated()
		{
			RenderingParameters p = Pdf();
			// These three obsolete members sit on RenderingParameters itself. The "who" value in
			// the output shows that the render carried them into a template.
			p.TemplateStream = Text(Files.XSL);
			p.XSLTEngine = Engine.XsltEngine.DotNet20;
			p.XsltParameters = new Hashtable();
			p.XsltParameters["who"] = "old";
			Assert.Contains("Hello World from old on ", Render(Files.XML, p));
			// The template made for the render is taken away again.
			Assert.Null(p.Template);

			p = Pdf();
			p.ServerTemplateID = "invoice";
			// With ServerTemplateID the FO input is not transformed and reaches the renderer as
			// format 3. "RENDER input=3 " is 15 characters.
			Assert.Equal("RENDER input=3 ", Render(Files.FO, p).Substring(0, 15));

			p = Pdf();
			p.Template = new LocalDocumentTemplate(Text(Files.XSL), null, Engine.XsltEngine.DotNet20, "", null);
			p.Template.XsltParameters = new Hashtable();
			p.Template.XsltParameters["who"] = "older";
			Assert.Contains("from older on", Render(Files.XML, p));
			// The table moved by the first render does not count as set twice.
			Assert.Contains("from older on", Render(Files.XML, p));
			p.Template.Parameters = new Hashtable();
			// Once Template.Parameters also holds a table of its own, both members count as set
			// and the render throws.
			Assert.Contains("Template.XsltParameters is obsolete", Assert.Throws<Exception>(() => Render(Files.XML, p)).Message);
		}

		[Fact]
		public void ObsoletePrinterAndResolverMembersAreMigrated()
		{
			Files f = new Files();
			RenderingParameters p = Pdf();
			p.useResolverThread = false;
			// The print output lands in a file named after the printer plus .prn, and Render
			// writes nothing to its output stream.
			p.PrinterName = Path.Combine(f.Dir, "LP2");
			p.OutputPrintFile = "out.prn";
			Assert.Equal("", Render(Files.FO, p));
			Assert.StartsWith("RENDER input=1 ", f.Read("LP2.prn"));
			Assert.Equal("out.prn", p.PrinterSettings.OutputPrintFile);
			Assert.Equal(Engine.ReferenceResolverType.Serial, p.ReferenceResolverType);
		}

		[Fact]
		public void LocalTemplatesFromStreams()
		{
			RenderingParameters p = Pdf();
			Hashtable parameters = new Hashtable();
			parameters["who"] = "a stream";
			p.Template = new LocalDocumentTemplate(Text(Files.XSL), parameters, Engine.XsltEngine.DotNet20, "", null);
			Assert.Contains("Hello World from a stream on ", Render(Files.XML, p));

			// The date parameters keep their fixed form whatever the culture's separators or calendar.
			System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			foreach (string name in new string[] { "fi-FI", "th-TH" })
			{
				// fi-FI writes times with dots, and th-TH counts years in the Buddhist calendar,
				// 543 ahead of the Gregorian one. The regex expects the Gregorian year and colons,
				// and the closing < checks that the value ends there.
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(name);
				try
				{
					p.Template = new LocalDocumentTemplate(Text(Files.XSL), null, Engine.XsltEngine.DotNet20, "", null);
					Assert.Matches("on " + DateTime.Now.Year + @"-\d\d-\d\d at " + DateTime.UtcNow.Year + @"-\d\d-\d\dT\d\d:\d\d:\d\d<", Render(Files.XML, p));
				}
				finally
				{
					System.Threading.Thread.CurrentThread.CurrentCulture = culture;
				}
			}

			// A form template given as a stream is converted before the transform. Both the en and
			// fr blocks reach the renderer.
			p.Template = new LocalDocumentTemplate(Text(Files.XFD), null, Engine.XsltEngine.DotNet20, "", null);
			string output = Render(Files.XML, p);
			Assert.StartsWith("RENDER input=1 ", output);
			Assert.Contains("Hello World", output);
			Assert.Contains("Bonjour World", output);
		}

		[Fact]
		public void ConvertXFDtoXSLMakesOneTemplateForTheRoot()
		{
			Files f = new Files();
			MemoryStream xsl = new MemoryStream();
			Galvavio.Ultrascale.Transform.ConvertXFDtoXSL(Text(Files.XFD), "", null, xsl);
			// Reading from the start shows that ConvertXFDtoXSL leaves xsl rewound. Nothing comes
			// between match="/" and fo:root because the form template's whitespace is kept.
			string stylesheet = new StreamReader(xsl).ReadToEnd();
			Assert.Contains("<xsl:template match=\"/\"><fo:root>", stylesheet);
			Assert.Contains("Bonjour", stylesheet);

			xsl = new MemoryStream();
			Galvavio.Ultrascale.Transform.ConvertXFDtoXSL(Path.Combine(f.Dir, f.Write("t.xfd", Files.XFD)), "en", xsl);
			stylesheet = new StreamReader(xsl).ReadToEnd();
			// Saving writes an empty element with a space before />. The "en" call drops the fr
			// block.
			Assert.Contains("Hello <xsl:value-of select=\"greeting/name\" />", stylesheet);
			Assert.DoesNotContain("Bonjour", stylesheet);
		}

		[Fact]
		public void XfConfigSectionSetsTheLog()
		{
			Files f = new Files();
			string exe = "XFConfigSample.exe";
			// The program is copied under another name so that its own .config file can carry the
			// xfConfig section. Overwriting lets the test run again.
			File.Copy(Path.Combine(Files.Bin, "XFDesktopEngineSample.exe"), Path.Combine(Files.Bin, exe), true);
			File.WriteAllText(Path.Combine(Files.Bin, exe + ".config"), "<configuration><configSections>"
				+ "<section name=\"xfConfig\" type=\"Galvavio.Ultrascale.XFConfigurationHandler, Galvavio.Ultrascale.Desktop\"/>"
				+ "</configSections><xfConfig><log path=\"" + Path.Combine(f.Dir, "x.log") + "\" level=\"AllExceptTrace\"/></xfConfig></configuration>");
			f.Write("a.fo", Files.FO);
			f.RunExe(exe, "-fo", "a.fo", "-pdf", "a.pdf");
			Assert.Contains("INFO :Started the in-proc processing of 'a.fo' ...", f.Read("x.log"));
			Assert.DoesNotContain("TRACE", f.Read("x.log"));
		}
	}
}
