/*
 * Tests the program's start: Main opens the main form, whose configuration dialog offers the
 * installed service's files when the service is registered. When it is not, the dialog offers only
 * custom paths and refuses ones that do not exist.
 */
namespace PriviTix.Tests
{
    using System;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Xunit;
    using static Machine;

    public class ProgramTests
    {
        [Fact]
        public void MainOpensTesterWhichOffersTheInstalledServiceAndCancelClosesIt()
        {
            bool installedOffered = false;
            string file = null, folder = null;
            Task answered = Answer<FrmSelectConfig>(dialog =>
            {
                installedOffered = Find(dialog, "rbtDefault").Enabled && Find(dialog, "rbtDefaultTemplates").Enabled;
                file = dialog.StoreConfigurationFile;
                folder = dialog.StoreTemplatesFolder;
                Click(dialog, "btnCancel");
            });
            // Main runs in a single-threaded apartment, as Windows Forms needs, and in the
            // background, so that a program that never closes cannot keep the test process alive.
            var main = new Thread(() => typeof(Tester).Assembly.GetType("PriviTix.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
            main.SetApartmentState(ApartmentState.STA);
            main.IsBackground = true;
            main.Start();

            answered.Wait();
            // Cancel in the dialog ends the program, so Main returns.
            Assert.True(main.Join(TimeSpan.FromSeconds(30)), "The program did not close");
            Assert.True(installedOffered);
            Assert.Equal(Root + "/stubs/service/BELMEVELWorkflowHostService.exe.config", file);
            // The templates folder is given a trailing backslash.
            Assert.Equal(Root + "/stubs/service/Templates\\", folder);
        }

        [Fact]
        public void WithNoInstalledServiceOnlyCustomOnesAreOfferedAndOkRefusesMissingOnes()
        {
            // Removing the service's registry key leaves no installed files to offer; the finally
            // block registers it again.
            Unregister();
            try
            {
                FrmSelectConfig seen = null;
                var refusals = new System.Collections.Generic.List<string>();
                Tester tester = Load(dialog =>
                {
                    seen = dialog;
                    Assert.False(Find(dialog, "rbtDefault").Enabled || Find(dialog, "rbtDefaultTemplates").Enabled);
                    // The first pair names a missing configuration file and the second a missing
                    // templates folder; each is refused and the dialog stays open.
                    foreach (var paths in new[] { new[] { "missing.exe.config", "Templates" }, new[] { "BELMEVELWorkflowHostService.exe.config", "Missing" } })
                    {
                        Find(dialog, "txtConfig").Text = Root + "/stubs/service/" + paths[0];
                        Find(dialog, "txtTemplates").Text = Root + "/stubs/service/" + paths[1];
                        // It is started before the click, which does not return until the box is
                        // closed.
                        Task<string> box = AnswerMessageBox();
                        Click(dialog, "btnOK");
                        refusals.Add(box.Result);
                        Assert.True(dialog.Visible);
                    }
                    Find(dialog, "txtTemplates").Text = Root + "/stubs/service/Templates";
                    Click(dialog, "btnOK");
                });

                Assert.Equal(new[] { "Configuration file selection", "Configuration file selection" }, refusals);
                Assert.Equal(Root + "/stubs/service/Templates\\", seen.TemplatesFolder);
                Assert.Equal(new[] { "Diagnostic tool ready..." }, Lines(tester));
            }
            finally
            {
                Register();
            }
        }
    }
}
