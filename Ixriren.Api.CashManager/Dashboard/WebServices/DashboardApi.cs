/*
 * Dashboard summary client. Each method writes its endpoint into the shared Uri field and fetches
 * a list of KeyValueData wrapped in EncapsulatedData, so after any call the instance's Uri no
 * longer holds the constructor value.
 */
using Ixriren.Api.CashManager.Dashboard.Models;
using Ixriren.Api.Common.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixriren.Api.CashManager.Dashboard.WebServices
{
    public class DashboardApi : AbstractWebServiceApi<KeyValueData>
    {
        public DashboardApi()
        {
            Uri = "api/v2/dashboard";
        }

        public async Task<EncapsulatedData<List<KeyValueData>>> FetchDocumentSummary(string urlparams = null)
        {
            Uri = "api/v2/dashboard/documentsbystatus";
            // Only this method forwards extra URL parameters, passed as the third argument.
            return await FetchData<EncapsulatedData<List<KeyValueData>>>(Uri, null, urlparams);
        }

        public async Task<EncapsulatedData<List<KeyValueData>>> FetchDuesSummary(string type = "supplier")
        {
            // The type is appended as given, so FetchDuesSummary("customer") requests
            // api/v2/dashboard/amountdue/customer.
            Uri = "api/v2/dashboard/amountdue/" + type;
            return await FetchData<EncapsulatedData<List<KeyValueData>>>(Uri, null, null);
        }

        public async Task<EncapsulatedData<List<KeyValueData>>> FetchTurnoverSummary(string type = "purchases")
        {
            Uri = "api/v2/dashboard/turnover/" + type;
            return await FetchData<EncapsulatedData<List<KeyValueData>>>(Uri, null, null);
        }
    }
}
