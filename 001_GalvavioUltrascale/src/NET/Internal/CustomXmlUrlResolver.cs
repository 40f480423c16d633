using System;
using System.IO;
using System.Xml;

namespace Galvavio.Ultrascale.NET.Internal
{
	/// <summary>
	/// Resolves relative addresses against the folder given to the constructor, as the includes of
	/// a form template given as a file path need.
	/// </summary>
	internal class CustomXmlUrlResolver : XmlUrlResolver
	{
		private Uri baseFolder;

		public CustomXmlUrlResolver(string folder)
		{
			// A template path without a folder gives an empty folder: the working folder.
			this.baseFolder = new Uri(Path.GetFullPath(folder.Length == 0 ? "." : folder) + Path.DirectorySeparatorChar);
		}

		public override Uri ResolveUri(Uri baseUri, string relativeUri)
		{
			if (baseUri == null || !baseUri.IsAbsoluteUri)
			{
				return base.ResolveUri(this.baseFolder, relativeUri);
			}
			return base.ResolveUri(baseUri, relativeUri);
		}
	}
}
