/*
 * Declares a public class whose only member is an empty parameterless constructor.
 */
namespace Galvavio.PDFGraphics
{
        public class ManagedModule
        {
        public ManagedModule()
        {
        }
        };
}
