// Stand-in for the BelviLixPluginStatistics usage-statistics client. Records wait in their queues
// until FlushQueue sends them on; a local file stands in for the telemetry server.
using System.Collections.Generic;
using System.IO;

namespace BelviLixPluginStatistics
{
    public enum TelemetryServer
    {
        ProductionServer
    }

    public enum Action
    {
        ActionInsert,
        ActionUpdate,
        ActionDelete,
        ActionReplace
    }

    public class PluginStats
    {
        public Action Action { get; set; }
        public string ManufacturerName { get; set; }
        public string Platform { get; set; }
        public string PlatformVersion { get; set; }
        public string PluginName { get; set; }
        public string PluginVersion { get; set; }
        public string ProductCode { get; set; }
        public string VariantCode { get; set; }
    }

    public class BelviLixPluginStatistics
    {
        public Queue<PluginStats> InsertQueue { get; } = new Queue<PluginStats>();
        public Queue<PluginStats> UpdateQueue { get; } = new Queue<PluginStats>();

        /// <summary>
        /// The local file that receives the flushed records; null until Initialize is called.
        /// </summary>
        public string ServerFile { get; private set; }

        public void Initialize(TelemetryServer server)
        {
            ServerFile = Path.Combine(Path.GetTempPath(), "BelviLixPluginStatistics." + server + ".log");
        }

        public void AddInsertStats(PluginStats stats)
        {
            InsertQueue.Enqueue(stats);
        }

        public void AddUpdateStats(PluginStats stats)
        {
            UpdateQueue.Enqueue(stats);
        }

        /// <summary>
        /// Sends every queued record, one line each, and empties the queues. Before Initialize there
        /// is nowhere to send them, so they stay queued.
        /// </summary>
        public void FlushQueue()
        {
            if (ServerFile == null)
            {
                return;
            }
            var lines = new List<string>();
            foreach (var queue in new[] { InsertQueue, UpdateQueue })
            {
                while (queue.Count > 0)
                {
                    var s = queue.Dequeue();
                    lines.Add(string.Join("\t", s.Action, s.ManufacturerName, s.Platform, s.PlatformVersion,
                        s.PluginName, s.PluginVersion, s.ProductCode, s.VariantCode));
                }
            }
            File.AppendAllLines(ServerFile, lines);
        }
    }
}
