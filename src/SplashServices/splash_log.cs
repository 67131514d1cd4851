using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Web.Services;
using System.Xml.Serialization;
namespace Splash.SplashServices
{
    [GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void DeleteInvoiceCompletedEventHandler(object sender, DeleteInvoiceCompletedEventArgs e);
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "SplashServices.LicenceServiceSoap", Namespace = "http://com.galbedex/")]
    internal interface LicenceServiceSoap
    {
        [OperationContract(Action = "http://com.galbedex/GetAll", ReplyAction = "*")]
        GetAllResponse GetAll(GetAllRequest request);

        [OperationContract(Action = "http://com.galbedex/Store", ReplyAction = "*")]
        StoreResponse Store(StoreRequest request);

        [OperationContract(Action = "http://com.galbedex/Initialise", ReplyAction = "*")]
        InitialiseResponse Initialise(InitialiseRequest request);
    }
    [GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void MarkPaidCompletedEventHandler(object sender, MarkPaidCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.8.9037.0")]
    public delegate void SendLicenceCompletedEventHandler(object sender, SendLicenceCompletedEventArgs e);
}
