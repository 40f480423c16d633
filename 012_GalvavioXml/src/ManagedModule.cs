/*
 * Declares a public class whose only member is an empty parameterless constructor, so instances
 * hold no state.
 */
namespace Galvavio.Xml
{
    public class ManagedModule
    {
        public ManagedModule()
        {

        }
    }
}
