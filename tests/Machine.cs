namespace PriviTix.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Xunit;

    /// <summary>
    /// The machine the tests run on: the stand-in installation registered, as stubs/register.sh
    /// does, in a registry and event log under a temporary folder, and stubs/ on PATH. Helpers
    /// drive the program's forms as a user would.
    /// </summary>
    public static class Machine
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
        public static readonly string Temp = Path.Combine(Path.GetTempPath(), "privitix-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string CallsLog = Folder + "/SYSPROWorkflowHost.dll.Log";

        static Machine()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Temp + "/registry");
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Temp + "/eventlog");
            Environment.SetEnvironmentVariable("PATH", Root + "/stubs:" + Environment.GetEnvironmentVariable("PATH"));
            Register();
            CloseForgottenMessageBoxes();
            // Each test opens a host of its own on the same address; a kept-alive connection to an
            // earlier one is not answered under Mono.
            System.Net.ServicePointManager.MaxServicePointIdleTime = 0;
        }

        public static void Register()
        {
            Process.Start("bash", Root + "/stubs/register.sh").WaitForExit();
        }

        /// <summary>
        /// A message box that no test answers within ten seconds is closed, so that the test
        /// fails on what follows and does not hang.
        /// </summary>
        private static void CloseForgottenMessageBoxes()
        {
            var seen = new Dictionary<Form, DateTime>();
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(500);
                    Form[] boxes;
                    try
                    {
                        boxes = Application.OpenForms.Cast<Form>().Where(form => form.GetType().Name == "MessageBoxForm" && form.Visible).ToArray();
                    }
                    catch (InvalidOperationException)
                    {
                        continue;
                    }
                    foreach (Form box in boxes)
                    {
                        if (!seen.ContainsKey(box))
                        {
                            seen[box] = DateTime.Now;
                        }
                        else if (DateTime.Now - seen[box] > TimeSpan.FromSeconds(10))
                        {
                            box.BeginInvoke(new Action(box.Close));
                        }
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public static void Unregister()
        {
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\ControlSet001\services\BELMEVEL Workflow Service");
        }

        /// <summary>
        /// Creates the main form and shows it, as Application.Run does; its Load asks for the
        /// configuration, which answer gives (OK on the installed one by default).
        /// </summary>
        public static Tester Load(Action<FrmSelectConfig> answer = null)
        {
            Task answered = Answer<FrmSelectConfig>(dialog =>
            {
                // Mono's RefreshSection does nothing. Once the read configuration is forgotten,
                // the program reads the settings that it writes on OK, as it does on .NET.
                object system = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(system, null);
                (answer ?? (d => Click(d, "btnOK")))(dialog);
                if (dialog.DialogResult == DialogResult.None)
                {
                    throw new InvalidOperationException("The dialog did not close on the answer");
                }
            });
            var tester = new Tester();
            tester.Show();
            answered.Wait();
            return tester;
        }

        /// <summary>
        /// Answers the configuration dialog with a copy of the installed configuration file that
        /// lacks one setting.
        /// </summary>
        public static Action<FrmSelectConfig> Without(string setting)
        {
            string file = Temp + "/BELMEVELWorkflowHostService.exe.config";
            File.WriteAllLines(file, File.ReadAllLines(Root + "/stubs/service/BELMEVELWorkflowHostService.exe.config").Where(line => !line.Contains("\"" + setting + "\"")));
            return dialog =>
            {
                ((RadioButton)Find(dialog, "rbtCustom")).Checked = true;
                Find(dialog, "txtConfig").Text = file;
                Click(dialog, "btnOK");
            };
        }

        /// <summary>
        /// Waits on another thread for a form of type T to open, and answers it on its own thread.
        /// </summary>
        public static Task Answer<T>(Action<T> answer) where T : Form
        {
            return Answer(form => form is T, form => answer((T)form));
        }

        public static Task<string> AnswerMessageBox()
        {
            string caption = null;
            return Answer(form => form.GetType().Name == "MessageBoxForm", form => { caption = form.Text; form.Close(); })
                .ContinueWith(task => { task.Wait(); return caption; });
        }

        /// <summary>
        /// Answers the next file or folder dialog, which the program runs on a thread of its own,
        /// from this thread: an Invoke on it does not return under Mono.
        /// </summary>
        public static Task AnswerCommonDialog(Action<CommonDialog> answer)
        {
            return Answer(form => form.GetType().Name == "DialogForm", form => answer(Field<CommonDialog>(form, "owner")), false);
        }

        public static Task Answer(Func<Form, bool> match, Action<Form> answer, bool onFormThread = true)
        {
            return Task.Run(() =>
            {
                for (DateTime end = DateTime.Now.AddSeconds(30); DateTime.Now < end; Thread.Sleep(50))
                {
                    Form form = null;
                    try
                    {
                        // Until Mono says that the form needs an Invoke, its Invoke runs the answer
                        // on this thread.
                        form = Application.OpenForms.Cast<Form>().FirstOrDefault(open => match(open) && open.Visible && open.IsHandleCreated && (open.InvokeRequired || !onFormThread));
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    if (form != null)
                    {
                        Action answerOrClose = () =>
                        {
                            try
                            {
                                answer(form);
                            }
                            catch (Exception)
                            {
                                // A failed answer closes the form, so that the test fails and
                                // does not hang.
                                form.Close();
                                throw;
                            }
                        };
                        if (onFormThread)
                        {
                            form.Invoke(answerOrClose);
                        }
                        else
                        {
                            answerOrClose();
                        }
                        return;
                    }
                }
                throw new TimeoutException("No form to answer");
            });
        }

        public static Control Find(Control form, string name)
        {
            return form.Controls.Find(name, true)[0];
        }

        public static void Click(Control form, string button)
        {
            ((Button)Find(form, button)).PerformClick();
        }

        public static object Call(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static IEnumerable<ListViewItem> Items(Tester tester)
        {
            return Field<ListView>(tester, "lstLogging").Items.Cast<ListViewItem>();
        }

        public static List<string> Lines(Tester tester)
        {
            return Items(tester).Select(item => item.Text).ToList();
        }

        /// <summary>
        /// Lets this thread's forms run, so that what other threads send them is done, until the
        /// condition holds; fails after 30 seconds.
        /// </summary>
        public static void WaitFor(Func<bool> condition, Func<string> failure)
        {
            for (DateTime end = DateTime.Now.AddSeconds(30); !condition(); Thread.Sleep(20))
            {
                Assert.True(DateTime.Now < end, failure());
                Application.DoEvents();
            }
        }

        public static void WaitFor(Tester tester, Func<List<string>, bool> condition)
        {
            WaitFor(() => condition(Lines(tester)), () => "Timed out; listed: " + string.Join(" | ", Lines(tester)));
        }

        public static int Count(List<string> lines, string text)
        {
            return lines.Count(line => line.Contains(text));
        }

        /// <summary>
        /// Starts diagnostics and waits for each instance's last result, the library version.
        /// </summary>
        public static void Start(Tester tester)
        {
            int before = Count(Lines(tester), "Host Library version");
            Call(tester, "BtnStart_Click", null, EventArgs.Empty);
            WaitFor(tester, lines => Count(lines, "Host Library version") == before + 2);
        }

        /// <summary>
        /// Loads the program and runs the test on it; then closes the service host that a start
        /// opened, so that the next test has its ports.
        /// </summary>
        public static void Diagnose(Action<Tester> test, Action<FrmSelectConfig> answer = null)
        {
            Tester tester = Load(answer);
            try
            {
                test(tester);
            }
            finally
            {
                // Closed, not aborted: Mono's Abort leaves the host's listener registered, and
                // the next host on the address then never answers.
                ServiceHost host = Field<ServiceHost>(tester, "MainServiceHost");
                if (host != null && host.State == CommunicationState.Opened)
                {
                    host.Close();
                }
            }
        }
    }
}
