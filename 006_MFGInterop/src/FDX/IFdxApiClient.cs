/*
 * Disposable client contract that fetches an exchange by path and exchange file URN as a string
 * response.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http.Fluent;

namespace MFGInterop.FDX
{
    public interface IFdxApiClient : IDisposable
    {
        Task<StringResponse> GetExchangeByFilters(string path, string exchangeFileUrn, CancellationToken ctx = default);
    }
}
