// Stand-in for the workflow service's host library (BELMEVELWorkflowHost), which no registry
// serves: the contracts that PriviTix hosts and calls, and a service that loads, starts and stops
// each instance's workflows, one for each template file.
namespace BELMEVELWorkflowHost
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using BELMEVELHostLibrary;

    [ServiceContract]
    public interface ISYSPROWorkflowService
    {
        [OperationContract]
        BELMEVELOutput GetVersion();

        [OperationContract]
        BELMEVELOutput LoadAllCompanyDetails(string Instance, string Company);

        [OperationContract]
        BELMEVELOutput StopAllWorkflows(string Instance);

        [OperationContract]
        BELMEVELOutput StartAllWorkflows(string Instance);
    }

    [ServiceContract]
    public interface ISYSPROWorkflowServiceRest
    {
        [OperationContract]
        [WebGet]
        BELMEVELOutput GetVersion();
    }

    /// <summary>
    /// Reads its settings from the executable's config, whose appSettings PriviTix writes. An
    /// instance is "Instance" and the value of an "instancekey..." setting.
    /// </summary>
    public class BELMEVELWorkflowService : ISYSPROWorkflowService, ISYSPROWorkflowServiceRest
    {
        // WCF makes a service object per call, so the workflows of each instance are kept here:
        // instance, then workflow name and whether it runs.
        private static readonly Dictionary<string, Dictionary<string, bool>> Instances = new Dictionary<string, Dictionary<string, bool>>();

        public BELMEVELOutput GetVersion()
        {
            return Answer("GetVersion()", false, typeof(BELMEVELWorkflowService).Assembly.GetName().Version.ToString());
        }

        public BELMEVELOutput LoadAllCompanyDetails(string Instance, string Company)
        {
            string call = "LoadAllCompanyDetails(" + Instance + ", " + Company + ")";
            KeyValueConfigurationCollection settings = Settings();
            if (!settings.AllKeys.Any(key => key.StartsWith("instancekey") && "Instance" + settings[key].Value == Instance))
            {
                return Answer(call, true, "No instancekey names the instance " + Instance + ".");
            }

            // The templates are the ones copied beside the executable.
            string[] templates = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates"));
            lock (Instances)
            {
                Instances[Instance] = templates.ToDictionary(Path.GetFileNameWithoutExtension, template => false);
            }
            return Answer(call, false, templates.Length + " workflows loaded.");
        }

        public BELMEVELOutput StopAllWorkflows(string Instance)
        {
            return SetRunning("StopAllWorkflows", Instance, false);
        }

        public BELMEVELOutput StartAllWorkflows(string Instance)
        {
            return SetRunning("StartAllWorkflows", Instance, true);
        }

        private static BELMEVELOutput SetRunning(string Operation, string Instance, bool Running)
        {
            string call = Operation + "(" + Instance + ")";
            lock (Instances)
            {
                Dictionary<string, bool> workflows;
                if (!Instances.TryGetValue(Instance, out workflows))
                {
                    return Answer(call, true, "The instance " + Instance + " is not loaded.");
                }

                string message;
                EventLogEntryType entryType = EventLogEntryType.Information;
                KeyValueConfigurationElement safeMode = Settings()["safemode"];
                if (Running && safeMode != null && safeMode.Value == "all")
                {
                    message = "The service runs in safe mode: no workflows started.";
                    entryType = EventLogEntryType.Warning;
                }
                else
                {
                    List<string> changed = workflows.Where(workflow => workflow.Value != Running).Select(workflow => workflow.Key).ToList();
                    changed.ForEach(name => workflows[name] = Running);
                    message = changed.Count + " workflows " + (Running ? "started." : "stopped.");
                }

                EventLog.WriteEntry(ErrorHandlerBehaviorAttribute.EventSource, message + " (" + Instance + ")", entryType);
                return Answer(call, false, message);
            }
        }

        /// <summary>
        /// The settings as they are now. Mono's ConfigurationManager.RefreshSection does nothing,
        /// so ConfigurationManager.AppSettings would keep the first ones read.
        /// </summary>
        private static KeyValueConfigurationCollection Settings()
        {
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
        }

        /// <summary>
        /// With the DetailedLog setting present, each call is added to the calls log beside this
        /// library.
        /// </summary>
        private static BELMEVELOutput Answer(string Call, bool IsError, string Message)
        {
            lock (Instances)
            {
                if (Settings()["DetailedLog"] != null)
                {
                    File.AppendAllText(typeof(BELMEVELWorkflowService).Assembly.Location + ".Log",
                                       DateTime.Now + " - " + Call + " - " + Message + Environment.NewLine);
                }
            }
            return new BELMEVELOutput { IsError = IsError, Message = Message };
        }
    }
}
