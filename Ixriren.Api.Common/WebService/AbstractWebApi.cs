/*
 * Base for typed REST clients, where the protected helpers forward each request to one lazily
 * created AppRestClient and pass BaseUrl and the resource path as separate arguments. The client
 * is built from Token the first time it is used and then cached, so Token must be set before the
 * first request. Uri names the collection path, and DetailUri is a format string for single items
 * that falls back to Uri followed by the id. Each helper rethrows failures unchanged, and the
 * abstract members declare the CRUD, upload and paging operations a subclass implements.
 */
using System.Threading.Tasks;
using Ixriren.Common.Communication;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Ixriren.Api.Common.Models;

namespace Ixriren.Api.Common.WebService
{
    /// <summary>
    /// Abstract webservice to load data from object from an Api
    /// </summary>
    public abstract class AbstractWebApi<T>
    {
        /// <summary>
        /// The path WebApi uses for calls without an id (lists, Fetch(), Create, Post, Put(T),
        /// Upload), and the prefix of the default DetailUri.
        /// </summary>
        public string Uri;
        /// <summary>
        /// Composite format string whose {0} receives the item id; if it is null, FormatedDetailUri
        /// sets it to Uri + "{0}" on first use.
        /// </summary>
        public string DetailUri;
        /// <summary>
        /// Read only when Client first builds the cached client, so setting it afterwards does not
        /// reach that client.
        /// </summary>
        public string Token;
        string _baseUrl;
        AppRestClient _client;

        /// <summary>
        /// BaseUrl is read on every call, so unlike Token it can change between requests.
        /// </summary>
        public string BaseUrl
        {
            get 
            {                
                return _baseUrl;
            }
            set
            {
                _baseUrl = value;
            }
        }

        AppRestClient Client 
        {
            get 
            {
                // Builds the client only when none exists yet, so every helper shares one instance
                // that holds the Token value from its first use.
                _client = _client??new AppRestClient(Token);
                return _client;
            }
        }


        /// <summary>
        /// Leaves Uri and DetailUri null, and the caller must assign them before the first request.
        /// </summary>
        public AbstractWebApi()
        {
        }
        public AbstractWebApi(string uri, string detailuri)
        {
            this.Uri = uri;
            this.DetailUri = detailuri;
        }

        /// <summary>
        /// Example: Uri "items/" and no DetailUri gives "items/{0}", so id 7 becomes "items/7"; Uri
        /// is joined as it stands, so "items" would give "items7".
        /// </summary>
        protected string FormatedDetailUri(int id)
        {
            // The fallback is stored in DetailUri, so later changes to Uri no longer affect item
            // paths.
            if (DetailUri == null)
                DetailUri = Uri + "{0}";

            return string.Format(DetailUri, id);
        }

        /// <summary>
        /// The verb depends on data: null goes through Client.FetchData, and any other value is
        /// posted through Client.PostData; both calls carry the optional urlparams.
        /// </summary>
        protected async Task<R> FetchData<R>(string resources, object data = null, string urlparams = null)
        {
            try
            {
                if (data == null)
                    return await Client.FetchData<R>(BaseUrl, resources, urlparams);
                else
                    return await Client.PostData<R>(BaseUrl, resources, data, urlparams);
            }
            catch
            {
                // A bare throw rethrows the same exception with its stack trace, so this
                // try/catch, like the others here, passes every failure to the caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// Forwards name, filename, the raw bytes, category and type unchanged; type defaults to
        /// "POST", and this helper takes no urlparams.
        /// </summary>
        protected async Task<R> Upload<R>(string resources, string name, string filename, byte[] data, string category, string type = "POST")
        {
            try
            {
                return await Client.Upload<R>(BaseUrl, resources, name, filename, data, category, type);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike FetchData, this always goes through Client.PostData, even when newobject is null.
        /// </summary>
        protected async Task<R> PostData<R>(string resources, object newobject, string urlparams = null)
        {
            try
            {
                return await Client.PostData<R>(BaseUrl, resources, newobject, urlparams);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same route as PostData but through the client's PostDataXForm, and without urlparams.
        /// </summary>
        protected async Task<R> PostDataXForm<R>(string resources, object newobject)
        {
            try
            {
                return await Client.PostDataXForm<R>(BaseUrl, resources, newobject);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Takes no urlparams; WebApi's Put overloads call it with both the collection path and
        /// item paths.
        /// </summary>
        protected async Task<R> PutData<R>(string resources, object updatedobject)
        {
            try
            {
                return await Client.PutData<R>(BaseUrl, resources, updatedobject);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Like PutData but through Client.PatchData; WebApi's Patch calls it with an item path.
        /// </summary>
        protected async Task<R> PatchData<R>(string resources, object updatedobject)
        {
            try
            {
                return await Client.PatchData<R>(BaseUrl, resources, updatedobject);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// R is only passed on as the client's type argument, and the caller receives the client's
        /// boolean result.
        /// </summary>
        protected async Task<bool> DeleteData<R>(string resources)
        {
            try
            {
                return await Client.DeleteData<R>(BaseUrl, resources);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Counterpart of DeleteData that returns the client's result as R instead of a boolean.
        /// </summary>
        protected async Task<R> DeleteDataWithReturn<R>(string resources)
        {
            try
            {
                return await Client.DeleteDataWithReturn<R>(BaseUrl, resources);
            }
            catch
            {
                throw;
            }
        }

        //=========== Abstract function to reimplmentaion ==================

        /// <summary>
        /// Retieve a list of object, with autimatic creation of PagerInfo relative to list
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public abstract Task<DataList<T>> FetchDataList(IPagerInfo p = null, object data = null, string urlparams = null);

        /// <summary>
        /// Retrieve just list (No pager iqnfo)
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public abstract Task<IEnumerable<T>> FetchList(IPagerInfo p = null, object data = null, string urlparams = null);

        /// <summary>
        /// WebApi implements this id lookup through FormatedDetailUri(id), and the parameterless
        /// Fetch below through Uri alone.
        /// </summary>
        public abstract Task<T> Fetch(int id);

        public abstract Task<T> Fetch();

        public abstract Task<T> Create(T t);

        /// <summary>
        /// Both Update overloads address one item by id; WebApi sends them as a POST, not a PUT or
        /// a PATCH.
        /// </summary>
        public abstract Task<T> Update(int id, T t);

        public abstract Task<T> Update(int id, object t);

        /// <summary>
        /// Put(T) has no id, so WebApi sends it to Uri, while the id overloads go to the item path.
        /// </summary>
        public abstract Task<T> Put(T t);
        public abstract Task<T> Put(int id, T t);
        public abstract Task<T> Put(int id, object t);

        public abstract Task<T> Patch(int id, object t);

        public abstract Task<T> Post(object t);

        /// <summary>
        /// The file operations take raw bytes plus a name and a file name, and WebApi maps them
        /// onto the protected Upload helper.
        /// </summary>
        public abstract Task<T> Upload(string name, string filename, byte[] data, string category);

        public abstract Task<T> PatchFile(int id, string name, string filename, byte[] data);

        public abstract Task<EncapsulatedData<T>> PatchFileEncapsulated(int id, string name, string filename, byte[] data);
        
        
        /// <summary>
        /// Delete reports only a boolean, while DeleteWithReturn returns the response as
        /// EncapsulatedData of T.
        /// </summary>
        public abstract Task<bool> Delete(int id);

        public abstract Task<EncapsulatedData<T>> DeleteWithReturn(int id);
    }
}
