/*
 * Runs a background print queue: one worker thread takes pending jobs from LocalPrintJobStore,
 * resolves each job's design and printer from local designs and configured printer mappings, runs
 * the design's SQL and prints the built report. For multi-column reports it waits briefly to
 * gather later compatible pending jobs and prints them all as one report on shared pages. Outcomes
 * go back to the store: completed, rescheduled with exponential backoff for SQL and timeout
 * errors, or failed for anything else. One AutoResetEvent wakes the idle worker and also shortens
 * the batch-gathering wait, and QueueChanged is raised after each state change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using EllaTro.Core.Classes;

namespace EllaTro.Classes
{
    public class LocalPrintProcessor : IDisposable
    {
        /// <summary>
        /// Batch gathering ends once the compatible pending set has kept the same count for this
        /// many milliseconds.
        /// </summary>
        private const int BatchQuietWindowMilliseconds = 300;
        /// <summary>
        /// Hard cap on batch gathering, counted from when CollectCompatibleBatch starts, so a
        /// steady stream of new jobs cannot hold back the seed job longer than this.
        /// </summary>
        private const int BatchMaxWaitMilliseconds = 1200;
        /// <summary>
        /// Upper bound on the delay before a failed job is tried again.
        /// </summary>
        private const int MaxRetryDelaySeconds = 300;

        private readonly LocalPrintJobStore store;
        private Thread worker;
        /// <summary>
        /// Volatile because Start and Stop write it on the caller's thread while the worker reads
        /// it on every loop pass.
        /// </summary>
        private volatile bool running;

        public event EventHandler QueueChanged;

        public LocalPrintProcessor(LocalPrintJobStore store)
        {
            this.store = store ?? throw new ArgumentNullException(nameof(store));
        }

        /// <summary>
        /// A second call while running does nothing. Interrupted jobs are recovered and old jobs
        /// are cleaned up using the configured retention days before the worker thread exists, so
        /// the worker's first pass already sees the recovered jobs.
        /// </summary>
        public void Start()
        {
            if (running) return;
            running = true;
            store.RecoverInterruptedJobs();
            store.Cleanup(ConfigManager.Config.Agent.JobRetentionDays);
            worker = new Thread(WorkLoop) { IsBackground = true, Name = "EllaTro Local Queue" };
            // The apartment state must be set before Start, because SetApartmentState throws once
            // the thread is running.
            worker.SetApartmentState(ApartmentState.STA);
            worker.Start();
        }

        /// <summary>
        /// Setting the signal wakes a worker that is waiting, so the loop ends at once. The join
        /// waits at most five seconds, so a print still running can outlast Stop on the background
        /// thread.
        /// </summary>
        public void Stop()
        {
            running = false;
            wakeSignal.Set();
            if (worker != null && worker.IsAlive)
                worker.Join(TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Call after adding a job to the store, so the worker wakes now instead of at its next
        /// two-second poll.
        /// </summary>
        public void NotifyNewJob()
        {
            wakeSignal.Set();
            OnQueueChanged();
        }

        /// <summary>
        /// Auto-reset, so one Set releases one wait; it is shared by the idle wait in WorkLoop and
        /// the batch wait in CollectCompatibleBatch.
        /// </summary>
        private readonly AutoResetEvent wakeSignal = new AutoResetEvent(false);

        /// <summary>
        /// Unknown ids are ignored. RetryCount is not reset, so a later automatic retry keeps
        /// backing off from the earlier count.
        /// </summary>
        public void Retry(string jobId)
        {
            var job = store.Get(jobId);
            if (job == null) return;
            job.Status = LocalPrintJobStatus.Pending;
            job.NextAttemptAt = DateTime.Now;
            job.Error = null;
            store.Save(job);
            NotifyNewJob();
        }

        private void WorkLoop()
        {
            while (running)
            {
                var job = store.GetNextPending();
                if (job == null)
                {
                    // The two-second timeout makes the loop poll the store again even when no
                    // NotifyNewJob call arrives.
                    wakeSignal.WaitOne(TimeSpan.FromSeconds(2));
                    continue;
                }
                Process(job);
            }
        }

        /// <summary>
        /// Every job added to jobsInOutput shares one outcome. CompleteJobs, ScheduleRetry and
        /// FailJobs only change the jobs in memory, and the loop at the end saves them all.
        /// </summary>
        private void Process(LocalPrintJob job)
        {
            var jobsInOutput = new List<LocalPrintJob> { job };
            MarkProcessing(job);
            OnQueueChanged();

            try
            {
                var repository = new PrintDesignRepository(null);
                var context = ResolveJobContext(job, repository);
                var design = context.Design;
                var printerName = context.PrinterName;
                // Persists the DesignName and ResolvedPrinterName that ResolveJobContext wrote
                // onto the job, before any printing starts.
                store.Save(job);

                using (var connection = SqlHelper.CreateNewConnection())
                {
                    var runner = new ReportRunner(connection);
                    var parameters = CreateParameters(job);
                    var rows = runner.ExecuteQuery(design.SqlText, parameters);

                    using (var report = runner.BuildReport(design, rows, parameters))
                    {
                        report.PrinterName = printerName;

                        if (IsMultiColumnReport(report))
                        {
                            // This can block the worker for up to BatchMaxWaitMilliseconds.
                            var compatibleJobs = CollectCompatibleBatch(job, context, repository);
                            foreach (var item in compatibleJobs)
                            {
                                // Each batch job is marked Processing and saved, and is added to
                                // jobsInOutput so it completes, retries or fails together with the
                                // seed.
                                MarkProcessing(item.Job);
                                jobsInOutput.Add(item.Job);
                            }

                            if (compatibleJobs.Count > 0)
                                OnQueueChanged();

                            // Example: a seed with 2 rows and PrintCount 3 gives 6 rows (each row
                            // 3 times in a row), then a batch job with 1 row and PrintCount 2 adds
                            // 2 more, and all 8 print in one Print call.
                            var combinedRows = RepeatRows(rows, job.PrintCount);
                            foreach (var item in compatibleJobs)
                            {
                                var itemParameters = CreateParameters(item.Job);
                                var itemRows = runner.ExecuteQuery(item.Design.SqlText, itemParameters);
                                AppendRepeatedRows(combinedRows, itemRows, item.Job.PrintCount);
                            }

                            report.DataSource = combinedRows;
                            report.Print();
                        }
                        else
                        {
                            // Prints the whole report PrintCount times; a PrintCount of zero
                            // prints nothing but still completes the job.
                            for (var i = 0; i < job.PrintCount; i++)
                                report.Print();
                        }
                    }
                }

                CompleteJobs(jobsInOutput);
            }
            catch (SqlException ex)
            {
                ScheduleRetry(jobsInOutput, "Merkez SQL bağlantı/sorgu hatası: " + ex.Message);
            }
            catch (TimeoutException ex)
            {
                ScheduleRetry(jobsInOutput, "Zaman aşımı: " + ex.Message);
            }
            catch (Exception ex)
            {
                // This includes the InvalidOperationException thrown when a design or printer
                // cannot be resolved. Such jobs stay Failed until Retry is called.
                FailJobs(jobsInOutput, ex.Message);
            }

            foreach (var output in jobsInOutput)
                store.Save(output);
            OnQueueChanged();
        }

        /// <summary>
        /// A named design must match case-insensitively or the method throws; with no name it uses
        /// the default design, else the first one. It writes the chosen design name and printer
        /// back onto the job, and that write-back is what Process saves.
        /// </summary>
        private PrintJobContext ResolveJobContext(LocalPrintJob job, PrintDesignRepository repository)
        {
            var designs = repository.GetDesigns(job.BelgeTipi);
            PrintDesign design = null;
            if (!string.IsNullOrWhiteSpace(job.DesignName))
            {
                design = designs.FirstOrDefault(x => string.Equals(x.DesignName, job.DesignName, StringComparison.OrdinalIgnoreCase));
                if (design == null)
                    throw new InvalidOperationException($"'{job.BelgeTipi}/{job.DesignName}' isimli yerel tasarım bulunamadı.");
            }
            else
            {
                design = designs.FirstOrDefault(x => x.IsDefault) ?? designs.FirstOrDefault();
            }

            if (design == null)
                throw new InvalidOperationException("Belge tipi için yerel tasarım bulunamadı.");
            if (string.IsNullOrWhiteSpace(design.LayoutBase64))
                throw new InvalidOperationException("Tasarımın rapor düzeni boş.");

            var printerName = ResolvePrinter(job, design);
            job.DesignName = design.DesignName;
            job.ResolvedPrinterName = printerName;
            return new PrintJobContext { Design = design, PrinterName = printerName };
        }

        /// <summary>
        /// Polls until the count is stable. Example: if the count changes at 0 ms and 200 ms and
        /// then stays, gathering ends near 500 ms; if it keeps changing, it ends at 1200 ms.
        /// Returns the last snapshot seen, or an empty list if running is already false.
        /// </summary>
        private List<PrintBatchItem> CollectCompatibleBatch(
            LocalPrintJob seedJob,
            PrintJobContext seedContext,
            PrintDesignRepository repository)
        {
            var hardDeadline = DateTime.Now.AddMilliseconds(BatchMaxWaitMilliseconds);
            var lastChangeAt = DateTime.Now.AddMilliseconds(BatchQuietWindowMilliseconds);
            var lastBatch = new List<PrintBatchItem>();
            var lastCount = -1;

            while (running && DateTime.Now < hardDeadline)
            {
                var candidates = CollectCompatibleBatchSnapshot(seedJob, seedContext, repository);
                if (candidates.Count != lastCount)
                {
                    lastBatch = candidates;
                    lastCount = candidates.Count;
                    lastChangeAt = DateTime.Now.AddMilliseconds(BatchQuietWindowMilliseconds);
                }

                var now = DateTime.Now;
                if (now >= lastChangeAt)
                    break;

                // Sleeps at most 100 ms, and never past the quiet window or deadline; a
                // NotifyNewJob Set ends the wait early.
                var waitTime = Min(
                    TimeSpan.FromMilliseconds(100),
                    lastChangeAt - now,
                    hardDeadline - now);
                if (waitTime <= TimeSpan.Zero)
                    break;

                wakeSignal.WaitOne(waitTime);
            }

            return lastBatch;
        }

        /// <summary>
        /// Walks the ready pending jobs in store order and returns the unbroken run of compatible
        /// jobs that follows the seed.
        /// </summary>
        private List<PrintBatchItem> CollectCompatibleBatchSnapshot(
            LocalPrintJob seedJob,
            PrintJobContext seedContext,
            PrintDesignRepository repository)
        {
            var items = new List<PrintBatchItem>();
            foreach (var candidate in store.GetReadyPendingInOrder())
            {
                if (string.Equals(candidate.JobId, seedJob.JobId, StringComparison.OrdinalIgnoreCase))
                    continue;
                // Jobs created before the seed are skipped instead of ending the run.
                if (candidate.CreatedAt < seedJob.CreatedAt)
                    continue;

                PrintJobContext candidateContext;
                try
                {
                    candidateContext = ResolveJobContext(candidate, repository);
                }
                catch
                {
                    // The first candidate whose design or printer cannot be resolved ends the run.
                    // It is then left to be processed alone, where it fails on its own.
                    break;
                }

                if (!IsCompatibleBatchJob(seedJob, seedContext, candidate, candidateContext))
                    break;

                items.Add(new PrintBatchItem
                {
                    Job = candidate,
                    Design = candidateContext.Design,
                    PrinterName = candidateContext.PrinterName
                });
            }

            return items;
        }

        /// <summary>
        /// Expects at least one value; the only caller passes three.
        /// </summary>
        private static TimeSpan Min(params TimeSpan[] values)
        {
            var min = values[0];
            for (var i = 1; i < values.Length; i++)
            {
                if (values[i] < min)
                    min = values[i];
            }
            return min;
        }

        /// <summary>
        /// Jobs are compatible when document type, resolved design name and resolved printer all
        /// match, case-insensitively.
        /// </summary>
        private static bool IsCompatibleBatchJob(
            LocalPrintJob seedJob,
            PrintJobContext seedContext,
            LocalPrintJob candidate,
            PrintJobContext candidateContext)
        {
            return string.Equals(seedJob.BelgeTipi, candidate.BelgeTipi, StringComparison.OrdinalIgnoreCase)
                && string.Equals(seedContext.Design.DesignName, candidateContext.Design.DesignName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(seedContext.PrinterName, candidateContext.PrinterName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Null string fields become empty strings, a null Date2 becomes the current time, and a
        /// null Date1 becomes a fixed early date.
        /// </summary>
        private static PrintParameters CreateParameters(LocalPrintJob job)
        {
            return new PrintParameters
            {
                Date1 = job.Date1 ?? new DateTime(1899, 12, 30),
                Date2 = job.Date2 ?? DateTime.Now,
                Id = job.Id ?? "",
                Code = job.Code ?? "",
                Param1 = job.Param1 ?? "",
                Param2 = job.Param2 ?? "",
                Param3 = job.Param3 ?? "",
                Param4 = job.Param4 ?? "",
                Param5 = job.Param5 ?? "",
                DepoNo = job.DepoNo ?? "",
            };
        }

        /// <summary>
        /// Saved at once, so the store shows the job as Processing while it prints.
        /// </summary>
        private void MarkProcessing(LocalPrintJob job)
        {
            job.Status = LocalPrintJobStatus.Processing;
            job.Error = null;
            store.Save(job);
        }

        /// <summary>
        /// All jobs in one output share a single completion timestamp.
        /// </summary>
        private static void CompleteJobs(IEnumerable<LocalPrintJob> jobs)
        {
            var completedAt = DateTime.Now;
            foreach (var job in jobs)
            {
                job.Status = LocalPrintJobStatus.Completed;
                job.CompletedAt = completedAt;
                job.NextAttemptAt = null;
                job.Error = null;
            }
        }

        private void ScheduleRetry(IEnumerable<LocalPrintJob> jobs, string error)
        {
            foreach (var job in jobs)
                ScheduleRetry(job, error);
        }

        private static void FailJobs(IEnumerable<LocalPrintJob> jobs, string error)
        {
            foreach (var job in jobs)
            {
                job.Status = LocalPrintJobStatus.Failed;
                job.Error = error;
                job.NextAttemptAt = null;
            }
        }

        private string ResolvePrinter(LocalPrintJob job, PrintDesign design)
        {
            var mappings = ConfigManager.Config.PrinterMappings;
            PrinterMapping mapping = null;

            if (!string.IsNullOrWhiteSpace(job.PrinterTarget))
            {
                mapping = mappings.FirstOrDefault(x =>
                    string.Equals(x.Target, job.PrinterTarget, StringComparison.OrdinalIgnoreCase));
            }

            if (mapping == null)
            {
                mapping = mappings.FirstOrDefault(x =>
                    string.Equals(x.BelgeTipi, design.BelgeTipi, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(x.DesignName, design.DesignName, StringComparison.OrdinalIgnoreCase));
            }

            if (mapping == null || string.IsNullOrWhiteSpace(mapping.PrinterName))
                throw new InvalidOperationException($"'{design.BelgeTipi}/{design.DesignName}' için yerel yazıcı eşleştirmesi bulunamadı.");

            return mapping.PrinterName;
        }

        private static bool ShouldRepeatRowsOnSamePage(DevExpress.XtraReports.UI.XtraReport report, int printCount)
        {
            return printCount > 1 && IsMultiColumnReport(report);
        }

        /// <summary>
        /// Example: Mode not None with ColumnCount 1, ColumnWidth 250 and PageWidth 850 counts as
        /// multi-column; ColumnWidth 0 with ColumnCount 1 does not.
        /// </summary>
        private static bool IsMultiColumnReport(DevExpress.XtraReports.UI.XtraReport report)
        {
            if (report == null) return false;
            if (!(report.Bands[DevExpress.XtraReports.UI.BandKind.Detail] is DevExpress.XtraReports.UI.DetailBand detailBand)) return false;
            if (detailBand.MultiColumn == null) return false;
            return detailBand.MultiColumn.Mode != DevExpress.XtraReports.UI.MultiColumnMode.None
                && (detailBand.MultiColumn.ColumnCount > 1
                    || (detailBand.MultiColumn.ColumnWidth > 0 && detailBand.MultiColumn.ColumnWidth < report.PageWidth));
        }

        /// <summary>
        /// Returns the same DataSet when there are no tables or repeatCount is 1 or less, so later
        /// appends then go into the seed's own rows. Otherwise it builds a clone with each row
        /// imported repeatCount times in a row, e.g. rows a,b with 2 become a,a,b,b.
        /// </summary>
        private static DataSet RepeatRows(DataSet source, int repeatCount)
        {
            if (source == null || source.Tables.Count == 0 || repeatCount <= 1) return source;

            var clone = source.Clone();
            // Clone copies keys and constraints, so duplicate imported rows would break unique
            // constraints unless enforcement is off.
            clone.EnforceConstraints = false;
            for (var tableIndex = 0; tableIndex < source.Tables.Count; tableIndex++)
            {
                var sourceTable = source.Tables[tableIndex];
                var targetTable = clone.Tables[tableIndex];
                targetTable.BeginLoadData();
                try
                {
                    foreach (DataRow sourceRow in sourceTable.Rows)
                        for (var i = 0; i < repeatCount; i++)
                            targetTable.ImportRow(sourceRow);
                }
                finally
                {
                    // In finally so the table leaves load mode even when an import throws.
                    targetTable.EndLoadData();
                }
            }

            return clone;
        }

        /// <summary>
        /// Tables are matched by index, and only as many as both sets share. Each row is added at
        /// least once, even for a PrintCount of zero or less.
        /// </summary>
        private static void AppendRepeatedRows(DataSet target, DataSet source, int repeatCount)
        {
            if (target == null || source == null || source.Tables.Count == 0) return;
            var tableCount = Math.Min(target.Tables.Count, source.Tables.Count);
            for (var tableIndex = 0; tableIndex < tableCount; tableIndex++)
            {
                var sourceTable = source.Tables[tableIndex];
                var targetTable = target.Tables[tableIndex];
                targetTable.BeginLoadData();
                try
                {
                    foreach (DataRow sourceRow in sourceTable.Rows)
                        for (var i = 0; i < Math.Max(1, repeatCount); i++)
                            targetTable.ImportRow(sourceRow);
                }
                finally
                {
                    targetTable.EndLoadData();
                }
            }
        }

        /// <summary>
        /// Example delays: RetryCount 1 gives 10 s, 2 gives 20 s, 5 gives 160 s, and 6 would give
        /// 320 s but is capped at 300 s. The exponent stops at 8, so the power cannot overflow.
        /// </summary>
        private void ScheduleRetry(LocalPrintJob job, string error)
        {
            job.RetryCount++;
            job.Status = LocalPrintJobStatus.Pending;
            var seconds = Math.Min(MaxRetryDelaySeconds, (int)Math.Pow(2, Math.Min(job.RetryCount, 8)) * 5);
            job.NextAttemptAt = DateTime.Now.AddSeconds(seconds);
            job.Error = error;
        }

        /// <summary>
        /// Raised on whichever thread changed the queue, often the worker, so UI handlers must
        /// marshal to their own thread.
        /// </summary>
        private void OnQueueChanged()
        {
            QueueChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Stop();
            // Stop runs first so the worker is no longer waiting on the handle when it is
            // disposed.
            wakeSignal.Dispose();
        }

        /// <summary>
        /// Design and printer resolved for one job.
        /// </summary>
        private class PrintJobContext
        {
            public PrintDesign Design { get; set; }
            public string PrinterName { get; set; }
        }

        /// <summary>
        /// A batch job with its resolved design and printer.
        /// </summary>
        private class PrintBatchItem
        {
            public LocalPrintJob Job { get; set; }
            public PrintDesign Design { get; set; }
            public string PrinterName { get; set; }
        }
    }
}
