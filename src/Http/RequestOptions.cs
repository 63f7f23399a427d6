/*
 * Describes one HTTP request for HttpRequester: address, method, timeouts, headers, body, cookies,
 * proxy, certificates and redirect limits. The URL is the only value that can be changed. Every
 * other field keeps the default written beside it, so each getter hands back that default. A
 * caller such as the tests sets just the URL before passing the object to SendRequest.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace App.Http
{
    public class RequestOptions
    {
        /// <summary>
        /// Null until SetUrl is called; no check is made here, so any string, even one that is not
        /// an address, is stored and passed on.
        /// </summary>
        private string url;
        /// <summary>
        /// GetMethod always returns GET because nothing assigns this field after its initializer.
        /// </summary>
        private string method = "GET";
        /// <summary>
        /// Read as milliseconds, as HttpWebRequest timeouts are, 100000 is 100 seconds for the
        /// whole request.
        /// </summary>
        private int timeout = 100000;
        /// <summary>
        /// Likewise, 300000 milliseconds is five minutes, the limit HttpWebRequest applies to each
        /// read or write on the stream.
        /// </summary>
        private int readWriteTimeout = 300000;
        private bool keepAlive = true;
        /// <summary>
        /// This and the other null fields mean no value was given; with no setters they stay null,
        /// so their getters return null and a caller must check before using them.
        /// </summary>
        private string accept = null;
        private string contentType = null;
        private string userAgent = null;
        private Encoding responseEncoding = null;
        private BodyType bodyType = BodyType.String;
        private string body = null;
        private byte[] bodyBytes = null;
        /// <summary>
        /// Read from WebRequest.DefaultWebProxy when the object is constructed, so a later change
        /// to the default proxy does not reach options made earlier.
        /// </summary>
        private IWebProxy proxy = WebRequest.DefaultWebProxy;
        private CookieCollection cookies = null;
        private string cookie = null;
        private string referer = null;
        private string certificatePath = null;
        private bool lowerCase = false;
        private bool allowAutoRedirect = true;
        private int connectionLimit = 0;
        private string proxyUser = null;
        private string proxyPassword = null;
        private string proxyAddress = null;
        private ContentMode contentMode = ContentMode.String;
        private WebHeaderCollection headers = null;
        private Version protocolVersion = null;
        private bool expect100Continue = true;
        private X509CertificateCollection certificates = null;
        private Encoding postEncoding = null;
        private CookieMode cookieMode = CookieMode.String;
        private ICredentials credentials = null;
        private int maximumRedirections = 0;
        private string ifModifiedSince = null;

        public string GetUrl()
        {
            return url;
        }

        /// <summary>
        /// The only setter; it replaces the address each time it is called, so one object can be
        /// reused for another URL with all other values unchanged.
        /// </summary>
        public void SetUrl(string value)
        {
            url = value;
        }

        public string GetMethod()
        {
            return method;
        }

        public int GetTimeout()
        {
            return timeout;
        }

        public int GetReadWriteTimeout()
        {
            return readWriteTimeout;
        }

        public bool GetKeepAlive()
        {
            return keepAlive;
        }

        public string GetAccept()
        {
            return accept;
        }

        public string GetContentType()
        {
            return contentType;
        }

        public string GetUserAgent()
        {
            return userAgent;
        }

        public Encoding GetResponseEncoding()
        {
            return responseEncoding;
        }

        public BodyType GetBodyType()
        {
            return bodyType;
        }

        public string GetBody()
        {
            return body;
        }

        public byte[] GetBodyBytes()
        {
            return bodyBytes;
        }

        public IWebProxy GetProxy()
        {
            return proxy;
        }

        public CookieCollection GetCookies()
        {
            return cookies;
        }

        public string GetCookie()
        {
            return cookie;
        }

        public string GetReferer()
        {
            return referer;
        }

        public string GetCertificatePath()
        {
            return certificatePath;
        }

        public bool GetLowerCase()
        {
            return lowerCase;
        }

        public bool GetAllowAutoRedirect()
        {
            return allowAutoRedirect;
        }

        public int GetConnectionLimit()
        {
            return connectionLimit;
        }

        public string GetProxyUser()
        {
            return proxyUser;
        }

        public string GetProxyPassword()
        {
            return proxyPassword;
        }

        public string GetProxyAddress()
        {
            return proxyAddress;
        }

        public ContentMode GetContentMode()
        {
            return contentMode;
        }

        public WebHeaderCollection GetHeaders()
        {
            return headers;
        }

        public Version GetProtocolVersion()
        {
            return protocolVersion;
        }

        public bool GetExpect100Continue()
        {
            return expect100Continue;
        }

        public X509CertificateCollection GetCertificates()
        {
            return certificates;
        }

        public Encoding GetPostEncoding()
        {
            return postEncoding;
        }

        public CookieMode GetCookieMode()
        {
            return cookieMode;
        }

        public ICredentials GetCredentials()
        {
            return credentials;
        }

        public int GetMaximumRedirections()
        {
            return maximumRedirections;
        }

        public string GetIfModifiedSince()
        {
            return ifModifiedSince;
        }
    }
}
