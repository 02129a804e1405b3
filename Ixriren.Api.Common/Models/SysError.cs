/*
 * Declares no members; MetaData exposes it through its errors property.
 */
namespace Ixriren.Api.Common.Models
{
    public class SysError
    {
    }
}
