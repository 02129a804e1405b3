/*
 * One property and value pair; the lowercase property names become the JSON keys that DataFilter
 * emits.
 */
namespace Ixriren.Api.Common.Models
{
    public class FilterProperty
    {
        public string property { get; set; }
        public string value { get; set; }
    }
}
