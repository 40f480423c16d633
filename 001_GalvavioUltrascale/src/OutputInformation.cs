/*
 * Holds three public fields, which start as not zipped, zero pages and no notification target.
 */
using Galvavio.Ultrascale;

namespace Galvavio.Ultrascale
{
	public class OutputInformation
	{

		public IServerNotificationEvents NotificationEvents;
		public bool IsZipped;
		public int PageCount;

		public OutputInformation()
		{
			IsZipped = false;
			PageCount = 0;
		}

	}

}
