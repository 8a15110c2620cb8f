using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Xunit;

namespace FahrasApp.Tests
{
    /// <summary>The expiry check, answered by the test's own listener on 127.0.0.1.</summary>
    public class ExpiryTests
    {
        /// <summary>
        /// Main is non-public and static, so it is found by reflection and invoked with a null
        /// target.
        /// </summary>
        private static readonly MethodInfo Main = typeof(Helper).Assembly.GetType("FahrasApp.Program")
            .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// Port 0 makes the system pick a free port. Stopping the socket leaves a URL where nothing
        /// answers until Serve listens on it.
        /// </summary>
        private static void PointAtNothing()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            Helper.ExpiryURL = "http://127.0.0.1:" + ((IPEndPoint)socket.LocalEndpoint).Port + "/";
            socket.Stop();
        }

        /// <summary>Runs the call while the version's expiry page answers the body once.</summary>
        private static T Serve<T>(string body, Func<T> call)
        {
            PointAtNothing();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(Helper.ExpiryURL);
                listener.Start();
                listener.BeginGetContext(result =>
                {
                    var context = listener.EndGetContext(result);
                    // Only the page named after AppVer gets the body with 200. Any other path gets
                    // an empty 404.
                    bool page = context.Request.Url.AbsolutePath == "/ver" + Helper.AppVer + ".htm";
                    byte[] bytes = Encoding.UTF8.GetBytes(page ? body : "");
                    context.Response.StatusCode = page ? 200 : 404;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }, null);
                // The call runs on the test thread while the callback answers on another. The
                // listener is disposed as soon as the call returns.
                return call();
            }
        }

        [Fact]
        public void AnyAnswerButNIsExpiredAndNoAnswerIsAnError()
        {
            PointAtNothing();
            Assert.Equal("ER", Helper.AppExpired());
            Assert.Equal("EX", Serve("Y", Helper.AppExpired));
            // A trailing newline after N is enough to get EX.
            Assert.Equal("EX", Serve("N\n", Helper.AppExpired));
        }

        [Fact]
        public void CommandLineStartOpensTheFormOfTheCheckInsteadOfIndexing()
        {
            // Same order as CreateIndexInDoc's parameters: file, letter, colour, dots, page
            // marker.
            var args = new object[] { new[] { "missing.txt", "B", "255", "N", "<<P>>" } };

            PointAtNothing();
            Assert.StartsWith("NoWifi", Assert.Single(Forms.Close(() => Main.Invoke(null, args))));
            Assert.StartsWith("Expired", Assert.Single(Serve("Y", () => Forms.Close(() => Main.Invoke(null, args)))));
        }
    }
}
