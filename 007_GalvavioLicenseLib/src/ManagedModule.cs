/*
 * Declares a stateless public class whose only member is an empty public constructor.
 */
using Microsoft.VisualC;

namespace Galvavio.LicenseLib {
    public class ManagedModule {
        public ManagedModule() {
        }
    }
}
