using System;  // For .NET System functionality.

namespace Galvavio.SVG
{
    public class ManagedModule
    {
        /// <summary>
        /// Keep this public parameterless constructor; adding other constructors removes the
        /// implicit one.
        /// </summary>
        public ManagedModule()
        {
        }
    }
}
