/*
 * Keeps print jobs as one JSON file per job in a directory and answers queue queries over those
 * files. Enqueue validates a LocalPrintJobRequest, returns an earlier job that has the same
 * RequestId, and otherwise writes a new normalized LocalPrintJob as Pending. The files are the
 * only state: most queries re-read the whole directory, and reads and writes within this instance
 * go through one lock object. Workers take ready pending jobs in creation order and write changes
 * back with Save. RecoverInterruptedJobs returns Processing jobs to Pending, and Cleanup deletes
 * old finished jobs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace EllaTro.Classes
{
    /// <summary>
    /// Enqueue copies these fields into a job. PrintCount is clamped, and blank strings are
    /// normalized.
    /// </summary>
    public class LocalPrintJobRequest
    {
        public string RequestId { get; set; }
        public string BelgeTipi { get; set; }
        public string DesignName { get; set; }
        public DateTime? Date1 { get; set; }
        public DateTime? Date2 { get; set; }
        public string Id { get; set; }
        public string Code { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string Param4 { get; set; }
        public string Param5 { get; set; }
        public string DepoNo { get; set; }
        public int PrintCount { get; set; }
        public string PrinterTarget { get; set; }
    }

    /// <summary>
    /// Stored with Newtonsoft's default property names, so files use PascalCase; the camelCase
    /// output applies only to the HTTP agent.
    /// </summary>
    public class LocalPrintJob
    {
        public string JobId { get; set; }
        public string RequestId { get; set; }
        public string BelgeTipi { get; set; }
        public string DesignName { get; set; }
        public DateTime? Date1 { get; set; }
        public DateTime? Date2 { get; set; }
        public string Id { get; set; }
        public string Code { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string Param4 { get; set; }
        public string Param5 { get; set; }
        public string DepoNo { get; set; }
        public int PrintCount { get; set; }
        public string PrinterTarget { get; set; }
        public string ResolvedPrinterName { get; set; }
        public LocalPrintJobStatus Status { get; set; }
        public int RetryCount { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public DateTime? CompletedAt { get; set; }
        public DateTime? NextAttemptAt { get; set; }
        public string Error { get; set; }
    }
    public class LocalPrintJobStore
    {
        private readonly string rootPath;
        /// <summary>
        /// Without this lock, two concurrent Enqueue calls with the same RequestId could both miss
        /// the duplicate check and create two jobs.
        /// </summary>
        private readonly object syncRoot = new object();
        public LocalPrintJobStore(string rootPath)
        {
            this.rootPath = rootPath ?? throw new ArgumentNullException(nameof(rootPath));
            Directory.CreateDirectory(rootPath);
        }
        public LocalPrintJob Enqueue(LocalPrintJobRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            if (string.IsNullOrWhiteSpace(request.RequestId))
                throw new ArgumentException("requestId zorunludur.");
            if (string.IsNullOrWhiteSpace(request.BelgeTipi))
                throw new ArgumentException("belgeTipi zorunludur.");
            lock (syncRoot)
            {
                // The duplicate check ignores case and covers finished jobs too, until Cleanup
                // deletes them. The earlier job is returned unchanged even when the new request's
                // fields differ.
                LocalPrintJob existing = GetAllInternal().FirstOrDefault(x => string.Equals(x.RequestId, request.RequestId, StringComparison.OrdinalIgnoreCase));
                if (existing != null)
                    return existing;
                DateTime now = DateTime.Now;
                // PrintCount 0 or less becomes 1, and above 100 becomes 100 (e.g. 250 gives 100, 3
                // stays 3). A blank DepoNo takes the configured application DepoNo. Null ids and
                // params become "", and blank DesignName or PrinterTarget becomes null. JobId is a
                // GUID in hex without hyphens.
                LocalPrintJob job = new LocalPrintJob { JobId = Guid.NewGuid().ToString("N"), RequestId = request.RequestId.Trim(), BelgeTipi = request.BelgeTipi.Trim(), DesignName = NullIfEmpty(request.DesignName), Date1 = request.Date1, Date2 = request.Date2, Id = request.Id ?? "", Code = request.Code ?? "", Param1 = request.Param1 ?? "", Param2 = request.Param2 ?? "", Param3 = request.Param3 ?? "", Param4 = request.Param4 ?? "", Param5 = request.Param5 ?? "", DepoNo = string.IsNullOrWhiteSpace(request.DepoNo) ? (ConfigManager.Config.Application.DepoNo ?? "") : request.DepoNo, PrintCount = request.PrintCount <= 0 ? 1 : Math.Min(request.PrintCount, 100), PrinterTarget = NullIfEmpty(request.PrinterTarget), Status = LocalPrintJobStatus.Pending, CreatedAt = now, UpdatedAt = now };
                SaveInternal(job);
                return job;
            }
        }
        public LocalPrintJob Get(string jobId)
        {
            // An id that names a folder is not a job of this store, so no file outside it is read.
            if (string.IsNullOrWhiteSpace(jobId) || Path.GetFileName(jobId) != jobId)
                return null;
            lock (syncRoot)
            {
                string path = GetPath(jobId);
                return File.Exists(path) ? Read(path) : null;
            }
        }
        public IList<LocalPrintJob> GetAll()
        {
            lock (syncRoot)
            {
                // Newest first.
                return GetAllInternal().OrderByDescending(x => x.CreatedAt).ToList();
            }
        }
        public LocalPrintJob GetNextPending()
        {
            lock (syncRoot)
            {
                DateTime now = DateTime.Now;
                // A pending job is ready when NextAttemptAt is unset or not in the future; the
                // oldest ready job is returned first.
                return GetAllInternal().Where(x => x.Status == LocalPrintJobStatus.Pending && (!x.NextAttemptAt.HasValue || x.NextAttemptAt.Value <= now)).OrderBy(x => x.CreatedAt).FirstOrDefault();
            }
        }
        public IList<LocalPrintJob> GetReadyPendingInOrder()
        {
            lock (syncRoot)
            {
                DateTime now = DateTime.Now;
                // Uses the same readiness filter as GetNextPending but returns every ready job,
                // oldest first.
                return GetAllInternal().Where(x => x.Status == LocalPrintJobStatus.Pending && (!x.NextAttemptAt.HasValue || x.NextAttemptAt.Value <= now)).OrderBy(x => x.CreatedAt).ToList();
            }
        }
        public void Save(LocalPrintJob job)
        {
            if (job == null)
                throw new ArgumentNullException(nameof(job));
            lock (syncRoot)
            {
                // Stamps UpdatedAt, which Cleanup compares against the retention threshold.
                job.UpdatedAt = DateTime.Now;
                SaveInternal(job);
            }
        }
        public void RecoverInterruptedJobs()
        {
            lock (syncRoot)
            {
                // Jobs left in Processing go back to Pending with NextAttemptAt set to now, so
                // they are ready at once. RetryCount is left as it was.
                foreach (LocalPrintJob job in GetAllInternal().Where(x => x.Status == LocalPrintJobStatus.Processing))
                {
                    job.Status = LocalPrintJobStatus.Pending;
                    job.Error = "Uygulama önceki yazdırma sırasında kapandı; iş yeniden sıraya alındı.";
                    job.NextAttemptAt = DateTime.Now;
                    job.UpdatedAt = DateTime.Now;
                    SaveInternal(job);
                }
            }
        }
        public void Cleanup(int retentionDays)
        {
            // Values below 1 count as 1: 0 or -5 deletes finished jobs last updated more than a
            // day ago, and 7 deletes those older than seven days. Only Completed and Failed jobs
            // are deleted.
            DateTime threshold = DateTime.Now.AddDays(-Math.Max(1, retentionDays));
            lock (syncRoot)
            {
                foreach (LocalPrintJob job in GetAllInternal().Where(x => (x.Status == LocalPrintJobStatus.Completed || x.Status == LocalPrintJobStatus.Failed) && x.UpdatedAt < threshold))
                {
                    string path = GetPath(job.JobId);
                    if (File.Exists(path))
                        File.Delete(path);
                }
            }
        }
        public DataTable ToDataTable(bool history)
        {
            DataTable table = new DataTable();
            table.Columns.Add("JobId", typeof(string));
            table.Columns.Add("CreatedAt", typeof(DateTime));
            table.Columns.Add("BelgeTipi", typeof(string));
            table.Columns.Add("DesignName", typeof(string));
            table.Columns.Add("PrintCount", typeof(int));
            table.Columns.Add("ID", typeof(string));
            table.Columns.Add("Status", typeof(string));
            table.Columns.Add("RetryCount", typeof(int));
            table.Columns.Add("PrinterName", typeof(string));
            table.Columns.Add("Error", typeof(string));
            IEnumerable<LocalPrintJob> jobs = GetAll();
            // History shows Completed and Failed jobs; otherwise Pending and Processing. Rows stay
            // newest first, as GetAll returns them.
            jobs = history ? jobs.Where(x => x.Status == LocalPrintJobStatus.Completed || x.Status == LocalPrintJobStatus.Failed) : jobs.Where(x => x.Status == LocalPrintJobStatus.Pending || x.Status == LocalPrintJobStatus.Processing);
            foreach (LocalPrintJob job in jobs)
                table.Rows.Add(job.JobId, job.CreatedAt, job.BelgeTipi, job.DesignName ?? "", job.PrintCount, job.Id ?? "", job.Status.ToString(), job.RetryCount, job.ResolvedPrinterName ?? "", job.Error ?? "");
            return table;
        }
        private List<LocalPrintJob> GetAllInternal()
        {
            List<LocalPrintJob> result = new List<LocalPrintJob>();
            // Only *.json files are read, so leftover .tmp files are skipped. A file that fails to
            // read or parse is skipped silently.
            foreach (string file in Directory.GetFiles(rootPath, "*.json"))
            {
                try
                {
                    result.Add(Read(file));
                }
                catch
                {
                }
            }
            return result;
        }
        private LocalPrintJob Read(string path)
        {
            return JsonConvert.DeserializeObject<LocalPrintJob>(File.ReadAllText(path));
        }
        /// <summary>
        /// The full JSON is written to the .tmp file first, and only then swapped into place:
        /// File.Replace updates an existing job, and File.Move creates a new one.
        /// </summary>
        private void SaveInternal(LocalPrintJob job)
        {
            string path = GetPath(job.JobId);
            string tempPath = path + ".tmp";
            File.WriteAllText(tempPath, JsonConvert.SerializeObject(job, Formatting.Indented));
            if (File.Exists(path))
                File.Replace(tempPath, path, null);
            else
                File.Move(tempPath, path);
        }
        /// <summary>
        /// The job id becomes the file name; Get checks that the id has no folder parts before
        /// calling this.
        /// </summary>
        private string GetPath(string jobId)
        {
            return Path.Combine(rootPath, jobId + ".json");
        }
        /// <summary>
        /// Trims non-blank values and turns blank ones into null.
        /// </summary>
        private static string NullIfEmpty(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }
    }
}
