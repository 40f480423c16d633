/*
 * Holds a data stream, its declared input format and an optional resolver for Engine. The stream
 * is stored by reference, so Engine's reads and seeks move the caller's stream. The path
 * constructor opens the file read-only and shares reads. Only the three-argument constructor sets
 * the resolver that Engine hands to local templates.
 */
using System.IO;
using System.Xml;

namespace Galvavio.Ultrascale
{
	public class XmlDataSource : IDataSource
	{
		Stream              inputStream;
		Engine.InputFormat  inputFormat;
		XmlResolver         xmlResolver;

		public XmlDataSource(string filePath, Engine.InputFormat inputFormat)
		{
			this.inputStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
			this.inputFormat = inputFormat;
		}

		public XmlDataSource(Stream inputStream, Engine.InputFormat inputFormat)
		{
			this.inputStream = inputStream;
			this.inputFormat = inputFormat;
		}

		public XmlDataSource(Stream inputStream, Engine.InputFormat inputFormat, XmlResolver xmlResolver)
		{
			this.inputStream = inputStream;
			this.inputFormat = inputFormat;
			this.xmlResolver = xmlResolver;
		}

		public Stream GetData()
		{
			return inputStream;
		}

		public Engine.InputFormat GetDataFormat()
		{
			return inputFormat;
		}

		internal XmlResolver getResolver()
		{
			return xmlResolver;
		}
	}
}
