/*
 * Holds the build's date parts and version string as constants.
 */
using System;

namespace Galvavio
{
	class VersionInfo
	{
		public const int BuildDay = 4;
		public const int BuildMonth = 11;
		public const int BuildYear = 2011;
		public const string Version = "6.6.0.3318";
	}
}
