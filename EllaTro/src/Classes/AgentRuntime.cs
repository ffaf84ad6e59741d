using System;
using System.IO;

namespace EllaTro.Classes
{
    /// <summary>
    /// Yerel iş kuyruğu, kuyruk işleyicisi ve HTTP ajanı; ana pencere bunları buradan kullanır.
    /// </summary>
    public static class AgentRuntime
    {
        public static LocalPrintJobStore Store { get; private set; }
        public static LocalPrintProcessor Processor { get; private set; }
        public static LocalHttpAgent Agent { get; private set; }

        public static void Start()
        {
            if (Store != null)
                return;
            Store = new LocalPrintJobStore(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrintJobs"));
            Processor = new LocalPrintProcessor(Store);
            Agent = new LocalHttpAgent(Store, Processor);
            Processor.Start();
            Agent.Start();
        }

        /// <summary>
        /// Start hiç çalışmadıysa bir şey yapmaz.
        /// </summary>
        public static void Stop()
        {
            Agent?.Dispose();
            Processor?.Dispose();
            Agent = null;
            Processor = null;
            Store = null;
        }
    }
}
