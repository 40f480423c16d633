/*
 * Compiles an XSLT stylesheet, read from a file path or from a stream, with XslCompiledTransform
 * and applies it to an XML input stream. Every Run overload compiles the stylesheet again on each
 * call, so nothing is cached between calls. Each then hands the compiled stylesheet to run, which
 * builds the argument list and performs the transform.
 */
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Collections;

namespace Galvavio.Ultrascale.NET.Internal
{
	/// <summary>
	/// The IXslTransform of the default engine (XsltEngine.DotNet20), on XslCompiledTransform. The
	/// result comes back rewound, and the Hashtable entries become stylesheet parameters.
	/// </summary>
	internal class DotNetTransform : IXslTransform
	{
		public Stream Run(Stream xml, string xslFilePath, Hashtable parameters)
		{
			return Run(xml, null, xslFilePath, parameters);
		}

		public Stream Run(Stream xml, XmlResolver xmlResolver, string xslFilePath, Hashtable parameters)
		{
			XslCompiledTransform transform = new XslCompiledTransform();
			// A stylesheet loaded from a path always gets a fresh XmlUrlResolver, so its includes
			// resolve next to its own file. The xmlResolver argument only reaches the input
			// reader.
			transform.Load(xslFilePath, XsltSettings.Default, new XmlUrlResolver());
			return run(transform, xml, xmlResolver, parameters);
		}

		public Stream Run(Stream xml, Stream xslStream, Hashtable parameters)
		{
			return Run(xml, null, xslStream, null, parameters);
		}

		public Stream Run(Stream xml, XmlResolver xmlResolver, Stream xslStream, XmlResolver xslResolver, Hashtable parameters)
		{
			XslCompiledTransform transform = new XslCompiledTransform();
			// If xslResolver is null, the includes and imports of a stylesheet loaded from a
			// stream are not resolved.
			transform.Load(XmlReader.Create(xslStream), XsltSettings.Default, xslResolver);
			return run(transform, xml, xmlResolver, parameters);
		}

		private Stream run(XslCompiledTransform transform, Stream xml, XmlResolver xmlResolver, Hashtable parameters)
		{
			XsltArgumentList arguments = new XsltArgumentList();
			if (parameters != null)
			{
				foreach (DictionaryEntry parameter in parameters)
				{
					// The empty namespace makes each key match an unprefixed xsl:param. Keys
					// become names through ToString.
					arguments.AddParam(parameter.Key.ToString(), "", parameter.Value);
				}
			}

			XmlReaderSettings settings = new XmlReaderSettings();
			settings.XmlResolver = xmlResolver;
			Stream result = new MemoryStream();
			transform.Transform(XmlReader.Create(xml, settings), arguments, result);
			result.Seek(0, SeekOrigin.Begin);
			return result;
		}
	}
}
