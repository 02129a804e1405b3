/*
 * Clients for the account endpoints. CashManagerAccountApi addresses one account by id through a
 * {0} placeholder in DetailUri and reads or replaces it wrapped in EncapsulatedData.
 * CashManagerUserAccountApi uses a single path for both list and detail.
 */
using Ixriren.Api.CashManager.Account.Models;
using Ixriren.Api.Common.Models;
using System.Threading.Tasks;

namespace Ixriren.Api.CashManager.Account.WebServices
{
    public class CashManagerAccountApi : AbstractWebServiceApi<CashManagerAccount>
    {
        public CashManagerAccountApi()
        {
            Uri = "api/account";
            DetailUri = Uri + "/{0}";
        }

        public async Task<EncapsulatedData<CashManagerAccount>> FetchEncapsulated(int id)
        { return await FetchData<EncapsulatedData<CashManagerAccount>>(FormatedDetailUri(id), null, null); }

        public async Task<EncapsulatedData<CashManagerAccount>> PutEncapsulated(int id, object data) { return await PutData<EncapsulatedData<CashManagerAccount>>(FormatedDetailUri(id), data); }
    }

    public class CashManagerUserAccountApi : AbstractWebServiceApi<CashManagerUserAccount>
    {
        public CashManagerUserAccountApi()
        {
            Uri = "api/useraccount";
            // There is no placeholder here, so the detail path does not vary with an id.
            DetailUri = Uri;
        }
    }
}
