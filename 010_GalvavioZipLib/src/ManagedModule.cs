/*
 * Declares a public class that has no fields, methods or constructors.
 */
namespace Galvavio.ZipLib
{
    public class ManagedModule
    {
    }
}
