/*
 * Renders a data source to an output stream through a native in-process renderer. A public Render
 * call reaches render. That method saves the caller's Template and folds obsolete settings into
 * Template and PrinterSettings. It then notes the output position, lets preprocessInputData run a
 * local XSLT template and sniff the input format, and has renderInproc copy the parameters into
 * InprocRenderingParams for Imports.render. Afterwards the output is rewound unless a merge
 * context is still open, and the saved Template is put back whatever happens, because migration
 * and preprocessing overwrite it during the call.
 */
using System;
using System.Xml;
using System.Data;
using System.Text;
using System.IO;
using Galvavio.Ultrascale.NET.Internal;
using System.ComponentModel;
using System.Windows.Forms;


namespace Galvavio.Ultrascale
{
	public class Engine
	{
		/// <summary>
		/// Passed to the native renderer as its position number, from Unknown 0 to DAL 9.
		/// detectInputFormat only returns XSLFO, WordML, DAL, SVG, HTML or XML.
		/// </summary>
		public enum InputFormat
		{
			Unknown,
			XSLFO,
			SVG,
			XML,
			WordML,
			DocX,
			PDF,
			HTML,
			EPS,
			DAL
		}


		/// <summary>
		/// Cast to int for the native renderer, so each member's number matters: HTML is 9, JPEG
		/// jumps to 11, SVG is 14 and PPTX jumps to 16, leaving 10 and 15 unused. Reordering or
		/// inserting members would change what is sent.
		/// </summary>
		public enum OutputFormat
		{
			Unknown,
			PDF		= 1,
			AFP,
			POSTSCRIPT,
			WordML,
			Silverlight,
			XPS,
			TIFF,
			PRN,
			HTML,
			JPEG	= 11,
			GIF,
			PNG,
			SVG	= 14,
			PPTX	= 16,
			EPUB,
			IOCA,
			TXT,
			DOCX
		}


		/// <summary>
		/// LocalDocumentTemplate.Transform picks its transform by matching exactly one of these
		/// values.
		/// </summary>
		public enum XsltEngine
		{
			MSXML		= 1,
			DotNet20	= 2,
			Saxon		= 4,
		}

		public enum CompressionAlgorithm
		{
			None,
			CCITT3,
			CCITT4,
			LZW,
			RLE,
		}

		public enum ImageErrorsHandlingMode
		{
			ThrowError,

			Ignore,

			IgnoreAndDisplayImageNotFound,
		}

		/// <summary>
		/// Rendering time settings for the PDF output format.
		/// </summary>
		[Flags]
		public enum PDFFlags
		{
			/// <summary>
			/// Bits are OR-ed together and passed as one int; PDFA_1A | PDF508, for example, sends
			/// 0x2008.
			/// </summary>
			PDF14		= 0x2,
			PDFX		= 0x4,

			PDFA_1A		= 0x8,
			PDFA_1B		= 0x10,
			
			PDF508		= 0x2000
		}

		public enum PDFImageCompression
		{
			FLAT,
			JPEG
		}

		/// <summary>
		/// Rendering time settings for the PDF output format.
		/// The algorithm used to compute this value can be found in the
		/// PDF Specification  - Version 1.7 - (section 3.5.2)
		/// </summary>
		[Flags]
		public enum PDFPermissionFlags
		{
			/// <summary>
			/// 0x804 is 0x800 plus the 4 of AllowDegradedPrinting, so AllowPrinting always carries
			/// that bit. AllowPrinting | AllowCopy gives 0x814, the int that renderInproc sends.
			/// </summary>
			AllowPrinting				= 0x804,
			AllowModifyContents			= 8, /* 4 modifyContents: ISO high res printing */
			AllowCopy					= 16, /* 5 extractContents: ISO copy */
			AllowModifyAnnotations		= 32, /* 6 modifyAnnotations: ISO add annotations */
			AllowFillIn					= 256, /* 9 fillIn */
			AllowScreenReaders			= 512, /* 10 extractForAccessibility: ISO copy for accessibility */
			AllowAssembly				= 1024, /* 11 assemble: ISO assemble (rotate and merge) */
			AllowDegradedPrinting		= 4
		}

		[Flags]
		public enum LogMessageType
		{
			/// <summary>
			/// LMT_Info is 0, and LMT_Trace's 3 equals LMT_Error | LMT_Warning, so a bit test
			/// cannot tell these apart: HasFlag(LMT_Info) is true for every value.
			/// </summary>
			LMT_Info	= 0x00,
			LMT_Error	= 0x01,
			LMT_Warning	= 0x02,
			LMT_Trace	= 0x03
		}

		/// <summary>
		/// renderInproc does not pass this on. migrateObsoleteParameters forces Serial when the
		/// obsolete useResolverThread is false.
		/// </summary>
		public enum ReferenceResolverType
		{
			Parallel,
			Serial,
			Disabled,
		}

		public enum SmoothingMode
		{
			Default,
			None,
			AntiAlias
		}

		[Flags]
		public enum RenderingFeedback
		{
			RF_None			= 0x00,
			RF_SendLog		= 0x01,
			RF_SendProgress = 0x02
		}

		[Flags]
		public enum AFPFlags
		{
			UseNativeRasterFonts = 0x0002,
			UseNativeOutlineFonts = 0x0004,
			EmbedNonNativeFonts = 0x0008,
			WriteSentinels = 0x0010,
			ConvertColorsToGrayscale = 0x0020,
			UsePatternsForGrayscale = 0x0040,
			UseHighlightForGrayscale = 0x0080,
			AutoRotateLandscapePages = 0x0100
		}

		public enum TextOutputEncoding
		{
			TOE_ASCII,
			TOE_UTF16,
			TOE_UTF8
		}

		[System.Serializable]
		public class HtmlOutputSettings
		{
			/// <summary>
			/// Generates elements which are set to display: none;
			/// set to true for offline reading
			/// </summary>
			public bool HideStaticContent = false;

			public bool GenerateHtmlDocument = true;

			public bool UseFixedBodyWidth = true;

			public string RenderedImagesBaseUrl = "";

			public string RenderedImagesOutputFolder = "";
		}

		[System.Serializable]
		public class HtmlInputSettings
		{
			public string PageWidth = "auto";
			public string PageHeight = "auto";
			public string PageMarginTop = "1in";
			public string PageMarginLeft = "1in";
			public string PageMarginRight = "1in";
			public string PageMarginBottom = "1in";
			public string PageHeaderMargin = "0.5in";
			public string PageFooterMargin = "0.5in";

			/// <summary>
			/// Should show page number in the PDF document footer.
			/// Overrides the HTML input setting.
			/// </summary>
			public bool ShowPageNumber = true;

			/// <summary>
			/// Should show the HTML title in the PDF document header.
			/// Overrides the HTML input setting.
			/// </summary>
			public bool ShowTitle = true;
		}

		/// <summary>
		/// Encoding has no initializer, so it starts at TOE_ASCII, the enum's first member.
		/// </summary>
		[System.Serializable]
		public class TxtOutputSettings
		{
			public TextOutputEncoding Encoding;
			public bool TrimPages=false;
			public string FontFamily = "Courier New";
			public float FontSize = 9;
			public float LineHeight = 1.4f;
			public bool UseFormFeed = true;
		}

		/// <summary>
		/// Created by migrateObsoleteParameters when RenderingParameters has none. Of its fields,
		/// only PrinterName reaches the native renderer in renderInproc.
		/// </summary>
		[System.Serializable]
		public class PrinterSettings
		{
			public bool	Duplex			= false;
			public bool	ManualTray		= false;
			public string PrinterName	= "";
			public string OutputPrintFile="";
			public string InputTray="";
			public string OutputTray="";
			public int CopyCount = -1;
		}


		public Engine() {}


		/// <summary>
		/// Output details go into a local OutputInformation that is then discarded.
		/// </summary>
		public void Render(IDataSource dataSource, System.IO.Stream outputStream, RenderingParameters parameters)
		{
			OutputInformation oi = new OutputInformation();
			Render(dataSource, outputStream, parameters, ref oi);
		}


		/// <summary>
		/// The stack trace is logged before rethrowing.
		/// </summary>
		public void Render(IDataSource dataSource, System.IO.Stream outputStream, RenderingParameters parameters, ref OutputInformation info)
		{
			// render has already logged the exception object. This adds the message and stack
			// trace, and throw; keeps the original stack for the caller.
			try
			{
				render(dataSource, outputStream, parameters, ref info);
			}
			catch (Exception e)
			{
				Log.Error("Error: " + e.Message);
				Log.Error("----------------------------------------------------------");
				Log.Error(e.StackTrace);
				throw;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), Obsolete]
		public void Render(Stream inputStream, Stream outputStream, RenderingParameters parameters)
		{
			// The stream is wrapped with the format declared in parameters and with no resolver,
			// so a local template gets a null resolver.
			Render(new XmlDataSource(inputStream, parameters.InputFormat), outputStream, parameters);
		}

		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false), Obsolete]
		public void Render(Stream inputStream, Stream outputStream, RenderingParameters parameters, ref OutputInformation info)
		{
			Render(new XmlDataSource(inputStream, parameters.InputFormat), outputStream, parameters, ref info);
		}

		public static string GetNewMergeContextID()
		{
			// Returns a fresh GUID string on each call. Renders that share it as MergeContextID
			// are rewound only when IsLastDocumentInMergeContext is set.
			return Guid.NewGuid().ToString();
		}


		////////////////////////////////////////////////////////////////////////////////
		// INTERNAL METHODS
		////////////////////////////////////////////////////////////////////////////////

		internal static InputFormat detectInputFormat(Stream inputStream)
		{
			// Reads at most 1024 characters, not bytes, and then seeks back to the position found
			// on entry, so the stream must be seekable.
			int		len				= 1024;
			long	currentPos		= inputStream.Position;
			char[]	c				= new char[len];
			// The reader is not disposed, because disposing a StreamReader closes its stream,
			// which the caller still needs. The reader may buffer beyond 1024 characters; the Seek
			// below undoes that.
			StreamReader readInput	= new StreamReader(inputStream);
			readInput.Read(c, 0, len);
		
			// A short input leaves the rest of the array as '\0' characters, which no marker
			// contains, so matching still works.
			string 	firstChunk		= new string(c);
			InputFormat inputFormat = detectInputFormat(firstChunk);

			// restore input stream
			inputStream.Seek(currentPos, SeekOrigin.Begin);

			return inputFormat;
		}


		private static InputFormat detectInputFormat(string firstChunk)
		{
			// Order decides ties: a chunk with both XSL-FO markers is XSLFO even if it also holds
			// SVG or HTML. Roots are matched in lower case and namespaces exactly. The fo: prefix
			// is literal, so a document that binds the namespace to another prefix falls through
			// to the later tests.
			if ((firstChunk.ToLower().IndexOf(XSLFOROOT) != -1) && (firstChunk.IndexOf(XSLFONS) != -1))
			{
				return InputFormat.XSLFO;
			}
			else if (firstChunk.IndexOf("<?mso-application progid=\"Word.Document\"?>") != -1 ||
					((firstChunk.IndexOf(WORDMLROOT) != -1) && (firstChunk.IndexOf(WORDMLNS) != -1)))
			{
				// WordML is matched either by the Word processing instruction alone or by root
				// plus namespace. Its root test is case-sensitive, since wordDocument has an
				// upper-case D and the chunk is not lowered here.
				return InputFormat.WordML;
			}
			else if ((firstChunk.ToLower().IndexOf(DALROOT) != -1) && (firstChunk.IndexOf(DALNS) != -1))
			{
				return InputFormat.DAL;
			}
			else if ((firstChunk.ToLower().IndexOf(SVGROOT) != -1) && (firstChunk.IndexOf(SVGNS) != -1))
			{
				// The SVG namespace URI itself contains svg, so any chunk that holds it passes
				// both tests.
				return InputFormat.SVG;
			}
			else if (firstChunk.ToLower().IndexOf(HTMLROOT) != -1)
			{
				// Any <html in any case within the chunk, such as an XHTML root, gives HTML.
				return InputFormat.HTML;
			}

			return InputFormat.XML;
		}
		
		
		private XmlDataSource preprocessInputData(IDataSource dataSource, RenderingParameters p)
		{
			Stream		inputXmlStream;
			InputFormat inputFormat;

			// A null source fails before any logging or stream access.
			if (dataSource == null)
			{
				throw new Exception("No input data specified.");
			}

			Log.Trace("Preprocessing input data started.");
			
			inputXmlStream	= dataSource.GetData();
			inputFormat		= dataSource.GetDataFormat();
			
			// Only LocalDocumentTemplate changes the data here. Any other template, such as
			// ServerDocumentTemplate, leaves the stream and its declared format as they are.
			if (p.Template != null)
			{
				if (p.Template is LocalDocumentTemplate)
				{
					Log.Trace("Using local document template.");
					LocalDocumentTemplate template = (LocalDocumentTemplate)p.Template;
					XmlResolver resolver = null;
					// Only an XmlDataSource carries a resolver; any other source gives the
					// transform null.
					if (dataSource is XmlDataSource)
					{
						resolver = ((XmlDataSource)dataSource).getResolver();
					}
					inputXmlStream = template.Transform(inputXmlStream, resolver);
					inputFormat = detectInputFormat(inputXmlStream);
					// Cleared for the rest of this render; render's finally puts the caller's
					// template back.
					p.Template = null;

				}
			}
			else
			{
				// Without a template, only a declared XML format is sniffed again. For example, a
				// source declared XML whose first chunk holds <fo:root and the XSL-FO namespace
				// becomes XSLFO, while a source declared PDF is taken as given.
				if (inputFormat == InputFormat.XML)
				{
					inputFormat = detectInputFormat(inputXmlStream);
				}
			}
			return new XmlDataSource(inputXmlStream, inputFormat);
		}

		private void migrateObsoleteParameters(ref RenderingParameters p)
		{
			// render's finally restores the Template held before migration, so a template built
			// here is rebuilt on each call. TemplateStream wins over ServerTemplateID when both
			// are set.
			if (p.Template == null)
			{
				if (p.TemplateStream != null)
				{
					p.Template = new LocalDocumentTemplate(p.TemplateStream, p.XsltParameters, p.XSLTEngine, p.LanguageID, p.LanguageStream);
				}
				else if (p.ServerTemplateID != null && p.ServerTemplateID!="")
				{
					p.Template = new ServerDocumentTemplate(p.ServerTemplateID, p.XsltParameters, p.LanguageID);
				}
			}
			// Obsolete XsltParameters are moved only when Parameters is unset. Setting both to
			// different tables is rejected; the same table, as left by an earlier render, is not.
			if (p.Template != null && p.Template.XsltParameters != null)
			{
				if (p.Template.Parameters == null)
				{
					p.Template.Parameters = p.Template.XsltParameters;
				}
				else if (p.Template.Parameters != p.Template.XsltParameters)
				{
					throw new System.Exception("Template.XsltParameters is obsolete. Use only Template.Parameters to pass parameters to a template.");
				}
			}
			// When false, this obsolete switch overrides any ReferenceResolverType the caller
			// chose.
			if (!p.useResolverThread)
			{
				p.ReferenceResolverType=ReferenceResolverType.Serial;
			}
			// Guarantees PrinterSettings exists, because renderInproc reads
			// PrinterSettings.PrinterName without a check.
			if (p.PrinterSettings == null)
			{
				p.PrinterSettings = new PrinterSettings();
			}
			// Non-empty obsolete printer values overwrite those in PrinterSettings; null or empty
			// ones leave them alone.
			if (p.PrinterName!=null && p.PrinterName!="")
			{
				p.PrinterSettings.PrinterName=p.PrinterName;
			}
			if (p.OutputPrintFile!=null && p.OutputPrintFile!="")
			{
				p.PrinterSettings.OutputPrintFile=p.OutputPrintFile;
			}
		}

		/// <summary>
		/// Copies from the current position to the end of input in 1024-byte blocks. A Read
		/// returning 0 ends the loop, and neither stream is rewound or closed.
		/// </summary>
		private void writeStreamToStream(Stream inputStream, Stream outputStream)
		{
			byte[] buffer = new byte[1024];
			while (true)
			{
				int nBytes = inputStream.Read(buffer, 0, buffer.Length);
				if (nBytes <= 0)
				{
					break;
				}
				outputStream.Write(buffer, 0, nBytes);
			}
		}

		
		private void render(IDataSource dataSource, System.IO.Stream outputStream, RenderingParameters parameters, ref OutputInformation info)
		{
			// Saved before migration so the finally can undo both a template built from obsolete
			// fields and the null set by preprocessInputData.
			DocumentTemplate localTemplate = parameters.Template;

			try
			{
				migrateObsoleteParameters(ref parameters);

				long outputStart = 0;
				// The start is recorded only for a seekable stream; a null or forward-only output
				// is never repositioned.
				if (outputStream != null)
				{
					if (outputStream.CanSeek)
						outputStart = outputStream.Position;
				}

				XmlDataSource data = preprocessInputData(dataSource, parameters);

				renderInproc(data, outputStream, parameters);

				// restore output stream position
				if (outputStream != null)
				{
					if (outputStream.CanSeek)
					{
						bool restore = false;
						// Outside a merge context the output is rewound to where this call began.
						// Inside one, only the call flagged as the last document rewinds; the
						// others leave the position where rendering left it.
						if (parameters.MergeContextID == null)
						{
							restore = true;
						}
						else if (parameters.IsLastDocumentInMergeContext) 
						{
							restore = true;
						}

						if (restore)
						{
							outputStream.Seek(outputStart, SeekOrigin.Begin);
						}
					}
				}
			}
			catch(Exception ex)
			{
				Log.Error(ex);
				throw;
			}
			finally
			{
				parameters.Template = localTemplate;
			}
		}


		private void renderInproc(XmlDataSource xmlData, System.IO.Stream outputStream, RenderingParameters parameters)
		{
			// here we call the InRender method to perform the inner rendering
			Log.Info("Started the in-proc processing of '{0}' ...", parameters.InputBytesID);

			Stream s = xmlData.GetData();

			// Zero-length input is rejected before the native call.
			if (s.Length == 0)
				throw new Exception("The input stream is empty.");

			InprocRenderingParams ip = new InprocRenderingParams();
			// Enums and booleans are flattened to ints, with true as 1 and false as 0, so the enum
			// numbers are part of the contract with the native side.
			ip.inputFormat					= (int)xmlData.GetDataFormat();
			ip.outputFormat					= (int)parameters.OutputFormat;
			ip.baseUrl						= parameters.BaseUrl;
			ip.licenseKey					= Settings.LicenseKey;

			ip.pdfFlags						= (int)parameters.PDFOutputFlags;
			ip.pdfPermissionFlags			= (int)parameters.PDFOutputPermissionFlags;
			ip.encryptionStrength			= parameters.PDFEncryptionStrength;
			ip.pdfUserPassword				= parameters.PDFUserPassword;
			ip.pdfOwnerPassword				= parameters.PDFOwnerPassword;
			ip.printerName					= parameters.PrinterSettings.PrinterName;
			ip.mergeContextID				= parameters.MergeContextID;
			ip.isLastDocumentInMergeContext = parameters.IsLastDocumentInMergeContext ? 1 : 0;
			ip.preloadDocument				= parameters.PreloadDocument ? 1 : 0;
			ip.imageErrorsHandlingMode		= (int)parameters.ImageErrorsHandlingMode;

			if (s.CanSeek)
			{
				// Rewinds to offset 0, so the renderer gets the whole input wherever detection or
				// a transform left the position.
				s.Seek(0, SeekOrigin.Begin);
			}
  
			IStreamImpl istr = new IStreamImpl(s);
			IStreamImpl ostr = new IStreamImpl(outputStream);

			string errorMessage;
			// A return of 0 means failure, and errorMessage becomes the exception text, which
			// render logs and rethrows.
			if (Imports.render(istr, ostr, ip, out errorMessage) == 0)
			{
				throw new Exception(errorMessage);
			}

			Log.Info("Finished the in-proc processing of '{0}'.", parameters.InputBytesID);
		}


		private static readonly string XSLFONS	= "http://www.w3.org/1999/XSL/Format";
		private static readonly string SVGNS	= "http://www.w3.org/2000/svg";
		private static readonly string WORDMLNS	= "http://schemas.microsoft.com/office/word/2003/wordml";
		private static readonly string DALNS	= "http://www.galvavio.com/xfj/1.0";
		private static readonly string XSLFOROOT= "<fo:root";
		private static readonly string SVGROOT	= "svg";
		private static readonly string WORDMLROOT = "wordDocument"; // can be <w:wordDocument (Word 2007) or <wx:wordDocument (Word 2003) or <wordDocument (no namespace, eg 2002)
		private static readonly string DALROOT = "<xfj:job";
		private static readonly string HTMLROOT = "<html";
	}
}
