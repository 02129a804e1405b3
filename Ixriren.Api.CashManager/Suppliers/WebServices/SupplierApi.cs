/*
 * Supplier client whose detail path puts the id placeholder between slashes and ends with a
 * trailing slash.
 */
using Ixriren.Api.CashManager.Suppliers.Models;
using Ixriren.Api.Common.Models;

namespace Ixriren.Api.CashManager.Suppliers.WebServices
{
    public class SupplierApi : AbstractWebServiceApi<Supplier>
    {
        public SupplierApi()
        {
            Uri = "api/suppliers";
            DetailUri = Uri + "/{0}/";
        }
    }
}
