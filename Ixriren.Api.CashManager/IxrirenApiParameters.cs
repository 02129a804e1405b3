/*
 * Process-wide mutable session values; AbstractWebServiceApi copies UserAccessToken into each
 * client it constructs.
 */
using Ixriren.Common.Singleton;

namespace Ixriren.Api.CashManager
{
   public class IxrirenApiParameters
   {
      public static string UserAccessToken;
      public static string UserRefreshToken;
      public static string UserExpires;
      public static string UserEmail;
   }
}
