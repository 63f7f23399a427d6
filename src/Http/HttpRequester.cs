/*
 * Sends one HTTP request built from a RequestOptions object and returns the outcome as an
 * HttpResult. SendRequest runs PrepareRequest, which creates the request and applies headers,
 * proxy, timeouts, cookies and lastly the body. It then takes the response, or the one carried by
 * a WebException, and ReadResponse copies status, headers, cookies and the decoded body. The
 * helpers pass the request, response and encodings through instance fields, so calls on one
 * instance must not overlap.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Net.Security;
using System.Text;
using System.Text.RegularExpressions;
using l;

namespace App.Http
{
    public class HttpRequester
    {
        /// <summary>
        /// Reset from the options on every request; when the options give null, DetectEncoding
        /// fills it from the response.
        /// </summary>
        private Encoding responseEncoding = Encoding.Default;
        /// <summary>
        /// Kept across calls: a request whose options give no post encoding uses whatever an
        /// earlier request on this instance set.
        /// </summary>
        private Encoding postEncoding = Encoding.Default;
        private HttpWebRequest request = null;
        private HttpWebResponse response = null;

        public HttpResult SendRequest(RequestOptions options)
        {
            HttpResult result = new HttpResult();

            try
            {
                PrepareRequest(options);
            }
            catch (Exception exception)
            {
                // Any failure while building the request or writing its body returns at once in a
                // fresh result, with the exception message as text and, after a fixed prefix, in
                // the status description.
                HttpResult errorResult = new HttpResult();
                errorResult.SetCookie(string.Empty);
                errorResult.SetHeaders(null);
                errorResult.SetText(exception.Message);
                errorResult.SetStatusDescription(Strings.jg(1088) + exception.Message);
                return errorResult;
            }

            try
            {
                response = (HttpWebResponse)request.GetResponse();
                using (response)
                {
                    ReadResponse(options, result);
                }
            }
            catch (WebException exception)
            {
                // Error statuses such as 404 arrive as a WebException that still holds the
                // response, so its status, headers and body are read like a success.
                response = (HttpWebResponse)exception.Response;
                using (response)
                {
                    ReadResponse(options, result);
                }

                // No response (timeout, no server): give the exception's message
                if (response == null)
                    result.SetText(exception.Message);
            }
            catch (Exception exception)
            {
                result.SetText(exception.Message);
            }

            if (options.GetLowerCase())
                result.SetText(result.GetText().ToLower());

            return result;
        }

        private void ReadResponse(RequestOptions options, HttpResult result)
        {
            if (response == null)
                return;

            result.SetStatusCode(response.StatusCode);
            result.SetStatusDescription(response.StatusDescription);
            result.SetHeaders(response.Headers);

            if (response.Cookies != null)
                result.SetCookies(response.Cookies);

            // The raw header under this name is stored as one cookie string, besides the parsed
            // cookie collection.
            if (response.Headers[Strings.jg(1108)] != null)
                result.SetCookie(response.Headers[Strings.jg(1108)]);

            // Null or empty bodies give empty text and skip DetectEncoding, so no raw bytes are
            // stored for them.
            var bytes = GetResponseBytes();
            if ((bytes != null) && (bytes.Length > 0))
            {
                DetectEncoding(options, result, bytes);
                result.SetText(responseEncoding.GetString(bytes));
            }
            else
            {
                result.SetText(string.Empty);
            }
        }

        /// <summary>
        /// In byte mode the raw bytes are stored before the encoding check, so they are kept even
        /// when an encoding is already set. Detection runs only when the field is null: the body,
        /// read with the system default encoding, is searched by a case-insensitive regex, and
        /// group 1 is the charset, empty on a failed match.
        /// </summary>
        private void DetectEncoding(RequestOptions options, HttpResult result, byte[] bytes)
        {
            if (options.GetContentMode() == ContentMode.Byte)
                result.SetBytes(bytes);

            if ((this.responseEncoding != null))
                return;

            var match = Regex.Match(Encoding.Default.GetString(bytes), Strings.jg(1132), RegexOptions.IgnoreCase);
            string charset = string.Empty;

            if ((match != null) && (match.Groups.Count > 0))
            {
                charset = match.Groups[1].Value.ToLower().Trim();
            }

            // Names of two characters or fewer skip the lookup. Otherwise some literal substrings
            // are removed or replaced before GetEncoding; an unknown name throws there, and the
            // header charset, or UTF-8 without one, is used instead.
            if (charset.Length > 2)
            {
                try
                {
                    this.responseEncoding = Encoding.GetEncoding(charset
                        .Replace(Strings.jg(1194), string.Empty)
                        .Replace(Strings.jg(1200), "")
                        .Replace(Strings.jg(1206), "")
                        .Replace(Strings.jg(1212), Strings.jg(1236))
                        .Trim());
                }
                catch
                {
                    if (string.IsNullOrEmpty(response.CharacterSet))
                    {
                        responseEncoding = Encoding.UTF8;
                    }
                    else
                    {
                        responseEncoding = Encoding.GetEncoding(response.CharacterSet);
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(response.CharacterSet))
                {
                    responseEncoding = Encoding.UTF8;
                }
                else
                {
                    responseEncoding = Encoding.GetEncoding(response.CharacterSet);
                }
            }
        }

        /// <summary>
        /// When the Content-Encoding header equals the compared name, ignoring case, the stream is
        /// read through a GZipStream, so the bytes returned are decompressed.
        /// </summary>
        private byte[] GetResponseBytes()
        {
            MemoryStream ms;

            if ((response.ContentEncoding != null) &&
                (response.ContentEncoding.Equals(Strings.jg(1246), StringComparison.InvariantCultureIgnoreCase)))
            {
                ms = CopyToMemory(new System.IO.Compression.GZipStream(response.GetResponseStream(),
                    System.IO.Compression.CompressionMode.Decompress));
            }
            else
            {
                ms = CopyToMemory(response.GetResponseStream());
            }

            byte[] b = ms.ToArray();

            ms.Close();

            return b;
        }

        /// <summary>
        /// Copies in 256-byte chunks until Read returns 0; a 600-byte body might take reads of 256,
        /// 256 and 88 bytes, then 0.
        /// </summary>
        private System.IO.MemoryStream CopyToMemory(System.IO.Stream stream)
        {
            MemoryStream memory = new MemoryStream();
            int bufferSize = 0x100;
            byte[] buffer = new byte[bufferSize];
            int read = stream.Read(buffer, 0, bufferSize);

            while (read > 0)
            {
                memory.Write(buffer, 0, read);
                read = stream.Read(buffer, 0, bufferSize);
            }

            return memory;
        }

        /// <summary>
        /// CreateRequest runs first because every later step sets properties on the new request.
        /// The body is written near the end because GetRequestStream starts the send, after which
        /// request headers can no longer be changed.
        /// </summary>
        private void PrepareRequest(RequestOptions options)
        {
            CreateRequest(options);

            // Headers.Add rejects restricted headers such as Content-Type with an
            // ArgumentException, which SendRequest turns into an error result; those headers come
            // from their own options below.
            if ((options.GetHeaders() != null) && (options.GetHeaders().Count > 0))
            {
                string name = string.Empty;
                var names = options.GetHeaders().AllKeys;

                for (int index = 0; index < names.Length; index++)
                {
                    name = names[index];
                    this.request.Headers.Add(name, options.GetHeaders()[name]);
                }
            }

            ApplyProxy(options);
            if (options.GetProtocolVersion() != null)
                request.ProtocolVersion = options.GetProtocolVersion();

            // Expect100Continue and the connection limit are set on the ServicePoint, which
            // requests to the same host share, so they carry over to other requests there.
            request.ServicePoint.Expect100Continue = options.GetExpect100Continue();
            request.Method = options.GetMethod();
            request.Timeout = options.GetTimeout();
            request.KeepAlive = options.GetKeepAlive();
            request.ReadWriteTimeout = options.GetReadWriteTimeout();

            if (options.GetIfModifiedSince() != null)
                request.IfModifiedSince = Convert.ToDateTime(options.GetIfModifiedSince());

            request.Accept = options.GetAccept();
            request.ContentType = options.GetContentType();
            request.UserAgent = options.GetUserAgent();
            responseEncoding = options.GetResponseEncoding();
            request.Credentials = options.GetCredentials();

            ApplyCookies(options);

            request.Referer = options.GetReferer();
            request.AllowAutoRedirect = options.GetAllowAutoRedirect();
            // Zero or less keeps the default, since MaximumAutomaticRedirections rejects values
            // below 1.
            if (options.GetMaximumRedirections() > 0)
            {
                request.MaximumAutomaticRedirections = options.GetMaximumRedirections();
            }

            WriteRequestBody(options);

            if (options.GetConnectionLimit() > 0)
                request.ServicePoint.ConnectionLimit = options.GetConnectionLimit();
        }

        /// <summary>
        /// With a certificate path, the process-wide ServerCertificateValidationCallback is
        /// replaced, affecting later HTTPS requests anywhere in the process, and the file's
        /// certificate is added after any from the options' collection.
        /// </summary>
        private void CreateRequest(RequestOptions options)
        {
            if (!string.IsNullOrEmpty(options.GetCertificatePath()))
            {
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                request = (HttpWebRequest)WebRequest.Create(options.GetUrl());
                AddClientCertificates(options);
                //Adding client certificate to the request:
                request.ClientCertificates.Add(new System.Security.Cryptography.X509Certificates.X509Certificate(options.GetCertificatePath()));
            }
            else
            {
                request = (HttpWebRequest)WebRequest.Create(options.GetUrl());
                AddClientCertificates(options);
            }
        }

        private void AddClientCertificates(RequestOptions options)
        {
            if ((options.GetCertificates() != null) && (options.GetCertificates().Count > 0))
            {
                foreach (var item in options.GetCertificates())
                {
                    request.ClientCertificates.Add(item);
                }
            }
        }

        /// <summary>
        /// A raw cookie string goes straight into the Cookie header. In collection mode a new
        /// CookieContainer is created even with no cookies to add, since HttpWebResponse fills its
        /// Cookies collection only when the request has a container.
        /// </summary>
        private void ApplyCookies(RequestOptions options)
        {
            if (!string.IsNullOrEmpty(options.GetCookie()))
                request.Headers[HttpRequestHeader.Cookie] = options.GetCookie();

            if (options.GetCookieMode() == CookieMode.CookieCollection)
            {
                request.CookieContainer = new CookieContainer();
                if ((options.GetCookies() != null) && (options.GetCookies().Count > 0))
                    request.CookieContainer.Add(options.GetCookies());
            }
        }

        /// <summary>
        /// Writes a body only when the lowercased method contains the compared text. Sources are
        /// tried in order: non-empty bytes in byte mode, the text of the file named by the body
        /// option in file-path mode, else the body string. Byte mode with empty bytes therefore
        /// falls through to the string, and with no body bytes no stream is opened.
        /// </summary>
        private void WriteRequestBody(RequestOptions options)
        {
            if (request.Method.Trim().ToLower().Contains(Strings.jg(1258)))
            {
                if (options.GetPostEncoding() != null)
                {
                    this.postEncoding = options.GetPostEncoding();
                }

                byte[] body = null;
                if ((options.GetBodyType() == BodyType.Byte) && (options.GetBodyBytes() != null) && (options.GetBodyBytes().Length > 0))
                {
                    body = options.GetBodyBytes();
                }
                else if ((options.GetBodyType() == BodyType.FilePath) && !string.IsNullOrEmpty(options.GetBody()))
                {
                    StreamReader reader = new StreamReader(options.GetBody(), this.postEncoding);
                    body = postEncoding.GetBytes(reader.ReadToEnd());
                    reader.Close();
                }
                else if (!string.IsNullOrEmpty(options.GetBody()))
                {
                    body = postEncoding.GetBytes(options.GetBody());
                }

                if (body != null)
                {
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(body, 0, body.Length);
                }
            }
        }

        /// <summary>
        /// A non-empty address containing the first compared text leaves the request's current
        /// proxy in place. Another address containing the second compared text is split on ':' into
        /// host and port, so 'h:8080' gives host h and port 8080; otherwise the whole address goes
        /// to WebProxy with local bypass off. An empty address takes the options' proxy object.
        /// </summary>
        private void ApplyProxy(RequestOptions options)
        {
            bool keepDefaultProxy = false;
            if (!string.IsNullOrEmpty(options.GetProxyAddress()))
            {
                keepDefaultProxy = options.GetProxyAddress().ToLower().Contains(Strings.jg(1270));
            }

            if ((!string.IsNullOrEmpty(options.GetProxyAddress())) && (!keepDefaultProxy))
            {
                if (options.GetProxyAddress().Contains(Strings.jg(1288)))
                {
                    var parts = options.GetProxyAddress().Split(':');
                    var proxy = new WebProxy(parts[0].Trim(), Convert.ToInt32(parts[1].Trim()));
                    proxy.Credentials = new System.Net.NetworkCredential(options.GetProxyUser(), options.GetProxyPassword());
                    request.Proxy = proxy;
                }
                else
                {
                    var proxy = new WebProxy(options.GetProxyAddress(), false);
                    proxy.Credentials = new System.Net.NetworkCredential(options.GetProxyUser(), options.GetProxyPassword());
                    request.Proxy = proxy;
                }
            }
            else
            {
                if (keepDefaultProxy)
                    return;

                request.Proxy = options.GetProxy();
            }
        }

        /// <summary>
        /// Accepts a server certificate only when SSL validation reported no policy errors.
        /// </summary>
        private bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
