/*
 * Serves a small HTTP/1.1 JSON API directly over a TCP socket, so local clients can queue print
 * jobs, read a job's state, list print designs and check health. Start opens the listener on the
 * configured port and runs ListenLoop on a background thread, which passes each accepted
 * connection to a thread-pool worker. The worker parses one request with ReadRequest, dispatches
 * it in Route and answers through WriteJson, then closes the connection. Exceptions become JSON
 * error replies whose status depends on the exception type. Posted jobs are stored in the shared
 * LocalPrintJobStore, and then LocalPrintProcessor is signalled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using EllaTro.Core.Classes;

namespace EllaTro.Classes
{
    public class LocalHttpAgent : IDisposable
    {
        private readonly LocalPrintJobStore store;
        private readonly LocalPrintProcessor processor;
        private readonly JsonSerializerSettings jsonSettings;
        private TcpListener listener;
        private Thread listenerThread;
        /// <summary>
        /// Written by Start and Stop on the caller's thread and read by ListenLoop on its own
        /// thread; volatile lets the loop see Stop's write.
        /// </summary>
        private volatile bool running;
        public LocalHttpAgent(LocalPrintJobStore store, LocalPrintProcessor processor)
        {
            this.store = store ?? throw new ArgumentNullException(nameof(store));
            this.processor = processor ?? throw new ArgumentNullException(nameof(processor));
            // Applies only to responses: property names are camelCased and null members are
            // omitted, so a job with no error has no "error" key. Request bodies in Route are read
            // with JsonConvert's defaults.
            jsonSettings = new JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(), NullValueHandling = NullValueHandling.Ignore };
        }
        public bool IsRunning => running;
        public void Start()
        {
            // Does nothing when the agent is already running or is disabled in config, so a second
            // call does not open another listener.
            if (running || !ConfigManager.Config.Agent.Enabled)
                return;
            // Listens on every local interface. If the port is taken, listener.Start throws before
            // running is set, so IsRunning stays false.
            listener = new TcpListener(IPAddress.Any, ConfigManager.Config.Agent.Port);
            listener.Start();
            running = true;
            listenerThread = new Thread(ListenLoop) { IsBackground = true, Name = "EllaTro HTTP Agent" };
            listenerThread.Start();
        }
        public void Stop()
        {
            // Clearing the flag before stopping the listener matters. Stopping makes the blocked
            // AcceptTcpClient throw, and the loop's catch then sees running false, skips the sleep
            // and exits.
            running = false;
            try
            {
                listener?.Stop();
            }
            catch
            {
            }
            // Waits at most three seconds for the loop thread. Handlers already running on the
            // thread pool are not waited for.
            if (listenerThread != null && listenerThread.IsAlive)
                listenerThread.Join(TimeSpan.FromSeconds(3));
        }
        private void ListenLoop()
        {
            while (running)
            {
                try
                {
                    // Blocks until a client connects. Handing the client to the thread pool keeps
                    // one slow client from holding up the next accept.
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => HandleClient(client));
                }
                catch (SocketException)
                {
                    // While still running, any accept error is treated as temporary: the loop
                    // pauses 250 ms and keeps accepting instead of ending.
                    if (running)
                        Thread.Sleep(250);
                }
                catch
                {
                    if (running)
                        Thread.Sleep(250);
                }
            }
        }
        private void HandleClient(TcpClient client)
        {
            using (client)
            {
                // The ten-second limits bound how long a worker waits on a silent client. A
                // timeout surfaces as an exception and falls into the 500 branch below.
                client.ReceiveTimeout = 10000;
                client.SendTimeout = 10000;
                try
                {
                    NetworkStream stream = client.GetStream();
                    HttpRequest request = ReadRequest(stream);
                    Route(request, stream);
                }
                catch (Exception ex)
                {
                    // The status comes from the exception type. UnauthorizedAccessException gives
                    // 401. ArgumentException and its subclasses, InvalidDataException, or
                    // Newtonsoft's JsonException (which covers a malformed body) give 400.
                    // Anything else gives 500.
                    int statusCode = ex is UnauthorizedAccessException ? 401 : ex is ArgumentException || ex is InvalidDataException || ex is JsonException ? 400 : 500;
                    // The error write is guarded because the connection may already be broken; a
                    // failure here is dropped and the using block still closes the client.
                    try
                    {
                        WriteJson(client.GetStream(), statusCode, new { error = ex.Message });
                    }
                    catch
                    {
                    }
                }
            }
        }
        private void Route(HttpRequest request, Stream stream)
        {
            // A preflight for any path gets 204 with the CORS headers WriteJson adds and no body.
            if (request.Method == "OPTIONS")
            {
                WriteJson(stream, 204, null);
                return;
            }
            if (request.Method == "GET" && request.Path == "/api/health")
            {
                // Each health call opens a database test connection. queueCount counts every
                // stored job, whatever its status. The branch falls back to the application DepoNo
                // when BranchCode is null.
                bool dbOk = SqlHelper.TestConnection(ConfigManager.Config.DatabaseConnection.GetConnectionString());
                WriteJson(stream, 200, new { status = "ok", application = "EllaTro", branch = ConfigManager.Config.Agent.BranchCode ?? ConfigManager.Config.Application.DepoNo, databaseConnected = dbOk, queueCount = store.GetAll().Count, time = DateTime.Now });
                return;
            }
            if (request.Method == "GET" && request.Path == "/api/designs")
            {
                WriteDesigns(stream, null);
                return;
            }
            // Exact endpoints compare the path case-sensitively, while prefixes ignore case; the
            // method is already upper-cased. The suffix is percent-decoded, e.g.
            // "/api/designs/A%20B" becomes "A B". A bare "/api/designs/" leaves an empty type and
            // returns 400.
            if (request.Method == "GET" && request.Path.StartsWith("/api/designs/", StringComparison.OrdinalIgnoreCase))
            {
                string docType = Uri.UnescapeDataString(request.Path.Substring("/api/designs/".Length));
                if (string.IsNullOrWhiteSpace(docType))
                    throw new ArgumentException("Belge tipi boş olamaz.");
                WriteDesigns(stream, docType);
                return;
            }
            if (request.Method == "POST" && request.Path == "/api/print/jobs")
            {
                // A missing body becomes "{}", which yields a request with every field null;
                // ResolveDesign or Enqueue then reject it with 400. ResolveDesign must run before
                // Enqueue, because Enqueue requires BelgeTipi. A repeated requestId returns the
                // earlier job, still with 202.
                LocalPrintJobRequest body = JsonConvert.DeserializeObject<LocalPrintJobRequest>(request.Body ?? "{}");
                ResolveDesign(body);
                LocalPrintJob job = store.Enqueue(body);
                processor.NotifyNewJob();
                WriteJson(stream, 202, ToJobResponse(job));
                return;
            }
            if (request.Method == "GET" && request.Path.StartsWith("/api/print/jobs/", StringComparison.OrdinalIgnoreCase))
            {
                // The id is not percent-decoded. store.Get returns null for ids containing folder
                // parts, which gives a 404.
                string jobId = request.Path.Substring("/api/print/jobs/".Length);
                LocalPrintJob job = store.Get(jobId);
                if (job == null)
                    WriteJson(stream, 404, new { error = "İş bulunamadı." });
                else
                    WriteJson(stream, 200, ToJobResponse(job));
                return;
            }
            // Any other method and path pair lands here, including a wrong method on a known path.
            WriteJson(stream, 404, new { error = "Endpoint bulunamadı." });
        }
        /// <summary>
        /// A blank belgeTipi lists every design. hasPrinterMapping is true only when some
        /// configured mapping matches both the type and the design name, ignoring case, and names a
        /// non-blank printer. jsonSettings camelCases the copied names, e.g. BelgeTipi becomes
        /// belgeTipi.
        /// </summary>
        private void WriteDesigns(Stream stream, string belgeTipi)
        {
            PrintDesignRepository repository = new PrintDesignRepository(null);
            IList<PrintDesign> designs = string.IsNullOrWhiteSpace(belgeTipi) ? repository.GetAll() : repository.GetDesigns(belgeTipi);
            List<PrinterMapping> mappings = ConfigManager.Config.PrinterMappings;
            WriteJson(stream, 200, new { items = designs.Select(design => new { design.BelgeTipi, design.DesignName, design.IsDefault, hasPrinterMapping = mappings.Any(mapping => string.Equals(mapping.BelgeTipi, design.BelgeTipi, StringComparison.OrdinalIgnoreCase) && string.Equals(mapping.DesignName, design.DesignName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(mapping.PrinterName)), updatedOn = design.UpdatedOn }).ToList() });
        }
        /// <summary>
        /// An explicit BelgeTipi is accepted unchecked, and DesignName is left as sent. Otherwise
        /// the name must match exactly one design across all types, ignoring case. Both fields then
        /// take the stored values, e.g. "label" matching one design "Label" becomes "Label". Zero
        /// or several matches throw, which gives 400.
        /// </summary>
        private void ResolveDesign(LocalPrintJobRequest request)
        {
            if (request == null)
                throw new ArgumentException("İstek gövdesi geçersiz.");
            if (!string.IsNullOrWhiteSpace(request.BelgeTipi))
                return;
            if (string.IsNullOrWhiteSpace(request.DesignName))
                throw new ArgumentException("designName veya belgeTipi zorunludur.");
            PrintDesignRepository repository = new PrintDesignRepository(null);
            var matches = repository.GetAll().Where(design => string.Equals(design.DesignName, request.DesignName, StringComparison.OrdinalIgnoreCase)).ToList();
            if (matches.Count == 0)
                throw new ArgumentException("'" + request.DesignName + "' isimli tasarım bulunamadı.");
            if (matches.Count > 1)
                throw new ArgumentException("'" + request.DesignName + "' tasarım adı birden fazla belge tipinde bulunuyor; belgeTipi gönderilmelidir.");
            request.BelgeTipi = matches[0].BelgeTipi;
            request.DesignName = matches[0].DesignName;
        }
        /// <summary>
        /// Request parameters are not echoed. Status is the enum name, and null values such as
        /// completedAt are left out.
        /// </summary>
        private object ToJobResponse(LocalPrintJob job)
        {
            return new { jobId = job.JobId, requestId = job.RequestId, status = job.Status.ToString(), designName = job.DesignName, printer = job.ResolvedPrinterName, retryCount = job.RetryCount, nextAttemptAt = job.NextAttemptAt, error = job.Error, createdAt = job.CreatedAt, updatedAt = job.UpdatedAt, completedAt = job.CompletedAt };
        }
        /// <summary>
        /// Reads one byte at a time up to CRLF CRLF, so no body bytes are taken from the stream
        /// before the body read. Reaching 65536 header bytes or the stream end without the
        /// terminator throws, giving 400.
        /// </summary>
        private HttpRequest ReadRequest(Stream stream)
        {
            List<byte> headerBuffer = new List<byte>();
            int matched = 0;
            byte[] marker = { 13, 10, 13, 10 };
            while (headerBuffer.Count < 65536)
            {
                int next = stream.ReadByte();
                if (next < 0)
                    break;
                byte value = (byte)next;
                headerBuffer.Add(value);
                if (value == marker[matched])
                {
                    matched++;
                    if (matched == marker.Length)
                        break;
                }
                else
                {
                    // On a mismatch, a CR may start a new terminator, so the count restarts at 1.
                    // E.g. CR LF CR CR LF CR LF: the fourth byte resets the count to 1, and the
                    // last three bytes complete the match.
                    matched = value == marker[0] ? 1 : 0;
                }
            }
            if (matched != marker.Length)
                throw new InvalidDataException("HTTP başlıkları tamamlanmadı.");
            string headerText = Encoding.ASCII.GetString(headerBuffer.ToArray());
            string[] lines = headerText.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            string requestLine = lines[0];
            if (string.IsNullOrWhiteSpace(requestLine))
                throw new InvalidDataException("Geçersiz HTTP isteği.");
            string[] parts = requestLine.Split(' ');
            if (parts.Length < 2)
                throw new InvalidDataException("Geçersiz HTTP istek satırı.");
            // The query string is dropped, so "/api/health?x=1" routes as "/api/health". The HTTP
            // version is ignored.
            HttpRequest request = new HttpRequest { Method = parts[0].ToUpperInvariant(), Path = parts[1].Split('?')[0], Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                // The blank line ends the headers. Lines without a name before a colon are
                // skipped, and a repeated header keeps its last value.
                if (string.IsNullOrEmpty(line))
                    break;
                int idx = line.IndexOf(':');
                if (idx > 0)
                    request.Headers[line.Substring(0, idx).Trim()] = line.Substring(idx + 1).Trim();
            }
            int contentLength = 0;
            if (request.Headers.ContainsKey("Content-Length"))
                int.TryParse(request.Headers["Content-Length"], out contentLength);
            if (contentLength < 0 || contentLength > 1048576)
                throw new InvalidDataException("İstek gövdesi çok büyük.");
            if (contentLength > 0)
            {
                byte[] body = new byte[contentLength];
                int offset = 0;
                // Read can return fewer bytes than asked, so the loop continues until the declared
                // length arrives; an early end throws.
                while (offset < contentLength)
                {
                    int read = stream.Read(body, offset, contentLength - offset);
                    if (read <= 0)
                        break;
                    offset += read;
                }
                if (offset != contentLength)
                    throw new InvalidDataException("HTTP gövdesi tamamlanmadı.");
                request.Body = Encoding.UTF8.GetString(body, 0, offset);
            }
            return request;
        }
        /// <summary>
        /// A null body sends an empty payload with Content-Length 0, which is used for 204. Codes
        /// not in the table get the text "Internal Server Error". "Connection: close" matches the
        /// one-request-per-connection handling.
        /// </summary>
        private void WriteJson(Stream stream, int statusCode, object body)
        {
            string json = body == null ? "" : JsonConvert.SerializeObject(body, jsonSettings);
            byte[] payload = Encoding.UTF8.GetBytes(json);
            string status = statusCode == 200 ? "OK" : statusCode == 202 ? "Accepted" : statusCode == 204 ? "No Content" : statusCode == 400 ? "Bad Request" : statusCode == 401 ? "Unauthorized" : statusCode == 404 ? "Not Found" : "Internal Server Error";
            string headers = string.Format("HTTP/1.1 {0} {1}\r\n", statusCode, status) + "Content-Type: application/json; charset=utf-8\r\n" + string.Format("Content-Length: {0}\r\n", payload.Length) + "Access-Control-Allow-Origin: *\r\nAccess-Control-Allow-Headers: Content-Type\r\nAccess-Control-Allow-Methods: GET, POST, OPTIONS\r\nConnection: close\r\n\r\n";
            byte[] headerBytes = Encoding.ASCII.GetBytes(headers);
            stream.Write(headerBytes, 0, headerBytes.Length);
            if (payload.Length > 0)
                stream.Write(payload, 0, payload.Length);
            stream.Flush();
        }
        public void Dispose()
        {
            Stop();
        }
        private class HttpRequest
        {
            public string Method { get; set; }
            public string Path { get; set; }
            public Dictionary<string, string> Headers { get; set; }
            public string Body { get; set; }
        }
    }
}
