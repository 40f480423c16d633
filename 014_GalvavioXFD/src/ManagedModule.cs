/*
 * Declares a public class with only an empty parameterless constructor and no state.
 */
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Galvavio.XFD
{
	public class ManagedModule
	{
		/// <summary>
		/// Default .Ctor
		/// </summary>
		public ManagedModule()
		{
		}
	}
}
