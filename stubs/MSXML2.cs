// Stand-in for the MSXML2 COM interop that 002 (MSXMLTransform) uses: only the types and members it
// calls, doing the work with System.Xml. These are plain .NET objects, not COM objects.
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Xsl;

namespace MSXML2
{
	public interface IXMLDOMNode
	{
	}

	public interface IXMLDOMParseError
	{
		int line { get; }
		int linepos { get; }
		string reason { get; }
	}

	public interface IXMLDOMDocument2 : IXMLDOMNode
	{
		bool preserveWhiteSpace { get; set; }
		bool async { get; set; }
		bool resolveExternals { get; set; }
		IXMLDOMParseError parseError { get; }
		void setProperty(string name, object value);
		bool load(object xmlSource);
	}

	public interface IXSLProcessor
	{
		object input { set; }
		object output { set; }
		void addParameter(string baseName, object parameter, string namespaceURI);
		bool transform();
	}

	public interface IXSLTemplate
	{
		IXMLDOMNode stylesheet { set; }
		IXSLProcessor createProcessor();
	}

	class ParseError : IXMLDOMParseError
	{
		public int line { get; set; }
		public int linepos { get; set; }
		public string reason { get; set; }
	}

	public class FreeThreadedDOMDocumentClass : IXMLDOMDocument2
	{
		internal XmlDocument document = new XmlDocument();
		internal Hashtable properties = new Hashtable();

		public bool preserveWhiteSpace { get; set; }
		/// <summary>
		/// In this stub async is stored but never read, so load always finishes before it returns.
		/// MSXML's default of true loads in the background.
		/// </summary>
		public bool async { get; set; }
		public bool resolveExternals { get; set; }
		public IXMLDOMParseError parseError { get; private set; }

		public void setProperty(string name, object value)
		{
			properties[name] = value;
		}

		internal bool property(string name)
		{
			return properties[name] is bool && (bool)properties[name];
		}

		/// <summary>
		/// Loads from a path or URL, or from a stream; a parse error gives false and parseError.
		/// </summary>
		public bool load(object xmlSource)
		{
			document = new XmlDocument();
			document.PreserveWhitespace = preserveWhiteSpace;
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = property("ProhibitDTD") ? DtdProcessing.Prohibit : DtdProcessing.Parse;
			settings.XmlResolver = resolveExternals ? new XmlUrlResolver() : null;
			try
			{
				// Only a COM stream or a string is taken here. Any other source throws an
				// InvalidCastException, which is not caught. MSXML also loads from other sources,
				// such as another DOM document.
				if (xmlSource is UCOMIStream)
				{
					using (XmlReader reader = XmlReader.Create(Streams.ReadAll((UCOMIStream)xmlSource), settings))
						document.Load(reader);
				}
				else
				{
					using (XmlReader reader = XmlReader.Create((string)xmlSource, settings))
						document.Load(reader);
				}
			}
			catch (XmlException e)
			{
				parseError = new ParseError { line = e.LineNumber, linepos = e.LinePosition, reason = e.Message };
				return false;
			}
			// Here parseError becomes null on success. MSXML keeps an error object whose errorCode
			// is zero.
			parseError = null;
			return true;
		}
	}

	public class XSLTemplateClass : IXSLTemplate
	{
		FreeThreadedDOMDocumentClass source;

		public IXMLDOMNode stylesheet
		{
			set { source = (FreeThreadedDOMDocumentClass)value; }
		}

		public IXSLProcessor createProcessor()
		{
			XslCompiledTransform transform = new XslCompiledTransform();
			XsltSettings settings = new XsltSettings(source.property("AllowDocumentFunction"), source.property("AllowXsltScript"));
			transform.Load(source.document, settings, source.resolveExternals ? new XmlUrlResolver() : null);
			return new XSLProcessor(transform);
		}
	}

	class XSLProcessor : IXSLProcessor
	{
		XslCompiledTransform stylesheet;
		XsltArgumentList arguments = new XsltArgumentList();
		XmlDocument source;
		UCOMIStream target;

		internal XSLProcessor(XslCompiledTransform stylesheet)
		{
			this.stylesheet = stylesheet;
		}

		public object input
		{
			set { source = ((FreeThreadedDOMDocumentClass)value).document; }
		}

		public object output
		{
			set { target = (UCOMIStream)value; }
		}

		public void addParameter(string baseName, object parameter, string namespaceURI)
		{
			arguments.AddParam(baseName, namespaceURI, parameter);
		}

		public bool transform()
		{
			MemoryStream result = new MemoryStream();
			stylesheet.Transform(source, arguments, result);
			target.Write(result.ToArray(), (int)result.Length, IntPtr.Zero);
			return true;
		}
	}

	static class Streams
	{
		/// <summary>
		/// Reads a COM stream to its end.
		/// </summary>
		internal static MemoryStream ReadAll(UCOMIStream stream)
		{
			MemoryStream all = new MemoryStream();
			byte[] buffer = new byte[4096];
			IntPtr count = Marshal.AllocHGlobal(4);
			try
			{
				int read;
				do
				{
					stream.Read(buffer, buffer.Length, count);
					read = Marshal.ReadInt32(count);
					all.Write(buffer, 0, read);
				}
				while (read > 0);
			}
			finally
			{
				Marshal.FreeHGlobal(count);
			}
			all.Seek(0, SeekOrigin.Begin);
			return all;
		}
	}
}
