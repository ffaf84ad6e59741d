using System;
using System.Linq;
using System.Threading;
using EllaTro.Classes;
using EllaTro.Core.Classes;
using Xunit;

namespace EllaTro.Tests
{
    /// <summary>
    /// The local print queue and its processor, joined as AgentRuntime joins them.
    /// </summary>
    public class QueueTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own job folder.
        /// </summary>
        private readonly LocalPrintJobStore store = new LocalPrintJobStore(TestEnvironment.NewFolder());
        private readonly LocalPrintProcessor processor;
        private readonly PrintDesignRepository repository = new PrintDesignRepository(null);
        private readonly string printer = "Queue-" + Guid.NewGuid().ToString("N");

        public QueueTests()
        {
            TestEnvironment.Reset();
            processor = new LocalPrintProcessor(store);
        }

        public void Dispose()
        {
            // Stops the processor so it does not keep working into the next test.
            processor.Dispose();
        }

        private LocalPrintJob Enqueue(string designName, string code)
        {
            var job = store.Enqueue(new LocalPrintJobRequest { RequestId = Guid.NewGuid().ToString(), BelgeTipi = "ETIKET", DesignName = designName, Code = code });
            // Spaces out enqueue times so consecutive jobs keep their order, A1 before C3.
            Thread.Sleep(20);
            return job;
        }

        private void Map(string designName)
        {
            ConfigManager.Config.PrinterMappings.Add(new PrinterMapping { BelgeTipi = "ETIKET", DesignName = designName, PrinterName = printer });
        }

        [Fact]
        public void Label_jobs_for_a_multi_column_design_come_out_as_one_output()
        {
            // A column count of 3 makes the detail band multi-column. Both label jobs must come
            // out together as one output under a single header.
            repository.Save(TestEnvironment.Design("ETIKET", "Urun3lu", "SELECT Code FROM Urun WHERE Code = @Code", columnCount: 3));
            Map("Urun3lu");
            var first = Enqueue("Urun3lu", "A1");
            var second = Enqueue("Urun3lu", "C3");

            processor.Start();

            TestEnvironment.WaitFor(() => store.GetAll().All(j => j.Status == LocalPrintJobStatus.Completed));
            Assert.Equal(new[] { new[] { "Code", "A1", "C3" } }, TestEnvironment.Printed(printer));
        }

        [Fact]
        public void A_sql_error_leaves_the_job_pending_with_a_backoff()
        {
            repository.Save(TestEnvironment.Design("ETIKET", "Bozuk", "SELECT Code FROM OlmayanTablo"));
            Map("Bozuk");
            var job = Enqueue("Bozuk", "A1");

            processor.Start();

            // Waits for the first failed attempt to be recorded.
            TestEnvironment.WaitFor(() => store.Get(job.JobId).RetryCount == 1);
            var retried = store.Get(job.JobId);
            Assert.Equal(LocalPrintJobStatus.Pending, retried.Status);
            // The retry is scheduled about 10 seconds after the failure. The range allows for
            // timing.
            var delay = retried.NextAttemptAt.Value - retried.UpdatedAt;
            Assert.InRange(delay.TotalSeconds, 9, 11);
        }

        [Fact]
        public void A_design_without_a_printer_mapping_fails_the_job()
        {
            repository.Save(TestEnvironment.Design("ETIKET", "Eslesmesiz", "SELECT Code FROM Urun"));
            // No Map call is made here, so the design has no printer mapping.
            var job = Enqueue("Eslesmesiz", "A1");

            processor.Start();

            TestEnvironment.WaitFor(() => store.Get(job.JobId).Status == LocalPrintJobStatus.Failed);
            Assert.Contains("yazıcı eşleştirmesi bulunamadı", store.Get(job.JobId).Error);
        }

        [Fact]
        public void An_interrupted_job_is_taken_up_again_at_start()
        {
            repository.Save(TestEnvironment.Design("ETIKET", "Urun", "SELECT Ad FROM Urun WHERE Code = @Code"));
            Map("Urun");
            var job = Enqueue("Urun", "B2");
            // Marks the job as if processing stopped midway. Start must pick it up again rather
            // than leave it stuck.
            job.Status = LocalPrintJobStatus.Processing;
            store.Save(job);

            processor.Start();

            TestEnvironment.WaitFor(() => store.Get(job.JobId).Status == LocalPrintJobStatus.Completed);
            Assert.Equal(new[] { new[] { "Ad", "Armut" } }, TestEnvironment.Printed(printer));
        }
    }
}
