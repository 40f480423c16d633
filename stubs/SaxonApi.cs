// Stand-in for Saxon.Api (not served by NuGet), with only the types and members that 003
// (SaxonTransform) calls, doing the work with System.Xml.Xsl (XSLT 1.0).
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace Saxon.Api
{
	public enum WhitespacePolicy
	{
		PreserveAll,
		StripAll
	}

	public class Processor
	{
		/// <summary>
		/// Resolves the stylesheets' includes and imports.
		/// </summary>
		public XmlResolver XmlResolver { get; set; }

		public DocumentBuilder NewDocumentBuilder()
		{
			return new DocumentBuilder();
		}

		public XsltCompiler NewXsltCompiler()
		{
			return new XsltCompiler(XmlResolver ?? new XmlUrlResolver());
		}
	}

	public class XdmNode
	{
		internal XmlDocument document;
	}

	public class DocumentBuilder
	{
		public XmlResolver XmlResolver { get; set; }
		public Uri BaseUri { get; set; }
		public WhitespacePolicy WhitespacePolicy { get; set; }

		/// <summary>
		/// With StripAll, whitespace-only text nodes are left out of the tree.
		/// </summary>
		public XdmNode Build(XmlReader reader)
		{
			XdmNode node = new XdmNode();
			node.document = new XmlDocument();
			node.document.XmlResolver = XmlResolver;
			node.document.PreserveWhitespace = WhitespacePolicy != WhitespacePolicy.StripAll;
			node.document.Load(reader);
			return node;
		}
	}

	public class XsltCompiler
	{
		XmlResolver resolver;

		internal XsltCompiler(XmlResolver resolver)
		{
			this.resolver = resolver;
		}

		public XsltExecutable Compile(Uri uri)
		{
			XslCompiledTransform transform = new XslCompiledTransform();
			transform.Load(uri.AbsoluteUri, XsltSettings.Default, resolver);
			return new XsltExecutable(transform);
		}

		public XsltExecutable Compile(Stream stream)
		{
			XslCompiledTransform transform = new XslCompiledTransform();
			transform.Load(XmlReader.Create(stream), XsltSettings.Default, resolver);
			return new XsltExecutable(transform);
		}
	}

	public class XsltExecutable
	{
		XslCompiledTransform transform;

		internal XsltExecutable(XslCompiledTransform transform)
		{
			this.transform = transform;
		}

		public XsltTransformer Load()
		{
			return new XsltTransformer(transform);
		}
	}

	public class QName
	{
		internal string uri, local;

		/// <summary>
		/// This stub drops the prefix. Saxon's QName keeps it, though name equality, and so
		/// parameter matching, rests only on the namespace URI and local name.
		/// </summary>
		public QName(string prefix, string uri, string local)
		{
			this.uri = uri;
			this.local = local;
		}
	}

	public class XdmValue
	{
		internal object value;
	}

	public class XdmAtomicValue : XdmValue
	{
		public XdmAtomicValue(string value)
		{
			this.value = value;
		}
	}

	public class Serializer
	{
		internal Stream output;

		public void SetOutputStream(Stream stream)
		{
			output = stream;
		}
	}

	public class XsltTransformer
	{
		XslCompiledTransform transform;
		XsltArgumentList arguments = new XsltArgumentList();

		internal XsltTransformer(XslCompiledTransform transform)
		{
			this.transform = transform;
		}

		public XdmNode InitialContextNode { get; set; }

		public void SetParameter(QName name, XdmValue value)
		{
			arguments.AddParam(name.local, name.uri, value.value);
		}

		public void Run(Serializer serializer)
		{
			transform.Transform(InitialContextNode.document, arguments, serializer.output);
		}
	}
}
