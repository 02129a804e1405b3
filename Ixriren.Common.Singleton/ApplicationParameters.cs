/*
 * Holds static, publicly writable base addresses for the service API and its help page.
 */
namespace Ixriren.Common.Singleton
{
    public static class ApplicationParameters
    {
        private static string BaseApiUrl = "https://api.service.example/";
        /// <summary>
        /// Takes BaseApiUrl's value once when the type initializes, which works only because static
        /// initializers run in textual order.
        /// </summary>
        public static string BaseCashManagerApiUrl = BaseApiUrl;
        public static string BaseCashManagerHelpUrl = "https://help.service.example/home/helppage?d=cashmobile&m=mobile";
    }
}
