/*
 * Sends HTTP requests relative to BASEADDRESS and returns the response body as a string. Each
 * static method creates its own HttpClient and calls EnsureSuccessStatusCode, so any non-2xx
 * status reaches the caller as HttpRequestException. The catch blocks rethrow every failure
 * instead of handling it. CallRest either GETs with param as the query string or POSTs param as a
 * JSON body. CallDelete sends DELETE, and the byte-array overload posts a multipart upload.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace Rentatia.Data
{
    public class RestService
    {
        public const string BASEADDRESS = "http://rentatia.example";
        public const string BASEIMAGEADDRESS = "http://rentatia.example/images";
        public RestService()
        {

        }

        /// <summary>
        /// When isGet is true, the request goes to "methodUri?param", so param must already be an
        /// encoded query such as "id=5". When it is false, param is sent verbatim as a UTF-8
        /// application/json body, so it must already be serialized JSON.
        /// </summary>
        public static async Task<string> CallRest(string methodUri, string param, bool isGet = false)
        {
            HttpClient client = new HttpClient();
            try
            { 
               
                HttpResponseMessage response = null;
                client.BaseAddress = new Uri(BASEADDRESS);
                

                if (isGet)
                {
                     response = await client.GetAsync(string.Format("{0}?{1}", methodUri, param)); 
                    
                }
                else
                {
                    
                    var content = new StringContent(param, Encoding.UTF8, "application/json"); 
                    response = await client.PostAsync(methodUri, content);
                }

                //Throw if not a success code. 
                response.EnsureSuccessStatusCode();

                return response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception e)
            {
                throw e; 
            }
        }

        public static async Task<string> CallDelete(string methodUri)
        {
            HttpClient client = new HttpClient();
            try
            {
                
                client.BaseAddress = new Uri(BASEADDRESS);
                
                HttpResponseMessage response = await client.DeleteAsync(methodUri);

                //Throw if not a success code. 
                response.EnsureSuccessStatusCode();

                return response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Posts imagen as a single multipart part whose Content-Disposition is attachment with the
        /// given filename. param travels in the query string as "methodUri?param", not in the body.
        /// </summary>
        public static async Task<string> CallRest(string methodUri, string param,byte[] imagen, string filename)
        {
            HttpClient client = new HttpClient();
            try
            {
                 client.BaseAddress = new Uri(BASEADDRESS);

                var content = new MultipartFormDataContent();
                var image = new ByteArrayContent(imagen);
                image.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");
                image.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = filename
                };
                content.Add(image); 
                HttpResponseMessage response = await client.PostAsync(string.Format("{0}?{1}", methodUri, param), content);

                //Throw if not a success code. 
                response.EnsureSuccessStatusCode();

                return response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
