/*
 * Tests, through TestAhuApplication, the statistics, logging and model conversion shared by the
 * plug-in applications. It checks which queue each action's record goes to and what fills its
 * fields, and that Initialize sets up log4net from the shipped file. It also checks that Close
 * sends the queued records to the server file and that ModelHelper turns a DXF path into a model.
 */
using System;
using System.IO;
using System.Linq;
using BelviLix.Plugins.Models;
using log4net;
using Xunit;
using Action = BelviLixPluginStatistics.Action;

namespace BelviLix.Plugins.Tests
{
    public class BasePluginApplicationTests
    {
        [Fact]
        public void AddStatisticsQueuesInsertsApartFromTheOtherActions()
        {
            var app = new TestAhuApplication();
            // One record per Action value: only ActionInsert goes to the insert queue, and the
            // other three go to the update queue in call order.
            foreach (Action action in Enum.GetValues(typeof(Action)))
            {
                app.AddStatistics(action, "P-" + action, "V-" + action, "Host", "2.0");
            }

            var insert = Assert.Single(app.DBPluginStats.InsertQueue);
            Assert.Equal(Action.ActionInsert, insert.Action);
            Assert.Equal(new[] { Action.ActionUpdate, Action.ActionDelete, Action.ActionReplace }, app.DBPluginStats.UpdateQueue.Select(s => s.Action).ToArray());
            Assert.All(app.DBPluginStats.UpdateQueue, s => Assert.Equal("P-" + s.Action, s.ProductCode));
            Assert.Equal("V-ActionInsert", insert.VariantCode);
            Assert.Equal("Maker", insert.ManufacturerName);
            Assert.Equal("TestAhu", insert.PluginName);
            Assert.Equal("Host", insert.Platform);
            Assert.Equal("2.0", insert.PlatformVersion);
            // PluginVersion is the library assembly's version as text.
            Assert.Equal(InstallationInfo.GetInstance().GetApplicationVersion().ToString(), insert.PluginVersion);
        }

        [Fact]
        public void AddInsertStatsAndAddUpdateStatsQueueTheirOwnAction()
        {
            var app = new TestAhuApplication();
            app.AddInsertStats("P1", "V1", "Host", "2.0");
            app.AddUpdateStats("P2", "V2", "Host", "2.0", Action.ActionDelete);

            var insert = Assert.Single(app.DBPluginStats.InsertQueue);
            Assert.Equal(new[] { "P1", "V1", "Maker", "TestAhu" }, new[] { insert.ProductCode, insert.VariantCode, insert.ManufacturerName, insert.PluginName });
            Assert.Equal(Action.ActionInsert, insert.Action);
            var update = Assert.Single(app.DBPluginStats.UpdateQueue);
            Assert.Equal(Action.ActionDelete, update.Action);
            Assert.Equal("V2", update.VariantCode);
        }

        [Fact]
        public void InitializeConfiguresLoggingFromTheShippedFileAndCloseFlushesTheQueues()
        {
            var app = new TestAhuApplication();
            app.Initialize();
            Assert.Contains(LogManager.GetRepository().GetAppenders(), a => a.Name == "Console");

            // The server file is appended to across runs, so a fresh code lets the count below see
            // only this test's two records.
            var code = Guid.NewGuid().ToString();
            app.AddInsertStats(code, code, "Host", "2.0");
            app.AddUpdateStats(code, code, "Host", "2.0", Action.ActionUpdate);
            app.Close();

            Assert.Empty(app.DBPluginStats.InsertQueue);
            Assert.Empty(app.DBPluginStats.UpdateQueue);
            // One line per flushed record, so the insert and the update give two.
            Assert.Equal(2, File.ReadAllLines(app.DBPluginStats.ServerFile).Count(l => l.Contains(code)));
        }

        [Fact]
        public void ModelHelperGivesTheConvertedModelOfAnExistingDxfFile()
        {
            var dxf = Path.GetTempFileName();
            File.WriteAllText(dxf, "0\nSECTION\n2\nENTITIES\n0\nLINE\n0\nENDSEC\n0\nEOF\n");
            var bytes = File.ReadAllBytes(dxf);

            // The model written is the DXF file's own bytes, and the string form is their Base64.
            Assert.Equal(bytes, ModelHelper.ToGmModel(dxf).ToArray());
            Assert.Equal(Convert.ToBase64String(bytes), ModelHelper.ToGmModelString(dxf));
            File.Delete(dxf);
            // Once the file is deleted, both give null.
            Assert.Null(ModelHelper.ToGmModel(dxf));
            Assert.Null(ModelHelper.ToGmModelString(dxf));
        }
    }
}
