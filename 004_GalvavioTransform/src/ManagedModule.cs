/*
 * Declares an empty class with only a parameterless constructor that does nothing.
 */
using System.Reflection.Emit;
using System.Drawing.Imaging;

using Microsoft.VisualC;

namespace Galvavio.Transform
{
    public class ManagedModule
    {
        public ManagedModule()
        { }
    }
}
