using System.IO;
using System.Xml;



namespace Galvavio.Ultrascale {
	/// <summary>
	/// Ignores Close, so the wrapped stream stays open for its owner.
	/// </summary>
	internal class NonCloseableReader : XmlTextReader
	{
		public NonCloseableReader(Stream stm) : base(stm) {
			XmlResolver = null;
		}


		/// <summary>
		/// Noop. It is important that nobody explicitly closes.
		/// </summary>
		public override void Close() {
		}
	}
}
