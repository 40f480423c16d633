/*
 * Holds the version string and the build day, month and year as constants.
 */
namespace Galvavio {
    
    internal class VersionInfo {
        
        public const string Version = "6.6.0.3318";

        public const int BuildDay = 4;
        
        public const int BuildMonth = 11;

        public const int BuildYear = 2011;
    }
}
