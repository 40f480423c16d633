namespace Galvavio
{
    namespace MFC
    {
        /// <summary>
        /// Empty and unsealed; derived module types inherit only System.Object members.
        /// </summary>
        public class ManagedModule
        {
        }  // ManagedModule
    }  // namespace MFC
}  // namespace Galvavio
