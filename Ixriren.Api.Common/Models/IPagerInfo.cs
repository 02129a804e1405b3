/*
 * Paging contract with settable page, size and total, plus derived IsLastPage and NextPage values.
 */
namespace Ixriren.Api.Common.Models
{
    public interface IPagerInfo
    {
        int Page { get; set; }
        int Limit { get; set; }
        int? Start { get; set; }
        int Total { get; set; }
        bool IsLastPage { get; }
        int NextPage { get; }
    }
}
