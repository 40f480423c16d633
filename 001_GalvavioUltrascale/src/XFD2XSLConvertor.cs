using System.IO;
using System.Linq;
using System.Xml;

namespace Galvavio.Ultrascale
{
	/// <summary>
	/// Converts a form template (root xfd:document) to an XSLT stylesheet with one template
	/// matching "/", whose body is the children of the form template's root.
	/// </summary>
	public class XFD2XSLConvertor
	{
		private const string XSLNS = "http://www.w3.org/1999/XSL/Transform";

		/// <summary>
		/// The stream is read from its current position and left open.
		/// </summary>
		public Stream convert(Stream xfdStream)
		{
			return convert(xfdStream, null);
		}

		/// <summary>
		/// With a languageID, elements whose xml:lang names another language are left out.
		/// </summary>
		public Stream convert(string filePath, string languageID)
		{
			using (Stream s = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return convert(s, languageID);
			}
		}

		internal Stream convert(Stream xfdStream, string languageID)
		{
			XmlDocument xfd = new XmlDocument();
			xfd.PreserveWhitespace = true;
			xfd.Load(xfdStream);

			XmlDocument xsl = new XmlDocument();
			xsl.PreserveWhitespace = true;
			XmlElement stylesheet = xsl.CreateElement("xsl", "stylesheet", XSLNS);
			stylesheet.SetAttribute("version", "1.0");
			// The namespaces declared on the form template's root stay in scope for its children.
			foreach (XmlAttribute attribute in xfd.DocumentElement.Attributes)
			{
				if (attribute.NamespaceURI == "http://www.w3.org/2000/xmlns/")
				{
					stylesheet.Attributes.Append((XmlAttribute)xsl.ImportNode(attribute, true));
				}
			}
			xsl.AppendChild(stylesheet);

			XmlElement template = xsl.CreateElement("xsl", "template", XSLNS);
			template.SetAttribute("match", "/");
			stylesheet.AppendChild(template);
			foreach (XmlNode child in xfd.DocumentElement.ChildNodes)
			{
				template.AppendChild(xsl.ImportNode(child, true));
			}

			if (!Util.IsNullOrEmpty(languageID))
			{
				XmlNodeList tagged = template.SelectNodes(".//*[@xml:lang]", new XmlNamespaceManager(xsl.NameTable));
				foreach (XmlElement node in tagged.Cast<XmlElement>().ToList())
				{
					if (node.GetAttribute("xml:lang") != languageID)
					{
						node.ParentNode.RemoveChild(node);
					}
				}
			}

			MemoryStream result = new MemoryStream();
			xsl.Save(result);
			result.Seek(0, SeekOrigin.Begin);
			return result;
		}
	}
}
