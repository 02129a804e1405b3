using System;
using System.Linq;

using Newtonsoft.Json.Linq;

namespace Ixriren.Common.Communication
{
    public class AppRestClient
    {
        private string Token;
        /// <summary>
        /// These fields are static, so they are shared by every instance of the client.
        /// </summary>
        public static int TimeOutSeconds = 30;
        public static string Longitude;
        public static string Latitude;
        public AppRestClient(string token)
        {
            Token = token;
        }

        /// <summary>
        /// Adds an authorization token to HttpWebRequest. 
        /// </summary>
        /// <param name="request">Add an auth token to this request.</param>
        void AddAuthorizationToken(System.Net.HttpWebRequest request)
        {
            // The URL is passed through, but every request gets the same token given to the
            // constructor.
            var token = GetToken(request.RequestUri.AbsoluteUri);

            // With a null token the request goes out with no Authorization header. An empty token
            // would still produce "Bearer ".
            if (token != null)
            {
                request.Headers["Authorization"] = "Bearer " + token;
            }
        }

        /// <summary>
        /// Adds an authorization token to HttpRequestMessage. 
        /// </summary>
        /// <param name="request">Add an auth token to this request.</param>
        void AddAuthorizationToken(System.Net.Http.HttpRequestMessage request)
        {
            var token = GetToken(request.RequestUri.AbsoluteUri);

            if (token != null)
            {
                request.Headers.Add("Authorization", "Bearer " + token);
            }
        }

        /// <summary>
        /// Gets the token for a URL.
        /// </summary>
        /// <returns>The token.</returns>
        /// <param name="url">URL to get token for.</param>
        string GetToken(string url)
        {
            return Token;
        }

        /// <summary>
        /// Posts an object to a resource.
        /// </summary>
        /// <returns>The object.</returns>
        /// <param name="resource">Resource.</param>
        /// <param name="newobject">object to POST.</param>
        /// <typeparam name="T">JSON response will be deserialized to this type.</typeparam>
        public async System.Threading.Tasks.Task<T> PostData<T>(string baseUrl, string resource, object newobject, string urlparams = null)
        {
            var request = GetRequest(baseUrl, resource, "POST", urlparams, contentType: "application/json; charset=utf-8");
            await WriteRequestData(request, newobject);
            return await ReadResponseData<T>(request);
        }

        /// <summary>
        /// Posts an object to a resource.
        /// </summary>
        /// <returns>The object.</returns>
        /// <param name="resource">Resource.</param>
        /// <param name="newobject">object to POST.</param>
        /// <typeparam name="T">JSON response will be deserialized to this type.</typeparam>
        public async System.Threading.Tasks.Task<T> PostDataXForm<T>(string baseUrl, string resource, object newobject)
        {
            var request = GetRequest(baseUrl, resource, "POST", contentType: "application/x-www-form-urlencoded");
            await WriteRequestDataForm(request, newobject);
            return await ReadResponseData<T>(request);
        }

        /// <summary>
        /// Puts an object to a resource.
        /// </summary>
        /// <returns>The object.</returns>
        /// <param name="resource">Resource.</param>
        /// <param name="updatedobject">Updated object.</param>
        /// <typeparam name="T">JSON response will be deserialized to this type.</typeparam>
        public async System.Threading.Tasks.Task<T> PutData<T>(string baseUrl, string resource, object updatedobject)
        {
            var request = GetRequest(baseUrl, resource, "PUT", contentType: "application/json; charset=utf-8");
            await WriteRequestData(request, updatedobject);
            return await ReadResponseData<T>(request);
        }

        /// <summary>
        /// Deletes the resource.
        /// </summary>
        /// <returns>success if true.</returns>
        /// <param name="resource">Resource.</param>
        /// <typeparam name="T">JSON response will be deserialized to this type.</typeparam>
        public async System.Threading.Tasks.Task<bool> DeleteData<T>(string baseUrl, string resource)
        {
            // DeleteData always returns true when it returns at all. Failure shows up only as an
            // exception from ReadResponseData, and the deserialized body is discarded.
            await ReadResponseData<T>(GetRequest(baseUrl, resource, "DELETE", contentType: "application/json; charset=utf-8"));
            return true;
        }

        /// <summary>
        /// Deletes the resource.
        /// </summary>
        /// <returns>The deserialized response.</returns>
        /// <param name="resource">Resource.</param>
        /// <typeparam name="T">JSON response will be deserialized to this type.</typeparam>
        public async System.Threading.Tasks.Task<T> DeleteDataWithReturn<T>(string baseUrl, string resource)
        {
            return await ReadResponseData<T>(GetRequest(baseUrl, resource, "DELETE", contentType: "application/json; charset=utf-8"));
        }

        /// <summary>
        /// Fetches the resource.
        /// </summary>
        /// <returns>Object created by deserializing response JSON.</returns>
        /// <param name="resource">Resource.</param>
        /// <typeparam name="T">JSON response will be deserialized to this type.</typeparam>
        public async System.Threading.Tasks.Task<T> FetchData<T>(string baseUrl, string resource, string urlparams = null)
        {
            return await ReadResponseData<T>(GetRequest(baseUrl, resource, "GET", urlparams, contentType: "application/json; charset=utf-8"));
        }

        /// <summary>
        /// Patches an object to a resource.
        /// </summary>
        /// <returns>The object.</returns>
        /// <param name="resource">Resource.</param>
        /// <param name="updatedobject">object to PATCH.</param>
        /// <typeparam name="T">JSON response will be deserialized to this type.</typeparam>
        public async System.Threading.Tasks.Task<T> PatchData<T>(string baseUrl, string resource, object updatedobject)
        {
            var request = GetRequest(baseUrl, resource, "PATCH", contentType: "application/json; charset=utf-8");
            await WriteRequestData(request, updatedobject);
            return await ReadResponseData<T>(request);
        }

        /// <summary>
        /// Returns a request to the specified resource with the specified HTTP method.
        /// </summary>
        /// <returns>The request.</returns>
        /// <param name="resource">Resource.</param>
        /// <param name="method">Method.</param>
        System.Net.HttpWebRequest GetRequest(string baseUrl, string resource, string method, string urlparams = null, string contentType = "application/json; charset=utf-8")
        {
            // baseUrl and resource are joined with no separator, so one of them must supply the
            // slash between them.
            var url = baseUrl + resource;
            if (urlparams != null)
            {
                // The extra parameters are joined with '?' or '&' depending on whether the
                // resource already has a query. urlparams must already be URL-encoded, because it
                // is appended verbatim. For example, "items?page=2" plus "size=10" gives
                // "items?page=2&size=10".
                if (!url.Contains("?"))
                    urlparams = "?" + urlparams;
                else urlparams = "&" + urlparams;
                url = url + urlparams;
            }
            var request = System.Net.WebRequest.CreateHttp(url);
            request.Method = method;
            request.ContentType = contentType;
            AddAuthorizationToken(request);
            return request;
        }

        /// <summary>
        /// Writes object data to a request stream.
        /// </summary>
        async System.Threading.Tasks.Task WriteRequestData(System.Net.HttpWebRequest request, object data)
        {
            // Null properties are left out of the body, so PUT or PATCH cannot clear a field by
            // sending null.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.JsonSerializerSettings
            {

                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore

            });

            // Disposing the writer closes the request stream, and the request must be complete
            // before GetResponseAsync is called. The writer encodes as UTF-8 without a BOM, which
            // matches the charset in the content type.
            using (var writer = new System.IO.StreamWriter(await request.GetRequestStreamAsync()))
            {
                writer.Write(json);
                writer.Flush();
            }
        }
        async System.Threading.Tasks.Task WriteRequestDataForm(System.Net.HttpWebRequest request, object data)
        {
            // Serializing and then parsing again flattens any object, including anonymous types,
            // into name/value pairs. Nulls are dropped first, so a null property sends no field at
            // all rather than an empty one.
            JObject json = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.JsonSerializerSettings
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
            }));

            // Only top-level properties become form fields, and names are sent without encoding. A
            // nested object is sent as its JSON text, URL-encoded. The cast fails if data
            // serializes to anything but a JSON object, such as an array or a primitive.
            var query = string.Join("&", from jp in json.Children().Cast<JProperty>() select jp.Name + "=" + System.Net.WebUtility.UrlEncode(jp.Value.Type == JTokenType.Boolean ? jp.Value.ToString(Newtonsoft.Json.Formatting.None) : jp.Value.ToString()));

            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(await request.GetRequestStreamAsync()))
            {
                writer.Write(query);
                writer.Flush();
            }
        }

        /// <summary>
        /// Reads response data and deserializes it.
        /// </summary>
        /// <param name="request">Request to read the response from.</param>
        async System.Threading.Tasks.Task<T> ReadResponseData<T>(System.Net.HttpWebRequest request)
        {
            using (var stream = (await request.GetResponseAsync()).GetResponseStream())
            {
                // The body is read with the default UTF-8 reader whatever the response charset is.
                // An empty body deserializes to default(T), so a caller can get null without any
                // error. A non-success status is not checked here because GetResponseAsync already
                // throws WebException for it.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(new System.IO.StreamReader(stream).ReadToEnd());
            }
        }

        public async System.Threading.Tasks.Task<T> Upload<T>(string baseUrl, string resource, string name, string filename, byte[] paramFileBytes, string category, string type = "PATCH")
        {
            System.Net.Http.HttpContent bytesContent = new System.Net.Http.ByteArrayContent(paramFileBytes);

            // A new client and native handler are created and disposed on every upload. Unlike the
            // HttpWebRequest paths, TimeOutSeconds is not applied here, so HttpClient's own
            // default timeout governs.
            using (var client = new System.Net.Http.HttpClient(new ModernHttpClient.NativeMessageHandler()))
            using (var formData = new System.Net.Http.MultipartFormDataContent())
            {
                // The file part takes the caller's field name and file name. The category always
                // goes in a field literally named "category".
                formData.Add(bytesContent, name, filename);
                formData.Add(new System.Net.Http.StringContent(category), "category");

                // The type parameter becomes the HTTP verb as given, PATCH by default. Any string
                // HttpMethod accepts is allowed.
                var request = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod(type), baseUrl + resource) { Content = formData };
                AddAuthorizationToken(request);

                var response = await client.SendAsync(request);
                // Only ReasonPhrase is kept, so the status code and the response body are lost to
                // the caller.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(response.ReasonPhrase);
                }
                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(new System.IO.StreamReader(stream).ReadToEnd());
                }
            }
        }
    }
}
