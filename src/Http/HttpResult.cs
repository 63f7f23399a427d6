/*
 * Carries what one request gave back: cookies as a string and as a collection, decoded text, raw
 * bytes, headers and status. Every field has its own setter, but only the text can be read. The
 * tests read it after HttpRequester.SendRequest and find the page body or an exception message
 * there.
 */
using System.Net;

namespace App.Http
{
    public class HttpResult
    {
        private string cookie;
        private CookieCollection cookies;
        /// <summary>
        /// Empty rather than null until SetText runs.
        /// </summary>
        private string text = string.Empty;
        private byte[] bytes;
        private WebHeaderCollection headers;
        private string statusDescription;
        private HttpStatusCode statusCode;

        public void SetCookie(string value)
        {
            cookie = value;
        }

        public void SetCookies(CookieCollection value)
        {
            cookies = value;
        }

        public string GetText()
        {
            return text;
        }

        public void SetText(string value)
        {
            text = value;
        }

        public void SetBytes(byte[] value)
        {
            bytes = value;
        }

        public void SetHeaders(WebHeaderCollection value)
        {
            headers = value;
        }

        public void SetStatusDescription(string value)
        {
            statusDescription = value;
        }

        public void SetStatusCode(HttpStatusCode value)
        {
            statusCode = value;
        }
    }
}
