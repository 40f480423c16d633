/*
 * Declares a public class with no state and only an empty parameterless constructor.
 */
namespace Galvavio.GdiPlusGraphics
{
    public class ManagedModule
    {
        public ManagedModule()
        {
        }
    }
}
