/*
 * Tests that AppTrackingManager posts form-encoded hits with the expected fields, catching them
 * with CollectListener, an HttpListener on a loopback port that SIMPLEGA_ENDPOINT names. Each test
 * starts a fresh listener and then restarts the static tracker with a fresh backup path. The Hit
 * helper sends, waits for the next form and checks the fields common to every hit. Later tests
 * close the listener, or hold the port with a silent socket or a listener answering 500, to check
 * that undelivered hits are queued, backed up, restored and resent with a qt field.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using SimpleGAMeasurement;
using Xunit;

// AppTrackingManager and the shared context are static: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RennoTec.Tests
{
    /// <summary>Receives the hits on a loopback port that SIMPLEGA_ENDPOINT points at.</summary>
    sealed class CollectListener : IDisposable
    {
        /// <summary>
        /// Chosen once and static, so every listener, including one made after an earlier one was
        /// closed, binds the same address the tracker posts to.
        /// </summary>
        internal static readonly int Port = FreePort();
        /// <summary>
        /// The static constructor runs before the first listener is built, and the test constructor
        /// builds the listener before StartTracking, so the variable is set before the tracker is
        /// started.
        /// </summary>
        static CollectListener() => Environment.SetEnvironmentVariable("SIMPLEGA_ENDPOINT", $"http://127.0.0.1:{Port}/collect");

        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// A blocking collection lets Next wait, with a timeout, for hits that arrive on the
        /// background loop.
        /// </summary>
        readonly BlockingCollection<Dictionary<string, string>> hits = new BlockingCollection<Dictionary<string, string>>();
        /// <summary>
        /// Read for each request, so a test can switch between refusing (500) and accepting hits
        /// while the listener runs.
        /// </summary>
        public int Status = 200;
        public int Pending => hits.Count;

        public CollectListener()
        {
            // HttpListener prefixes must end in a slash; this prefix matches posts to /collect.
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/collect/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    // Each request body is parsed as URL-encoded form data, so encoded values such
                    // as "boom\r\n\tat Shelf" come back exactly as sent.
                    var context = await listener.GetContextAsync();
                    var form = System.Web.HttpUtility.ParseQueryString(await new StreamReader(context.Request.InputStream).ReadToEndAsync());
                    // The hit is stored before the response goes out, so it is already waiting
                    // when the tracker sees the answer.
                    hits.Add(form.AllKeys.ToDictionary(k => k, k => form[k]));
                    context.Response.StatusCode = Status;
                    context.Response.Close();
                }
            });
        }

        public Dictionary<string, string> Next()
        {
            // Waits at most 5000 ms for a hit and fails the test with a message if none arrives.
            Assert.True(hits.TryTake(out var hit, 5000), "no hit arrived");
            Thread.Sleep(200); // lets the tracker clear its in-flight flag before the next send
            return hit;
        }

        /// <summary>
        /// Binding to port 0 makes the OS pick an unused port; the probe is stopped so that a
        /// listener can bind that port.
        /// </summary>
        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose() => listener.Close();
    }

    public class AnalyticsTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates the file, so the constructor deletes it and each test starts
        /// with no backup to restore.
        /// </summary>
        readonly string backup = Path.GetTempFileName();
        readonly CollectListener collect;

        public AnalyticsTests()
        {
            File.Delete(backup);
            collect = new CollectListener();
            AppTrackingManager.StartTracking("UA-1-1", "client-1", "App", "2.0", backup);
        }

        public void Dispose() { collect.Dispose(); File.Delete(backup); }

        /// <summary>
        /// The type is null for session hits, which carry no t, so GetValueOrDefault yields null
        /// and the check still passes.
        /// </summary>
        Dictionary<string, string> Hit(Action send, string type)
        {
            send();
            var hit = collect.Next();
            Assert.Equal(("1", "UA-1-1", "client-1", "App", "2.0"), (hit["v"], hit["tid"], hit["cid"], hit["an"], hit["av"]));
            Assert.Equal(type, hit.GetValueOrDefault("t"));
            return hit;
        }

        [Fact]
        public void Event_ByNameAndByParts_DropsNegativeValue()
        {
            // Only the first two dot-separated parts are used (category "book", action "open"),
            // and the third is dropped with no label or value.
            var hit = Hit(() => AppTrackingManager.SendEventTracking("book.open.ignored"), "event");
            Assert.Equal(("book", "open"), (hit["ec"], hit["ea"]));
            Assert.False(hit.ContainsKey("el") || hit.ContainsKey("ev"));

            hit = Hit(() => AppTrackingManager.SendEventTracking("book", "import", "a.pdf", 3), "event");
            Assert.Equal(("a.pdf", "3"), (hit["el"], hit["ev"]));

            // A negative value is left out of the hit, while the label still goes.
            hit = Hit(() => AppTrackingManager.SendEventTracking("book", "import", "a.pdf", -1), "event");
            Assert.False(hit.ContainsKey("ev"));
        }

        [Fact]
        public void Screen_And_Exception()
        {
            Assert.Equal("Shelf", Hit(() => AppTrackingManager.SendScreenTracking("Shelf"), "screenview")["cd"]);
            var hit = Hit(() => AppTrackingManager.SendExceptionTracking("boom", true), "exception");
            Assert.Equal(("boom", "1"), (hit["exd"], hit["exf"]));
        }

        [Fact]
        public void Session_StartAndEnd_HaveNoHitType()
        {
            // Session control goes as sc=start or sc=end on a hit without a type.
            Assert.Equal("start", Hit(AppTrackingManager.SendStartTransaction, null)["sc"]);
            Assert.Equal("end", Hit(AppTrackingManager.SendEndTransaction, null)["sc"]);
        }

        [Fact]
        public void Experimental_MarksOnlyHitsInsideTheSpan()
        {
            // Only hits sent between StartExperimental and EndExperimental carry xvar=1.
            AppTrackingManager.StartExperimental();
            Assert.Equal("1", Hit(() => AppTrackingManager.SendScreenTracking("In"), "screenview")["xvar"]);
            AppTrackingManager.EndExperimental();
            Assert.False(Hit(() => AppTrackingManager.SendScreenTracking("Out"), "screenview").ContainsKey("xvar"));
        }

        [Fact]
        public void Rules_BlankNames_MissingDot_AndSendBeforeStart()
        {
            // A name without a dot, including null, throws FormatException, while blank or empty
            // parts throw ArgumentException.
            Assert.Throws<FormatException>(() => AppTrackingManager.SendEventTracking("noDot"));
            Assert.Throws<FormatException>(() => AppTrackingManager.SendEventTracking(null));
            Assert.Throws<ArgumentException>(() => AppTrackingManager.SendEventTracking(" ", "action"));
            Assert.Throws<ArgumentException>(() => AppTrackingManager.SendEventTracking("category", ""));
            Assert.Throws<ArgumentException>(() => AppTrackingManager.SendScreenTracking(null));
            Assert.Throws<ArgumentException>(() => AppTrackingManager.SendExceptionTracking(" "));

            // Clearing the private static tracker imitates a send before StartTracking; the next
            // test's constructor starts tracking again.
            typeof(AppTrackingManager).GetField("tracker", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            Assert.Throws<InvalidOperationException>(() => AppTrackingManager.SendScreenTracking("Shelf"));
        }

        [Fact]
        public void UndeliveredHit_IsBackedUp_Restored_AndResentWithQueueTime()
        {
            // With the listener closed, each post fails. Backup is called repeatedly because the
            // hits reach the queue only after their posts fail, at a time the test cannot know.
            // Two hits give two lines, so the exception's CR LF must be encoded in the file.
            collect.Dispose();
            AppTrackingManager.SendScreenTracking("Queued");
            AppTrackingManager.SendExceptionTracking("boom\r\n\tat Shelf");
            var deadline = DateTime.Now.AddSeconds(5);
            do { Thread.Sleep(50); AppTrackingManager.Backup(); }
            while (File.ReadAllLines(backup).Length < 2 && DateTime.Now < deadline);
            Assert.Equal(2, File.ReadAllLines(backup).Length);

            using var again = new CollectListener();
            // Starting again reads the backup and deletes the file. The next send then delivers
            // the new hit and both restored ones, three in all, in an order the test does not fix.
            AppTrackingManager.StartTracking("UA-1-1", "client-1", "App", "2.0", backup);
            Assert.False(File.Exists(backup));
            AppTrackingManager.SendScreenTracking("Next");
            var hits = new[] { again.Next(), again.Next(), again.Next() };
            var resent = Assert.Single(hits, h => h.GetValueOrDefault("cd") == "Queued");
            Assert.True(int.Parse(resent["qt"]) >= 0);
            Assert.Equal("boom\r\n\tat Shelf", Assert.Single(hits, h => h.ContainsKey("exd"))["exd"]);
            Assert.False(hits.Single(h => h.GetValueOrDefault("cd") == "Next").ContainsKey("qt"));
        }

        [Fact]
        public void TimedOutAndRefusedHits_AreQueued_AndResentOncePerTrackCall()
        {
            collect.Dispose();
            // Reflection reaches the tracker's HttpClient so that its timeout can be cut to one
            // second.
            var tracker = typeof(AppTrackingManager).GetField("tracker", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            var client = (System.Net.Http.HttpClient)typeof(Tracker).GetField("client", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tracker);
            // Long enough that answered posts do not time out on a loaded machine.
            client.Timeout = TimeSpan.FromSeconds(1);
            // The OS completes connections to a listening socket that never reads, so each post
            // waits until the client timeout ends it.
            var mute = new TcpListener(IPAddress.Loopback, CollectListener.Port); // accepts, never answers
            mute.Start();
            AppTrackingManager.SendScreenTracking("Slow");
            Thread.Sleep(3000); // the post and its resend both time out
            mute.Stop();

            using var again = new CollectListener { Status = 500 };
            // With 500 answers, the new hit goes first and then the queued "Slow" is resent. Both
            // are refused, and Pending stays 0 because no further resend happens until the next
            // track call.
            AppTrackingManager.SendScreenTracking("Refused");
            Assert.Equal(new[] { "Refused", "Slow" }, new[] { again.Next()["cd"], again.Next()["cd"] });
            Thread.Sleep(500);
            Assert.Equal(0, again.Pending);

            again.Status = 200;
            // Once accepted, the new hit is followed by the queue in order ("Slow", then
            // "Refused"), and only the resent hits carry qt.
            AppTrackingManager.SendScreenTracking("Next");
            var hits = new[] { again.Next(), again.Next(), again.Next() };
            Assert.Equal(new[] { "Next", "Slow", "Refused" }, hits.Select(h => h["cd"]));
            Assert.True(hits.Skip(1).All(h => h.ContainsKey("qt")));
        }
    }
}
