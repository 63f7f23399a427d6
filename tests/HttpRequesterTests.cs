/*
 * Checks what HttpRequester puts in the result text for a page, an error status, an invalid
 * address and an unreachable server. Fetch serves one prepared answer from an HttpListener on a
 * free loopback port, and TextAt sends a request with only the URL set. In the failure cases the
 * expected text is the message of the exception that WebRequest itself throws.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using App.Http;
using Xunit;

namespace App.Tests
{
    public class HttpRequesterTests
    {
        /// <summary>
        /// Port 0 lets the system pick an unused port; the listener is stopped at once so the test
        /// can bind that port.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string TextAt(string url)
        {
            var options = new RequestOptions();
            options.SetUrl(url);
            return new HttpRequester().SendRequest(options).GetText();
        }

        // Serves one answer on 127.0.0.1 and returns what HttpRequester made of it.
        private static string Fetch(int status, string contentType, byte[] body)
        {
            string url = "http://127.0.0.1:" + FreePort() + "/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // GetContext blocks until a request arrives, so the answer is served on another
                // task while TextAt blocks this thread on the request.
                Task serve = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    context.Response.StatusCode = status;
                    context.Response.ContentType = contentType;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                string text = TextAt(url);
                // Waits up to five seconds for the serving task before the listener is disposed.
                serve.Wait(5000);
                return text;
            }
        }

        [Fact]
        public void PageTextComesBackInTheResponseCharset()
        {
            // é is one byte in ISO-8859-1, and that byte alone is not valid UTF-8, so the match
            // holds only if the charset from Content-Type is used.
            byte[] body = Encoding.GetEncoding("iso-8859-1").GetBytes("café");

            Assert.Equal("café", Fetch(200, "text/plain; charset=iso-8859-1", body));
        }

        [Fact]
        public void ErrorStatusGivesTheErrorPageText()
        {
            Assert.Equal("not here", Fetch(404, "text/plain", Encoding.UTF8.GetBytes("not here")));
        }

        [Fact]
        public void AddressThatIsNotOneGivesTheExceptionMessage()
        {
            string expected = Record.Exception(() => WebRequest.Create("not an address")).Message;

            Assert.Equal(expected, TextAt("not an address"));
        }

        [Fact]
        public void NoServerGivesTheExceptionMessage()
        {
            string url = "http://127.0.0.1:" + FreePort() + "/";
            string expected = Record.Exception(() => WebRequest.Create(url).GetResponse()).Message;

            Assert.NotEmpty(expected);
            Assert.Equal(expected, TextAt(url));
        }
    }
}
