using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
namespace Splash.SplashServices
{
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    internal partial class LicenceServiceSoapClient : ClientBase<LicenceServiceSoap>
    {
        public LicenceServiceSoapClient(string endpointConfigurationName, string remoteAddress) :
                base(GetBindingForEndpoint(endpointConfigurationName), new EndpointAddress(remoteAddress))
        {
        }

        public string GetAll()
        {
            GetAllRequest inValue = new GetAllRequest();
            inValue.Body = new GetAllRequestBody();
            GetAllResponse retVal = Server.WithoutContext(() => base.Channel.GetAll(inValue));
            return retVal.Body.GetAllResult;
        }

        public string Store(string contact, string creator, string language, string licence, bool overwrite)
        {
            StoreRequest inValue = new StoreRequest();
            inValue.Body = new StoreRequestBody();
            inValue.Body.contact = contact;
            inValue.Body.creator = creator;
            inValue.Body.language = language;
            inValue.Body.licence = licence;
            inValue.Body.overwrite = overwrite;
            StoreResponse retVal = Server.WithoutContext(() => base.Channel.Store(inValue));
            return retVal.Body.StoreResult;
        }

        public string Initialise()
        {
            InitialiseRequest inValue = new InitialiseRequest();
            inValue.Body = new InitialiseRequestBody();
            InitialiseResponse retVal = Server.WithoutContext(() => base.Channel.Initialise(inValue));
            return retVal.Body.InitialiseResult;
        }

        private static Binding GetBindingForEndpoint(string endpointConfigurationName)
        {
            if (endpointConfigurationName == "LicenceServiceSoap")
            {
                BasicHttpBinding result = new BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.MaxReceivedMessageSize = int.MaxValue;
                // Calls are few and far between: no connection is kept open after each
                CustomBinding binding = new CustomBinding(result);
                binding.Elements.Find<HttpTransportBindingElement>().KeepAliveEnabled = false;
                return binding;
            }
            throw new InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfigurationName));
        }
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    internal partial class GetAllRequest
    {
        [MessageBodyMember(Name = "GetAll", Namespace = "http://com.galbedex/", Order = 0)]
        public GetAllRequestBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://com.galbedex/")]
    internal partial class GetAllRequestBody
    {
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    internal partial class GetAllResponse
    {
        [MessageBodyMember(Name = "GetAllResponse", Namespace = "http://com.galbedex/", Order = 0)]
        public GetAllResponseBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://com.galbedex/")]
    internal partial class GetAllResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string GetAllResult;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    internal partial class StoreRequest
    {
        [MessageBodyMember(Name = "Store", Namespace = "http://com.galbedex/", Order = 0)]
        public StoreRequestBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://com.galbedex/")]
    internal partial class StoreRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string contact;

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string creator;

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string language;

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public string licence;

        [DataMember(Order = 4)]
        public bool overwrite;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    internal partial class StoreResponse
    {
        [MessageBodyMember(Name = "StoreResponse", Namespace = "http://com.galbedex/", Order = 0)]
        public StoreResponseBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://com.galbedex/")]
    internal partial class StoreResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string StoreResult;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    internal partial class InitialiseRequest
    {
        [MessageBodyMember(Name = "Initialise", Namespace = "http://com.galbedex/", Order = 0)]
        public InitialiseRequestBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://com.galbedex/")]
    internal partial class InitialiseRequestBody
    {
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    internal partial class InitialiseResponse
    {
        [MessageBodyMember(Name = "InitialiseResponse", Namespace = "http://com.galbedex/", Order = 0)]
        public InitialiseResponseBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://com.galbedex/")]
    internal partial class InitialiseResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string InitialiseResult;
    }

    [GeneratedCode("System.Web.Services", "4.8.9037.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public partial class DeleteInvoiceCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal DeleteInvoiceCompletedEventArgs(Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
        }
    }

    [GeneratedCode("System.Web.Services", "4.8.9037.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public partial class MarkPaidCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal MarkPaidCompletedEventArgs(Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
        }
    }

    [GeneratedCode("System.Web.Services", "4.8.9037.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public partial class SendLicenceCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal SendLicenceCompletedEventArgs(Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
        }
    }
}
