/*
 * Wraps a T payload together with a success flag, a message and a MetaData envelope.
 */
namespace Ixriren.Api.Common.Models
{
    public class EncapsulatedData<T>
    {
        public T Data { get; set; }
        public bool success { get; set; }
        public string message { get; set; }
        public MetaData metaData { get; set; }
    }
}
