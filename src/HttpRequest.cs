/*
 * Sends HTTP GET and POST requests and reads their responses as UTF-8 text. Every request is built
 * by CreateHttpWebRequest, which attaches one static cookie container shared by all instances, so
 * cookies set by a login carry over to later calls. PreLogin and UploadAttachments discard that
 * container when they fail, so the next request starts with an empty cookie set. All responses
 * pass through GetResponseBody, which records the instance's StatusCode and, when the final URL
 * lies under the error path, its ErrorCode. UploadAttachments builds a multipart body with
 * GetPostedData and returns false until some request has created the cookie container.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace EvnoVel
{
    /// <summary>
    /// Cookies and the user agent are static and shared by every instance, while StatusCode and
    /// ErrorCode belong to the instance whose GetResponseBody set them.
    /// </summary>
    public class HttpRequest
    {
        /// <value> 
        /// Gets or sets the cookieContainer which should be contained in httpWebRequest . 
        /// </value>
        public static CookieContainer CookieContainer { get; set; }
        /// <value> 
        /// the logger 
        /// </value>
        private static readonly Logger logger = new Logger(typeof(HttpRequest));
        /// <summary>
        /// Multipart delimiter; GetPostedData uses it for the part separators and the closing line,
        /// and UploadAttachments names it in the Content-Type header, so the two must stay the
        /// same.
        /// </summary>
        private const string Boundary = "---------------------------7d93301b110cb8";
        /// <summary>
        /// Null means not built yet; the UserAgent getter fills it on first read.
        /// </summary>
        private static string _userAgent = null;

        /// <value>
        /// Http Get and Post method name which also be used to specify the type of http request.
        /// </value>
        private static string _getMethod = "GET";
        /// <summary>
        /// Request picks between these two by whether post data is present; PreLogin and
        /// UploadAttachments always use POST.
        /// </summary>
        private static string _postMethod = "POST";

        /// <value>
        /// ErrorUri_Path . 
        /// </value>
        private static string _errorUriPath = "/Mvc/Framework/Error.mvc/Index/";

        /// <value>
        /// Gets UserAgent.
        /// </value>
        public static string UserAgent
        {
            get
            {
                // Built once and cached, so a version change after the first read is not reflected
                // until the process restarts.
                if (_userAgent == null)
                {
                    // Joins the two version values into a "name/version name/version" agent string
                    // sent on every request.
                    _userAgent = "EvnoVel/" + AIFOManager.GetVersion() + " " + "Outlook" + "/" + Globals.ThisAddIn.OutlookVersion;
                }
                return _userAgent;
            }
        }
        
        /// <summary>
        /// Set from each successful response and from WebException responses caught in Request;
        /// when a failure has no response, the previous value stays.
        /// </summary>
        public HttpStatusCode StatusCode { get; private set; }

        /// <summary>
        /// Only assigned when a response lands on the error path, and never cleared, so it keeps
        /// the last error ID seen by this instance.
        /// </summary>
        public string ErrorCode {
            get;
            private set;
        }

        /// <summary>
        /// Extracts a URL with the queries stripped out from a web request
        /// </summary>
        /// <param name="url">The url.</param>
        /// <returns>Sanitized url.</returns>
        public static string RequestWithoutQueryString(string url)
        {
            // validate the if it's a valid url else just return it
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                // Only absolute URIs are rebuilt; relative or unparseable strings fall through
                // unchanged.
                return RequestWithoutQueryString(uri);
            }
            return url;
        }

        /// <summary>
        /// Extracts a URL with the queries stripped out from a web request
        /// </summary>
        /// <param name="uri">The uri.</param>
        /// <returns>Sanitized url.</returns>
        public static string RequestWithoutQueryString(Uri uri)
        {
            return uri == null ? string.Empty : uri.Scheme + Uri.SchemeDelimiter + uri.Authority + uri.AbsolutePath;
        }

        public string Request(string url, string postData = null)
        {
            try
            {
                // The method is chosen with IsNullOrEmpty, but the body is written only when the
                // data is not whitespace, so whitespace-only data sends a POST with no body.
                var method = string.IsNullOrEmpty(postData) ? _getMethod : _postMethod;
                var request = CreateHttpWebRequest(url, method);
                if (!string.IsNullOrWhiteSpace(postData))
                {
                    request.ContentType = "application/x-www-form-urlencoded";
                    var arrByte = Encoding.UTF8.GetBytes(postData);
                    // ContentLength must be the byte count after UTF-8 encoding, not the string
                    // length, since multi-byte characters take several bytes.
                    request.ContentLength = arrByte.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(arrByte, 0, arrByte.Length);
                        stream.Close();
                    }
                }
                return GetResponseBody(request);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // Any failure, including HTTP error statuses that GetResponse throws as
                // WebException, is reported to the caller as null, with the status kept.
                var webException = ex as WebException;
                // Timeouts and name-resolution failures have no response, so StatusCode is left as
                // it was.
                if (webException != null && webException.Response is HttpWebResponse errorResponse)
                {
                    StatusCode = errorResponse.StatusCode;
                }
                return null;
            }
        }

        private static HttpWebRequest CreateHttpWebRequest(string url, string method)
        {
            // Any request creates the shared container if it is missing, which is what lets
            // UploadAttachments pass its null check after a reset.
            if (CookieContainer == null)
            {
                CookieContainer = new CookieContainer();
            }
            // WebRequest.Create throws on a malformed URL; each caller's catch handles that.
            var request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = method;
            request.CookieContainer = CookieContainer;
            request.UserAgent = UserAgent;
            return request;
        }

        public bool IsSessionActive(string address)
        {

            // The address is a host name only; the scheme is always https and the path is fixed.
            var sessionStatusMvc = string.Format(@"https://{0}/Mvc/Framework/Authentication.mvc/SessionStatus", address);
            try
            {
                var request = CreateHttpWebRequest(sessionStatusMvc, _getMethod);
                // Only WebException is caught here, so other exception types from building the
                // request or from LoginInfo.IsActive reach the caller.
                return LoginInfo.IsActive(GetResponseBody(request));
            }
            catch (WebException ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }
        }

        public LoginInfo InitializeMicrosoftOutlookExtension(string address)
        {
            try
            {
                var request = CreateHttpWebRequest(address, _getMethod);
                return LoginInfo.Create(GetResponseBody(request));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return null;
            }
        }

        public string LoginRequest(string url)
        {
            try
            {
                var request = CreateHttpWebRequest(url, _getMethod);
                return GetResponseBody(request);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Quits once the request is completed.
        /// </summary>
        public void Quit()
        {
        }

        /// <summary>
        /// Pre the Login
        /// </summary>
        /// <param name="preLoginUrl">The pre login URL</param>
        /// <returns>bool, whether pre login is succeeded.</returns>
        public bool PreLogin(string preLoginUrl)
        {
            var result = false;
            logger.BasicLog("PreLogin() function preloginUrl: " + preLoginUrl);
            // A null or empty URL returns false without sending anything and leaves the cookie
            // container untouched.
            if (string.IsNullOrEmpty(preLoginUrl))
            {
                return result;
            }

            try
            {
                var request = CreateHttpWebRequest(preLoginUrl, _postMethod);
                request.KeepAlive = false;
                request.ContentType = "application/x-www-form-urlencoded";
                // Each login post uses HTTP/1.0 without keep-alive, so it opens its own
                // connection.
                request.ProtocolVersion = HttpVersion.Version10;
                // The username and password are form-encoded, so +, =, & and % reach the server as
                // typed.
                string postedData = string.Format("userName={0}&password={1}", Utils.UrlEncode(AIFOManager.GetAttribute(UserKey.Username)),
                    Utils.UrlEncode(AIFOManager.GetAttribute(UserKey.Password)));
                byte[] arrByte = Encoding.UTF8.GetBytes(postedData);
                request.ContentLength = arrByte.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(arrByte, 0, arrByte.Length);
                    stream.Close();
                }
                var responseData = GetResponseBody(request);

                // Matches one literal hidden input, case-insensitive but with fixed attribute
                // order, quoting and spacing; any other form of the marker counts as a failed
                // login.
                var regValidateCodeHidden = new System.Text.RegularExpressions.Regex(@"<input type=hidden name=""validlogin"" value=""Y"" ID=""Hidden1"">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var matchValidateCodeHidden = regValidateCodeHidden.Match(responseData);

                if (matchValidateCodeHidden.Success)
                {//Succeed
                    result = true;
                    logger.BasicLog("PreLogin Login Succeed.");
                }
                else
                {//Failed
                    // Dropping the shared container discards any cookies from this attempt, so
                    // later requests start without a session.
                    CookieContainer = null;
                    logger.BasicLog("PreLogin Login Failed.");
                }
            }
            catch (Exception e)
            {
                // An exception, including a WebException for an error status, is treated like a
                // failed login and also clears the cookies.
                CookieContainer = null;
                logger.ExtendLog("PreLogin Login Failed, Error Message:" + e.Message);
            }
            return result;
        }

        /// <summary>
        /// Gets the Response Body
        /// </summary>
        /// <param name="request">The HttpWebRequest</param>
        /// <returns>The response body</returns>
        private string GetResponseBody(HttpWebRequest request)
        {
            var body = string.Empty;
            // GetResponse follows redirects by default and throws WebException for error statuses,
            // so callers handle those statuses, and ResponseUri below is the final URL after
            // redirects.
            using (var httpWebResponse = request.GetResponse() as HttpWebResponse)
            {

                using (var stream = httpWebResponse.GetResponseStream())
                {
                    // The body is decoded as UTF-8 whatever charset the response declares.
                    using (var streamReader = new StreamReader(stream, new UTF8Encoding()))
                    {
                        body = streamReader.ReadToEnd();
                    }
                }

                StatusCode = httpWebResponse.StatusCode;

                // Since error statuses throw earlier, this logs only non-error statuses other than
                // 200.
                if (StatusCode != HttpStatusCode.OK)
                {
                    logger.BasicLog("Request Status Code: [" + (int)StatusCode + "] for " +
                                     RequestWithoutQueryString(httpWebResponse.ResponseUri));
                }

                // A redirect to the error page is detected here by its path prefix. For
                // /Mvc/Framework/Error.mvc/Index/ABC12 the text after the prefix, ABC12, becomes
                // ErrorCode.
                if (httpWebResponse.ResponseUri.AbsolutePath.StartsWith(_errorUriPath, StringComparison.InvariantCultureIgnoreCase))
                {
                    ErrorCode = httpWebResponse.ResponseUri.AbsolutePath.Substring(_errorUriPath.Length);
                    logger.BasicLog("[[[ ERROR! ]]]  PSA Error Page. Contact Norroro Support and reference Error ID: " +ErrorCode);
                }

                httpWebResponse.Close();
            }

            return body;
        }

        /// <summary>
        /// Uploads Attachments
        /// </summary>
        /// <param name="url">The url</param>
        /// <param name="fileName">The full path name of the file being uploaded</param>
        /// <param name="zipped">Whether the attachment is zipped</param>
        /// <param name="parentObjectId">The parent Object Id</param>
        /// <param name="destinationType">The destination Type.</param>
        /// <param name="publishStatus">Related to ticket.</param>
        /// <returns>bool result</returns>
        public bool UploadAttachments(string url, string fileName, bool zipped, string parentObjectId, string destinationType, string publishStatus)
        {
            logger.ExtendLog("UploadAttachments() function start : url=" + url + ";fileName=" + fileName + ";parentObjectId=" + parentObjectId + ";destinationType=" + destinationType + ";publishStatus=" + publishStatus);
            bool result = false;
            // The check fails when no request has run since start-up or since a failed PreLogin or
            // upload reset the container.
            if (CookieContainer == null)
            {
                logger.BasicLog("UploadAttachments() function Failed: HttpRequest.cookieContainer is null.");
                return result;
            }

            try
            {
                var request = CreateHttpWebRequest(url, _postMethod);
                request.KeepAlive = false;
                request.ContentType = "multipart/form-data; boundary=" + Boundary;
                // Uploads use their own timeout constants instead of the request defaults, because
                // the whole file goes in one body.
                request.Timeout = Constant.UploadAttachmentTimeout;
                request.ReadWriteTimeout = Constant.UploadAttachmentReadWriteTimeout;
                request.ProtocolVersion = HttpVersion.Version10;

                // The whole file is read into memory here, and ContentLength is the total of
                // header, file and footer bytes.
                byte[] arrByte = GetPostedData(fileName, zipped, parentObjectId, destinationType, publishStatus);
                request.ContentLength = arrByte.Length;

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(arrByte, 0, arrByte.Length);
                    stream.Close();
                }

                var responseData = GetResponseBody(request);

                // The lookahead requires value="true" after id="SuccessFlag" within the same tag,
                // since [^>]* cannot cross a closing bracket. For example, <input id="SuccessFlag"
                // type="hidden" value="true"> matches, while value="false" does not.
                var regexSuccessFlag = new System.Text.RegularExpressions.Regex(@"id=""SuccessFlag""(?=[^>]*value=""true"")", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var match = regexSuccessFlag.Match(responseData);

                if (match.Success)
                {//Succeed
                    result = true;
                    logger.BasicLog("UploadAttachments Succeed.");
                }
                else //Failed
                {
                    // A rejected upload clears the shared cookies just as a failed PreLogin does,
                    // but an exception in the catch below leaves them in place.
                    CookieContainer = null;

                    //getting error message
                    var regexErrorMessage = new System.Text.RegularExpressions.Regex(@"<input name=""ErrorMessage"" id=""ErrorMessage"" type=""hidden"" value="".*?"" />", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    match = regexErrorMessage.Match(responseData);
                    if (match.Success)
                    {
                        var serverMsg = string.Empty;
                        var detailMessage = match.ToString();
                        var valueIndex = detailMessage.IndexOf("value=");
                        // Keeps the text after the six characters of value=, removes the
                        // self-closing marker, and logs it with the parent object ID.
                        if (valueIndex > 0)
                        {
                            serverMsg = detailMessage.Substring(valueIndex + 6)
                                .Replace("/>", string.Empty);
                            logger.BasicLog(string.Format("Server side save attachment error: parentObjectId={0}, Error Message={1}",
                                parentObjectId, serverMsg));
                        }
                    }
                    logger.BasicLog("UploadAttachments Failed.");
                }
            }
            catch (Exception e)
            {
                // Exceptions from GetPostedData arrive here after it has already logged them and
                // shown an error message, so the upload simply returns false.
                logger.ExtendLog("UploadAttachments() function error message :" + e.Message);
            }
            logger.ExtendLog("UploadAttachments() function end");
            return result;
        }
        
        /// <summary>
        /// Builds the multipart form data for uploading a file attachment
        /// </summary>
        /// <param name="fileName">The file name of the attachment </param>
        /// <param name="zipped">Is attachment zipped</param>
        /// <param name="parentObjectId"> the parent object id </param>
        /// <param name="destinationType">The destination Type.</param>
        /// <param name="publishStatus">Ticket publish status.</param>
        /// <returns>The post data.</returns>
        public byte[] GetPostedData(string fileName, bool zipped, string parentObjectId, string destinationType, string publishStatus)
        {
            var encoder = new UTF8Encoding();
            // Each part starts with two dashes, the boundary and CRLF; the closing delimiter in
            // the footer adds two trailing dashes.
            var sBoundary = "--" + Boundary + "\r\n";

            //// build HTML header for file
            const string SFormdataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n" + "\r\n" + "{1}\r\n";

            // Each field part follows the template: disposition header, blank line, value, CRLF.
            // For parentObjectId 42 it reads Content-Disposition: form-data;
            // name="parentObjectId", an empty line, then 42.
            var sbPostedData = new StringBuilder();
            sbPostedData.Append(sBoundary);
            sbPostedData.Append(string.Format(SFormdataTemplate, "parentObjectId", parentObjectId));
            sbPostedData.Append(sBoundary);
            sbPostedData.Append(string.Format(SFormdataTemplate, "destinationType", destinationType));
            sbPostedData.Append(sBoundary);
            sbPostedData.Append(string.Format(SFormdataTemplate, "publishStatus", publishStatus));
            sbPostedData.Append(sBoundary);
            // The bool is formatted by string.Format, so the server receives True or False.
            sbPostedData.Append(string.Format(SFormdataTemplate, "zipped", zipped));
            sbPostedData.Append(sBoundary);

            //// add the file
            sbPostedData.Append("Content-Disposition: form-data; name=\"").Append(Path.GetFileName(fileName)).Append("\"");
            // Only the file name, without its directory, is sent both as the form field name and
            // as the filename.
            sbPostedData.Append("filename=\"").Append(Path.GetFileName(fileName)).Append("\"\r\n");
            sbPostedData.Append("Content-Type: application/upload\r\n\r\n");
            var header = encoder.GetBytes(sbPostedData.ToString());

            FileStream fs = null;
            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                var fileContent = new byte[fs.Length];
                // The buffer is sized from the stream length, and the file is read in one call
                // before the stream is closed and cleared, so the catch below does not close it
                // twice.
                fs.Read(fileContent, 0, Convert.ToInt32(fs.Length));
                fs.Close();
                fs = null;

                //// add footer for form data
                var footer = encoder.GetBytes("\r\n--" + Boundary + "--\r\n");

                //// combine the header, file and footer
                var postedData = new byte[header.Length + fileContent.Length + footer.Length];
                // The three arrays are copied back to back with no separators added, so the CRLFs
                // come only from the header and the footer.
                Array.Copy(header, 0, postedData, 0, header.Length);
                Array.Copy(fileContent, 0, postedData, header.Length, fileContent.Length);
                Array.Copy(footer, 0, postedData, header.Length + fileContent.Length, footer.Length);

                return postedData;
            }
            catch (Exception ex)
            {
                //// close the filestream if there is any
                if (fs != null)
                {
                    fs.Close();
                }

                // ExceptionLog also shows an error message box; the rethrow lets UploadAttachments
                // catch the exception and return false.
                logger.ExceptionLog(ex);
                throw;
            }
        }
    }
}
