using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Web.Services;
using System.Xml.Serialization;
namespace Splash.ResourceService
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "ResourceService.ResourcesSoap", Namespace = "http://galbedex.com/")]
    internal interface ResourcesSoap
    {
        [OperationContract(Action = "http://galbedex.com/GetAvailablePackages", ReplyAction = "*")]
        GetAvailablePackagesResponse GetAvailablePackages(GetAvailablePackagesRequest request);

        [OperationContract(Action = "http://galbedex.com/GetPackageChunk", ReplyAction = "*")]
        GetPackageChunkResponse GetPackageChunk(GetPackageChunkRequest request);
    }
}
