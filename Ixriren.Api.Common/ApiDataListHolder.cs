/*
 * Pairs a List of T with an error flag, an exception and an HTTP error number, the same fields
 * ApiDataHolder carries for a single value.
 */
using System;
using System.Collections.Generic;


namespace Ixriren.Api.Common
{
    public class ApiDataListHolder<T>
    {
        public bool HaveError { get; set; }
        public Exception Ex { get; set; }
        public List<T> Data { get; set; }
        public int HttpErrorNumber { get; set; }
    }
}
