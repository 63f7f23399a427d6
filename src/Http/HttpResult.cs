using System.Net;

namespace App.Http
{
    public class HttpResult
    {
        private string cookie;
        private CookieCollection cookies;
        private string text = string.Empty;
        private byte[] bytes;
        private WebHeaderCollection headers;
        private string statusDescription;
        private HttpStatusCode statusCode;

        public void gw(string value)
        {
            cookie = value;
        }

        public void gy(CookieCollection value)
        {
            cookies = value;
        }

        public string gz()
        {
            return text;
        }

        public void ha(string value)
        {
            text = value;
        }

        public void hc(byte[] value)
        {
            bytes = value;
        }

        public void he(WebHeaderCollection value)
        {
            headers = value;
        }

        public void hg(string value)
        {
            statusDescription = value;
        }

        public void hi(HttpStatusCode value)
        {
            statusCode = value;
        }
    }
}
