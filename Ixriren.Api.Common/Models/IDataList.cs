/*
 * Paging contract extended with a settable Data list of T items.
 */
using System.Collections.Generic;

namespace Ixriren.Api.Common.Models
{
    public interface IDataList<T> : IPagerInfo
    {
        List<T> Data { get; set; }
    }
}
