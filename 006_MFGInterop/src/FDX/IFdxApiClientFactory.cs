using Autodesk.Http.DevPortal;

namespace MFGInterop.FDX
{
    /// <summary>
    /// Makes the clients of the exchange service; registered as a singleton with the client.
    /// </summary>
    public interface IFdxApiClientFactory : IOAuth2ClientFactory<IFdxApiClient>
    {
    }
}
