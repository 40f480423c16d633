/*
 * Runs an XSLT transform through MSXML's COM objects and returns the result as a rewound in-memory
 * stream. Each public Run overload calls the private run, which loads the XML input from a .NET
 * stream and the stylesheet from a file path or a stream. It then builds a template and a
 * processor, passes each parameter as a string, and writes the output through IStreamImpl into a
 * MemoryStream. A load failure becomes an exception that names its source by label. The COM
 * objects created are released in a finally block, whether the transform succeeds or throws.
 */
using System;
using System.Collections;

//MSXML2 must first be imported as a COM object into the Visual Studio project

using System.IO;
using System.Runtime.InteropServices;

using MSXML2;
using System.Xml;

namespace Galvavio.Ultrascale
{
	public class MSXMLTransform : IXslTransform
	{
		#region IXslTransform Members

		public Stream Run(Stream xml, string xslFilePath, Hashtable parameters)
		{
			// The file path doubles as the stylesheet's label in error messages.
			return run(xml, null, xslFilePath, null, null, parameters, "XML Input", xslFilePath);
		}

		public Stream Run(Stream xml, Stream xslStream, Hashtable parameters)
		{
			// A stream has no name, so errors use a fixed label.
			return run(xml, null, null, xslStream, null, parameters, "XML Input", "XSL Stylesheet");
		}

		private Stream run(Stream xml, XmlResolver customXmlResolver, string xslFilePath, Stream xslStream, XmlResolver customXslResolver, Hashtable parameters,
			string xmlBytesID, string xslBytesID)
		{
			MSXML2.IXMLDOMDocument2 xmlDoc = null;
			MSXML2.IXMLDOMDocument2 xslDoc = null;
			MSXML2.IXSLTemplate srcXSLTemplate = null;
			MSXML2.IXSLProcessor srcXSLProcessor = null;
			Stream memoryStream;

			try
			{
				xmlDoc = new MSXML2.FreeThreadedDOMDocumentClass();
				xslDoc = new MSXML2.FreeThreadedDOMDocumentClass();

				xmlDoc.preserveWhiteSpace = true;
				// With async off, load blocks until parsing ends, so its boolean result and
				// parseError can be checked at once.
				xmlDoc.async = false;
				// External references in the input are not fetched, unlike the stylesheet below,
				// which sets resolveExternals to true.
				xmlDoc.resolveExternals = false;
				xmlDoc.setProperty("ProhibitDTD", false);

				if (!xmlDoc.load(new IStreamImpl(xml)))
				{
					if (xmlDoc.parseError != null)
					{
						throw new Exception(string.Format("{0} ({1},{2}): {3}", xmlBytesID, xmlDoc.parseError.line, xmlDoc.parseError.linepos, xmlDoc.parseError.reason));
					}
					else
					{
						throw new Exception("Unknown load error.");
					}
				}

				xslDoc.preserveWhiteSpace = true;
				xslDoc.async = false;
				xslDoc.resolveExternals = true;
				xslDoc.setProperty("ProhibitDTD", false);

				//need this in order for the stylesheet to be able to use the document() function
				xslDoc.setProperty("AllowDocumentFunction", true);

				//need this in order for XSLT transforms to work in which stylesheet contains <msxsl:script> tags
				xslDoc.setProperty("AllowXsltScript", true);

				if (xslStream == null)
				{
					if (!xslDoc.load(xslFilePath))
					{
						if (xslDoc.parseError != null)
						{
							throw new Exception(string.Format("{0} ({1},{2}): {3}", xslBytesID, xslDoc.parseError.line, xslDoc.parseError.linepos, xslDoc.parseError.reason));
						}
						else
						{
							throw new Exception("Unknown load error.");
						}
					}
				}
				else
				{
					if (!xslDoc.load(new IStreamImpl(xslStream)))
					{
						if (xslDoc.parseError != null)
						{
							throw new Exception(string.Format("{0} ({1},{2}): {3}", xslBytesID, xslDoc.parseError.line, xslDoc.parseError.linepos, xslDoc.parseError.reason));
						}
						else
						{
							throw new Exception("Unknown load error.");
						}
					}
				}

				srcXSLTemplate = new MSXML2.XSLTemplateClass();

				// The stylesheet must be assigned before createProcessor, which works from the
				// compiled template.
				srcXSLTemplate.stylesheet = xslDoc;

				srcXSLProcessor = srcXSLTemplate.createProcessor();

				//finally do we have parameters to transform
				if (parameters != null)
				{
					foreach (DictionaryEntry param in parameters)
					{
						// Keys and values go through ToString, so every parameter reaches the
						// stylesheet as a string in no namespace; a null value throws here.
						srcXSLProcessor.addParameter(param.Key.ToString(), param.Value.ToString(), "");
					}
				}

				srcXSLProcessor.input = xmlDoc;

				memoryStream = new MemoryStream();

				// The processor writes its result through the wrapper into memory while transform
				// runs.
				srcXSLProcessor.output = new IStreamImpl(memoryStream);

				srcXSLProcessor.transform();

				// Rewound so the caller reads the result from its first byte.
				memoryStream.Seek(0, SeekOrigin.Begin);
			}
			finally
			{
				//release the unmanaged memory
				if (xmlDoc != null)
				{
					// ReleaseComObject drops each wrapper's COM reference at once rather than at
					// finalization; if anything above threw, the exception continues past the
					// return.
					Marshal.ReleaseComObject(xmlDoc);
				}

				if (xslDoc != null)
				{
					Marshal.ReleaseComObject(xslDoc);
				}

				if (srcXSLTemplate != null)
				{
					Marshal.ReleaseComObject(srcXSLTemplate);
				}

				if (srcXSLProcessor != null)
				{
					Marshal.ReleaseComObject(srcXSLProcessor);
				}

			}

			return memoryStream;
		}

		public Stream Run(Stream xml, XmlResolver xmlResolver, string xslFilePath, Hashtable parameters)
		{
			return run(xml, xmlResolver, xslFilePath, null, null, parameters, "XML Input", xslFilePath);
		}

		public Stream Run(Stream xml, XmlResolver xmlResolver, Stream xslStream, XmlResolver xslResolver, Hashtable parameters)
		{
			return run(xml, xmlResolver, null, xslStream, xslResolver, parameters, "XML Input", "XSL Stylesheet");
		}

		#endregion

	}
}
