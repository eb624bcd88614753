// Stand-in for the vendor's object storage client (Autodesk.Storage.Client), declarations only:
// upload, download and delete of stored objects as the cloud access of part 006 calls them. The
// client itself is filled in with the cloud jobs; until then none is registered.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http;
using Autodesk.Storage.Client.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Autodesk.Storage.Client
{
    public interface IStorageClient
    {
        Task DeleteObjectAsync(DeleteObjectRequest request);
    }

    public interface ISeekableStorageUploader
    {
        Task UploadDiskFileAsync(UploadFileRequest request, IProgress<UploadProgress> progress, CancellationToken ct);
    }

    public interface IStorageDownloader
    {
        Task DownloadToAsync(DownloadRequest request, Stream stream, IProgress<DownloadProgress> progress, CancellationToken ct);
    }

    public class StorageThreeLeggedOptions
    {
        public RestClientOptions RestClientOptions { get; set; }
        public Func<CancellationToken, Task<string>> DesktopTokenProvider { get; set; }
        public Action DesktopTokenInvalidate { get; set; }
    }

    public static class StorageServiceCollectionExtensions
    {
        public static IServiceCollection AddStorageClientThreeLegged(this IServiceCollection services) => services;
    }

    /// <summary>A stored object: its bucket and its key in the bucket.</summary>
    public class OssObject
    {
        public string Bucket { get; set; }
        public string Key { get; set; }
    }
}

namespace Autodesk.Storage.Client.Entities
{
    public class CommonUploadComponents
    {
        public string BucketKey { get; set; }
        public string ObjectKey { get; set; }
    }

    public class UploadFileRequest
    {
        public CommonUploadComponents ObjectCreationData { get; set; }
        public bool Parallel { get; set; }
        public string Path { get; set; }
    }

    public class DownloadRequest
    {
        public string BucketKey { get; set; }
        public string ObjectKey { get; set; }
    }

    public class DeleteObjectRequest
    {
        public string BucketKey { get; set; }
        public string ObjectKey { get; set; }
    }

    public class UploadProgress
    {
        public long Position { get; set; }
    }

    public class DownloadProgress
    {
        public long Position { get; set; }
    }
}
