// Stand-in for the workflow service's host library (BELMEVELHostLibrary), which no registry
// serves: only the members that PriviTix calls.
namespace BELMEVELHostLibrary
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;

    /// <summary>
    /// The answer of every service call.
    /// </summary>
    [DataContract]
    public class BELMEVELOutput
    {
        [DataMember]
        public bool IsError { get; set; }

        [DataMember]
        public string Message { get; set; }
    }

    /// <summary>
    /// Writes every unhandled service error to the service's event log, prefixed with the host's
    /// name.
    /// </summary>
    public class ErrorHandlerBehaviorAttribute : Attribute, IServiceBehavior, IErrorHandler
    {
        /// <summary>
        /// The event source of the service. The installation registers it to the service's log.
        /// </summary>
        public const string EventSource = "BELMEVEL Workflow Services";

        private readonly string HostName;

        /// <summary>
        /// The only caller passes the last two arguments empty, and the stand-in does not use them.
        /// </summary>
        public ErrorHandlerBehaviorAttribute(string HostName, string Unused1, string Unused2)
        {
            this.HostName = HostName;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
                                         Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public bool HandleError(Exception error)
        {
            EventLog.WriteEntry(EventSource, HostName + " - " + error.GetBaseException().Message, EventLogEntryType.Error);
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
        }
    }
}
