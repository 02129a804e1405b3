/*
 * Checks client-side API rules against fixed inputs: pager arithmetic, the query strings and
 * detail addresses the clients request, filter and validator results, slug building and YouTube
 * link parsing. The network checks point the static ApplicationParameters.BaseCashManagerApiUrl at
 * a local CaptureServer and then look for the decoded addresses it recorded.
 */
using System.Threading.Tasks;
using Acquisition.Modules.Documents;
using Ixriren.Api.CashManager;
using Ixriren.Api.CashManager.Account.WebServices;
using Ixriren.Api.CashManager.Authentication.Models;
using Ixriren.Api.CashManager.Documents.WebServices;
using Ixriren.Api.CashManager.Suppliers.Models;
using Ixriren.Api.CashManager.Suppliers.WebServices;
using Ixriren.Api.Common;
using Ixriren.Api.Common.Models;
using Ixriren.Api.Common.Validators;
using Ixriren.Common.Singleton;
using Xunit;

namespace Acquisition.Tests.Rules
{
    /// <summary>
    /// Sharing this collection with every other class that sets the static API base address stops
    /// them running in parallel and sending requests to each other's server.
    /// </summary>
    [Collection("api address")]
    public class ApiCommonTests
    {
        /// <summary>
        /// Expected rows: page 1 of 50 items at 20 per page is not last and gives next 2; page 3 is
        /// last and gives next 0; an all-zero pager counts as last with next 0; limit 0 with 41
        /// items from page 2 is not last and gives next 3.
        /// </summary>
        [Theory]
        [InlineData(1, 20, 50, false, 2)]
        [InlineData(3, 20, 50, true, 0)]
        [InlineData(0, 0, 0, true, 0)]
        [InlineData(2, 0, 41, false, 3)]
        public void PagerInfoFindsTheNextPage(int page, int limit, int total, bool last, int next)
        {
            var pager = new PagerInfo { Page = page, Limit = limit, Total = total };

            Assert.Equal(last, pager.IsLastPage);
            Assert.Equal(next, pager.NextPage);
        }

        [Fact]
        public async Task FetchDataListAsksForTheNextPageFromThePagerAndKeepsTheFilter()
        {
            using var server = new CaptureServer { Body = "{\"Page\":3,\"Limit\":20,\"Total\":70,\"Data\":[]}" };
            ApplicationParameters.BaseCashManagerApiUrl = server.BaseUrl;
            var filter = new DataFilter();
            filter.Filters.Add(new FilterProperty { property = "type", value = "1" });

            // Passing page 2 asks for the pager's next page, page=3 with start=40 (two pages of 20
            // skipped). The filter is appended after the fixed newest-import-first sort.
            var list = await new SupplierApi().FetchDataList(new PagerInfo { Page = 2, Limit = 20, Total = 70 }, null, filter.AsUrlParams);

            Assert.Contains("/api/suppliers?sort=[{ \"property\":\"importdate\",\"direction\":\"DESC\"}]&page=3&start=40&limit=20&filter=[{\"property\":\"type\",\"value\":\"1\"}]", server.Urls);
            Assert.Equal(3, list.Page);

            // A default pager and an empty filter give only the sort and limit=20, with no page,
            // start or filter parameter.
            await new SupplierApi().FetchDataList(new PagerInfo(), null, new DataFilter().AsUrlParams);
            Assert.Contains("/api/suppliers?sort=[{ \"property\":\"importdate\",\"direction\":\"DESC\"}]&limit=20", server.Urls);
        }

        [Fact]
        public async Task DetailAddressesPutTheIdWhereEachClientSays()
        {
            using var server = new CaptureServer();
            ApplicationParameters.BaseCashManagerApiUrl = server.BaseUrl;

            // Each client places the id differently: suppliers add a trailing slash, the account
            // keeps id 0 in the path, and sales documents use the v2 documents path.
            await new SupplierApi().Fetch(42);
            Assert.Contains("/api/suppliers/42/", server.Urls);
            await new CashManagerAccountApi().FetchEncapsulated(0);
            Assert.Contains("/api/account/0", server.Urls);
            await new DocumentApi(DocumentApi.TypeSales).Fetch(7);
            Assert.Contains("/api/v2/documents/7", server.Urls);
            // No DetailUri: the id follows the list address.
            await new DocumentPurchaseBoxApi().Fetch(5);
            Assert.Contains("/api/box/upload/purchases/5", server.Urls);
        }

        [Fact]
        public void EmptyDataFilterAddsNoParameter()
        {
            // An empty filter gives null, not an empty string.
            Assert.Null(new DataFilter().AsUrlParams);
        }

        /// <summary>
        /// Plus tags and mixed case are accepted; a missing top-level domain, a space in the local
        /// part or an empty local part is rejected.
        /// </summary>
        [Theory]
        [InlineData("jane.doe@example.com", true)]
        [InlineData("Jane+tag@Sub.Example.org", true)]
        [InlineData("jane@example", false)]
        [InlineData("jane doe@example.com", false)]
        [InlineData("@example.com", false)]
        public void EmailValidatorAcceptsOnlyWholeAddresses(string email, bool valid)
        {
            Assert.Equal(valid, EmailValidator.Validate(email));
        }

        /// <summary>
        /// Failing names come back in the order username, then password. Whitespace-only and null
        /// values both fail, and so does a user name cut off after the @.
        /// </summary>
        [Theory]
        [InlineData("jane@example.com", "secret", new string[0])]
        [InlineData("jane@", "secret", new[] { "username" })]
        [InlineData("  ", " ab ", new[] { "username", "password" })]
        [InlineData(null, null, new[] { "username", "password" })]
        public void SignInNamesItsFailingFields(string user, string password, string[] failing)
        {
            Assert.Equal(failing, new SignIn { username = user, password = password }.Validate());
        }

        /// <summary>
        /// French identifier lengths are checked when the country is FR in any letter case, so the
        /// fr row fails siren, siret and notva while the same values pass under DE. A blank country
        /// fails only country, and IsValid must agree with an empty failure list.
        /// </summary>
        [Theory]
        [InlineData("Acme", "FR", "123456789", "12345678901234", "FR123456789", new string[0])]
        [InlineData("", "FR", null, null, null, new[] { "name" })]
        [InlineData("Acme", "fr", "1234", "123", "FR1", new[] { "siren", "siret", "notva" })]
        [InlineData("Acme", "DE", "1234", "123", "DE1", new string[0])]
        [InlineData("Acme", " ", null, null, null, new[] { "country" })]
        public void SupplierValidatesFrenchIdentifiersOnly(string name, string country, string siren, string siret, string vat, string[] failing)
        {
            var supplier = new Supplier { Name = name, Country = country, Siren = siren, Siret = siret, NoTva = vat };

            Assert.Equal(failing, supplier.Validate());
            Assert.Equal(failing.Length == 0, supplier.IsValid);
        }

        /// <summary>
        /// Accents are dropped, apostrophes vanish without leaving a gap, runs of spaces or symbols
        /// collapse to one hyphen, and the third row is cut to exactly 45 characters.
        /// </summary>
        [Theory]
        [InlineData("Élève  à l'école", "eleve-a-lecole")]
        [InlineData("Facture -- n° 12 / 2024", "facture-n-12-2024")]
        [InlineData("a very long title that goes well past the forty five characters", "a-very-long-title-that-goes-well-past-the-for")]
        public void GenerateSlugKeepsLowerCaseWordsJoinedByHyphens(string phrase, string slug)
        {
            Assert.Equal(slug, phrase.GenerateSlug());
        }

        /// <summary>
        /// Watch, short-link and embed addresses yield the same id. A link from another site gives
        /// an empty id and a null cover, while a found id maps to its hqdefault image address.
        /// </summary>
        [Theory]
        [InlineData("https://www.youtube.com/watch?v=dQw4w9WgXcQ", "dQw4w9WgXcQ")]
        [InlineData("https://youtu.be/dQw4w9WgXcQ", "dQw4w9WgXcQ")]
        [InlineData("https://www.youtube.com/embed/dQw4w9WgXcQ", "dQw4w9WgXcQ")]
        [InlineData("https://vimeo.com/123", "")]
        public void YoutubeFindsTheVideoIdAndCover(string url, string id)
        {
            Assert.Equal(id, Youtube.GetYoutubeId(url));
            Assert.Equal(id == "" ? null : "http://img.youtube.com/vi/" + id + "/hqdefault.jpg", Youtube.GetYoutubeCover(url));
        }
    }
}
