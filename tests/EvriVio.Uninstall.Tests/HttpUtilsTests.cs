/*
 * Tests HttpUtils.httpPost against a throwaway local HTTP server: a success case checks the
 * method, the form body and the parsed JsonRoot, and an HTTP 500 case checks the thrown
 * WebException and that only one request arrived.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EvriVio.Uninstall.Service;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvriVio.Uninstall.Tests
{
    public class HttpUtilsTests
    {
        /// <summary>
        /// An HttpListener on 127.0.0.1 that gives every request the same answer and keeps what it got.
        /// </summary>
        private sealed class LocalServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly string Url;
            /// <summary>
            /// Written by the listener thread; Requests is bumped with Interlocked, while Method
            /// and Body are plain fields the test reads after httpPost returns.
            /// </summary>
            public int Requests;
            public string Method;
            public string Body;

            public LocalServer(int status, string answer)
            {
                // Binding port 0 lets the OS pick a free port, which is then released and handed
                // to HttpListener, so tests do not depend on a fixed port.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                // A background thread serves requests one at a time until Dispose closes the
                // listener, which makes GetContext throw and ends the loop; as a background thread
                // it never keeps the test process alive.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext context = listener.GetContext();
                            Method = context.Request.HttpMethod;
                            using (StreamReader reader = new StreamReader(context.Request.InputStream))
                                Body = reader.ReadToEnd();
                            // Counted before the response is sent, so by the time httpPost sees
                            // the answer the count already includes that request.
                            Interlocked.Increment(ref Requests);
                            byte[] data = Encoding.UTF8.GetBytes(answer);
                            context.Response.StatusCode = status;
                            context.Response.OutputStream.Write(data, 0, data.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // the listener was closed
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        [Fact]
        public void HttpPostSendsParametersAsFormBodyAndReadsJsonRoot()
        {
            using (LocalServer server = new LocalServer(200, "{\"tag\":\"121\",\"errcode\":0,\"message\":\"ok\",\"founder_data\":{\"time\":\"1700000000\"}}"))
            {
                // The query string stays in the URL, while Parameters is exactly what the server
                // must receive as the raw body.
                HttpURL url = new HttpURL { Url = server.Url + "version?guid=1", Parameters = "tag=121&version=3.1.2.0&secret=abc" };

                JsonRoot root = HttpUtils.httpPost(url);

                Assert.Equal("POST", server.Method);
                Assert.Equal(url.Parameters, server.Body);
                Assert.Equal("121", root.tag);
                Assert.Equal(0, root.errcode);
                Assert.Equal("ok", root.message);
                // founder_data in the answer is what ends up in root.Data, read here as a JObject.
                Assert.Equal("1700000000", ((JObject)root.Data)["time"].ToString());
                // the request was sent allowing TLS 1.2 and not SSL 3.0
                Assert.True(ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Tls12));
                Assert.False(ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Ssl3));
            }
        }

        [Fact]
        public void HttpPostThrowsOnHttpErrorWithoutRetrying()
        {
            using (LocalServer server = new LocalServer(500, "{}"))
            {
                // "&tag=120&" is the error log's own request, so no error report is sent out of the test.
                HttpURL url = new HttpURL { Url = server.Url + "clientError", Parameters = "a=1&tag=120&b=2" };

                // Even with 2 passed as the second argument, the server must see exactly one
                // request.
                WebException error = Assert.Throws<WebException>(() => HttpUtils.httpPost(url, 2));

                Assert.StartsWith("接口连接错误", error.Message);
                Assert.Equal(1, server.Requests);
            }
        }
    }
}
