/*
 * Wraps XFD2XSLConvertor for callers that pass either a stream or a file path. Each method copies
 * the converter's output stream into the caller's xslStream and then rewinds xslStream to 0. The
 * attributes hide the class and both methods from designers and from code completion.
 */
using System;
using System.IO; 

namespace Galvavio.Ultrascale
{
    [Obsolete()]
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class Transform
    {
        [Obsolete("Use class Galvavio.Ultrascale.XFD2XSLConvertor" )]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        public static void ConvertXFDtoXSL( Stream xfdStream, string languageID, Stream languageStream, Stream xslStream)
        {
            // Both streams must support Seek. Rewinding xslStream does not truncate it, so any
            // bytes past the copied length stay in it.
            xfdStream.Seek(0, SeekOrigin.Begin);
            xslStream.Seek(0, SeekOrigin.Begin);
            XFD2XSLConvertor convTool = new XFD2XSLConvertor();

            Stream oStm = convTool.convert( xfdStream, languageID );

            writeStreamToStream(oStm, xslStream);
            xslStream.Seek(0, SeekOrigin.Begin);
        }

        [Obsolete()]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        public static void ConvertXFDtoXSL(string xfdFilePath, string languageID, Stream xslStream)
        {
            // Only xslStream is rewound here, because the input is a file path and not a stream.
            xslStream.Seek(0, SeekOrigin.Begin);
            XFD2XSLConvertor convTool = new XFD2XSLConvertor();
            Stream oStm = convTool.convert(xfdFilePath, languageID);
                
            writeStreamToStream(oStm, xslStream);
            xslStream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Copies in 1024-byte chunks from the input's current position until Read returns 0. For
        /// example, 2500 bytes arrive as reads of 1024, 1024 and 452, then 0.
        /// </summary>
        private static void writeStreamToStream(Stream inputStream, Stream outputStream)
        {
            byte[] buffer = new byte[1024];

            while (true)
            {
                int read = inputStream.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                    break;
                outputStream.Write(buffer, 0, read);

            }
        }


        
    }
}
