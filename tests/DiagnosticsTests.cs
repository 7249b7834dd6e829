/*
 * Tests the main form's diagnostics against the workflow service library. Loading copies the
 * service's settings and templates, and starting hosts the service and loads and starts each
 * instance's workflows. Stopping, safe mode and closing then change what runs. Diagnose closes any
 * host a start opened, so the next test can use the address, and Start waits for both instances'
 * version lines. Results are read from the form's list, the calls log and the service's event log.
 */
namespace PriviTix.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Xunit;
    using static Machine;

    public class DiagnosticsTests
    {
        [Fact]
        public void PrepareCopiesTheServiceSettingsAndTemplatesAndSaysReady()
        {
            Tester tester = Load();

            // DetailedLog with an empty value still turns the calls log on, because the service
            // checks only that the key is there.
            Assert.Equal(new[] { "Approval.xml", "Reminder.xml" }, Directory.GetFiles(Folder + "/Templates").Select(Path.GetFileName).OrderBy(name => name));
            string settings = File.ReadAllText(Folder + "/appSettings.config");
            Assert.Contains("<add key=\"instancekey2\" value=\"2\" />", settings);
            Assert.Contains("<add key=\"DetailedLog\" value=\"\" />", settings);
            Assert.Contains("<binding name=\"SoapBinding\" maxReceivedMessageSize=\"2147483647\" />", File.ReadAllText(Folder + "/PriviTix.exe.config"));
            Assert.Equal(new[] { "Diagnostic tool ready..." }, Lines(tester));
        }

        [Fact]
        public void StartHostsTheServiceAndStartsEachInstance()
        {
            Diagnose(tester =>
            {
                Start(tester);

                var lines = Lines(tester);
                Assert.Contains("Service has Opened", lines);
                foreach (string instance in new[] { "Instance1", "Instance2" })
                {
                    // An instancekey value n names the instance Instancen. With two templates each
                    // instance loads 2 workflows; a fresh load has none running, so the stop
                    // changes 0 and the start changes 2.
                    Assert.Contains("2 workflows loaded. (Instance " + instance + ")", lines);
                    Assert.Contains("0 workflows stopped. (Instance " + instance + ")", lines);
                    Assert.Contains("2 workflows started. (Instance " + instance + ")", lines);
                }
                Assert.Equal(2, Count(lines, "BELMEVEL Workflow Host Library version: 1.0.0.0"));
            });
        }

        [Theory]
        [InlineData(null)]
        [InlineData("servicebaseaddress")]
        public void PrepareWarnsWhenTheServiceAlreadyAnswers(string missingSetting)
        {
            Diagnose(running =>
            {
                Start(running);

                // A second form loaded while the first one's host still answers lists only the
                // warning, also when its configuration lacks servicebaseaddress.
                Tester tester = Load(missingSetting == null ? null : Without(missingSetting));

                Assert.Equal(new[] { "The BELMEVEL Workflow Service must be stopped before diagnostics can be performed." }, Lines(tester));
            });
        }

        [Fact]
        public void SafeModeStartsNoWorkflowAndNormalModeStartsThemAgain()
        {
            Diagnose(tester =>
            {
                Call(tester, "tdbSafeMode_Click", null, EventArgs.Empty);
                Start(tester);
                // The service rereads safemode=all on each start and starts no workflow, once per
                // instance.
                Assert.Contains("<add key=\"safemode\" value=\"all\" />", File.ReadAllText(Folder + "/appSettings.config"));
                Assert.Equal(2, Count(Lines(tester), "The service runs in safe mode: no workflows started. (Instance Instance"));
                Assert.Equal(0, Count(Lines(tester), "2 workflows started."));

                Call(tester, "BtnStop_Click", null, EventArgs.Empty);
                Call(tester, "tdbNormalMode_Click", null, EventArgs.Empty);
                Start(tester);
                // The count covers both starts, and the first added none.
                Assert.DoesNotContain("safemode", File.ReadAllText(Folder + "/appSettings.config"));
                Assert.Equal(2, Count(Lines(tester), "2 workflows started. (Instance Instance"));
            });
        }

        [Theory]
        [InlineData("<add key=\"safemode\" />")]
        [InlineData("<add key=\"safemode\" value=\"none\" />")]
        public void SafeModeSetsAnExistingEntryToAll(string entry)
        {
            Diagnose(tester =>
            {
                // The inserted entry has no value or another value; safe mode must leave exactly
                // one line setting it to all.
                File.WriteAllText(Folder + "/appSettings.config", File.ReadAllText(Folder + "/appSettings.config").Replace("</appSettings>", entry + "</appSettings>"));
                Call(tester, "tdbSafeMode_Click", null, EventArgs.Empty);
                Start(tester);

                Assert.Equal(1, Count(File.ReadAllLines(Folder + "/appSettings.config").ToList(), "<add key=\"safemode\" value=\"all\" />"));
            });
        }

        [Theory]
        [InlineData(null)]
        [InlineData("servicebaseaddress")]
        public void StopStopsTheWorkflowsOfEachInstance(string missingSetting)
        {
            Diagnose(tester =>
            {
                Start(tester);
                Call(tester, "BtnStop_Click", null, EventArgs.Empty);
                // Stopping finishes later, so the stopped lines are waited for before the calls
                // log is read.
                WaitFor(tester, lines => Count(lines, "BELMEVEL Workflow Diagnostics Host Stopped") == 2);

                Assert.Contains("StopAllWorkflows(Instance1) - 2 workflows stopped.", File.ReadAllText(CallsLog));
                Assert.True(Field<System.Windows.Forms.ToolStripButton>(tester, "BtnStart").Enabled);
            }, missingSetting == null ? null : Without(missingSetting));
        }

        [Fact]
        public void TheServiceEventLogIsListedWithEachEntryType()
        {
            Diagnose(tester =>
            {
                Call(tester, "tdbSafeMode_Click", null, EventArgs.Empty);
                Start(tester);
                // Safe mode makes each start write a Warning to the service's event log, and this
                // Error is written to it the same way.
                System.Diagnostics.EventLog.WriteEntry("BELMEVEL Workflow Services", "A workflow failed.", System.Diagnostics.EventLogEntryType.Error);
                WaitFor(tester, lines => lines.Contains("A workflow failed."));

                var items = Items(tester).ToList();
                Assert.Equal(0, items.First(item => item.Text == "Service has Opened").ImageIndex);
                Assert.Equal(1, items.First(item => item.Text == "The service runs in safe mode: no workflows started. (Instance1)").ImageIndex);
                Assert.Equal(2, items.First(item => item.Text == "A workflow failed.").ImageIndex);
            });
        }

        [Fact]
        public void CloseRemovesTheCopiesAndStopsTheInstances()
        {
            Diagnose(tester =>
            {
                Start(tester);
                var log = new System.Diagnostics.EventLog("SYSPROSWS");
                // Each instance that had two workflows running adds one such entry when it stops.
                Func<int> stopped = () => log.Entries.Cast<System.Diagnostics.EventLogEntry>().Count(entry => entry.Message.StartsWith("2 workflows stopped."));
                int before = stopped();

                tester.Close();

                Assert.False(File.Exists(Folder + "/appSettings.config"));
                Assert.False(Directory.Exists(Folder + "/Templates"));
                // The stop entries may come after Close returns, so the two new ones are waited
                // for.
                WaitFor(() => stopped() >= before + 2, () => "The instances were not stopped");
            });
        }
    }
}
