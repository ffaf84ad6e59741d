using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EllaTro.Classes;
using EllaTro.Core.Classes;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EllaTro.Tests
{
    /// <summary>
    /// The local HTTP agent as the program starts it, through AgentRuntime.
    /// </summary>
    public class AgentTests : IDisposable
    {
        private readonly int port;

        public AgentTests()
        {
            TestEnvironment.Reset();
            // Port 0 makes the OS choose a free loopback port. The probe is stopped so the agent
            // can bind the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ConfigManager.Config.Agent.Port = port;
            // Clears job files under the base directory so each test starts with an empty job
            // folder.
            var jobs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrintJobs");
            if (Directory.Exists(jobs))
                Directory.Delete(jobs, true);
        }

        public void Dispose()
        {
            // Stops the agent so the next test can start it again on its own port.
            AgentRuntime.Stop();
        }

        private (int Status, JObject Body) Request(string method, string path, string body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + path);
            request.Method = method;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                request.ContentType = "application/json";
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var text = reader.ReadToEnd();
                // An empty body gives a null Body rather than a parse error.
                return ((int)response.StatusCode, text.Length == 0 ? null : JObject.Parse(text));
            }
        }

        [Fact]
        public void A_job_naming_only_a_design_is_printed_to_its_mapped_printer()
        {
            var printer = "Agent-" + Guid.NewGuid().ToString("N");
            new PrintDesignRepository(null).Save(TestEnvironment.Design("ETIKET", "UrunEtiket", "SELECT Code, Ad FROM Urun WHERE Code = @Code"));
            ConfigManager.Config.PrinterMappings.Add(new PrinterMapping { BelgeTipi = "ETIKET", DesignName = "UrunEtiket", PrinterName = printer });
            AgentRuntime.Start();

            var health = Request("GET", "/api/health");
            Assert.Equal(200, health.Status);
            Assert.True((bool)health.Body["databaseConnected"]);

            // The design name is lower case but was saved as "UrunEtiket", so the lookup must
            // ignore case. No belgeTipi is sent.
            var posted = Request("POST", "/api/print/jobs", "{\"requestId\":\"r-1\",\"designName\":\"urunetiket\",\"code\":\"B2\"}");
            Assert.Equal(202, posted.Status);
            var jobId = (string)posted.Body["jobId"];

            // The job runs after the 202 is returned, so the test polls until it reports
            // Completed.
            TestEnvironment.WaitFor(() => (string)Request("GET", "/api/print/jobs/" + jobId).Body["status"] == "Completed");
            // One output: a header line, then the B2 row, tab separated.
            Assert.Equal(new[] { new[] { "Code\tAd", "B2\tArmut" } }, TestEnvironment.Printed(printer));
            Assert.Equal(printer, (string)Request("GET", "/api/print/jobs/" + jobId).Body["printer"]);

            // A repeated requestId returns the first job's id even though the body differs.
            var again = Request("POST", "/api/print/jobs", "{\"requestId\":\"r-1\",\"designName\":\"UrunEtiket\"}");
            Assert.Equal(jobId, (string)again.Body["jobId"]);
        }

        [Fact]
        public void Bad_requests_get_400_with_their_error_and_unknown_paths_404()
        {
            new PrintDesignRepository(null).Save(TestEnvironment.Design("ETIKET", "UrunEtiket", "SELECT 1"));
            AgentRuntime.Start();

            // A missing requestId is rejected even when belgeTipi is present.
            var noRequestId = Request("POST", "/api/print/jobs", "{\"belgeTipi\":\"ETIKET\"}");
            Assert.Equal(400, noRequestId.Status);
            Assert.Equal("requestId zorunludur.", (string)noRequestId.Body["error"]);

            var unknownDesign = Request("POST", "/api/print/jobs", "{\"requestId\":\"r-2\",\"designName\":\"Yok\"}");
            Assert.Equal(400, unknownDesign.Status);

            Assert.Equal(404, Request("GET", "/api/nothing").Status);
            // An unknown job id gets 404, not 400.
            Assert.Equal(404, Request("GET", "/api/print/jobs/unknown").Status);
        }
    }
}
