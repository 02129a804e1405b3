/*
 * Document clients. DocumentApi lists documents under a purchases, sales or others path and
 * patches one by id. DocumentPurchaseBoxApi targets the box upload path for a type.
 * DocumentPurchaseTransmitApi posts a transmit request.
 */
using Ixriren.Api.CashManager.Documents.Models;
using Ixriren.Api.Common.Models;
using System.Threading.Tasks;

namespace Ixriren.Api.CashManager.Documents.WebServices
{
    public class DocumentApi : AbstractWebServiceApi<Document>
    {
        public const string TypePurchases = "purchases";
        public const string TypeSales = "sales";
        public const string TypeOthers = "others";

        public DocumentApi(string type = TypePurchases)
        {
            Uri = $"api/v2/documents/{type}";
            // The detail path does not include the type, so patching works the same way for every
            // type.
            DetailUri = "api/v2/documents/{0}";
        }

        /// <summary>
        /// The patch response is read as a DataList, and only its first Document is returned.
        /// </summary>
        public async Task<Document> PatchEncapsulatedList(int id, object t)
        { return (await PatchData<DataList<Document>>(FormatedDetailUri(id), t)).Data[0]; }
    }

    public class DocumentPurchaseBoxApi : AbstractWebServiceApi<Document>
    {

        public DocumentPurchaseBoxApi(string type = DocumentApi.TypePurchases)
        {
            Uri = $"api/box/upload/{type}/";
        }
    }

    public class DocumentPurchaseTransmitApi : AbstractWebServiceApi<Document>
    {
        public DocumentPurchaseTransmitApi()
        {
            Uri = "api/documents/transmit/purchases";
        }

        public async Task<string> PostTransmit(object t)
        { return await PostData<string>(Uri, t, null); }
    }
}
