using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
namespace Splash.Repo2
{
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    internal partial class Repo2SoapClient : ClientBase<Repo2Soap>
    {
        public Repo2SoapClient(string endpointConfigurationName, string remoteAddress) :
                base(GetBindingForEndpoint(endpointConfigurationName), new EndpointAddress(remoteAddress))
        {
        }

        public string CheckLicenceSignature(string licence)
        {
            CheckLicenceSignatureRequest inValue = new CheckLicenceSignatureRequest();
            inValue.Body = new CheckLicenceSignatureRequestBody();
            inValue.Body.licence = licence;
            CheckLicenceSignatureResponse retVal = Server.WithoutContext(() => base.Channel.CheckLicenceSignature(inValue));
            return retVal.Body.CheckLicenceSignatureResult;
        }

        private static Binding GetBindingForEndpoint(string endpointConfigurationName)
        {
            if (endpointConfigurationName == "Repo2Soap")
            {
                BasicHttpBinding result = new BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.MaxReceivedMessageSize = int.MaxValue;
                // Each check is one request, and callers need not close the client: no connection is kept open after it
                CustomBinding binding = new CustomBinding(result);
                binding.Elements.Find<HttpTransportBindingElement>().KeepAliveEnabled = false;
                return binding;
            }
            throw new InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfigurationName));
        }
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    internal partial class CheckLicenceSignatureRequest
    {
        [MessageBodyMember(Name = "CheckLicenceSignature", Namespace = "http://tempuri.org/", Order = 0)]
        public CheckLicenceSignatureRequestBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://tempuri.org/")]
    internal partial class CheckLicenceSignatureRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string licence;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    internal partial class CheckLicenceSignatureResponse
    {
        [MessageBodyMember(Name = "CheckLicenceSignatureResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public CheckLicenceSignatureResponseBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://tempuri.org/")]
    internal partial class CheckLicenceSignatureResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string CheckLicenceSignatureResult;
    }

    // The operations below have no caller in the program, so their messages carry nothing
    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class CheckRequest { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class CheckResponse { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class ProductsRequest { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class ProductsResponse { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class VersionsRequest { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class VersionsResponse { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class LastVersionBRequest { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class LastVersionBResponse { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class VersionNeedsRequest { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class VersionNeedsResponse { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class StoreErrorRequest { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class StoreErrorResponse { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class StoreRequest { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class StoreResponse { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class MergeRequest { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class MergeResponse { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class VerifyVersionRequest { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class VerifyVersionResponse { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class DeleteRequest { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class DeleteResponse { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class FetchRequest { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class FetchResponse { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class FetchChunkRequest { }

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), MessageContract(IsWrapped = false)]
    internal partial class FetchChunkResponse { }
}
