/*
 * Envelope metadata that exposes a SysError through its errors property.
 */
namespace Ixriren.Api.Common.Models
{
    public class MetaData
    {
        public SysError errors { get; set; }
    }
}
