using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
namespace Splash.ResourceService
{
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    internal partial class ResourcesSoapClient : ClientBase<ResourcesSoap>
    {
        public ResourcesSoapClient(string endpointConfigurationName, string remoteAddress) :
                base(GetBindingForEndpoint(endpointConfigurationName), new EndpointAddress(remoteAddress))
        {
        }

        private static Binding GetBindingForEndpoint(string endpointConfigurationName)
        {
            if (endpointConfigurationName == "ResourcesSoap")
            {
                BasicHttpBinding result = new BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.MaxReceivedMessageSize = int.MaxValue;
                return result;
            }
            throw new InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfigurationName));
        }
    }

    // The operations have no caller in the program, so their messages carry nothing
    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class GetAvailablePackagesRequest { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class GetAvailablePackagesResponse { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class GetPackageChunkRequest { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class GetPackageChunkResponse { }
}
