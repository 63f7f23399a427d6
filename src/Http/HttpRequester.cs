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
        private Encoding responseEncoding = Encoding.Default;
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
                HttpResult ex = new HttpResult();
                ex.gw(string.Empty);
                ex.he(null);
                ex.ha(exception.Message);
                ex.hg(Strings.jg(1088) + exception.Message);
                return ex;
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
                response = (HttpWebResponse)exception.Response;
                using (response)
                {
                    ReadResponse(options, result);
                }

                // No response (timeout, no server): give the exception's message
                if (response == null)
                    result.ha(exception.Message);
            }
            catch (Exception exception)
            {
                result.ha(exception.Message);
            }

            if (options.fi())
                result.ha(result.gz().ToLower());

            return result;
        }

        private void ReadResponse(RequestOptions options, HttpResult result)
        {
            if (response == null)
                return;

            result.hi(response.StatusCode);
            result.hg(response.StatusDescription);
            result.he(response.Headers);

            if (response.Cookies != null)
                result.gy(response.Cookies);

            if (response.Headers[Strings.jg(1108)] != null)
                result.gw(response.Headers[Strings.jg(1108)]);

            var bytes = GetResponseBytes();
            if ((bytes != null) && (bytes.Length > 0))
            {
                DetectEncoding(options, result, bytes);
                result.ha(responseEncoding.GetString(bytes));
            }
            else
            {
                result.ha(string.Empty);
            }
        }

        private void DetectEncoding(RequestOptions options, HttpResult result, byte[] bytes)
        {
            if (options.fu() == ContentMode.Byte)
                result.hc(bytes);

            if ((this.responseEncoding != null))
                return;

            var match = Regex.Match(Encoding.Default.GetString(bytes), Strings.jg(1132), RegexOptions.IgnoreCase);
            string str = string.Empty;

            if ((match != null) && (match.Groups.Count > 0))
            {
                str = match.Groups[1].Value.ToLower().Trim();
            }

            if (str.Length > 2)
            {
                try
                {
                    this.responseEncoding = Encoding.GetEncoding(str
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

        private byte[] GetResponseBytes()
        {
            byte[] b = null;

            var ms = new MemoryStream();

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

            b = ms.ToArray();

            ms.Close();

            return b;
        }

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

        private void PrepareRequest(RequestOptions options)
        {
            CreateRequest(options);

            if ((options.fw() != null) && (options.fw().Count > 0))
            {
                string url = string.Empty;
                var header = options.fw().AllKeys;

                for (int index = 0; index < header.Length; index++)
                {
                    url = header[index];
                    this.request.Headers.Add(url, options.fw()[url]);
                }
            }

            ApplyProxy(options);
            if (options.fy() != null)
                request.ProtocolVersion = options.fy();

            request.ServicePoint.Expect100Continue = options.ga();
            request.Method = options.eb();
            request.Timeout = options.ed();
            request.KeepAlive = options.eh();
            request.ReadWriteTimeout = options.ef();

            if (options.gm() != null)
                request.IfModifiedSince = Convert.ToDateTime(options.gm());

            request.Accept = options.ej();
            request.ContentType = options.el();
            request.UserAgent = options.en();
            responseEncoding = options.ep();
            request.Credentials = options.gi();

            ApplyCookies(options);

            request.Referer = options.fe();
            request.AllowAutoRedirect = options.fk();
            if (options.gk() > 0)
            {
                request.MaximumAutomaticRedirections = options.gk();
            }

            WriteRequestBody(options);

            if (options.fm() > 0)
                request.ServicePoint.ConnectionLimit = options.fm();
        }

        private void CreateRequest(RequestOptions options)
        {
            if (!string.IsNullOrEmpty(options.fg()))
            {
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
                request = (HttpWebRequest)WebRequest.Create(options.dz());
                AddClientCertificates(options);
                //Adding client certificate to the request:
                request.ClientCertificates.Add(new System.Security.Cryptography.X509Certificates.X509Certificate(options.fg()));
            }
            else
            {
                request = (HttpWebRequest)WebRequest.Create(options.dz());
                AddClientCertificates(options);
            }
        }

        private void AddClientCertificates(RequestOptions options)
        {
            if ((options.gc() != null) && (options.gc().Count > 0))
            {
                foreach (var item in options.gc())
                {
                    request.ClientCertificates.Add(item);
                }
            }
        }

        private void ApplyCookies(RequestOptions options)
        {
            if (!string.IsNullOrEmpty(options.fc()))
                request.Headers[HttpRequestHeader.Cookie] = options.fc();

            if (options.gg() == CookieMode.CookieCollection)
            {
                request.CookieContainer = new CookieContainer();
                if ((options.fa() != null) && (options.fa().Count > 0))
                    request.CookieContainer.Add(options.fa());
            }
        }

        private void WriteRequestBody(RequestOptions options)
        {
            if (request.Method.Trim().ToLower().Contains(Strings.jg(1258)))
            {
                if (options.ge() != null)
                {
                    this.postEncoding = options.ge();
                }

                byte[] _g = null;
                if ((options.er() == BodyType.Byte) && (options.ev() != null) && (options.ev().Length > 0))
                {
                    _g = options.ev();
                }
                else if ((options.er() == BodyType.FilePath) && !string.IsNullOrEmpty(options.et()))
                {
                    StreamReader reader = new StreamReader(options.et(), this.postEncoding);
                    _g = postEncoding.GetBytes(reader.ReadToEnd());
                    reader.Close();
                }
                else if (!string.IsNullOrEmpty(options.et()))
                {
                    _g = postEncoding.GetBytes(options.et());
                }

                if (_g != null)
                {
                    request.ContentLength = (long)_g.Length;
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(_g, 0, _g.Length);
                }
            }
        }

        private void ApplyProxy(RequestOptions options)
        {
            bool flag = false;
            if (!string.IsNullOrEmpty(options.fs()))
            {
                flag = options.fs().ToLower().Contains(Strings.jg(1270));
            }

            if ((!string.IsNullOrEmpty(options.fs())) && (!flag))
            {
                if (options.fs().Contains(Strings.jg(1288)))
                {
                    var parts = options.fs().Split(':');
                    var proxy = new WebProxy(parts[0].Trim(), Convert.ToInt32(parts[1].Trim()));
                    proxy.Credentials = new System.Net.NetworkCredential(options.fo(), options.fq());
                    request.Proxy = proxy;
                }
                else
                {
                    var proxy = new WebProxy(options.fs(), false);
                    proxy.Credentials = new System.Net.NetworkCredential(options.fo(), options.fq());
                    request.Proxy = proxy;
                }
            }
            else
            {
                if (flag)
                    return;

                request.Proxy = options.ey();
            }
        }

        private bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
