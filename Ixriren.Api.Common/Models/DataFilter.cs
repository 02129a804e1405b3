/*
 * Collects FilterProperty entries and renders them as one filter= query parameter holding their
 * JSON array; an empty list renders as null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixriren.Api.Common.Models
{
    public class DataFilter : IFilter
    {
        public List<FilterProperty> Filters { get; private set; }

        public DataFilter()
        {
            Filters = new List<FilterProperty>();
        }

        public string AsUrlParams
        {
            get 
            {
                // Example: one entry with property "name" and value "x" gives
                // filter=[{"property":"name","value":"x"}], and this JSON is not URL-encoded here.
                if (Filters.Count > 0)
                    return "filter=" + JsonConvert.SerializeObject(Filters);
                else
                    return null;
            }
        }

    }
}
