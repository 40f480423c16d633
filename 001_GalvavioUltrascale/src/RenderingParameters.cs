using System;
using System.IO;
using System.Collections;
using System.ComponentModel;

namespace Galvavio.Ultrascale
{
	/// <summary>
	/// Object containing the parameters for a rendering job.
	/// </summary>
	public class RenderingParameters
	{
		/// <summary>
		/// Input format.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("Use the OutputFormat property instead.")]
		public Engine.InputFormat InputFormat;

		/// <summary>
		/// Desired rendering output format.
		/// </summary>
		public Engine.OutputFormat OutputFormat;

		/// <summary>
		/// Enters the user name to the HTTP authentication provider, to the AJAX client or to the connection 
		/// pool. 
		/// </summary>
		/// <value>A string parameter that contains the user name used. </value>
		public string UserName = "";

		/// <summary>
		/// HTTP authentication provider, AJAX client or connection pool password field.
		/// </summary>
		/// <value>A string parameter that contains the password used. </value>
		public string Password = "";

		/// <summary>
		/// The URL address for the location of the linked resources in the document.
		/// </summary>
		/// <value>A string parameter that contains the base url.</value>
		public string BaseUrl = "";

		/// <summary>
		/// Template Stream
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("Use the Template property instead.")]
		public System.IO.Stream TemplateStream = null;

        /// <summary>
        /// Template file object
        /// </summary>
        public DocumentTemplate Template;

		/// <summary>
		/// Auto Layout mode
		/// </summary>
		/// <value>Number of rows displayed automatically</value>
		public int AutoLayoutRowCount = 100;

		/// <summary>
		/// XSLT engine.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[Obsolete("No longer used.")]
		public Engine.XsltEngine XSLTEngine = Engine.XsltEngine.MSXML;

		/// <summary>
		/// Identifies the selected XSL-FO rendering mode that will be employed: Page-by-page or DOM.
		/// </summary>
		/// <value>A bool parameter that when false it indicates that the DOM-based rendering mode is employed for the XSL-FO input data;  
		/// a bool parameter that when true - the Page-by-page mode is employed.</value>
		public bool PageByPage = true;

		/// <summary>
		/// Perform layout 
		/// </summary>
		public bool PerformLayout = true;

		/// <summary>
		/// Identifies if document preloading is to be employed with a XSL-FO input data.
		/// </summary>
		/// <value>A bool parameter that when true indicates if document pre-loading takes place; if false 
		/// - page-by-page loading is performed for the output.</value>
		public bool PreloadDocument = false;

		/// <summary>
		/// Indicates the identifier of language used by the server component.
		/// </summary>
		/// <value>A string parameter that contains the Language used.</value>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[Obsolete("Use the RenderingFeedback.CustomFeedbackContext parameter instead.")]
		public string LanguageID = "";

		/// <summary>
		/// Language stream
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[Obsolete("Use the RenderingFeedback.SetLanguageFile() method instead.")]
		public System.IO.Stream LanguageStream = null;

		/// <summary>
		/// The level of zooming of the page preview. 
		/// </summary>
		/// <value>A float parameter that specifies the zoom level as percentage.  
		/// The default value is 100.0.</value>
		public float ZoomFactor = 100;

		/// <summary>
		///  Indicates the minimum width (in pixels) of an image.
		/// </summary>
		/// <value>An interger that specifies the minimum width of an image in pixels. 
		/// The default value is -1 (no scaling).</value>
		public int ImageScaleWidth = -1;

		/// <summary>
		///  Indicates the minimum height (in pixels) of an image.
		/// </summary>
		/// <value>An integer that specifies the minimum height of an image in pixels. 
		/// The default value is -1 (no scaling).</value>
		public int ImageScaleHeight = -1;

		/// <summary>
		/// Options that will be used for the rendering of HTML documents. These options
		/// will be used also for the preview of the XSL-FO documents.
		/// </summary>
		/// <value>A HtmlInputSettings object that contains additional preferences for the entire process.</value> 
		public Engine.HtmlInputSettings HtmlInputSettings = new Galvavio.Ultrascale.Engine.HtmlInputSettings();

		/// <summary>
		/// Indicates the identifier of a template stored on server side.
		/// </summary>
		/// <value>A string parameter that contains the ID of the Template.</value>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[Obsolete("Use the Template property instead.")]
		public string ServerTemplateID = "";

		/// <summary>
		/// Specifies the index of the page to preview.
		/// </summary>
		/// <value>An integer parameter that indicates which page to preview; when it is -1 it indicates that all pages will be displayed.</value>
		public int PageIdx = -1;

		/// <summary>
		/// Destination directory path.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[Obsolete("Use the RenderingFeedback.OutputDirectory property instead.")]
		public string OutputPrintFile = "";

		/// <summary>
		/// Obsolete parameter.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[Obsolete("Obsolete parameter. It is not used anymore.")]
		public bool useResolverThread = true;

		/// <summary>
		/// Compression algorithm for JPEG Images
		/// </summary>
		public  Engine.CompressionAlgorithm CompressionAlgorithm;

		/// <summary>
		/// For GIF,TIFF,PDF,PCL,AFP,PS, etc. printing
		/// </summary>
		/// <value>An integer parameter specifying the X-axis resolution of the PNG, GIF, TIFF, BMP, PCL, PS and AFP documents.</value>
		public int XResolution;

		/// <summary>
		/// For GIF,TIFF,PDF,PCL,AFP,PS, etc... printing
		/// </summary> 
		/// <value>An integer parameter specifying the Y-axis resolution of the PNG, GIF, TIFF, BMP, PCL, PS and AFP documents.</value>
		public int YResolution;

		/// <summary>
		/// Indicates the name of the printer that will be used for direct printing.
		/// </summary>
		/// <value>A string parameter that contains the printer name.</value>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[Obsolete("Use the RenderingFeedback.PrinterName parameter instead.")]
		public string PrinterName = "";

		/// <summary>
		/// SmoothingMode
		/// </summary>
		public  Engine.SmoothingMode SmoothingMode;

		/// <summary>
		/// Sets the type of endpoint that will be used for resolving 
		/// ids to references to images. 
		/// </summary>
		/// <value>A enum parameter that defines the type of the image reference resolver.</value>
		public Engine.ReferenceResolverType ReferenceResolverType;

	    /// <summary>
		/// Printer Settings Object.
		/// </summary>
		public Engine.PrinterSettings PrinterSettings = new Galvavio.Ultrascale.Engine.PrinterSettings();

		/// <summary>
		/// Text Output Settings object
		/// </summary>
		public Engine.TxtOutputSettings TextOutputSettings = new Galvavio.Ultrascale.Engine.TxtOutputSettings();


		/// <summary>
		/// Indicates the ImageTransparency for PNG image.
		/// </summary>
		/// <value>A bool parameter that indicates if to be taken into account the page transparency.</value>
		public bool ImageTransparentBackground;

		/// <summary>
		/// Defines the input bytes identifier.
		/// </summary>
		/// <value>A string parameter that contains the identifier.</value>
		public string InputBytesID = "";

		/// <summary>
		/// The identifier of the Output Bytes
		/// </summary>
		public string OutputBytesID = "";

		/// <summary>
		/// XSLT parameters.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[Obsolete("Not used in current rendering engine version.")]
		public Hashtable XsltParameters = null;

		/// <summary>
		/// Defines the level of handling of the image errors.
		/// </summary>
		/// <value>A enum parameter that defines how to deal with image errors.</value>
		public Engine.ImageErrorsHandlingMode ImageErrorsHandlingMode = Engine.ImageErrorsHandlingMode.IgnoreAndDisplayImageNotFound;

		/// <summary>
		/// Specifies the PDF encryption strength.
		/// </summary>
		/// <value>A integer parameter that specifies the PDF encryption strength.</value>
		public int PDFEncryptionStrength = 40;

		/// <summary>
		/// This is the PDF flags output property that is expected to indicate 
		/// different PDF behaviour in certain situations.
		/// </summary>
		/// <value>A int parameter indicating the additional PDF document creation parameters used by the server component.</value>
		public Engine.PDFFlags PDFOutputFlags;

		/// <summary>
		/// PDF user password.
		/// </summary>
		/// <value>A string parameter that specifies the PDF Open password.</value>
		public string PDFUserPassword = "";

		/// <summary>
        /// PDF owner password.
        /// </summary>
        /// <value>A string parameter that specifies the PDF Modify password.</value>
		public string PDFOwnerPassword = "";

		/// <summary>
        /// PDF output permissions.
        /// </summary>
        /// <value>A PDFPermissionFlags value that represents the PDF output permissions.</value>
		public Engine.PDFPermissionFlags PDFOutputPermissionFlags;

		/// <summary>
		/// Compression type that is employed for the images applied on PDF output.
		/// </summary>
		public Engine.PDFImageCompression PDFImageCompression = Engine.PDFImageCompression.JPEG;

		/// <summary>
		/// Additional flags that are to be employed for AFP output.
		/// </summary>
		/// <value>A int parameter specifying AFP output special flags.</value>
		public Engine.AFPFlags AFPOutputFlags = Engine.AFPFlags.UseNativeRasterFonts;

		/// <summary>
		/// HTML output settings
		/// </summary>
		public Galvavio.Ultrascale.Engine.HtmlOutputSettings HtmlOutputSettings = new Engine.HtmlOutputSettings();

		/// <summary>
		/// Identifies the merge context ID.
		/// </summary>
		/// <value>A string parameter that specifies the merge context.</value>
		public string MergeContextID = null;

		/// <summary>
		/// Specified if to inform server side to delete the merge context after rendering.
		/// </summary>
		public bool IsLastDocumentInMergeContext = false;

		/// <summary>
		/// Specifies the amount of time to wait without any activity before to invalidate the merge context.
		/// </summary>
		public int MaxMergeContextInactivityTTL = 120;


		/// <summary>
		/// Rendering Feedback object
		/// </summary>
		public Engine.RenderingFeedback RenderingFeedback;

        /// <summary>
        /// Instructs the server processing engine if it should perform only pagination and page count is required instead of performing full rendering.
        /// </summary>
        public bool ComputePageCountOnly = false;
	}
}
