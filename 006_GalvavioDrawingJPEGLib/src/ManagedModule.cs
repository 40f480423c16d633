namespace Galvavio.Drawing.JPEGLib
{
    /// <summary>
    /// Holds no state; its only member is a public constructor.
    /// </summary>
    public class ManagedModule
    {
        /// <summary>
        /// Performs no initialization when called.
        /// </summary>
        public ManagedModule()
        {
        }
    }
}
