/*
 * Contract for a type that renders itself as a URL query fragment.
 */
namespace Ixriren.Api.Common.Models
{
    public interface IFilter
    {
        string AsUrlParams { get; }
    }
}
