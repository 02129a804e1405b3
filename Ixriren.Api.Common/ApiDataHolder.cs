/*
 * Bundles one value of type T with an error flag, an exception and an HTTP error number.
 */
using System;

namespace Ixriren.Api.Common
{
    public class ApiDataHolder<T>
    {
        public bool HaveError { get; set; }
        public Exception Ex { get; set; }
        public T Data { get; set; }
        public int HttpErrorNumber { get; set; }
    }
}
