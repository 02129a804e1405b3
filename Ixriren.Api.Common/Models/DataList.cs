/*
 * Adds a Data list of T to PagerInfo's paging fields and logic.
 */
using System.Collections.Generic;

namespace Ixriren.Api.Common.Models
{
    public class DataList<T> : PagerInfo, IDataList<T>
    {
        public List<T> Data { get; set; }
    }
}
