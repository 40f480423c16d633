/*
 * Turns input XML into new XML for the renderer, using a template given as a file path or a
 * stream, together with a parameter table, a language ID and a choice of XSLT engine. Transform
 * first checks whether the template is XFD: if so, XFD2XSLConvertor turns it into an XSLT stream;
 * otherwise, creation date and time parameters are added. An IXslTransform is then chosen by
 * engine, with the two external adapters loaded once per process and cached, and run on the
 * rewound streams. Engine.preprocessInputData calls Transform and sniffs the format of its result.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.Globalization;
using Galvavio.Ultrascale.NET.Internal;

namespace Galvavio.Ultrascale
{
	public class LocalDocumentTemplate : DocumentTemplate
	{
		public	Engine.XsltEngine	XSLTEngine = Engine.XsltEngine.DotNet20;

		/// <summary>
		/// Set only by the last constructor. It is used with a template stream and with a converted
		/// XFD stream, but an XFD file path gets a folder-based resolver instead.
		/// </summary>
		private	XmlResolver			resolver;
		/// <summary>
		/// Stream constructors leave the path null and path constructors leave the stream null;
		/// Transform tells the two cases apart this way.
		/// </summary>
		private string				templateFilePath;
		private Stream				templateStream;
		private Stream				languageStream;
		/// <summary>
		/// Shared by all instances and filled under a lock; a failed load leaves it null, so a
		/// later call tries again.
		/// </summary>
		private static Assembly		msxmlAdapterAssembly = null;
		private static Assembly		saxonAdapterAssembly = null;

		////////////////////////////////////////////////////////////////////////////////
		// CONSTRUCTORS
		////////////////////////////////////////////////////////////////////////////////

		public LocalDocumentTemplate(string templateFilePath)
		{
			this.templateFilePath = templateFilePath;
		}

		public LocalDocumentTemplate(string templateFilePath, Hashtable parameters)
			: base(parameters)
		{
			this.templateFilePath	= templateFilePath;
		}

		public LocalDocumentTemplate(string templateFilePath, Engine.XsltEngine xsltEngine)
		{
			this.XSLTEngine			= xsltEngine;
			this.templateFilePath	= templateFilePath;
		}

		public LocalDocumentTemplate(string templateFilePath, string languageId)
			: base(languageId)
		{
			this.templateFilePath	= templateFilePath;
		}

		public LocalDocumentTemplate(string templateFilePath, Hashtable parameters, Engine.XsltEngine xsltEngine) : base(parameters)
		{
			this.XSLTEngine			= xsltEngine;
			this.templateFilePath	= templateFilePath;
		}

		public LocalDocumentTemplate(string templateFilePath, Engine.XsltEngine xsltEngine, string languageId) : base(languageId)
		{
			this.XSLTEngine			= xsltEngine;
			this.templateFilePath	= templateFilePath;
		}

		public LocalDocumentTemplate(	string				templateFilePath,
										Hashtable			parameters,
										Engine.XsltEngine	xsltEngine,
										string				languageId)
			: base(parameters, languageId)
		{
			this.XSLTEngine			= xsltEngine;
			this.templateFilePath	= templateFilePath;
		}

		public LocalDocumentTemplate(	Stream				templateFileStream,
										Hashtable			parameters,
										Engine.XsltEngine	xsltEngine,
										string				languageId,
										Stream				languageStream) : base(parameters, languageId)
		{
			this.XSLTEngine		= xsltEngine;
			this.templateStream	= templateFileStream;
			this.languageStream	= languageStream;
		}

		public LocalDocumentTemplate(	Stream				templateFileStream,
										Hashtable			parameters,
										Engine.XsltEngine	xsltEngine,
										string				languageId,
										Stream				languageStream,
										XmlResolver			resolver) : base(parameters, languageId)
		{
			this.XSLTEngine		= xsltEngine;
			this.templateStream	= templateFileStream;
			this.languageStream	= languageStream;
			this.resolver		= resolver;
		}


		////////////////////////////////////////////////////////////////////////////////
		// INTERNAL METHODS
		////////////////////////////////////////////////////////////////////////////////

		internal Stream Transform(Stream xmlStream, XmlResolver xmlResolver)
		{
			Stream      xsltStream	= null;
			XFD2XSLConvertor convertor = new XFD2XSLConvertor();
			XmlResolver templateResolver = null;

			// An XFD template stream is converted first. A non-XFD stream also reaches the else
			// branch, where the null path makes isXFDFile return false, so stream templates get
			// the date parameters too.
			if (this.templateStream != null && isXFDStream(this.templateStream))
			{
				xsltStream = convertor.convert(this.templateStream, this.LanguageID);
			}
			else
			{
				if (isXFDFile(this.templateFilePath))
				{
					// Relative references in the converted template resolve against the template
					// file's folder; for a template at C:\t\a.xfd, that folder is C:\t.
					templateResolver = new CustomXmlUrlResolver(Path.GetDirectoryName(this.templateFilePath));
					if (resolver != null)
					{
						Log.Warning("Resolver ignored when template file path specified");
					}
					xsltStream = convertor.convert(this.templateFilePath, this.LanguageID);
				}
				else
				{
					// Date parameters are added only for stylesheet runs. Both values come from
					// one clock reading, so local and UTC describe the same instant. A local time
					// of 14:05:09 gives XFCrtLocalTime "14:05:09", in any culture.
					System.DateTime dt		= System.DateTime.Now;
					System.DateTime dtUTC	= dt.ToUniversalTime();

					// The table is filled in place, so a caller's table gains these keys. Each key
					// is added only when missing, so caller-supplied values win, and a second
					// Transform on the same template keeps the first call's values.
					if (Parameters == null)
					{
						Parameters = new System.Collections.Hashtable();
					}

					if (!Parameters.ContainsKey("XFCrtLocalDate"))
					{
						Parameters.Add("XFCrtLocalDate", string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd}", dt));
					}
					if (!Parameters.ContainsKey("XFCrtLocalTime"))
					{
						Parameters.Add("XFCrtLocalTime", string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss}", dt));
					}
					if (!Parameters.ContainsKey("XFCrtLocalDateTime"))
					{
						// Argument {0} is formatted twice, first as date and then as time, joined
						// by a literal T.
						Parameters.Add("XFCrtLocalDateTime", string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd}T{0:HH:mm:ss}", dt));
					}

					if (!Parameters.ContainsKey("XFCrtUTCDate"))
					{
						Parameters.Add("XFCrtUTCDate", string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd}", dtUTC));
					}
					if (!Parameters.ContainsKey("XFCrtUTCTime"))
					{
						Parameters.Add("XFCrtUTCTime", string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss}", dtUTC));
					}
					if (!Parameters.ContainsKey("XFCrtUTCDateTime"))
					{
						Parameters.Add("XFCrtUTCDateTime", string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd}T{0:HH:mm:ss}", dtUTC));
					}
				}
			}


			////////////////////////////////////////////////////////////////////////////////
			// INSTANTIATE AN IXslTransform WHICH IS ACTUALLY DOING THE XSLT WORK
			////////////////////////////////////////////////////////////////////////////////

			IXslTransform   transform = null;
			switch (this.XSLTEngine)
			{
				case Engine.XsltEngine.DotNet20:
				{
					transform = new DotNetTransform();
					break;
				}

				case Engine.XsltEngine.MSXML:
				{
					// Locking on the type serializes the first load, so concurrent calls load the
					// adapter assembly only once.
					lock (GetType())
					{
						if (msxmlAdapterAssembly == null)
						{
							string transformAssemblyName = "Galvavio.Ultrascale.Desktop.Transform.MSXML";
							try
							{
								AssemblyName   name = new AssemblyName();
								name.Name = transformAssemblyName;
								msxmlAdapterAssembly = Assembly.Load(name);
							}
							catch (Exception e)
							{
								throw new Exception(string.Format("Cannot run a transformation using the MSXML engine because {0}.dll could not be loaded.", transformAssemblyName), e);
							}
						}
					}

					// A new transform instance is created by type name on every call, from the
					// cached assembly.
					transform = (IXslTransform)msxmlAdapterAssembly.CreateInstance("Galvavio.Ultrascale.MSXMLTransform");

					break;
				}
					
				case Engine.XsltEngine.Saxon:
				{
					lock (GetType())
					{
						if (saxonAdapterAssembly == null)
						{
							string transformAssemblyName = "Galvavio.Ultrascale.Desktop.Transform.Saxon";
							try
							{
								AssemblyName name = new AssemblyName();
								name.Name = transformAssemblyName;
								saxonAdapterAssembly = Assembly.Load(name);
							}
							catch (Exception e)
							{
								throw new Exception(string.Format("Cannot run a transformation using the Saxon engine because {0}.dll could not be loaded.", transformAssemblyName), e);
							}
						}
					}
					
					transform = (IXslTransform)saxonAdapterAssembly.CreateInstance("Galvavio.Ultrascale.SaxonTransform");
					
					break;
				}
			}

			// restore input stream position
			xmlStream.Seek(0, SeekOrigin.Begin);

			if (xsltStream != null)
			{
				// restore stream position
				xsltStream.Seek(0, SeekOrigin.Begin);

				// A converted XFD file template runs with the folder resolver; a converted XFD
				// stream runs with the resolver field, which is null unless the last constructor
				// set it.
				if (templateResolver != null)
				{
					return transform.Run(xmlStream, xmlResolver, xsltStream, templateResolver, Parameters);
				}
				return transform.Run(xmlStream, xmlResolver, xsltStream, resolver, Parameters);
			}
			else if (this.templateStream != null)
			{
				// restore template stream position
				templateStream.Seek(0, SeekOrigin.Begin);

				return transform.Run(xmlStream, xmlResolver, this.templateStream, this.resolver, this.Parameters);
			}
			else
			{
				// transformation is performed through the template file path
				return transform.Run(xmlStream, this.templateFilePath, this.Parameters);
			}
		}

		/// <summary>
		/// A null or empty path counts as not XFD. Otherwise the file is opened read-only, allowing
		/// other readers, and closed after sniffing; a missing file throws from the FileStream
		/// constructor.
		/// </summary>
		private bool isXFDFile(string filePath)
		{
			if (Util.IsNullOrEmpty(filePath))
			{
				return false;
			}

			using (Stream s	= new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return isXFDStream(s);
			}
		}

		private bool isXFDStream(Stream s)
		{
			// rewind stream
			s.Seek(0, SeekOrigin.Begin);

			// Left undisposed, because disposing the reader would close the template stream that
			// Transform reads afterwards.
			StreamReader sr = new StreamReader(s);
			char[]       c  = new char[1024];
			sr.Read(c, 0, c.Length);
			string chunk = new string(c);

			// Rewound again, so the stream is left at its start rather than where the caller had it.
			s.Seek(0, SeekOrigin.Begin);


			// A literal, case-sensitive match with the xfd prefix, which must appear within the
			// first 1024 characters.
			int i = chunk.IndexOf("<xfd:document");
			if (i != -1)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Turns each pair of hex digits into one byte: "0A1F" gives {0x0A, 0x1F}. With an odd
		/// length, the last Substring throws.
		/// </summary>
		private static byte[] ToByteArray(string HexString)
		{
			int NumberChars = HexString.Length;
			byte[] bytes = new byte[NumberChars/2];
			for (int i=0; i < NumberChars; i += 2)
				bytes[i/2] = Convert.ToByte(HexString.Substring(i, 2), 16);
			return bytes;
		}
	}
}
