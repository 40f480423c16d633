/*
 * Declares a public class with no state and only an empty parameterless constructor.
 */
#pragma warning disable 1591

namespace Galvavio.DAL
{
	public class ManagedModule
	{
		public ManagedModule()
		{
		}
	}
}

#pragma warning restore 1591
