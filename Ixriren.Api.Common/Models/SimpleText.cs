/*
 * An id and text pair whose ToString returns only the text, which may be null.
 */
namespace Ixriren.Api.Common.Models
{
    public class SimpleText
    {
        public int id { get; set; }
        public string text { get; set; }
        public override string ToString()
        {
            return text;
        }
    }
}
