/*
 * Tests the main form's calls-log tools: viewing, clearing and exporting the log that the workflow
 * service appends to beside its library, and the event types written into the export. Each test
 * loads the form through Load, runs its handlers by reflection with Call, and answers any message
 * box or folder dialog from another thread.
 */
namespace PriviTix.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using System.Xml.Linq;
    using Xunit;
    using static Machine;

    public class CallsLogTests
    {
        [Fact]
        public void ViewOpensTheCallsLogInNotepadOrSaysThereIsNone()
        {
            Tester tester = Load();
            File.WriteAllText(CallsLog, "calls");
            Call(tester, "tsbViewLog_Click", null, EventArgs.Empty);

            string notepad = null;
            // In /proc a command line holds its arguments separated by NUL characters, so the
            // viewer is matched as program, -file and the log path, each ended by NUL. It is then
            // killed so that it does not outlive the test.
            WaitFor(() => (notepad = Directory.GetDirectories("/proc").FirstOrDefault(process => ReadCommand(process) == "xmessage\0-file\0" + CallsLog + "\0")) != null,
                    () => "notepad did not show the calls log");
            Process.GetProcessById(int.Parse(Path.GetFileName(notepad))).Kill();

            File.Delete(CallsLog);
            // The answer is started before the click, because the click does not return until its
            // message box is closed.
            Task<string> box = AnswerMessageBox();
            Call(tester, "tsbViewLog_Click", null, EventArgs.Empty);
            Assert.Equal("No Log file found", box.Result);
        }

        private static string ReadCommand(string process)
        {
            // A process can end between the listing of /proc and this read, so a failed read gives
            // null and does not match.
            try
            {
                return File.ReadAllText(process + "/cmdline");
            }
            catch (Exception)
            {
                return null;
            }
        }

        [Fact]
        public void ClearDeletesTheCallsLog()
        {
            Tester tester = Load();
            File.WriteAllText(CallsLog, "calls");

            Call(tester, "tsbClearLog_Click", null, EventArgs.Empty);

            Assert.False(File.Exists(CallsLog));
            Assert.Contains("BELMEVEL Workflow Service diagnostic calls log cleared successfully.", Lines(tester));
        }

        [Fact]
        public void ExportWritesTheCallsLogConfigurationAndEventsToTheChosenFolder()
        {
            Tester tester = Load();
            string folder = Directory.CreateDirectory(Temp + "/export").FullName;
            File.WriteAllText(CallsLog, "calls");
            // The folder dialog runs on a thread of its own, so it is answered before the export
            // starts.
            Task chosen = AnswerCommonDialog(dialog =>
            {
                ((FolderBrowserDialog)dialog).SelectedPath = folder;
                Field<Button>(dialog, "okButton").PerformClick();
            });

            Call(tester, "btnExport_Click", null, EventArgs.Empty);
            chosen.Wait();
            Task<string> box = AnswerMessageBox();
            WaitFor(() => box.IsCompleted, () => "The export said nothing");

            Assert.Equal("SWS diagnostics export", box.Result);
            // Each exported name has text after its prefix, so files are matched by pattern, and
            // Single requires exactly one of each.
            Assert.Equal("calls", File.ReadAllText(Directory.GetFiles(folder, "SWSDiagnosticsCallsLog*.txt").Single()));
            Assert.Equal(File.ReadAllText(Folder + "/appSettings.config"), File.ReadAllText(Directory.GetFiles(folder, "SWSDiagnosticsConfig*.xml").Single()));
            XElement entry = XDocument.Load(Directory.GetFiles(folder, "SWSDiagnosticsEventsLog*.xml").Single()).Root.Element("LogEntry");
            Assert.Equal("Information", (string)entry.Attribute("Type"));
            Assert.Equal("Diagnostic tool ready...", entry.Value);
        }

        [Fact]
        public void TheExportedEventsKeepTheTypeOfEachListImage()
        {
            Tester tester = Load();
            foreach (string type in new[] { "Warning", "Error", "Unknown" })
            {
                Call(tester, "WriteEventLogMessage", type + " message", type, DateTime.Now);
            }
            // The exported Type follows the list image, not the text passed in, so index 3 gives
            // an empty Type.
            Items(tester).Last().ImageIndex = 3;

            var types = XDocument.Parse((string)Call(tester, "GetLoggedEventsXml")).Root.Elements("LogEntry").Select(entry => (string)entry.Attribute("Type"));

            Assert.Equal(new[] { "Information", "Warning", "Error", "" }, types);
        }
    }
}
