using System.Runtime.InteropServices;

namespace Galvavio.Ultrascale
{
	/// <summary>
	/// What Engine.renderInproc hands to the native renderer, passed as a pointer to this
	/// structure. The field order is part of that contract.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal class InprocRenderingParams
	{
		public int		inputFormat;
		public int		outputFormat;
		public string	baseUrl;
		public string	licenseKey;

		public int		pdfFlags;
		public int		pdfPermissionFlags;
		public int		encryptionStrength;
		public string	pdfUserPassword;
		public string	pdfOwnerPassword;
		public string	printerName;
		public string	mergeContextID;
		public int		isLastDocumentInMergeContext;
		public int		preloadDocument;
		public int		imageErrorsHandlingMode;
	}
}
