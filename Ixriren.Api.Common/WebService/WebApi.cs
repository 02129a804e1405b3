/*
 * Implements every abstract operation by building a path from Uri or FormatedDetailUri(id) and
 * forwarding it to one protected helper of AbstractWebApi, rethrowing failures unchanged. The list
 * methods add paging query parameters computed from an IPagerInfo, and FetchDataList also always
 * requests DESC sorting on importdate. Update sends a POST to the item path, Put and Patch use
 * their own helpers, and the file methods go through the Upload helper with fixed type and
 * sometimes fixed category strings.
 */
using System.Threading.Tasks;
using Ixriren.Common.Communication;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Ixriren.Api.Common.Models;

namespace Ixriren.Api.Common.WebService
{
    public class WebApi<T> : AbstractWebApi<T>
    {
        /// <summary>
        /// Example: Page 1, Limit 20 and Total 45 is not the last page (20 &lt; 45), so the path
        /// becomes Uri?page=2&amp;start=20&amp;limit=20.
        /// </summary>
        public async override Task<IEnumerable<T>> FetchList(IPagerInfo p = null, object data = null, string urlparams = null)
        {
            try
            {
                var uri = this.Uri;

                // On the last page NextPage is 0, so page and start are left out; a fresh
                // PagerInfo with Page 0 and Total 0 counts as the last page and gives just
                // Uri?limit=20.
                if (p != null && p.NextPage > 0)
                    uri = Uri + "?page=" + p.NextPage + "&start=" + p.Page * p.Limit;

                // PagerInfo reads a zero limit as 20, so with that class only a negative limit
                // skips this step; the ? check picks the joiner depending on whether paging was
                // already added.
                if (p != null && p.Limit > 0)
                    uri += (uri.Contains("?") ? "&" : "?" ) + "limit=" + p.Limit;

                // Non-null data turns this into a post inside FetchData, and the reply is read as
                // IEnumerable of T.
                return await FetchData<IEnumerable<T>>(uri, data, urlparams);
            }
            catch
            {
                throw;
            }
        }

        public async override Task<DataList<T>> FetchDataList(IPagerInfo p = null, object data = null, string urlparams = null)
        {
            try
            {
                // The sort parameter is always present as raw JSON text, so every later parameter
                // joins with &.
                var uri = this.Uri + "?sort=[{ \"property\":\"importdate\",\"direction\":\"DESC\"}]";

                // Same paging math as FetchList: Page 2, Limit 10 and Total 35 append
                // &page=3&start=20.
                if (p != null && p.NextPage > 0)
                    uri += "&page=" + p.NextPage.ToString() + "&start=" + (p.Page * p.Limit).ToString();

                if (p != null && p.Limit > 0)
                    uri += (uri.Contains("?") ? "&" : "?" ) + "limit=" + p.Limit;
                    


                // The reply is read as DataList of T, which carries the PagerInfo fields alongside
                // Data.
                return await FetchData<DataList<T>>(uri, data, urlparams);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// With no data, FetchData takes its fetch branch for the single item at
        /// FormatedDetailUri(id).
        /// </summary>
        public async override Task<T> Fetch(int id)
        {
            try
            {
                return await FetchData<T>(FormatedDetailUri(id));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches Uri itself and reads the reply as a single T rather than a list.
        /// </summary>
        public async override Task<T> Fetch()
        {
            try
            {
                return await FetchData<T>(Uri);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Create and Post both go through PostData to Uri and read the reply as T; Create takes a
        /// T, and Post takes any object.
        /// </summary>
        public async override Task<T> Create(T t)
        {
            try
            {
                return await PostData<T>(Uri, t);
            }
            catch
            {
                throw;
            }
        }

        public async override Task<T> Post(object t)
        {
            try
            {
                return await PostData<T>(Uri, t);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Uploads to the collection path with the caller's category, and the type is fixed to
        /// "POST".
        /// </summary>
        public async override Task<T> Upload(string name, string filename, byte[] data, string category)
        {
            try
            {
                return await Upload<T>(Uri, name, filename, data, category, "POST");
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Passes the literal "PATCH" as the category argument while the type stays "POST",
        /// targeting the item path.
        /// </summary>
        public async override Task<T> PatchFile(int id, string name, string filename, byte[] data)
        {
            try
            {
                return await Upload<T>(FormatedDetailUri(id), name, filename, data, "PATCH", "POST");
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same request as PatchFile, but the reply is read as EncapsulatedData of T with success,
        /// message and metaData.
        /// </summary>
        public async override Task<EncapsulatedData<T>> PatchFileEncapsulated(int id, string name, string filename, byte[] data)
        {
            try
            {
                return await Upload<EncapsulatedData<T>>(FormatedDetailUri(id), name, filename, data, "PATCH", "POST");
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Updates with a POST to the item path; the object overload below sends a body of any type
        /// to the same path.
        /// </summary>
        public async override Task<T> Update(int id, T t)
        {
            try
            {
                return await PostData<T>(FormatedDetailUri(id), t);
            }
            catch
            {
                throw;
            }
        }

        public async override Task<T> Update(int id, object t)
        {
            try
            {
                return await PostData<T>(FormatedDetailUri(id), t);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Put(T) targets Uri without an id, while the two id overloads target
        /// FormatedDetailUri(id).
        /// </summary>
        public async override Task<T> Put(T t)
        {
            try
            {
                return await PutData<T>(Uri, t);
            }
            catch
            {
                throw;
            }
        }

        public async override Task<T> Put(int id, object t)
        {
            try
            {
                return await PutData<T>(FormatedDetailUri(id), t);
            }
            catch
            {
                throw;
            }
        }

        public async override Task<T> Put(int id,T t)
        {
            try
            {
                return await PutData<T>(FormatedDetailUri(id), t);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// T is only forwarded as DeleteData's type argument, and the result is the client's
        /// boolean.
        /// </summary>
        public async override Task<bool> Delete(int id)
        {
            try
            {
                return await DeleteData<T>(FormatedDetailUri(id));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the delete response as EncapsulatedData of T instead of a bare boolean.
        /// </summary>
        public async override Task<EncapsulatedData<T>> DeleteWithReturn(int id)
        {
            try
            {
                return await DeleteDataWithReturn<EncapsulatedData<T>>(FormatedDetailUri(id));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sends t through PatchData to the item path; t may be any object, not only a T.
        /// </summary>
        public async override Task<T> Patch(int id, object t)
        {
            try
            {
                return await PatchData<T>(FormatedDetailUri(id), t);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Retrieve current object to the type passed in generic fonction, (use to deserilize with a different model than our base webservice)
        /// </summary>
        /// <typeparam name="R"></typeparam>
        /// <param name="urlparams"></param>
        /// <returns></returns>
        public async Task<R> FetchByType<R>(string urlparams = null)
        {
            try
            {
                // Null data keeps FetchData on its fetch branch, and the reply from Uri plus
                // urlparams is read as R instead of T.
                return await FetchData<R>(Uri, null, urlparams);
            }
            catch
            {
                throw;
            }
        }
    }
}
