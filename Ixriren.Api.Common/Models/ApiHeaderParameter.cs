/*
 * Three string properties, Token, Long and Lat, with no parsing or validation.
 */
namespace Ixriren.Api.Common.Models
{
    public class ApiHeaderParameter
    {
        public string Token { get; set; }
        public string Long { get; set; }
        public string Lat { get; set; }
    }
}
