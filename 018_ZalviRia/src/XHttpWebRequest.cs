/*
 * Wraps HttpWebRequest and HttpClient so callers can send GET, POST, PUT and DELETE requests and
 * get back an XHttpWebResponse holding the body, the status code and the final URL without its
 * query. Every method that takes an XHttpWebRequestPar builds its request through
 * initializeWebRequest. That method copies the caller's settings and attaches the cookie container
 * held by the instance, so cookies set by one call are sent on later ones. When a POST answers 302
 * or 301, RePost rebuilds that container, points the request at the Location header and posts
 * again. Post(XHttpWebRequestPar) lets errors propagate, while the other async methods catch
 * WebException and hand it to extractExceptionDataToResponse.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;
using HttpMethod = ZalviRia.ServiceContracts.Data.HttpMethod;

namespace ZalviRia
{
    public class XHttpWebRequest : IHttpWebRequest
    {
        /// <summary>
        /// Shared by every request built in initializeWebRequest, so cookies persist across calls
        /// on one instance. RePost swaps in a new container, which later requests then use.
        /// </summary>
        private CookieContainer _cookieContainer = new CookieContainer();
        private string _httpDump = string.Empty;
        private string _requestDump = string.Empty;
        private string _responseDump = string.Empty;

        #region IHttpWebRequest Members

        /// <summary>
        /// Sends the request and returns the body, status and final URL, but only for 200. Any
        /// other non-redirect status throws a WebException, as do the error statuses
        /// GetResponseAsync itself rejects. A 301 or 302 is followed through RePost.
        /// </summary>
        public async Task<XHttpWebResponse> Post(XHttpWebRequestPar request)
        {
            var response = new XHttpWebResponse();

            var httpWebRequest = initializeWebRequest(request);

            // The body is only written for POST, encoded with RequestEncoding. ContentLength must
            // be set before the request stream is opened.
            if (request.Method == HttpMethod.POST)
            {
                byte[] byteArrayData = request.RequestEncoding.GetBytes(request.Message);
                httpWebRequest.ContentLength = byteArrayData.Length;
                using (Stream o = await httpWebRequest.GetRequestStreamAsync())
                {
                    o.Write(byteArrayData, 0, byteArrayData.Length);
                }
            }

            using (var httpWebResponse = (HttpWebResponse) await httpWebRequest.GetResponseAsync())
            {
                // HttpWebRequest follows redirects itself unless AllowAutoRedirect is false, so
                // these statuses usually reach here only when the caller turned that off.
                if (httpWebResponse.StatusCode == HttpStatusCode.Found ||
                    httpWebResponse.StatusCode == HttpStatusCode.MovedPermanently)
                {
                    return await RePost(httpWebResponse, request);
                }

                // A 2xx status other than 200, such as 201 or 204, also lands here and throws.
                if (httpWebResponse.StatusCode != HttpStatusCode.OK)
                {
                    throw new WebException(string.Format("POST request to {0} failed, HttpStatus = {1}", request.Url,
                        httpWebResponse.StatusCode));
                }
                using (var responseStream = httpWebResponse.GetResponseStream())
                {
                    using (var reader = new StreamReader(responseStream, request.ResponseEncoding))
                    {
                        response.XmlData = reader.ReadToEnd();
                        // Example: if OriginalString is 15 characters ending in the query "?a=1"
                        // (4 characters), the first 11 characters are kept.
                        var s = httpWebResponse.ResponseUri.OriginalString;
                        // this stops the querystring being exposed in the call back.
                        response.RedirectUrl = s.Substring(0,
                            httpWebResponse.ResponseUri.OriginalString.Length -
                            httpWebResponse.ResponseUri.Query.Length);
                        response.StatusCode = httpWebResponse.StatusCode;
                        response.HttpDump = _httpDump;
                        response.RequestDump = _requestDump;
                        response.ResponseDump = _responseDump;
                        return response;
                    }
                }
            }
        }

        /// <summary>
        /// Reads every cookie in the jar by using reflection on its non-public m_domainTable field.
        /// That field is a Hashtable keyed by domain, and each value holds an m_list SortedList
        /// keyed by path. Each domain and path pair is turned into an https address and asked for
        /// its matching cookies.
        /// </summary>
        public CookieCollection GetAllCookies(CookieContainer cookieJar)
        {
            var cookieCollection = new CookieCollection();

            var table = (Hashtable)cookieJar.GetType().InvokeMember("m_domainTable",
                                                                    BindingFlags.NonPublic | BindingFlags.GetField |
                                                                    BindingFlags.Instance, null, cookieJar,
                                                                    new object[] { });

            foreach (var tableKey in table.Keys)
            {
                var str_tableKey = (string)tableKey;

                // A domain key that starts with a dot loses the dot, so that it can form a host
                // name in the address built below. An empty key would throw here.
                if (str_tableKey[0] == '.')
                {
                    str_tableKey = str_tableKey.Substring(1);
                }

                var list = (SortedList)table[tableKey].GetType()
                    .InvokeMember("m_list",
                                    BindingFlags.NonPublic | BindingFlags.GetField |
                                    BindingFlags.Instance, null, table[tableKey], new object[] { });

                foreach (var listKey in list.Keys)
                {
                    // The https scheme makes GetCookies also return cookies marked Secure for that
                    // domain and path.
                    var url = "https://" + str_tableKey + (string)listKey;
                    cookieCollection.Add(cookieJar.GetCookies(new Uri(url)));
                }
            }

            return cookieCollection;
        }

        /// <summary>
        /// Synchronous GET whose result is just the body text. The URL and vars are joined with
        /// nothing between them, so vars must already carry any '?' or '&amp;'.
        /// </summary>
        public void Get(String URL, string vars, out string responseText)
        {
            start_get(URL, vars, out responseText);
        }

        /// <summary>
        /// Synchronous POST with no timeout of its own, so the HttpWebRequest default applies.
        /// </summary>
        public void Post(String protocol, string dns, int port, string pathValue, string buffer, out string responseText)
        {
            start_post(protocol, dns, port, pathValue, buffer, out responseText, 0);
        }

        /// <summary>As Post, waiting timeoutMilliseconds for the answer when it is above 0.</summary>
        public void Post(String protocol, string dns, int port, string pathValue, string buffer, out string responseText, int timeoutMilliseconds)
        {
            start_post(protocol, dns, port, pathValue, buffer, out responseText, timeoutMilliseconds);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Opens a GET on the two strings joined as they are. The body is read with StreamReader's
        /// default encoding, whatever the response's charset.
        /// </summary>
        private static void start_get(String strPage, string strVars, out string responseText)
        {
            responseText = string.Empty;
            var objRequest = (HttpWebRequest)WebRequest.Create(string.Format("{0}{1}", strPage, strVars));
            objRequest.Method = "GET";
            using (var objResponse = (HttpWebResponse)objRequest.GetResponse())
            {
                responseText = new StreamReader(objResponse.GetResponseStream()).ReadToEnd();
            }
        }

        /// <summary>
        /// Builds the address from its parts with UriBuilder and posts strBuffer as UTF-8 text/xml.
        /// Certificate checks go through ValidateRemoteCertificate. A timeout of 0 or less leaves
        /// the request's default timeout in place.
        /// </summary>
        private static void start_post(String protocol, string dns, int port, string pathValue, String strBuffer,
                                      out string responseText, int timeoutMilliseconds)
        {
            responseText = string.Empty;

            // Encode the parameters as form data:
            byte[] requestBytes = Encoding.UTF8.GetBytes(strBuffer);

            var uriBuilder = new UriBuilder(protocol, dns, port, pathValue);

            // Create the web request and add to the bytes buffer
            var objRequest = (HttpWebRequest)WebRequest.Create(uriBuilder.Uri);
            objRequest.Method = "POST";
            objRequest.ServerCertificateValidationCallback = ValidateRemoteCertificate;

            objRequest.ContentType = "text/xml; charset=UTF-8";
            if (timeoutMilliseconds > 0)
            {
                objRequest.Timeout = timeoutMilliseconds;
            }

            // ContentLength is the byte count after UTF-8 encoding, not the string length, so
            // multi-byte characters are counted correctly.
            objRequest.ContentLength = requestBytes.Length;

            Stream requestStream = objRequest.GetRequestStream();
            requestStream.Write(requestBytes, 0, requestBytes.Length);
            requestStream.Close();

            // The response is closed, so that its connection serves the next request (Mono frees it no sooner).
            using (var objResponse = (HttpWebResponse)objRequest.GetResponse())
            {
                responseText = new StreamReader(objResponse.GetResponseStream()).ReadToEnd();
            }
        }

        /// <summary>
        /// Accepts the server certificate without checks when the IgnoreSslErrors app setting
        /// converts to true. Otherwise it accepts only when SslPolicyErrors is None. A setting that
        /// is not "true" or "false" makes Convert.ToBoolean throw a FormatException.
        /// </summary>
        private static bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain,
                                                     SslPolicyErrors policyErrors)
        {
            var ignoringErrors = System.Configuration.ConfigurationManager.AppSettings["IgnoreSslErrors"];
            if (ignoringErrors != null && Convert.ToBoolean(ignoringErrors))
            {
                return true;
            }
            return policyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Same send path as Post, but an error status is returned rather than thrown. A
        /// WebException's status and body are copied into the response, and a request with no
        /// response comes back empty.
        /// </summary>
        public async Task<XHttpWebResponse> PostWithCustomHttpCodes(XHttpWebRequestPar request)
        {
            var response = new XHttpWebResponse();

            var httpWebRequest = initializeWebRequest(request);

            if (request.Method == HttpMethod.POST)
            {
                var byteArrayData = request.RequestEncoding.GetBytes(request.Message);
                httpWebRequest.ContentLength = byteArrayData.Length;
                using (Stream o = await httpWebRequest.GetRequestStreamAsync())
                {
                    o.Write(byteArrayData, 0, byteArrayData.Length);
                }
            }

            try
            {
                using (var httpWebResponse = (HttpWebResponse)await httpWebRequest.GetResponseAsync())
                {
                    if (httpWebResponse.StatusCode == HttpStatusCode.Found ||
                        httpWebResponse.StatusCode == HttpStatusCode.MovedPermanently)
                    {
                        // The redirect is re-sent through Post, not this method, so an error
                        // status after a redirect throws instead of being returned.
                        return await RePost(httpWebResponse, request);
                    }

                    webResponseToXwebResponse(response, httpWebResponse);
                }
            }
            catch (WebException ex)
            {
                extractExceptionDataToResponse(ex, response);
            }

            return response;
        }

        /// <summary>
        /// PUTs the message as UTF-8, whatever RequestEncoding says, using a synchronous request
        /// stream inside an async method.
        /// </summary>
        public async Task<XHttpWebResponse> Put(XHttpWebRequestPar myRequest)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(myRequest.Message);
            var httpWebRequest = initializeWebRequest(myRequest);
            var requestStream = httpWebRequest.GetRequestStream();
            requestStream.Write(buffer, 0, buffer.Length);
            requestStream.Close();

            var response_ = new XHttpWebResponse();
            try
            {
                var webResponse = await httpWebRequest.GetResponseAsync();
                var webFileResponse = (HttpWebResponse)webResponse;
                webResponseToXwebResponse(response_, webFileResponse);
            }
            catch (WebException ex)
            {
                extractExceptionDataToResponse(ex, response_);
            }

            return response_;
        }

        /// <summary>
        /// Uses HttpClient, whose GetAsync does not throw on error statuses, so a 404 or 500 comes
        /// back with its body and status filled in.
        /// </summary>
        public async Task<XHttpWebResponse> Get(String url, string vars)
        {
            var response_ = new XHttpWebResponse();

            var client = new HttpClient();
            try
            {
                var responseMessage_ = await client.GetAsync(string.Format("{0}{1}", url, vars));
                using (var content_ = responseMessage_.Content)
                {
                    response_.XmlData = await content_.ReadAsStringAsync();
                    response_.StatusCode = responseMessage_.StatusCode;
                }
            }
            catch (WebException ex)
            {
                extractExceptionDataToResponse(ex, response_);
            }

            return response_;
        }

        /// <summary>
        /// Turns the caller's parameters into an HttpWebRequest. Nullable settings are applied only
        /// when they have a value. The method name is the enum name in upper case.
        /// </summary>
        protected HttpWebRequest initializeWebRequest(XHttpWebRequestPar myRequest)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(myRequest.Url);
            httpWebRequest.Method = myRequest.Method.ToString().ToUpper();
            httpWebRequest.MediaType = "HTTP/1.1";
            httpWebRequest.ContentType = myRequest.ContentType;
            httpWebRequest.UserAgent = myRequest.UserAgent;
            if (myRequest.KeepAlive != null)
            {
                httpWebRequest.KeepAlive = myRequest.KeepAlive.Value;
            }
            
            // Only the exact string "Version10" switches to HTTP/1.0. Any other value keeps the
            // request's default version.
            if (myRequest.ProtocolVersion == "Version10")
            {
                httpWebRequest.ProtocolVersion = HttpVersion.Version10;
            }

            if (myRequest.ConnectionLimit != null)
            {
                // ConnectionLimit and Expect100Continue are set on the ServicePoint, which is
                // shared by requests to the same host, so they affect other requests to that host
                // too.
                httpWebRequest.ServicePoint.ConnectionLimit = myRequest.ConnectionLimit.Value;
            }
            if (!string.IsNullOrEmpty(myRequest.Accept))
            {
                httpWebRequest.Accept = myRequest.Accept;
            }
            // NoCacheNoStore makes every call go to the server, and automatic decompression lets
            // the readers see plain text for gzip or deflate bodies.
            httpWebRequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
            httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            httpWebRequest.AllowAutoRedirect = myRequest.AllowAutoRedirect;
            httpWebRequest.ServicePoint.Expect100Continue = myRequest.Expect100Continue;

            if (!string.IsNullOrEmpty(myRequest.AcceptLanguage))
            {
                httpWebRequest.Headers.Add("Accept-Language", myRequest.AcceptLanguage);
            }

            // When a proxy URL is given, only the proxy gets credentials. HttpCredentials are
            // applied only when there is no proxy.
            if (!string.IsNullOrEmpty(myRequest.ProxyUrl))
            {
                httpWebRequest.Proxy = new WebProxy(myRequest.ProxyUrl);
                httpWebRequest.Proxy.Credentials = myRequest.ProxyCredentials;
            }
            else if (myRequest.HttpCredentials != null)
            {
                httpWebRequest.Credentials = myRequest.HttpCredentials;
            }

            if (myRequest.Timeout != null)
            {
                httpWebRequest.Timeout = myRequest.Timeout.Value;
            }

            // Attaching the shared container makes responses store their cookies in it, and makes
            // RePost able to see them through response.Cookies.
            httpWebRequest.CookieContainer = _cookieContainer;

            // The certificate comes as bytes plus a password, and it is skipped when the byte
            // array is null or empty.
            if (myRequest.Certificate != null && myRequest.Certificate.Length > 0)
            {
                httpWebRequest.ClientCertificates.Add(new X509Certificate(myRequest.Certificate,
                                                                          myRequest.CertificatePassword));
            }

            return httpWebRequest;
        }

        /// <summary>
        /// Follows a redirect by changing the caller's request object. Its Url becomes the Location
        /// header, so the caller sees the new address afterwards. The cookies are merged into a new
        /// container before Post runs again with the same method and message.
        /// </summary>
        protected async Task<XHttpWebResponse> RePost(HttpWebResponse httpWebResponse, XHttpWebRequestPar request)
        {
            request.Url = httpWebResponse.GetResponseHeader("Location");

            // we need to traverse each cookie because the httpWebResponse.Cookies will not return the cookies associated with the request URL            
            // as these aren't available anywhere we use a new max cookie jar.
            var maxCookieJar = new CookieContainer();
            foreach (Cookie cookie in GetAllCookies(_cookieContainer))
            {
                // Each cookie is copied with only its name, value, path and domain, so attributes
                // such as expiry, Secure and HttpOnly are not carried into the new container.
                var c = new Cookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain);
                maxCookieJar.Add(c);
            }
            // finally get any cookies that the proxied response returns. (ie cookies for Proxy)
            foreach (Cookie cookie in httpWebResponse.Cookies)
            {
                var c = new Cookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain);
                maxCookieJar.Add(c);
            }
            // The replacement must happen before Post, because initializeWebRequest reads the
            // field when it builds the redirected request.
            _cookieContainer = maxCookieJar;

            // To be able to submit our POST we need to close the GET request first, otherwise a .NET exception about
            // previous request not completed will be thrown.
            httpWebResponse.Close();

            return await Post(request);
        }

        /// <summary>
        /// Copies the body and status code from a WebException that carries a server response into
        /// the given response.
        /// </summary>
        protected void extractExceptionDataToResponse(WebException webEx, XHttpWebResponse response)
        {
            // A request that got no response (timeout, unknown host, refused connection) leaves
            // the response empty: no data and status 0, which the callers treat as a failure.
            if (webEx.Response == null)
                return;
            using (Stream responseStream = webEx.Response.GetResponseStream())
            {
                using (var reader = new StreamReader(responseStream))
                {
                    response.XmlData = reader.ReadToEnd();
                    // The cast assumes an HTTP response, which holds for the HttpWebRequest and
                    // http-scheme WebRequest calls made here.
                    response.StatusCode = ((HttpWebResponse)webEx.Response).StatusCode;
                }
            }
        }

        /// <summary>
        /// Fills in the body, the status and the final URL without its query. The query is removed
        /// by cutting Query.Length characters from the end of OriginalString.
        /// </summary>
        protected void webResponseToXwebResponse(XHttpWebResponse xResponse, HttpWebResponse webResponse)
        {
            using (Stream stream = webResponse.GetResponseStream())
            {
                using (var reader = new StreamReader(stream))
                {
                    xResponse.XmlData = reader.ReadToEnd();
                    // this stops the querystring being exposed in the call back.
                    var s = webResponse.ResponseUri.OriginalString;
                    xResponse.RedirectUrl = s.Substring(0, s.Length - webResponse.ResponseUri.Query.Length);
                    xResponse.StatusCode = webResponse.StatusCode;
                }
            }
        }

        /// <summary>
        /// DELETE through a plain WebRequest, not initializeWebRequest, so no cookies, proxy or
        /// credentials are used. On success only XmlData is set, and StatusCode keeps its default
        /// value.
        /// </summary>
        public async Task<XHttpWebResponse> Delete(string url)
        {
            var xResponse_ = new XHttpWebResponse();

            try
            {
                var request_ = WebRequest.Create(url);
                request_.Method = "DELETE";
                var webResponse = await request_.GetResponseAsync();

                using(var stream = webResponse.GetResponseStream())
                using (var reader = new StreamReader(stream))
                {
                    xResponse_.XmlData = reader.ReadToEnd();
                }
            }
            catch (WebException webEx)
            {
                extractExceptionDataToResponse(webEx, xResponse_);
            }

            return xResponse_;
        }

        /// <summary>
        /// DELETE built with the caller's settings. No body is sent, even when Message is set.
        /// </summary>
        public async Task<XHttpWebResponse> Delete(XHttpWebRequestPar myRequest)
        {
            var httpWebRequest = initializeWebRequest(myRequest);
            var response_ = new XHttpWebResponse();
            try
            {
                var webResponse = await httpWebRequest.GetResponseAsync();
                var webFileResponse = (HttpWebResponse)webResponse;
                webResponseToXwebResponse(response_, webFileResponse);
            }
            catch (WebException ex)
            {
                extractExceptionDataToResponse(ex, response_);
            }

            return response_;
        }

        /// <summary>
        /// Forces the method to GET on the caller's own object before building the request, so the
        /// object stays set to GET after the call.
        /// </summary>
        public async Task<XHttpWebResponse> Get(XHttpWebRequestPar request)
        {
            request.Method = HttpMethod.GET;
            var httpWebRequest = initializeWebRequest(request);
            var response_ = new XHttpWebResponse();
            try
            {
                var webResponse = await httpWebRequest.GetResponseAsync();
                var webFileResponse = (HttpWebResponse)webResponse;
                webResponseToXwebResponse(response_, webFileResponse);
            }
            catch (WebException ex)
            {
                extractExceptionDataToResponse(ex, response_);
            }

            return response_;
        }

        #endregion
    }
}
