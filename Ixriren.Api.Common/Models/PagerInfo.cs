/*
 * Paging state whose Limit reads as 20 when it is zero or unset, and whose last-page test compares
 * Page times Limit with Total.
 */
namespace Ixriren.Api.Common.Models
{
    public class PagerInfo : IPagerInfo
    {
        public int Page { get; set; }
        private int _limit;
        public int Limit { get { return (_limit == 0) ? 20 : _limit; } set { _limit = value; } }
        public int? Start { get; set; }
        public int Total { get; set; }

        public bool IsLastPage
        {
            get { return (Page * Limit) >= Total; }
        }

        public int NextPage
        {
            // Example: Page 2, Limit 20 and Total 45 give 40 < 45, so NextPage is 3; a result of 0
            // means there is no next page.
            get { return IsLastPage ? 0 : Page + 1; }
        }
    }
}
