using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Web.Services;
using System.Xml.Serialization;
namespace Splash.Repo2
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "Repo2.Repo2Soap")]
    internal interface Repo2Soap
    {
        [OperationContract(Action = "http://tempuri.org/Check", ReplyAction = "*")]
        CheckResponse Check(CheckRequest request);

        [OperationContract(Action = "http://tempuri.org/Products", ReplyAction = "*")]
        ProductsResponse Products(ProductsRequest request);

        [OperationContract(Action = "http://tempuri.org/Versions", ReplyAction = "*")]
        VersionsResponse Versions(VersionsRequest request);

        [OperationContract(Action = "http://tempuri.org/LastVersionB", ReplyAction = "*")]
        LastVersionBResponse LastVersionB(LastVersionBRequest request);

        [OperationContract(Action = "http://tempuri.org/VersionNeeds", ReplyAction = "*")]
        VersionNeedsResponse VersionNeeds(VersionNeedsRequest request);

        [OperationContract(Action = "http://tempuri.org/CheckLicenceSignature", ReplyAction = "*")]
        CheckLicenceSignatureResponse CheckLicenceSignature(CheckLicenceSignatureRequest request);

        [OperationContract(Action = "http://tempuri.org/StoreError", ReplyAction = "*")]
        StoreErrorResponse StoreError(StoreErrorRequest request);

        [OperationContract(Action = "http://tempuri.org/Store", ReplyAction = "*")]
        StoreResponse Store(StoreRequest request);

        [OperationContract(Action = "http://tempuri.org/Merge", ReplyAction = "*")]
        MergeResponse Merge(MergeRequest request);

        [OperationContract(Action = "http://tempuri.org/VerifyVersion", ReplyAction = "*")]
        VerifyVersionResponse VerifyVersion(VerifyVersionRequest request);

        [OperationContract(Action = "http://tempuri.org/Delete", ReplyAction = "*")]
        DeleteResponse Delete(DeleteRequest request);

        [OperationContract(Action = "http://tempuri.org/Fetch", ReplyAction = "*")]
        FetchResponse Fetch(FetchRequest request);

        [OperationContract(Action = "http://tempuri.org/FetchChunk", ReplyAction = "*")]
        FetchChunkResponse FetchChunk(FetchChunkRequest request);
    }
}
