/*
 * Tests the diagnostic stream capture engine against a loopback HttpListener that answers each
 * request with 3000 zero bytes and then closes the response. The first test records IsRunning at
 * every PropertyChanged and adds up the captured sizes. Its assertions right after Start expect
 * the whole stream to have been captured by the time Start returns, and expect a Stop to let a
 * second Start fetch again. The second test points the engine at a port with no listener and
 * expects an error message and a stopped engine.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Captastic;
using Xunit;

namespace Tests.ItemTest
{
    /// <summary>
    /// The diagnostic stream capture, against a loopback HTTP server that serves 3000 bytes a request.
    /// </summary>
    public class CaptureTests
    {
        /// <summary>
        /// Binding to port 0 lets the system choose an unused port. The listener is stopped at once
        /// so that the test server, or the engine's connect attempt, can use that number.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void CaptureEndsWithItsStreamAndStartsAgainAfterAStop()
        {
            string url = "http://127.0.0.1:" + FreePort() + "/cgi-bin/";
            using (HttpListener server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                Task serving = Task.Run(() =>
                {
                    // Serves exactly two requests, one for each Start in the test. The task then
                    // ends, which the final Wait checks.
                    for (int i = 0; i < 2; i++)
                    {
                        HttpListenerContext context = server.GetContext();
                        context.Response.OutputStream.Write(new byte[3000], 0, 3000);
                        context.Response.Close();
                    }
                });
                RddCaptureEngine engine = new RddCaptureEngine("127.0.0.1", "root", "password");
                engine.SetStreamUrl(url + "rdd-stream");
                int bytes = 0;
                List<bool> running = new List<bool>();
                engine.PropertyChanged += (sender, e) => running.Add(engine.IsRunning);
                engine.OnDataCapture += (sender, capture) => bytes += capture.size;

                engine.Start();
                // A single Start is expected to raise PropertyChanged twice: once as capture
                // begins, when IsRunning is true, and once as the stream closes, when it is false.
                Assert.Equal(new[] { true, false }, running);
                Assert.Equal(3000, bytes);
                Assert.Empty(engine.ErrorMessage);

                // After the Stop, the second Start fetches another 3000-byte response, so the
                // running total reaches 3000 + 3000 = 6000.
                engine.Stop();
                engine.Start();
                Assert.Equal(6000, bytes);
                Assert.True(serving.Wait(5000));
            }
        }

        [Fact]
        public void CaptureThatCannotConnectSaysWhyAndIsNoLongerRunning()
        {
            RddCaptureEngine engine = new RddCaptureEngine("127.0.0.1", "root", "password");
            // The port was just freed and nothing listens on it, so the connect is expected to
            // fail.
            engine.SetStreamUrl("http://127.0.0.1:" + FreePort() + "/cgi-bin/rdd-stream");

            engine.Start();

            Assert.False(engine.IsRunning);
            Assert.NotEmpty(engine.ErrorMessage);
        }
    }
}
