/*
 * Runs an XSL transformation with Saxon over an XML input stream, taking the stylesheet either as
 * a file path or as a stream, with optional resolvers and parameters. Every public overload passes
 * its arguments to the private run method. That method parses the input into a Saxon tree,
 * compiles the stylesheet, sets the parameters, and serializes the result into a memory stream
 * that is rewound before being returned.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using Saxon.Api;


namespace Galvavio.Ultrascale {

	/// <summary>
	/// Implements an XSL transformation with Saxon.
	/// </summary>
	public class SaxonTransform : IXslTransform {

		public Stream Run(Stream xml, XmlResolver xmlResolver, string xslFilePath, Hashtable parameters) {
			// With a file path, the path itself is passed as the stylesheet's label.
			return run(xml, xmlResolver, xslFilePath, null, null, parameters, "XML Input", xslFilePath);
		}


		public Stream Run(Stream xml, XmlResolver xmlResolver, Stream xslStream, XmlResolver xslResolver, Hashtable parameters) {
			return run(xml, xmlResolver, null, xslStream, xslResolver, parameters, "XML Input", "XSL Stylesheet");
		}


		public Stream Run(Stream xml, string xslFilePath, Hashtable parameters) {
			return run(xml, null, xslFilePath, null, null, parameters, "XML Input", xslFilePath);
		}


		public Stream Run(Stream xml, Stream xslStream, Hashtable parameters) {
			return run(xml, null, null, xslStream, null, parameters, "XML Input", "XSL Stylesheet");
		}


        private Stream run(Stream xml, XmlResolver xmlResolver, string xslFilePath, Stream xslStream, XmlResolver xslResolver, Hashtable parameters, string xmlBytesID, string xslBytesID) {
            // Workaround: Must use a dir, not a file, as this is resolved against XmlPath:
            string cd = "file:///" + Path.GetFullPath(".");
            cd = cd.Replace("\\", "/");
            Uri xmlPath = new Uri(cd, UriKind.Absolute);
            Processor p = new Processor();
            if ( xslResolver != null ) {
                p.XmlResolver = xslResolver;
            }

            DocumentBuilder builder = p.NewDocumentBuilder();
            if ( xmlResolver != null ) {
                builder.XmlResolver = xmlResolver;
            }
            // Relative references in the input resolve against the current directory.
            builder.BaseUri = xmlPath;
            // Whitespace-only text nodes are dropped from the input tree.
            builder.WhitespacePolicy = WhitespacePolicy.StripAll;
            // Close on this reader does nothing, so the caller's xml stream stays open after
            // Build.
            NonCloseableReader r = new NonCloseableReader(xml);
            if ( xmlResolver != null ) {
                r.XmlResolver = xmlResolver;
            }

            XdmNode input = builder.Build(r);
            XsltExecutable exec;
            if ( xslStream == null ) {
                // A relative stylesheet path resolves against the current directory, because the
                // Uri constructor used next needs an absolute path.
                xslFilePath = Path.GetFullPath(xslFilePath);
                XsltCompiler comp = p.NewXsltCompiler();
                Uri xslPath = new Uri(xslFilePath);
                exec = comp.Compile(xslPath);
            } else {
                XsltCompiler comp = p.NewXsltCompiler();
                exec = comp.Compile(xslStream);
            }
            XsltTransformer transformer = exec.Load();
            transformer.InitialContextNode = input;
            if ( parameters != null ) {
                foreach ( DictionaryEntry e in parameters ) {
                    // Each key becomes a QName with no namespace, and each value is passed as a
                    // string atomic value.
                    transformer.SetParameter(new QName("", "", e.Key.ToString()), new XdmAtomicValue(e.Value.ToString()));
                }
            }
                Serializer serializer = new Serializer();
                    Stream ostream = new MemoryStream();
                serializer.SetOutputStream(ostream);
            transformer.Run(serializer);
            // Rewinding lets the caller read the output from its first byte.
            ostream.Seek(0, SeekOrigin.Begin);
            return ostream;
        }
    }
}
