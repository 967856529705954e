/*
 * Keeps the application logic for cart helpers; SetAppLogic replaces it for the whole process.
 */
namespace Core.ShoppingCartLogic
{
    public static class ShoppingCartHelper
    {
        private static ApplicationLogic _applicationLogic;

        public static void SetAppLogic(ApplicationLogic applicationLogic)
        {
            _applicationLogic = applicationLogic;
        }
    }
}
