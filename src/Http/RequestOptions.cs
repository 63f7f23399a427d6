using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace App.Http
{
    public class RequestOptions
    {
        private string url;
        private string method = "GET";
        private int timeout = 100000;
        private int readWriteTimeout = 300000;
        private bool keepAlive = true;
        private string accept = null;
        private string contentType = null;
        private string userAgent = null;
        private Encoding responseEncoding = null;
        private BodyType bodyType = BodyType.String;
        private string body = null;
        private byte[] bodyBytes = null;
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

        public string dz()
        {
            return url;
        }

        public void ea(string value)
        {
            url = value;
        }

        public string eb()
        {
            return method;
        }

        public int ed()
        {
            return timeout;
        }

        public int ef()
        {
            return readWriteTimeout;
        }

        public bool eh()
        {
            return keepAlive;
        }

        public string ej()
        {
            return accept;
        }

        public string el()
        {
            return contentType;
        }

        public string en()
        {
            return userAgent;
        }

        public Encoding ep()
        {
            return responseEncoding;
        }

        public BodyType er()
        {
            return bodyType;
        }

        public string et()
        {
            return body;
        }

        public byte[] ev()
        {
            return bodyBytes;
        }

        public IWebProxy ey()
        {
            return proxy;
        }

        public CookieCollection fa()
        {
            return cookies;
        }

        public string fc()
        {
            return cookie;
        }

        public string fe()
        {
            return referer;
        }

        public string fg()
        {
            return certificatePath;
        }

        public bool fi()
        {
            return lowerCase;
        }

        public bool fk()
        {
            return allowAutoRedirect;
        }

        public int fm()
        {
            return connectionLimit;
        }

        public string fo()
        {
            return proxyUser;
        }

        public string fq()
        {
            return proxyPassword;
        }

        public string fs()
        {
            return proxyAddress;
        }

        public ContentMode fu()
        {
            return contentMode;
        }

        public WebHeaderCollection fw()
        {
            return headers;
        }

        public Version fy()
        {
            return protocolVersion;
        }

        public bool ga()
        {
            return expect100Continue;
        }

        public X509CertificateCollection gc()
        {
            return certificates;
        }

        public Encoding ge()
        {
            return postEncoding;
        }

        public CookieMode gg()
        {
            return cookieMode;
        }

        public ICredentials gi()
        {
            return credentials;
        }

        public int gk()
        {
            return maximumRedirections;
        }

        public string gm()
        {
            return ifModifiedSince;
        }
    }
}
