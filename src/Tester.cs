/*
 * A Windows Forms diagnostics window that runs the workflow service inside this process and shows
 * a live log of what happens. On load, the user confirms a configuration file and a templates
 * folder, pre-filled from the installed service's registry entry. The appSettings section is
 * written to a private appSettings.config beside the executable, the system.serviceModel section
 * is copied into the executable's own .config, and the templates are copied into a local Templates
 * folder. Start rewrites the safe-mode setting and opens a ServiceHost with SOAP, REST and UDP
 * discovery endpoints. It then starts one worker thread per instancekey setting, which calls the
 * new host over SOAP to load company details and to stop and restart workflows; Stop sends only
 * the stop call. Messages from worker threads, host events and the Windows event log go through
 * WriteEventLogMessage, which marshals them onto the UI thread, and Export writes that list out as
 * XML.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Configuration;
using System.Linq;
using System.Xml;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;

using BELMEVELHostLibrary;
using BELMEVELWorkflowHost;

using Binding = System.ServiceModel.Channels.Binding;

namespace PriviTix
{
    /// <summary>
    /// The diagnostics form. The toolbar buttons drive everything: Start and Stop enable each
    /// other, and the safe-mode drop-down is locked while the host runs.
    /// </summary>
    public class Tester : Form
    {
        /// <summary>
        /// Upper bound used for buffer sizes, reader quotas and MaxItemsInObjectGraph in the coded
        /// bindings and the REST endpoint. Because it equals Int32.MaxValue, MaxBufferSize and
        /// MaxReceivedMessageSize get the same value wherever both are set.
        /// </summary>
        const int GENERAL_MAX = Int32.MaxValue;
        /// <summary>
        /// StartSWS, CheckSWSStarted and StopSWS use these when a setting is missing, so all three
        /// reach the same address.
        /// </summary>
        const string DEFAULT_BASE_ADDRESS = "localhost/BELMEVELWorkflowService/";
        /// <summary>
        /// Fallback binding name. It matches the "nettcp" branch of GetCurrentBinding, so a missing
        /// setting gives a net.tcp SOAP endpoint.
        /// </summary>
        const string DEFAULT_SOAP_BINDING = "nettcp";
        /// <summary>
        /// Host built by StartSWS. Each start closes or aborts the previous one and replaces it
        /// with a new instance, so the Opened/Closed/Faulted handlers are attached once per host
        /// object.
        /// </summary>
        private ServiceHost MainServiceHost;
        /// <summary>
        /// Private appSettings file beside the executable. Its root element is &lt;appSettings&gt;
        /// because only that node's OuterXml is written. Load and StartSWS write it, Export copies
        /// it and FormClosing deletes it.
        /// </summary>
        private string ConfigFilenameInUse;
        /// <summary>
        /// The executable's own .config file. Load replaces its system.serviceModel element with
        /// the selected file's one, so the "SoapBinding" name looked up in GetCurrentBinding
        /// resolves to the same settings the service uses.
        /// </summary>
        private string ServiceModelConfigFilenameInUse;
        /// <summary>
        /// Local Templates folder. Load fills it from the selected folder, and FormClosing deletes
        /// it with its contents.
        /// </summary>
        private string TemplatesFolderInUse;
        /// <summary>
        /// Set after the first start hooks the event log. Later starts skip the hook, so each event
        /// log entry is added to the list once, not once per start.
        /// </summary>
        private bool LoggingEventSubscribed;

        /// <summary>
        /// Designer container. It owns the ImageList and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private ToolStrip tsMain;
        private ToolStripButton BtnStart;
        private ToolStripButton BtnStop;
        /// <summary>
        /// Two columns: the message, and the time at sub-item 1. Image index 0, 1 and 2 mean
        /// information, warning and error; WriteEventLogMessage sets these indexes and
        /// GetLoggedEventsXml reads them back.
        /// </summary>
        private ListView lstLogging;
        private ColumnHeader clMessage;
        private ColumnHeader clTime;
        private ImageList ilsMain;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton tsbViewLog;
        private ToolStripButton tsbClearLog;
        private ToolStripButton btnExport;
        private ToolStripSeparator toolStripSeparator2;
        /// <summary>
        /// Its Tag holds the mode for the next start: "NM" for normal, "SM" for safe. StartSWS
        /// reads the Tag, not the button text.
        /// </summary>
        private ToolStripDropDownButton tsbSafeModeDD;
        private ToolStripMenuItem tdbNormalMode;
        private ToolStripMenuItem tdbSafeMode;

        public string CommandBarsLicence = "CommandBars Control Copyright (c) 2003-2010 Codejock Software" + Environment.NewLine +
                                           "PRODUCT-ID: Codejock.CommandBars.ActiveX.v13.3" + Environment.NewLine +
                                           "VALIDATE-CODE: <COMMANDBARS-VALIDATE-CODE>";
        public string ReportControlLicence = "Report Control Copyright (c) 2003-2010 Codejock Software" + Environment.NewLine +
                                             "PRODUCT-ID: Codejock.ReportControl.ActiveX.v13.3" + Environment.NewLine +
                                             "VALIDATE-CODE: <REPORTCONTROL-VALIDATE-CODE>";

        /// <summary>
        /// Set by a start worker thread from the host's GetVersion reply. It stays empty until a
        /// start gets an answer, and Export writes it as the SWSVersion attribute.
        /// </summary>
        private string WorkflowHostLibraryVersion = string.Empty;

        /// <summary>
        /// The global handlers are added here, so exceptions raised even before Load end up in the
        /// live log.
        /// </summary>
        public Tester()
        {
            InitializeComponent();

            // Catches unhandled exceptions on the Windows Forms UI thread.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            // Catches unhandled exceptions on any other thread, such as the start and stop
            // workers.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        /// <summary>
        /// Sets up the private configuration from the user's choice, then checks that no service
        /// already answers on the configured SOAP address. Any exception shows a message box and
        /// leaves the form open with whatever state was reached.
        /// </summary>
        private void Tester_Load(object sender, EventArgs e)
        {
            try
            {
                // Starts each session with an empty live log.
                lstLogging.Items.Clear();

                //Create custom instance tester config file and templates folder
                ConfigFilenameInUse = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\appSettings.config";
                // The executable's own config is "<exe path>.config", the file the .NET
                // configuration system reads for this process.
                ServiceModelConfigFilenameInUse = Assembly.GetExecutingAssembly().Location + ".config";
                // The trailing backslash lets CopyFolder and FormClosing use the path as a
                // directory.
                TemplatesFolderInUse = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Templates\\";

                //Attempt to get config file of already installed SWS service
                string configFilePath = null;
                // Looks for the installed service under the ControlSet001 services key. If no
                // entry is found, configFilePath stays null and the dialog opens without a
                // suggested file.
                if (Registry.LocalMachine.OpenSubKey("SYSTEM")
                    .OpenSubKey("ControlSet001")
                    .OpenSubKey("services")
                    .OpenSubKey("BELMEVEL Workflow Service") != null)
                {
                    // ImagePath holds the service executable path. A missing value makes ToString
                    // throw, and Load's catch reports it.
                    string imagePath = Registry.LocalMachine.OpenSubKey("SYSTEM")
                    .OpenSubKey("ControlSet001")
                    .OpenSubKey("services")
                    .OpenSubKey("BELMEVEL Workflow Service")
                    .GetValue("ImagePath").ToString();

                    // Quotes are stripped before ".config" is appended. For example,
                    // "\"Dir\\Svc.exe\"" becomes "Dir\\Svc.exe.config".
                    configFilePath = imagePath.Replace("\"", "") + ".config";
                }

                //Prompt user to select config and templates folder
                FrmSelectConfig selectFrm = new FrmSelectConfig(!string.IsNullOrEmpty(configFilePath) && File.Exists(configFilePath));
                // The dialog's bool argument is true only when a service config path was found and
                // the file exists on disk.
                selectFrm.ConfigurationFile = configFilePath;
                // The displayed path and the stored path both start from the same registry-derived
                // value.
                selectFrm.StoreConfigurationFile = configFilePath;
                // The templates folder is derived only when a config path exists; otherwise the
                // dialog's template properties keep their defaults.
                if (!string.IsNullOrEmpty(configFilePath))
                {
                    // Replaces the host service's config file name with "Templates\". For example,
                    // "Dir\\BELMEVELWorkflowHostService.exe.config" becomes "Dir\\Templates\\". A
                    // config file with any other name is left unchanged by Replace.
                    selectFrm.TemplatesFolder = configFilePath.Replace("BELMEVELWorkflowHostService.exe.config", @"Templates\");
                    selectFrm.StoreTemplatesFolder = configFilePath.Replace("BELMEVELWorkflowHostService.exe.config", @"Templates\");
                }

                // Cancel closes the form; OK builds the private files from the chosen paths.
                if (selectFrm.ShowDialog() == DialogResult.OK)
                {
                    //Create Tester appSettings.config file
                    if (File.Exists(ConfigFilenameInUse))
                    {
                        File.Delete(ConfigFilenameInUse);
                    }

                    //Copy templates folder to instance tester folder
                    CopyFolder(selectFrm.TemplatesFolder, TemplatesFolderInUse, false);

                    // Loads the chosen service config in full. Both its appSettings and its
                    // system.serviceModel sections are used below.
                    XmlDocument xToRead = new XmlDocument();
                    xToRead.Load(selectFrm.ConfigurationFile);
                    // If the file has no appSettings section this is null, the next
                    // SelectSingleNode throws, and Load's catch shows the error.
                    XmlNode appSettingNode = xToRead.SelectSingleNode("//configuration/appSettings");

                    // The DetailedLog key is guaranteed to be present. BtnStart_Click tests only
                    // whether the key exists, so after a successful load detailed Helper logging
                    // is always switched on.
                    XmlNode detailedLogNode = appSettingNode.SelectSingleNode("add[@key='DetailedLog']");
                    // A missing key gets a new <add key="DetailedLog" value=""> element. An
                    // existing key is left as it is.
                    if (detailedLogNode == null)
                    {
                        XmlElement addDetailedLog = xToRead.CreateElement("add");
                        XmlAttribute keyAttr = xToRead.CreateAttribute("key");
                        keyAttr.Value = "DetailedLog";
                        XmlAttribute valueAttr = xToRead.CreateAttribute("value");
                        valueAttr.Value = "";
                        addDetailedLog.Attributes.Append(keyAttr);
                        addDetailedLog.Attributes.Append(valueAttr);

                        // The new element is added to the in-memory document only. The chosen file
                        // on disk is never saved.
                        appSettingNode.AppendChild(addDetailedLog);
                    }

                    //Save tester config file
                    File.WriteAllText(ConfigFilenameInUse, appSettingNode.OuterXml);

                    // Copies the service's WCF configuration into this executable's config, so
                    // named bindings and behaviours match the installed service.
                    if ((ServiceModelConfigFilenameInUse != null) && (File.Exists(ServiceModelConfigFilenameInUse)))
                    {
                        XmlDocument xTester = new XmlDocument();
                        xTester.Load(ServiceModelConfigFilenameInUse);
                        // The section is read from the chosen service config, not from the
                        // executable's own config.
                        XmlNode sourceServiceModel = xToRead.SelectSingleNode("//configuration/system.serviceModel");
                        XmlNode testerConfiguration = xTester.SelectSingleNode("//configuration");

                        // If either side is missing, the executable's config is left untouched and
                        // GetCurrentBinding falls back to coded bindings.
                        if ((sourceServiceModel != null) && (testerConfiguration != null))
                        {
                            // The old section is removed first, so the file never holds two
                            // system.serviceModel elements.
                            if (testerConfiguration.SelectSingleNode("//configuration/system.serviceModel") != null)
                            {
                                XmlNode existingNode = testerConfiguration.SelectSingleNode("//configuration/system.serviceModel");
                                testerConfiguration.RemoveChild(existingNode);
                            }

                            // A fresh element takes the source's inner XML. Attributes on the
                            // source's system.serviceModel element itself are not carried over.
                            var refreshNode = xTester.CreateElement("system.serviceModel");
                            refreshNode.InnerXml = sourceServiceModel.InnerXml;
                            testerConfiguration.AppendChild(refreshNode);
                            // Saved before the refresh calls below, because ConfigurationManager
                            // rereads sections from disk.
                            xTester.Save(ServiceModelConfigFilenameInUse);

                            //Refreh service model and reset
                            ConfigurationManager.RefreshSection("system.serviceModel/bindings");
                        }
                    }

                    //Refresh the config file and reset cached data
                    ConfigurationManager.RefreshSection("appSettings");

                    //Reset Message column width
                    clMessage.Width = lstLogging.Width - clTime.Width - 5;

                    // CheckSWSStarted logs its own warning when a service answers, so the ready
                    // message appears only when nothing is listening.
                    if (!CheckSWSStarted())
                    {
                        // Reaches the list directly, because Load runs on the UI thread.
                        WriteEventLogMessage("Diagnostic tool ready...", "Information", DateTime.Now);
                    }
                }
                else
                {
                    // Cancelling the dialog ends the tool before any private files are created.
                    Close();
                }

                //Disable safe mode on load
                tsbSafeModeDD.Tag = "NM";
            }
            catch (Exception ex)
            {
                // Shown directly rather than logged, because the live log may not be usable while
                // loading.
                MessageBox.Show(ex.Message, "Error Loading SWS Diagnostics", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The empty catch keeps this handler from throwing again while the process is already
        /// failing. If ExceptionObject is not an Exception, the cast fails and the catch swallows
        /// it.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception ex = (Exception)e.ExceptionObject;
                WriteEventLogMessage("BELMEVEL Workflow Service host executable - CurrentDomain_UnhandledException - " + AppDomain.CurrentDomain.FriendlyName + " - " +
                                     ex.ToString(), "Error", DateTime.Now);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Logged rather than shown, so a failing UI event does not interrupt the session. Errors
        /// while logging are swallowed.
        /// </summary>
        void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            try
            {
                WriteEventLogMessage("BELMEVEL Workflow Service host executable - Application_ThreadException - " + AppDomain.CurrentDomain.FriendlyName + " - " +
                                     e.Exception.ToString(), "Error", DateTime.Now);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The host events can fire off the UI thread, and WriteEventLogMessage marshals them onto
        /// it.
        /// </summary>
        void MainServiceHost_Closed(object sender, EventArgs e)
        {
            WriteEventLogMessage("Service has Closed", "Information", DateTime.Now);
        }

        /// <summary>
        /// Fires after MainServiceHost.Open in StartSWS succeeds.
        /// </summary>
        void MainServiceHost_Opened(object sender, EventArgs e)
        {
            WriteEventLogMessage("Service has Opened", "Information", DateTime.Now);
        }

        /// <summary>
        /// A faulted host is not cleaned up here. The next StartSWS aborts it because its state is
        /// not Opened.
        /// </summary>
        void MainServiceHost_Faulted(object sender, EventArgs e)
        {
            WriteEventLogMessage("Service has become faulted", "Error", DateTime.Now);
        }

        /// <summary>
        /// Removes the session's private files, then tells each configured instance to stop.
        /// Failures go only to Helper's log, since the form is closing.
        /// </summary>
        private void Tester_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Helper is used here instead of the live list, because the list is about to go
                // away.
                Helper.LogMessage("Closing BELMEVEL Workflow Service diagnostics...");

                //Remove instance config file
                if (!string.IsNullOrEmpty(ConfigFilenameInUse) && File.Exists(ConfigFilenameInUse))
                {
                    // Deleting the file does not clear configuration values already cached in
                    // memory, so StopSWS below still sees the instancekey settings.
                    File.Delete(ConfigFilenameInUse);
                }

                //Remove instance templates folder
                if (!string.IsNullOrEmpty(ConfigFilenameInUse) && Directory.Exists(TemplatesFolderInUse))
                {
                    // Deleted recursively, including every template copied in Load.
                    Directory.Delete(TemplatesFolderInUse, true);
                }

                // StopSWS only starts worker threads and returns, so the form closes without
                // waiting for them. Their later log calls are handled by WriteEventLogMessage's
                // handle check.
                StopSWS();
            }
            catch (Exception ex)
            {
                Helper.LogMessage("Error closing BELMEVEL Workflow Service diagnostics - " + ex.Message);
            }
        }

        /// <summary>
        /// Turns on Helper's detailed log when the DetailedLog key exists, then starts the host.
        /// StartSWS logs its own failures; this catch covers only the logging setup.
        /// </summary>
        private void BtnStart_Click(object sender, EventArgs e)
        {
            try
            {
                if (ConfigurationManager.AppSettings.AllKeys.Contains("DetailedLog"))
                {
                    Helper.LoggingEnabled = true;
                    // The detailed log goes to "<exe path>.Log".
                    Helper.LogFileName = Assembly.GetExecutingAssembly().Location + ".Log";
                }

                Helper.LogMessage("SWS Diagnostics Host starting...");
                // The Stop and safe-mode buttons are switched inside StartSWS, and only after the
                // host opens.
                StartSWS();
            }
            catch (Exception ex)
            {
                WriteEventLogMessage(ex.Message, "Error", DateTime.Now);
            }
        }

        /// <summary>
        /// The buttons are reset only if StopSWS returns without throwing. StopSWS returns as soon
        /// as the stop threads start, before the instances answer.
        /// </summary>
        private void BtnStop_Click(object sender, EventArgs e)
        {
            try
            {
                StopSWS();
                BtnStop.Enabled = false;
                BtnStart.Enabled = true;
                // Safe mode can be changed again only while no host is running.
                tsbSafeModeDD.Enabled = true;
            }
            catch (Exception ex)
            {
                WriteEventLogMessage(ex.Message, "Error", DateTime.Now);
            }
        }

        /// <summary>
        /// Keeps the Message column filling the space the Time column leaves. For example, a
        /// 458-pixel list with a 140-pixel time column gives 458 - 140 - 5 = 313. Errors during
        /// layout are ignored.
        /// </summary>
        private void lstLogging_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                clMessage.Width = lstLogging.Width - clTime.Width - 5;
            }
            catch (Exception)
            {
                ;
            }
        }

        /// <summary>
        /// Opens the service calls log beside the executable in Notepad, or explains that it is
        /// missing.
        /// </summary>
        private void tsbViewLog_Click(object sender, EventArgs e)
        {
            try
            {
                // This file name is fixed; the same name is used by the clear and export handlers.
                string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\SYSPROWorkflowHost.dll.Log";

                if (File.Exists(assemblyPath))
                {
                    Process.Start("notepad", assemblyPath);
                }
                else
                {
                    // A missing file is reported as an error box, not added to the live log.
                    MessageBox.Show("No BELMEVEL Workflow Service diagnostic calls log file could be found or it is currently empty.",
                        "No Log file found",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // The second argument is not one of the three known types, so WriteEventLogMessage
                // shows this with the information icon.
                WriteEventLogMessage(ex.Message, "Error loading SWS diagnostic log", DateTime.Now);
            }
        }

        /// <summary>
        /// Deletes the calls log if it exists. The success message is logged even when there was no
        /// file to delete.
        /// </summary>
        private void tsbClearLog_Click(object sender, EventArgs e)
        {
            try
            {
                string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\SYSPROWorkflowHost.dll.Log";

                if (File.Exists(assemblyPath))
                {
                    File.Delete(assemblyPath);
                }
                WriteEventLogMessage("BELMEVEL Workflow Service diagnostic calls log cleared successfully.", "Information", DateTime.Now);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error clearing SWS diagnostic log", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Asks for a folder, then writes up to three time-stamped files: a copy of the calls log
        /// and of the private config when they exist, plus the live log as XML.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            try
            {
                // The folder dialog runs on a separate thread. Every message box from this thread
                // goes through Invoke, so it appears on the UI thread and is owned by the form.
                var thread = new Thread(() =>
                {
                    try
                    {
                        FolderBrowserDialog fbd = new FolderBrowserDialog();
                        fbd.Description = "Select the folder to export the SWS diagnostic files generated to:";
                        fbd.ShowNewFolderButton = true;

                        if (fbd.ShowDialog() == DialogResult.OK)
                        {
                            // A trailing backslash is added, so the file names below can be
                            // appended directly.
                            string selectedFolder = fbd.SelectedPath + @"\";
                            string sourceSWSLogFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\SYSPROWorkflowHost.dll.Log" ;

                            if (File.Exists(sourceSWSLogFile))
                            {
                                // File.Copy does not overwrite. Exporting twice into one folder
                                // within the same timestamp second throws, and the catch below
                                // reports it.
                                File.Copy(sourceSWSLogFile, selectedFolder + @"SWSDiagnosticsCallsLog" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".txt");
                            }

                            if (File.Exists(ConfigFilenameInUse))
                            {
                                File.Copy(ConfigFilenameInUse, selectedFolder + @"SWSDiagnosticsConfig" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xml");
                            }

                            // The events file is written on every export, even when the list is
                            // empty; an empty list gives only the root element.
                            File.WriteAllText(selectedFolder + @"SWSDiagnosticsEventsLog" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xml", GetLoggedEventsXml());
                            // MessageBoxDelegate matches ShowMessage, so Invoke runs it on the UI
                            // thread with these four arguments.
                            Invoke(new MessageBoxDelegate(ShowMessage), "SWS diagnostics exported successfully.", "SWS diagnostics export",
                                                          MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    catch (Exception ex)
                    {
                        Invoke(new MessageBoxDelegate(ShowMessage), ex.Message, "Error exporting SWS diagnostics", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                });

                // The apartment state must be set before Start. FolderBrowserDialog needs an STA
                // thread.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error exporting SWS diagnostics", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Switches the next start to safe mode. Only the menu item for the other mode is visible,
        /// so the drop-down always offers a change.
        /// </summary>
        private void tdbSafeMode_Click(object sender, EventArgs e)
        {
            try
            {
                tsbSafeModeDD.Text = "Safe Mode";
                // StartSWS adds a safemode key with value "all" when this Tag is anything other
                // than "NM".
                tsbSafeModeDD.Tag = "SM";
                tsbSafeModeDD.Image = PriviTix.Properties.Resources.safemode;
                tsbSafeModeDD.ToolTipText = "Service will start in Safe Mode";
                tdbSafeMode.Visible = false;
                tdbNormalMode.Visible = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error enabling Safe Mode", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Switches the next start back to normal mode. StartSWS then removes the safemode key from
        /// the private config.
        /// </summary>
        private void tdbNormalMode_Click(object sender, EventArgs e)
        {
            try
            {
                tsbSafeModeDD.Text = "Normal Mode";
                tsbSafeModeDD.Tag = "NM";
                tsbSafeModeDD.Image = PriviTix.Properties.Resources.NormalMode;
                tsbSafeModeDD.ToolTipText = "Service will start in Normal Mode";
                tdbNormalMode.Visible = false;
                tdbSafeMode.Visible = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error enabling Normal Mode", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Signature used to marshal message boxes from the export thread through Control.Invoke.
        /// </summary>
        private delegate DialogResult MessageBoxDelegate(string msg, string title, MessageBoxButtons buttons, MessageBoxIcon icon);

        /// <summary>
        /// Passing the form as owner makes the box modal to it.
        /// </summary>
        private DialogResult ShowMessage(string msg, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(this, msg, title, buttons, icon);
        }

        /// <summary>
        /// Returns true only when the SOAP endpoint built from the current settings answers
        /// GetVersion without an error. Any failure on the way, such as nothing listening or a bad
        /// address, returns false.
        /// </summary>
        private bool CheckSWSStarted()
        {
            try
            {
                //Get URL settings
                string serviceBaseAddress = ConfigurationManager.AppSettings["servicebaseaddress"];
                // The REST port is read alongside the SOAP port; only the SOAP port changes the
                // address probed below.
                string soapBinding = ConfigurationManager.AppSettings["servicesoapbinding"];
                string restPort = ConfigurationManager.AppSettings["servicerestport"];
                string soapPort = ConfigurationManager.AppSettings["servicesoapport"];

                // StartSWS's defaults, so a service running without these settings is found.
                if (string.IsNullOrEmpty(serviceBaseAddress))
                {
                    serviceBaseAddress = DEFAULT_BASE_ADDRESS;
                }

                if (string.IsNullOrEmpty(soapBinding))
                {
                    soapBinding = DEFAULT_SOAP_BINDING;
                }

                if (!string.IsNullOrEmpty(restPort))
                {
                    serviceBaseAddress.Insert(serviceBaseAddress.IndexOf("/"), string.Format(":{0}", restPort));
                }

                // Same port rule as StartSWS. For example, the default base address with
                // servicesoapport 8081 becomes "localhost:8081/BELMEVELWorkflowService/".
                string serviceSoapAddress = serviceBaseAddress;
                if (!string.IsNullOrEmpty(soapPort))
                {
                    serviceSoapAddress = serviceBaseAddress.Insert(serviceBaseAddress.IndexOf("/"), string.Format(":{0}", soapPort));
                }

                soapBinding = soapBinding.ToLower();
                string soapServiceBaseAddress = string.Empty;
                // The binding name is lower-cased. Any exception from here on is turned into false
                // by the outer catch.
                Binding serviceBinding = GetCurrentBinding(soapBinding, serviceSoapAddress, out soapServiceBaseAddress);

                if (!soapServiceBaseAddress.EndsWith("/"))
                {
                    soapServiceBaseAddress += "/";
                }

                //check for SWS service is running
                ChannelFactory<ISYSPROWorkflowService> factory = null;

                try
                {
                    // Built from the same binding and address StartSWS would give its own host, so
                    // a positive answer means that address is already in use.
                    factory = new ChannelFactory<ISYSPROWorkflowService>(serviceBinding, soapServiceBaseAddress + "Soap");
                    factory.Open();

                    // The channel is created for the same SOAP address as the factory.
                    ISYSPROWorkflowService proxy = factory.CreateChannel(new EndpointAddress(soapServiceBaseAddress + "Soap"));

                    // A factory that failed to open throws above. If the state is anything else,
                    // the method falls through and returns false.
                    if (factory.State == CommunicationState.Opened)
                    {
                        ((IContextChannel)proxy).OperationTimeout = TimeSpan.FromHours(3);
                        ((IContextChannel)proxy).Open();

                        // GetVersion is used only as a probe. Its message is not kept here.
                        BELMEVELOutput oVersionResult = proxy.GetVersion();

                        ((IContextChannel)proxy).Close();

                        // A reply carrying an error counts as "not running".
                        if (oVersionResult.IsError)
                        {
                            return false;
                        }
                        else
                        {
                            // Logged only in this case, so the user knows Start would clash with
                            // the running service on the same addresses.
                            WriteEventLogMessage("The BELMEVEL Workflow Service must be stopped before diagnostics can be performed.", "Warning", DateTime.Now);
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                    // Typically reached when no endpoint is listening. The channel-level exception
                    // is treated as "not started".
                    return false;
                }
                finally
                {
                    // The factory is closed on every path. If Close throws on a faulted factory,
                    // the outer catch turns that into false as well.
                    if (factory != null)
                    {
                        factory.Close();
                    }
                }

                // Reached only when the factory opened but was not in the Opened state.
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the files directly inside SourceFolder into DestFolder. Subfolders are not
        /// copied. With Overwrite false, files that already exist at the destination are kept.
        /// </summary>
        private void CopyFolder(string SourceFolder, string DestFolder, bool Overwrite)
        {
            try
            {
                // Destination file paths are built by appending the name, so a separator must be
                // present.
                if (!DestFolder.EndsWith(@"\"))
                {
                    DestFolder = DestFolder + @"\";
                }

                if (!Directory.Exists(DestFolder))
                {
                    // Creates the destination and any missing parent folders.
                    Directory.CreateDirectory(DestFolder);
                }

                // A missing source folder throws here, and the exception reaches Load's catch
                // through the rethrow.
                foreach (string filePath in Directory.GetFiles(SourceFolder))
                {
                    // The name after the last backslash. For example, "Dir\\Templates\\a.xml"
                    // gives "a.xml".
                    string fName = filePath.Substring(filePath.LastIndexOf(@"\") + 1);

                    if (Overwrite)
                    {
                        // Overwrite is true on this branch, so existing files are replaced.
                        File.Copy(filePath, DestFolder + fName, Overwrite);
                    }
                    else
                    {
                        if (!File.Exists(DestFolder + fName))
                        {
                            // Overwrite is false here, but the existence check above already rules
                            // out a clash.
                            File.Copy(filePath, DestFolder + fName, Overwrite);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Passes the exception to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Signature used to rerun GetLoggedEventsXml on the UI thread.
        /// </summary>
        private delegate string GetLoggingDataXml();

        /// <summary>
        /// Builds the live log as one XML string: a root with the tool's assembly version and the
        /// host library version, then one LogEntry per list item in display order.
        /// </summary>
        private string GetLoggedEventsXml()
        {
            try
            {
                // The export thread lands here. The call reruns itself on the UI thread, and the
                // returned object is cast back to string.
                if (lstLogging.InvokeRequired)
                {
                    return lstLogging.Invoke(new GetLoggingDataXml(GetLoggedEventsXml)) as string;
                }

                StringBuilder logBuilder = new StringBuilder();
                // SWSVersion is empty unless a start has received a version reply.
                logBuilder.Append(string.Format(@"<SWSDiagnosticLog SWSDianosticsVersion=""{0}"" SWSVersion=""{1}"" >", Assembly.GetExecutingAssembly().GetName().Version, WorkflowHostLibraryVersion));

                foreach (ListViewItem li in lstLogging.Items)
                {
                    string xmlLogType = string.Empty;
                    // Reverses WriteEventLogMessage's icon mapping. Any other index leaves Type
                    // empty.
                    if (li.ImageIndex == 0)
                    {
                        xmlLogType = "Information";
                    }
                    else if (li.ImageIndex == 1)
                    {
                        xmlLogType = "Warning";
                    }
                    else if (li.ImageIndex == 2)
                    {
                        xmlLogType = "Error";
                    }

                    // Time comes from sub-item 1, the text WriteEventLogMessage stored. The
                    // message goes in a CDATA block so its own markup is not parsed.
                    logBuilder.Append(string.Format(@"<LogEntry Type='{0}' Time='{1}'><![CDATA[{2}]]></LogEntry>", xmlLogType, li.SubItems[1].Text, li.Text));
                }

                logBuilder.Append("</SWSDiagnosticLog>");

                return logBuilder.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Signature matching the event log handler.
        /// </summary>
        private delegate void EntryWrittenMethod(object sender, EntryWrittenEventArgs e);

        /// <summary>
        /// Receives new entries from the event log watched since the first start, and forwards each
        /// one to the live list with its own timestamp.
        /// </summary>
        private void EntryWritten(object sender, EntryWrittenEventArgs e)
        {
            try
            {
                string msgType = "Unknown";
                // Event types other than these three keep "Unknown", which WriteEventLogMessage
                // shows with the information icon.
                switch (e.Entry.EntryType)
                {
                    case EventLogEntryType.Error:
                        msgType = "Error";
                        break;
                    case EventLogEntryType.Information:
                        msgType = "Information";
                        break;
                    case EventLogEntryType.Warning:
                        msgType = "Warning";
                        break;
                }

                // Passes TimeGenerated, so the list shows when the entry was created, not when it
                // arrived.
                WriteEventLogMessage(e.Entry.Message, msgType, e.Entry.TimeGenerated);

            }
            catch (Exception ex)
            {
                // Passes the exception to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Signature used to re-invoke WriteEventLogMessage on the UI thread.
        /// </summary>
        private delegate void WriteLogMessageMethod(string Message, string MessageType, DateTime time);

        /// <summary>
        /// Adds one row to the live list, marshalling to the UI thread when needed. The message
        /// type picks the icon: "Warning" gives 1, "Error" gives 2, and any other text gives 0.
        /// </summary>
        private void WriteEventLogMessage(string Message, string MessageType, DateTime time)
        {
            try
            {
                // Once the list's handle is gone, .NET's InvokeRequired is false, Mono's stays true
                // and its Invoke throws.
                if (lstLogging.InvokeRequired && lstLogging.IsHandleCreated)
                {
                    // Runs this same method again on the UI thread with the same arguments, which
                    // then takes the else branch. Invoke waits until the row is added.
                    lstLogging.Invoke(new WriteLogMessageMethod(WriteEventLogMessage), new object[] { Message, MessageType, time });
                }
                else
                {
                    // The default is 0, so unknown type strings show the information icon.
                    int iImageIndex = 0;

                    if (MessageType == "Information")
                    {
                        iImageIndex = 0;
                    }

                    if (MessageType == "Warning")
                    {
                        iImageIndex = 1;
                    }

                    if (MessageType == "Error")
                    {
                        iImageIndex = 2;
                    }

                    // The message fills the first column and the tooltip, so long messages can be
                    // read in full on hover.
                    var lviCurrent = lstLogging.Items.Add(Message);
                    lviCurrent.ImageIndex = iImageIndex;
                    lviCurrent.ToolTipText = Message;
                    // The time column stores text. GetLoggedEventsXml exports this string as it
                    // is.
                    lviCurrent.SubItems.Add(time.ToLocalTime().ToString());
                }
            }
            catch (Exception ex)
            {
                // If this runs on a worker thread, the box appears on that thread, not owned by
                // the form.
                MessageBox.Show(ex.Message, "Error writing to live log.", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Start the SWS
        /// </summary>
        private void StartSWS()
        {
            // Prepares the private config for the chosen mode, hooks the event log once, builds
            // and opens a new host, and starts one worker thread per configured instance. Errors
            // are logged, and the buttons change only after Open succeeds.
            try
            {
                // An open host from a previous start is closed before the config is rewritten.
                if (MainServiceHost != null && MainServiceHost.State == CommunicationState.Opened)
                {
                    MainServiceHost.Close();
                }

                WriteEventLogMessage("Starting BELMEVEL Workflow Service in diagnostic mode...", "Information", DateTime.Now);
                // Reset in the finally block, so the wait cursor never stays on after a failure.
                Cursor = Cursors.WaitCursor;

                //Set safe mode % if required
                XmlDocument xToRead = new XmlDocument();
                // The private config's root is the appSettings element itself, which is why
                // "//appSettings" finds it.
                xToRead.Load(ConfigFilenameInUse);
                XmlNode appSettingNode = xToRead.SelectSingleNode("//appSettings");
                // A null Tag, left by a Load that failed early, is not "NM", so the start takes
                // the safe-mode branch.
                XmlNode safeModeNode = appSettingNode.SelectSingleNode("add[@key='safemode']");
                if ((tsbSafeModeDD.Tag as string) == "NM")
                {
                    if (safeModeNode != null)
                    {
                        // Normal mode removes any safemode key, so no leftover value from a
                        // previous start remains.
                        appSettingNode.RemoveChild(safeModeNode);
                    }
                }
                else
                {
                    if (safeModeNode == null)
                    {
                        // A missing key gets <add key="safemode" value="all">.
                        XmlElement addSafeMode = xToRead.CreateElement("add");
                        XmlAttribute keyAttr = xToRead.CreateAttribute("key");
                        keyAttr.Value = "safemode";
                        XmlAttribute valueAttr = xToRead.CreateAttribute("value");
                        valueAttr.Value = "all";

                        addSafeMode.Attributes.Append(keyAttr);
                        addSafeMode.Attributes.Append(valueAttr);

                        appSettingNode.AppendChild(addSafeMode);
                    }
                    else
                    {
                        // An existing key is forced to "all", whether or not it already has a
                        // value attribute.
                        if (safeModeNode.Attributes["value"] != null)
                        {
                            safeModeNode.Attributes["value"].Value = "all";
                        }
                        else
                        {
                            XmlAttribute valueAttr = xToRead.CreateAttribute("value");
                            valueAttr.Value = "all";
                            safeModeNode.Attributes.Append(valueAttr);
                        }
                    }
                }

                //Save tester config file
                File.WriteAllText(ConfigFilenameInUse, appSettingNode.OuterXml);

                //Refresh config file
                ConfigurationManager.RefreshSection("appSettings");
                // Both sections are reread, so the URL settings and the named binding below come
                // from the current files.
                ConfigurationManager.RefreshSection("system.serviceModel");

                // Hooked once per form lifetime; see LoggingEventSubscribed.
                if (!LoggingEventSubscribed)
                {
                    //Create event viewer logging handler
                    var el = new EventLog("SYSPROSWS");

                    //HACK! Fix for SetCurrentSourceInCollectionOnly set to true. This happens when the source has 0 entries
                    if (el.Entries.Count == 0)
                    {
                        // Writes one entry into the empty log under this source before events are
                        // enabled.
                        el.Source = "BELMEVEL Workflow Services";
                        el.WriteEntry("Entry required for EnableRaisingEvents");
                    }

                    // EntryWritten can be raised on another thread, and it forwards to
                    // WriteEventLogMessage, which marshals.
                    el.EntryWritten += new EntryWrittenEventHandler(EntryWritten);
                    // Events are raised only after this is set to true.
                    el.EnableRaisingEvents = true;
                    LoggingEventSubscribed = true;
                }

                // Second teardown. After it, no previous host can still hold the addresses the new
                // host needs.
                if (MainServiceHost != null)
                {
                    if (MainServiceHost.State == CommunicationState.Opened)
                    {
                        MainServiceHost.Close();
                    }
                    else
                    {
                        // A host in any state other than Opened, for example a faulted one, is
                        // aborted, because Close would fail or wait.
                        MainServiceHost.Abort();
                    }
                }

                //Get URL settings
                string serviceBaseAddress = ConfigurationManager.AppSettings["servicebaseaddress"];
                // The binding name may be in any case; GetCurrentBinding lowercases it.
                string soapBinding = ConfigurationManager.AppSettings["servicesoapbinding"];
                // Each port, when present, is inserted separately into the REST and SOAP
                // addresses.
                string restPort = ConfigurationManager.AppSettings["servicerestport"];
                string soapPort = ConfigurationManager.AppSettings["servicesoapport"];

                // CheckSWSStarted and StopSWS apply the same defaults, without the warnings.
                if (string.IsNullOrEmpty(serviceBaseAddress))
                {
                    serviceBaseAddress = DEFAULT_BASE_ADDRESS;
                    WriteEventLogMessage("OnStart - The ServiceBaseAddress entry is NOT found in the App.Config file.", "Warning", DateTime.Now);
                }

                if (string.IsNullOrEmpty(soapBinding))
                {
                    soapBinding = DEFAULT_SOAP_BINDING;
                    WriteEventLogMessage("OnStart - The servicesoapbinding entry is NOT found in the App.Config file.", "Warning", DateTime.Now);
                }

                string serviceRestAddress = serviceBaseAddress;
                if (!string.IsNullOrEmpty(restPort))
                {
                    // The port goes before the first "/". For example,
                    // "localhost/BELMEVELWorkflowService/" with port 8080 becomes
                    // "localhost:8080/BELMEVELWorkflowService/". An address with no "/" makes
                    // Insert throw.
                    serviceRestAddress = serviceBaseAddress.Insert(serviceBaseAddress.IndexOf("/"), string.Format(":{0}", restPort));
                }

                // Same rule as the REST port, applied to a separate copy of the base address.
                string serviceSoapAddress = serviceBaseAddress;
                if (!string.IsNullOrEmpty(soapPort))
                {
                    serviceSoapAddress = serviceBaseAddress.Insert(serviceBaseAddress.IndexOf("/"), string.Format(":{0}", soapPort));
                }

                // The REST address is the host's base address and always uses http.
                MainServiceHost = new ServiceHost(typeof(BELMEVELWorkflowService), new Uri("http://" + serviceRestAddress));

                string SoapServiceBaseAddress = string.Empty;
                // The binding decides the SOAP scheme: net.pipe, http, https or net.tcp.
                Binding serviceBinding = GetCurrentBinding(soapBinding, serviceSoapAddress, out SoapServiceBaseAddress);

                // A trailing slash is added, so appending "Soap" adds a path segment instead of
                // changing the last one.
                if (!SoapServiceBaseAddress.EndsWith("/"))
                {
                    SoapServiceBaseAddress += "/";
                }

                // The SOAP endpoint has an absolute address, so it can use a different scheme and
                // port from the http base address.
                MainServiceHost.AddServiceEndpoint(typeof(ISYSPROWorkflowService), serviceBinding, new Uri(SoapServiceBaseAddress + "Soap"));

                //Throttling behaviour
                var throttlingBehavior = new ServiceThrottlingBehavior();
                // Calls, instances and sessions are each capped at 10000 for this host.
                throttlingBehavior.MaxConcurrentCalls = 10000;
                throttlingBehavior.MaxConcurrentInstances = 10000;
                throttlingBehavior.MaxConcurrentSessions = 10000;
                MainServiceHost.Description.Behaviors.Add(throttlingBehavior);

                //Enable WCF REST endpoints
                var webHttpBinding = new WebHttpBinding();
                // Open and close of REST requests use 10 minutes; the buffer limits are raised to
                // the maximum.
                webHttpBinding.CloseTimeout = TimeSpan.FromMinutes(10);
                webHttpBinding.SendTimeout = TimeSpan.FromMinutes(10);
                webHttpBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);
                webHttpBinding.MaxReceivedMessageSize = Int32.MaxValue;
                webHttpBinding.MaxBufferSize = GENERAL_MAX;
                webHttpBinding.MaxBufferPoolSize = Int32.MaxValue;
                ServiceEndpoint restEP = MainServiceHost.AddServiceEndpoint(typeof(ISYSPROWorkflowServiceRest), webHttpBinding, "Rest");

                // Raises the object-graph limit on each REST operation that uses the data contract
                // serializer. Other operations are left alone.
                foreach (OperationDescription op in restEP.Contract.Operations)
                {
                    if (op.Behaviors.Find<DataContractSerializerOperationBehavior>() != null)
                    {
                        op.Behaviors.Find<DataContractSerializerOperationBehavior>().MaxItemsInObjectGraph = GENERAL_MAX;
                    }
                }

                // WebHttpBehavior makes the REST endpoint dispatch plain HTTP requests to the REST
                // contract.
                restEP.Behaviors.Add(new WebHttpBehavior());

                //Discovery proxy endpoints
                var serviceDiscoveryBehavior = new ServiceDiscoveryBehavior();
                // Makes the host's endpoints discoverable; the UDP endpoint below answers
                // discovery probes.
                MainServiceHost.Description.Behaviors.Add(serviceDiscoveryBehavior);

                var udpDiscoveryEndpoint = new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscovery11);
                // Adds the error handler behaviour with its display name before Open, when
                // description changes still take effect.
                MainServiceHost.Description.Behaviors.Add(new ErrorHandlerBehaviorAttribute("BELMEVEL SWS Diagnostics", "", ""));
                try
                {
                    // A failure here is logged as a warning and the host still opens, just without
                    // discovery.
                    MainServiceHost.AddServiceEndpoint(udpDiscoveryEndpoint);
                }
                catch (Exception ex)
                {
                    // Mono's WCF does not take the discovery endpoint as a system endpoint, so the
                    // host opens without discovery there.
                    WriteEventLogMessage("OnStart - " + ex.Message, "Warning", DateTime.Now);
                }

                // Handlers are added to the new host object only, so earlier hosts' handlers do
                // not fire for it.
                MainServiceHost.Faulted += new EventHandler(MainServiceHost_Faulted);
                MainServiceHost.Opened += new EventHandler(MainServiceHost_Opened);
                MainServiceHost.Closed += new EventHandler(MainServiceHost_Closed);

                // If this throws, for example because an address is in use, the outer catch logs
                // it and the buttons stay as they were.
                MainServiceHost.Open();

                //Start required instances
                foreach (string currentKey in ConfigurationManager.AppSettings.AllKeys)
                {
                    // Each key starting with "instancekey" names one instance. For example,
                    // "instancekey1" with value "0" gives "Instance0".
                    if (currentKey.StartsWith("instancekey"))
                    {
                        // Declared inside the loop, so each thread captures its own instance name.
                        string instanceName = "Instance" + ConfigurationManager.AppSettings[currentKey];
                        // One thread per instance, each with its own factory and channel to the
                        // host's SOAP endpoint. They are foreground threads, so they keep the
                        // process alive until they finish.
                        var t = new Thread(() =>
                        {
                            ChannelFactory<ISYSPROWorkflowService> factory = null;

                            try
                            {
                                // Uses the same binding object and SOAP address the host was just
                                // opened with.
                                factory = new ChannelFactory<ISYSPROWorkflowService>(serviceBinding, SoapServiceBaseAddress + "Soap");
                                factory.Open();

                                ISYSPROWorkflowService proxy = factory.CreateChannel(new EndpointAddress(SoapServiceBaseAddress + "Soap"));

                                // The workflow calls run only when the factory reached Opened;
                                // otherwise the thread ends silently.
                                if (factory.State == CommunicationState.Opened)
                                {
                                    ((IContextChannel)proxy).OperationTimeout = TimeSpan.FromMinutes(10);
                                    ((IContextChannel)proxy).Open();

                                    // The first load request. Everything after it depends on this
                                    // result.
                                    BELMEVELOutput oResult = proxy.LoadAllCompanyDetails(instanceName, "");
                                    // Counts retries. The loop below makes at most five more
                                    // calls, each after a 5-second pause, so a failing instance
                                    // takes about 25 seconds before its error is logged.
                                    int iConnectAttempts = 0;

                                    // Ends as soon as a load succeeds, or after the fifth retry.
                                    while (oResult.IsError && (iConnectAttempts < 5))
                                    {
                                        Thread.Sleep(5000);

                                        // Logs the failed result before trying again; the attempt
                                        // counter starts at 0.
                                        WriteEventLogMessage(string.Format("Service Connection Attempt {1}  Failed- {0}", oResult.Message, iConnectAttempts),
                                                             "Warning", DateTime.Now);

                                        if (oResult.IsError)
                                        {
                                            // The retry replaces oResult, and the loop condition
                                            // then tests the new result.
                                            oResult = proxy.LoadAllCompanyDetails(instanceName, "");
                                        }

                                        // Counted after each retry, so the loop stops once five
                                        // retries have been made.
                                        iConnectAttempts++;
                                    }

                                    // Only a successful load goes on to stop and restart
                                    // workflows.
                                    if (oResult.IsError)
                                    {
                                        WriteEventLogMessage(oResult.Message + " (Instance " + instanceName + ")", "Error", DateTime.Now);
                                    }
                                    else
                                    {
                                        WriteEventLogMessage(oResult.Message + " (Instance " + instanceName + ")", "Information", DateTime.Now);

                                        // Workflows are stopped before they are started, so each
                                        // instance restarts from a stopped state.
                                        oResult = proxy.StopAllWorkflows(instanceName);
                                        if (oResult.IsError)
                                        {
                                            WriteEventLogMessage(oResult.Message + " (Instance " + instanceName + ")", "Error", DateTime.Now);
                                        }
                                        else
                                        {
                                            WriteEventLogMessage(oResult.Message + " (Instance " + instanceName + ")", "Information", DateTime.Now);

                                            // Runs only when the stop succeeded.
                                            oResult = proxy.StartAllWorkflows(instanceName);

                                            if (oResult.IsError)
                                            {
                                                WriteEventLogMessage(oResult.Message + " (Instance " + instanceName + ")", "Error", DateTime.Now);
                                            }
                                            else
                                            {
                                                WriteEventLogMessage(oResult.Message + " (Instance " + instanceName + ")", "Information", DateTime.Now);
                                            }
                                        }
                                    }

                                    // The version is queried whatever the workflow calls returned.
                                    oResult = proxy.GetVersion();
                                    if (!oResult.IsError)
                                    {
                                        // Written from this worker thread. With several instances,
                                        // the last reply wins.
                                        WorkflowHostLibraryVersion = oResult.Message;
                                        WriteEventLogMessage("BELMEVEL Workflow Host Library version: " + WorkflowHostLibraryVersion, "Information", DateTime.Now);
                                    }
                                    else
                                    {
                                        WriteEventLogMessage("An error occured when attempting to get the version of SWS in use: " + oResult.Message, "Error",
                                                             DateTime.Now);
                                    }

                                    ((IContextChannel)proxy).Close();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any channel or call failure ends this instance's thread with one
                                // error row.
                                WriteEventLogMessage("OnStart - Calling SWS - " + ex.Message, "Error", DateTime.Now);
                            }
                            finally
                            {
                                // The factory is closed only when Opened; a faulted factory is
                                // left as it is.
                                if (factory != null && factory.State == CommunicationState.Opened)
                                {
                                    factory.Close();
                                }
                            }
                        });

                        // Threads are started and not joined, so StartSWS returns while instances
                        // are still loading.
                        t.Start();
                    }
                }

                // Reached only after Open succeeded: Start is locked, and Stop plus the safe-mode
                // choice wait for the next stop.
                BtnStop.Enabled = true;
                BtnStart.Enabled = false;
                tsbSafeModeDD.Enabled = false;
                Cursor = Cursors.Default;
            }
            catch (Exception ex)
            {
                // Any failure before the buttons switch is logged, so Start stays available for
                // another try.
                WriteEventLogMessage(ex.Message, "Error", DateTime.Now);
            }
            finally
            {
                // Always runs, so the wait cursor is cleared even after an exception.
                Cursor = Cursors.Default;
            }
        }


        /// <summary>
        /// Stop the SWS
        /// </summary>
        private void StopSWS()
        {
            // Sends StopAllWorkflows to every configured instance through the host's SOAP
            // endpoint, one thread each. The in-process host itself stays open; StartSWS closes it
            // before building a new one.
            try
            {
                //Stop instances if required
                string soapServiceBaseAddress = string.Empty;

                //Get URL settings
                string serviceBaseAddress = ConfigurationManager.AppSettings["servicebaseaddress"];
                // Same defaults as StartSWS, so the stop calls reach the address the host listens
                // on.
                string soapBinding = ConfigurationManager.AppSettings["servicesoapbinding"];
                // Only the SOAP port matters here; the REST address is not used for stopping.
                string soapPort = ConfigurationManager.AppSettings["servicesoapport"];

                // StartSWS's defaults, so a host started without these settings is reached.
                if (string.IsNullOrEmpty(serviceBaseAddress))
                {
                    serviceBaseAddress = DEFAULT_BASE_ADDRESS;
                }

                if (string.IsNullOrEmpty(soapBinding))
                {
                    soapBinding = DEFAULT_SOAP_BINDING;
                }

                string serviceSoapAddress = serviceBaseAddress;
                if (!string.IsNullOrEmpty(soapPort))
                {
                    // Same port insertion as StartSWS: the port goes before the first "/".
                    serviceSoapAddress = serviceBaseAddress.Insert(serviceBaseAddress.IndexOf("/"), string.Format(":{0}", soapPort));
                }

                // Same binding choice as StartSWS, so the client matches the host's SOAP endpoint.
                Binding serviceBinding = GetCurrentBinding(soapBinding, serviceSoapAddress, out soapServiceBaseAddress);

                // A trailing slash is added before "Soap", as in StartSWS.
                if (!soapServiceBaseAddress.EndsWith("/"))
                {
                    soapServiceBaseAddress += "/";
                }

                //Stop instances running
                foreach (string currentKey in ConfigurationManager.AppSettings.AllKeys)
                {
                    // Each instancekey setting gives one stop thread. With no such keys, nothing
                    // is sent.
                    if (currentKey.StartsWith("instancekey"))
                    {
                        // The same "Instance" prefix as at start, so the names match those loaded.
                        string instanceName = "Instance" + ConfigurationManager.AppSettings[currentKey];
                        // Each thread captures its own instance name and logs its own result. The
                        // stop message therefore appears once per instance.
                        var t = new Thread(() =>
                        {
                            // Each thread owns its factory and closes it in finally.
                            ChannelFactory<ISYSPROWorkflowService> factory = null;

                            try
                            {
                                // Reads the settings captured at the time of the call.
                                factory = new ChannelFactory<ISYSPROWorkflowService>(serviceBinding, soapServiceBaseAddress + "Soap");
                                factory.Open();

                                // The channel is created for the same SOAP address as the factory.
                                ISYSPROWorkflowService proxy = factory.CreateChannel(new EndpointAddress(soapServiceBaseAddress + "Soap"));

                                // The stop call is sent only when the factory reached Opened.
                                if (factory.State == CommunicationState.Opened)
                                {
                                    ((IContextChannel)proxy).OperationTimeout = TimeSpan.FromMinutes(10);
                                    ((IContextChannel)proxy).Open();

                                    // Only workflows are stopped; company details loaded at start
                                    // are not unloaded here.
                                    BELMEVELOutput oResult = proxy.StopAllWorkflows(instanceName);
                                    if (oResult.IsError)
                                    {
                                        // The instance name is added so a failure can be traced to
                                        // its instance.
                                        WriteEventLogMessage(oResult.Message + " (Instance " + instanceName + ")", "Error", DateTime.Now);
                                    }
                                    else
                                    {
                                        // This text does not include the instance name, so several
                                        // instances give several identical rows.
                                        WriteEventLogMessage("BELMEVEL Workflow Diagnostics Host Stopped", "Information", DateTime.Now);
                                    }

                                    ((IContextChannel)proxy).Close();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Channel or call failures for this instance are logged as errors.
                                WriteEventLogMessage("OnStop - Calling SWS - " + ex.Message, "Error", DateTime.Now);
                            }
                            finally
                            {
                                // The factory is closed only when Opened.
                                if (factory != null && factory.State == CommunicationState.Opened)
                                {
                                    factory.Close();
                                }
                            }
                        });

                        // Not joined; the caller gets control back before any instance answers.
                        t.Start();
                    }
                }

            }
            catch (Exception ex)
            {
                // Passes the exception to BtnStop_Click or FormClosing, which log it.
                throw ex;
            }
        }

        /// <summary>
        /// Maps a binding name to a WCF binding and builds the full SOAP base URL with the matching
        /// scheme. Each branch first tries the "SoapBinding" configuration copied in Load; if that
        /// constructor throws, typically because no such named binding exists, coded settings with
        /// security off are used instead.
        /// </summary>
        private Binding GetCurrentBinding(string BindingValue, string ServiceSoapBaseAddress, out string SoapServiceBaseAddress)
        {
            try
            {
                // Lowercased again, so callers may pass any case.
                string stbind = BindingValue.ToLower();

                Binding serviceBinding = null;

                // The default scheme, overwritten by every branch below.
                SoapServiceBaseAddress = "http://" + ServiceSoapBaseAddress;

                if (stbind == "netnamedpipe")
                {
                    SoapServiceBaseAddress = "net.pipe://" + ServiceSoapBaseAddress;

                    try
                    {
                        //Find by name in App.Config
                        serviceBinding = new NetNamedPipeBinding("SoapBinding");
                    }
                    catch (Exception)
                    {
                        // Coded fallback: no security, maximum message and buffer sizes, 400000
                        // connections and 10-minute timeouts.
                        serviceBinding = new NetNamedPipeBinding();
                        ((NetNamedPipeBinding)serviceBinding).Security.Mode = NetNamedPipeSecurityMode.None;
                        ((NetNamedPipeBinding)serviceBinding).MaxReceivedMessageSize = Int32.MaxValue;
                        ((NetNamedPipeBinding)serviceBinding).MaxBufferSize = GENERAL_MAX;
                        ((NetNamedPipeBinding)serviceBinding).MaxBufferPoolSize = Int32.MaxValue;
                        ((NetNamedPipeBinding)serviceBinding).MaxConnections = 400000;
                        serviceBinding.CloseTimeout = TimeSpan.FromMinutes(10);
                        serviceBinding.SendTimeout = TimeSpan.FromMinutes(10);
                        serviceBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);
                        serviceBinding.OpenTimeout = TimeSpan.FromMinutes(10);
                    }
                }
                else if (stbind == "basichttp")
                {
                    // basichttp uses the http scheme.
                    SoapServiceBaseAddress = "http://" + ServiceSoapBaseAddress;

                    try
                    {
                        //Find by name in App.Config
                        serviceBinding = new BasicHttpBinding("SoapBinding");
                    }
                    catch (Exception)
                    {
                        // Coded fallback: no security, maximum message size and 10-minute
                        // timeouts.
                        serviceBinding = new BasicHttpBinding();
                        ((BasicHttpBinding)serviceBinding).Security.Mode = BasicHttpSecurityMode.None;
                        ((BasicHttpBinding)serviceBinding).MaxReceivedMessageSize = Int32.MaxValue;
                        ((BasicHttpBinding)serviceBinding).MaxBufferPoolSize = Int32.MaxValue;
                        serviceBinding.CloseTimeout = TimeSpan.FromMinutes(10);
                        serviceBinding.SendTimeout = TimeSpan.FromMinutes(10);
                        serviceBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);
                        serviceBinding.OpenTimeout = TimeSpan.FromMinutes(10);
                    }
                }
                else if (stbind == "wshttp")
                {
                    // wshttp uses the https scheme.
                    SoapServiceBaseAddress = "https://" + ServiceSoapBaseAddress;

                    try
                    {
                        //Find by name in App.Config
                        serviceBinding = new WSHttpBinding("SoapBinding");
                    }
                    catch (Exception)
                    {
                        // Coded fallback: no security, reliable sessions off and 10-minute
                        // timeouts.
                        serviceBinding = new WSHttpBinding();
                        ((WSHttpBinding)serviceBinding).Security.Mode = SecurityMode.None;
                        ((WSHttpBinding)serviceBinding).MaxReceivedMessageSize = Int32.MaxValue;
                        ((WSHttpBinding)serviceBinding).MaxBufferPoolSize = Int32.MaxValue;
                        ((WSHttpBinding)serviceBinding).ReliableSession.Enabled = false;
                        ((WSHttpBinding)serviceBinding).ReliableSession.InactivityTimeout = TimeSpan.MaxValue;
                        serviceBinding.CloseTimeout = TimeSpan.FromMinutes(10);
                        serviceBinding.SendTimeout = TimeSpan.FromMinutes(10);
                        serviceBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);
                        serviceBinding.OpenTimeout = TimeSpan.FromMinutes(10);
                    }
                }
                else if (stbind == "nettcp")
                {
                    // nettcp, which is also the default from DEFAULT_SOAP_BINDING, uses the
                    // net.tcp scheme.
                    SoapServiceBaseAddress = "net.tcp://" + ServiceSoapBaseAddress;

                    try
                    {
                        //Find by name in App.Config
                        serviceBinding = new NetTcpBinding("SoapBinding");
                    }
                    catch (Exception)
                    {
                        // Coded fallback: no security, a million connections and backlog, reader
                        // quotas at GENERAL_MAX except a depth of 1000, and 30-minute timeouts.
                        serviceBinding = new NetTcpBinding();
                        ((NetTcpBinding)serviceBinding).Security.Mode = SecurityMode.None;
                        ((NetTcpBinding)serviceBinding).MaxReceivedMessageSize = Int32.MaxValue;
                        ((NetTcpBinding)serviceBinding).MaxBufferSize = GENERAL_MAX;
                        ((NetTcpBinding)serviceBinding).MaxBufferPoolSize = Int32.MaxValue;
                        ((NetTcpBinding)serviceBinding).MaxConnections = 1000000;
                        ((NetTcpBinding)serviceBinding).ListenBacklog = 1000000;
                        ((NetTcpBinding)serviceBinding).ReliableSession.Enabled = false;
                        ((NetTcpBinding)serviceBinding).ReliableSession.InactivityTimeout = TimeSpan.MaxValue;
                        ((NetTcpBinding)serviceBinding).ReaderQuotas.MaxStringContentLength = GENERAL_MAX;
                        ((NetTcpBinding)serviceBinding).ReaderQuotas.MaxArrayLength = GENERAL_MAX;
                        ((NetTcpBinding)serviceBinding).ReaderQuotas.MaxBytesPerRead = GENERAL_MAX;
                        ((NetTcpBinding)serviceBinding).ReaderQuotas.MaxNameTableCharCount = GENERAL_MAX;
                        ((NetTcpBinding)serviceBinding).ReaderQuotas.MaxDepth = 1000;
                        serviceBinding.CloseTimeout = TimeSpan.FromMinutes(30);
                        serviceBinding.SendTimeout = TimeSpan.FromMinutes(30);
                        serviceBinding.ReceiveTimeout = TimeSpan.FromMinutes(30);
                        serviceBinding.OpenTimeout = TimeSpan.FromMinutes(30);
                    }
                }
                else
                {
                    // Any unrecognised name is treated like basichttp, with an http address.
                    SoapServiceBaseAddress = "http://" + ServiceSoapBaseAddress;
                    try
                    {
                        //Find by name in App.Config
                        serviceBinding = new BasicHttpBinding("SoapBinding");
                    }
                    catch (Exception)
                    {
                        // The same fallback as the basichttp branch.
                        serviceBinding = new BasicHttpBinding();
                        ((BasicHttpBinding)serviceBinding).Security.Mode = BasicHttpSecurityMode.None;
                        ((BasicHttpBinding)serviceBinding).MaxReceivedMessageSize = Int32.MaxValue;
                        ((BasicHttpBinding)serviceBinding).MaxBufferPoolSize = Int32.MaxValue;
                        serviceBinding.CloseTimeout = TimeSpan.FromMinutes(10);
                        serviceBinding.SendTimeout = TimeSpan.FromMinutes(10);
                        serviceBinding.ReceiveTimeout = TimeSpan.FromMinutes(10);
                        serviceBinding.OpenTimeout = TimeSpan.FromMinutes(10);
                    }
                }

                // Never null: every branch assigns either the configured binding or the coded one.
                return serviceBinding;
            }
            catch (Exception ex)
            {
                // Passes the exception to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Disposes the designer container, and with it the ImageList, before the base form
        /// releases its handle.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a toolbar of Start, Stop, the mode drop-down and the log tools above
        /// a list that fills the rest of the form. The ImageList keys are set in the index order 0
        /// information, 1 warning, 2 error that the log code uses. Stop starts disabled, and the
        /// Normal Mode item starts hidden because normal is the initial mode.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Tester));
            this.tsMain = new ToolStrip();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.lstLogging = new ListView();
            this.clMessage = new ColumnHeader();
            this.clTime = new ColumnHeader();
            this.ilsMain = new ImageList(this.components);
            this.BtnStart = new ToolStripButton();
            this.BtnStop = new ToolStripButton();
            this.tsbViewLog = new ToolStripButton();
            this.tsbClearLog = new ToolStripButton();
            this.btnExport = new ToolStripButton();
            this.tsbSafeModeDD = new ToolStripDropDownButton();
            this.tdbNormalMode = new ToolStripMenuItem();
            this.tdbSafeMode = new ToolStripMenuItem();
            this.tsMain.SuspendLayout();
            this.SuspendLayout();
            //
            // tsMain
            //
            this.tsMain.Items.AddRange(new ToolStripItem[] {
                this.BtnStart,
                this.BtnStop,
                this.toolStripSeparator2,
                this.tsbSafeModeDD,
                this.toolStripSeparator1,
                this.tsbViewLog,
                this.tsbClearLog,
                this.btnExport});
            this.tsMain.Location = new Point(0, 0);
            this.tsMain.Name = "tsMain";
            this.tsMain.Size = new Size(458, 25);
            this.tsMain.TabIndex = 0;
            this.tsMain.Text = "toolStrip1";
            //
            // toolStripSeparator2
            //
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(6, 25);
            //
            // toolStripSeparator1
            //
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(6, 25);
            //
            // lstLogging
            //
            this.lstLogging.Columns.AddRange(new ColumnHeader[] {
                this.clMessage,
                this.clTime});
            this.lstLogging.Dock = DockStyle.Fill;
            this.lstLogging.Location = new Point(0, 25);
            this.lstLogging.Name = "lstLogging";
            this.lstLogging.ShowItemToolTips = true;
            this.lstLogging.Size = new Size(458, 425);
            this.lstLogging.SmallImageList = this.ilsMain;
            this.lstLogging.TabIndex = 1;
            this.lstLogging.UseCompatibleStateImageBehavior = false;
            this.lstLogging.View = View.Details;
            this.lstLogging.SizeChanged += new EventHandler(this.lstLogging_SizeChanged);
            //
            // clMessage
            //
            this.clMessage.Text = "Message";
            this.clMessage.Width = 200;
            //
            // clTime
            //
            this.clTime.Text = "Time";
            this.clTime.Width = 140;
            //
            // ilsMain
            //
            this.ilsMain.ImageStream = ((ImageListStreamer)(resources.GetObject("ilsMain.ImageStream")));
            this.ilsMain.TransparentColor = Color.Transparent;
            this.ilsMain.Images.SetKeyName(0, "info.png");
            this.ilsMain.Images.SetKeyName(1, "warning.png");
            this.ilsMain.Images.SetKeyName(2, "error.png");
            //
            // BtnStart
            //
            this.BtnStart.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.BtnStart.Image = PriviTix.Properties.Resources.Play;
            this.BtnStart.ImageTransparentColor = Color.Magenta;
            this.BtnStart.Name = "BtnStart";
            this.BtnStart.Size = new Size(23, 22);
            this.BtnStart.Text = "Start Diagnostics";
            this.BtnStart.Click += new EventHandler(this.BtnStart_Click);
            //
            // BtnStop
            //
            this.BtnStop.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.BtnStop.Enabled = false;
            this.BtnStop.Image = PriviTix.Properties.Resources.Stop;
            this.BtnStop.ImageTransparentColor = Color.Magenta;
            this.BtnStop.Name = "BtnStop";
            this.BtnStop.Size = new Size(23, 22);
            this.BtnStop.Text = "Stop Diagnostics";
            this.BtnStop.ToolTipText = "Stop Diagnostics";
            this.BtnStop.Click += new EventHandler(this.BtnStop_Click);
            //
            // tsbViewLog
            //
            this.tsbViewLog.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tsbViewLog.Image = ((Image)(resources.GetObject("tsbViewLog.Image")));
            this.tsbViewLog.ImageTransparentColor = Color.Magenta;
            this.tsbViewLog.Name = "tsbViewLog";
            this.tsbViewLog.Size = new Size(23, 22);
            this.tsbViewLog.Text = "View service calls log";
            this.tsbViewLog.Click += new EventHandler(this.tsbViewLog_Click);
            //
            // tsbClearLog
            //
            this.tsbClearLog.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tsbClearLog.Image = ((Image)(resources.GetObject("tsbClearLog.Image")));
            this.tsbClearLog.ImageTransparentColor = Color.Magenta;
            this.tsbClearLog.Name = "tsbClearLog";
            this.tsbClearLog.Size = new Size(23, 22);
            this.tsbClearLog.Text = "Clear service calls log";
            this.tsbClearLog.Click += new EventHandler(this.tsbClearLog_Click);
            //
            // btnExport
            //
            this.btnExport.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnExport.Image = PriviTix.Properties.Resources.Export;
            this.btnExport.ImageTransparentColor = Color.Magenta;
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new Size(23, 22);
            this.btnExport.Text = "Export diagnostic results";
            this.btnExport.Click += new EventHandler(this.btnExport_Click);
            //
            // tsbSafeModeDD
            //
            this.tsbSafeModeDD.DropDownItems.AddRange(new ToolStripItem[] {
                this.tdbNormalMode,
                this.tdbSafeMode});
            this.tsbSafeModeDD.Image = PriviTix.Properties.Resources.NormalMode;
            this.tsbSafeModeDD.ImageTransparentColor = Color.Magenta;
            this.tsbSafeModeDD.Name = "tsbSafeModeDD";
            this.tsbSafeModeDD.Size = new Size(110, 22);
            this.tsbSafeModeDD.Text = "Normal Mode";
            this.tsbSafeModeDD.ToolTipText = "Service will start in Normal Mode";
            //
            // tdbNormalMode
            //
            this.tdbNormalMode.Image = PriviTix.Properties.Resources.NormalMode;
            this.tdbNormalMode.Name = "tdbNormalMode";
            this.tdbNormalMode.Size = new Size(152, 22);
            this.tdbNormalMode.Text = "Normal Mode";
            this.tdbNormalMode.Visible = false;
            this.tdbNormalMode.Click += new EventHandler(this.tdbNormalMode_Click);
            //
            // tdbSafeMode
            //
            this.tdbSafeMode.Image = PriviTix.Properties.Resources.safemode;
            this.tdbSafeMode.Name = "tdbSafeMode";
            this.tdbSafeMode.Size = new Size(152, 22);
            this.tdbSafeMode.Text = "Safe Mode";
            this.tdbSafeMode.Click += new EventHandler(this.tdbSafeMode_Click);
            //
            // Tester
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(458, 450);
            this.Controls.Add(this.lstLogging);
            this.Controls.Add(this.tsMain);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Tester";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "BELMEVEL SWS Diagnostics";
            this.FormClosing += new FormClosingEventHandler(this.Tester_FormClosing);
            this.Load += new EventHandler(this.Tester_Load);
            this.tsMain.ResumeLayout(false);
            this.tsMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
