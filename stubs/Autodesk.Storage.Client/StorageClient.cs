// Stand-in for the vendor's object storage client (Autodesk.Storage.Client): upload, download and
// delete of stored objects as the cloud access of part 006 calls them; the objects are files in the
// data services' local folder (Autodesk.Http's LocalDataService), objects/<bucket>/<key>.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http;
using Autodesk.Http.Local;
using Autodesk.Storage.Client.Entities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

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

    public class StorageThreeLeggedOptions : ThreeLeggedOptions
    {
    }

    public static class StorageServiceCollectionExtensions
    {
        /// <summary>Registers the client, built from the configured StorageThreeLeggedOptions, for its three roles.</summary>
        public static IServiceCollection AddStorageClientThreeLegged(this IServiceCollection services)
        {
            services.TryAddSingleton<StorageClient>();
            services.TryAddSingleton<IStorageClient>(sp => sp.GetRequiredService<StorageClient>());
            services.TryAddSingleton<ISeekableStorageUploader>(sp => sp.GetRequiredService<StorageClient>());
            services.TryAddSingleton<IStorageDownloader>(sp => sp.GetRequiredService<StorageClient>());
            return services;
        }
    }

    /// <summary>
    /// The client: each call is a request to the storage (refused without the user's token), and
    /// the bytes are copied in parts, each part reported as the position reached.
    /// </summary>
    public sealed class StorageClient : IStorageClient, ISeekableStorageUploader, IStorageDownloader
    {
        private const int PartSize = 1 << 16;

        private readonly LocalDataService service;

        public StorageClient(IOptions<StorageThreeLeggedOptions> options, IServiceProvider services) =>
            service = new LocalDataService(options.Value, services);

        /// <summary>The object's file, once the request is let through.</summary>
        private Task<string> ObjectPath(string bucket, string key, CancellationToken ct) =>
            service.Send(ct, store => LocalDataService.ObjectPath(bucket, key));

        private static async Task Copy(Stream from, Stream to, Action<long> report, CancellationToken ct)
        {
            var buffer = new byte[PartSize];
            int read;
            while ((read = await from.ReadAsync(buffer, 0, buffer.Length, ct).ConfigureAwait(false)) > 0)
            {
                await to.WriteAsync(buffer, 0, read, ct).ConfigureAwait(false);
                report(from.Position);
            }
        }

        public async Task DeleteObjectAsync(DeleteObjectRequest request)
        {
            var path = await ObjectPath(request.BucketKey, request.ObjectKey, CancellationToken.None).ConfigureAwait(false);
            if (!File.Exists(path))
                throw new HttpResponseException(new HttpResponse { StatusCode = HttpStatusCode.NotFound, ReasonPhrase = "Not Found" });
            File.Delete(path);
        }

        /// <summary>Stores the file's bytes as the object; a cancelled or failed upload stores nothing.</summary>
        public async Task UploadDiskFileAsync(UploadFileRequest request, IProgress<UploadProgress> progress, CancellationToken ct)
        {
            var path = await ObjectPath(request.ObjectCreationData.BucketKey, request.ObjectCreationData.ObjectKey, ct).ConfigureAwait(false);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            try
            {
                using (var from = File.OpenRead(request.Path))
                using (var to = File.Create(path))
                    await Copy(from, to, position => progress?.Report(new UploadProgress { Position = position }), ct).ConfigureAwait(false);
            }
            catch
            {
                File.Delete(path);
                throw;
            }
        }

        public async Task DownloadToAsync(DownloadRequest request, Stream stream, IProgress<DownloadProgress> progress, CancellationToken ct)
        {
            var path = await ObjectPath(request.BucketKey, request.ObjectKey, ct).ConfigureAwait(false);
            if (!File.Exists(path))
                throw new HttpResponseException(new HttpResponse { StatusCode = HttpStatusCode.NotFound, ReasonPhrase = "Not Found" });
            using (var from = File.OpenRead(path))
                await Copy(from, stream, position => progress?.Report(new DownloadProgress { Position = position }), ct).ConfigureAwait(false);
        }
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
