/*
 * Base class that gives each cash manager client the shared base URL and the user access token
 * when it is constructed.
 */
using Ixriren.Api.Common.WebService;
using Ixriren.Common.Singleton;

namespace Ixriren.Api.CashManager
{
    public abstract class AbstractWebServiceApi<T> : WebApi<T>
    {
        public AbstractWebServiceApi()
        {
            BaseUrl = ApplicationParameters.BaseCashManagerApiUrl;
            Token = IxrirenApiParameters.UserAccessToken;
        }
    }
}
