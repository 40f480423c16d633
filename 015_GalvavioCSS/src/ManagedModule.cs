/*
 * Declares a public class whose only member is a parameterless constructor with an empty body.
 */
namespace Galvavio.CSS
{
    public class ManagedModule
    {
        public ManagedModule()
        {
        }
    }
}
