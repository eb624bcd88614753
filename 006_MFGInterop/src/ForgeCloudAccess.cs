/*
 * Wraps three remote services (a hub and project data-management client, a work-in-progress file
 * client, and object-storage clients) behind ICloudAccess for browsing, uploading and downloading
 * files. Each client is built lazily through its own ServiceCollection, and is rebuilt whenever it
 * is missing or CloudService reports no login. Every client shares one request pipeline hook that
 * adds a Region header taken from the hub set by SetActiveHub. Uploads reserve or reuse a storage
 * object, stream the file into it, and then create or commit the item or version. If that last
 * step fails, the storage object is deleted or the pre-created metadata is cleared. Downloads
 * first resolve a version (the tip or a specific one) to its storage URN, then stream that object
 * to disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Forge.Dm.Client;
using Autodesk.Storage.Client;
using Autodesk.WipDm.Client;
using Autodesk.Storage.Client.Entities;
using Autodesk.Http;
using Autodesk.Http.Pipeline;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;
using Autodesk.Forge.Dm.Client.Entities; // Hub, Project, ...
using Autodesk.Forge.Dm.Client.Entities.Generic;
using Autodesk.Forge.Dm.Client.Entities.Requests;
using Autodesk.Forge.Dm.Client.Entities.Responses; // GetHubsResponse
using Autodesk.WipDm.Client.Entities; // Folder, VersionedFile, GetFolderContentsResponse, ...


namespace MFGInterop
{
    public sealed class ForgeCloudAccess : ICloudAccess
    {
        /// <summary>
        /// Hub whose Region is stamped on outgoing requests; read at send time by the pipeline
        /// handler, so null means requests go out without a Region header.
        /// </summary>
        private HubItem  _connectedHub;
        /// <summary>
        /// Cached client instances, null until the matching property first builds them; the
        /// properties below replace them when the login check fails.
        /// </summary>
        private IForgeDmClient _forgeDmClient = null;
        private IWipDmClient   _wipDmClient = null;
        private IStorageClient _ossClient = null;
        /// <summary>
        /// Returns the cached storage client, building a new one when none exists yet or when
        /// CloudService says the user is not logged in. While logged out, every access builds a
        /// fresh client and service provider.
        /// </summary>
        private IStorageClient StorageClient
        {
            get
            {
                if ( (_ossClient == null) || (!CloudService.Instance().IsLoggedIn()) )
                {
                    _ossClient = ConnectOSSService<IStorageClient>();
                }
                return _ossClient;
            }
        }
        private ISeekableStorageUploader _seekableStorageUploader = null;
        /// <summary>
        /// Same lazy pattern as StorageClient, but resolves the seekable uploader, which
        /// UploadToStorage uses to send a disk file in parallel chunks.
        /// </summary>
        private ISeekableStorageUploader SeekableStorageUploader
        {
            get
            {
                if ( (_seekableStorageUploader == null) || (!CloudService.Instance().IsLoggedIn()) )
                {
                    _seekableStorageUploader = ConnectOSSService<ISeekableStorageUploader>();
                }
                return _seekableStorageUploader;
            }
        }
        private IStorageDownloader _storageDownloader =  null;
        /// <summary>
        /// Same lazy pattern, resolving the downloader used by DownloadFromStorage.
        /// </summary>
        private IStorageDownloader StorageDownloader
        {
            get
            {
                if ((_storageDownloader == null) || (!CloudService.Instance().IsLoggedIn()))
                {
                    _storageDownloader = ConnectOSSService<IStorageDownloader>();                   
                }
                return _storageDownloader;
            }
        }
        /// <summary>
        /// Registered on every client built here through _BuildRestClientOptions. The handler
        /// captures this instance and reads _connectedHub on each request, not when the client is
        /// built, so a later SetActiveHub call changes the header of clients that already exist.
        /// </summary>
        private void _ModifyForgeDmPipeline(IRestClientPipeline pipeline, System.IServiceProvider sp)
        {
            var handler = new CallbackHandler
            {
                // We need to inject the Region on our calls
                BeforeInvoke = context =>
                {
                    var reqMsg = context.RequestContext.Request;
                    // A null hub or an empty Region leaves the request untouched; otherwise the
                    // header is overwritten with the hub's Region on each call.
                    if ((_connectedHub != null) && (!String.IsNullOrEmpty(_connectedHub.Region)))
                    {
                        reqMsg.Headers["Region"] = _connectedHub.Region;
                    }
                }
            };

            // Added first so the header is set before the pipeline's other handlers see the
            // request.
            pipeline.AddHandlerFirst(handler);
        }
        /// <summary>
        /// Builds options for one service: always https, host from ConfigUtils.GetServerAddress,
        /// and the given service path. Each call also attaches the Region-header pipeline modifier.
        /// </summary>
        private RestClientOptions _BuildRestClientOptions(string serverPath)
        {
            var options = new RestClientOptions();
            options.Host = new UriFragment
            {
                Scheme = "https",
                Host = ConfigUtils.GetServerAddress(),
                Path = serverPath
            };
            options.PipelineModifiers.Add(_ModifyForgeDmPipeline);
            return options;
        }
        /// <summary>
        /// Builds a new ServiceCollection and provider on each call, so each client gets its own
        /// configured options. The token provider is CloudService's GetOAuth2Token, called by the
        /// client for each token. GetRequiredService throws if T is not registered by
        /// AddStorageClientThreeLegged; here it is asked for IStorageClient,
        /// ISeekableStorageUploader and IStorageDownloader.
        /// </summary>
        private T ConnectOSSService<T>()
        {
            var services = new ServiceCollection();
            services.Configure<StorageThreeLeggedOptions>(opt =>
            {
                opt.RestClientOptions = _BuildRestClientOptions(ConfigUtils.OSSPath());
                opt.DesktopTokenProvider = CloudService.Instance().GetOAuth2Token;
                opt.DesktopTokenInvalidate = DesktopTokenInvalidate;
            });
            services.AddStorageClientThreeLegged();
            var serviceProvider = services.BuildServiceProvider();
            return serviceProvider.GetRequiredService<T>();
        }
        /// <summary>
        /// Same construction as ConnectOSSService, against the data-management path, with the
        /// data-management client registrations; used only for IForgeDmClient.
        /// </summary>
        private T ConnectForgeDMService<T>()
        {
            var services = new ServiceCollection();
            services.Configure<ForgeDmThreeLeggedOptions>(opt =>
            {
                opt.RestClientOptions = _BuildRestClientOptions(ConfigUtils.ForgeDMPath());
                opt.DesktopTokenProvider = CloudService.Instance().GetOAuth2Token;
                opt.DesktopTokenInvalidate = DesktopTokenInvalidate;
            });
            services.AddForgeDmClientThreeLegged();
            var serviceProvider = services.BuildServiceProvider();
            return serviceProvider.GetRequiredService<T>();
        }
        /// <summary>
        /// Same construction against the work-in-progress path with its client registrations; used
        /// only for IWipDmClient.
        /// </summary>
        private T ConnectWIPService<T>()
        {
            var services = new ServiceCollection();
            services.Configure<WipDmThreeLeggedOptions>(opt =>
            {
                opt.RestClientOptions = _BuildRestClientOptions(ConfigUtils.WIPDMPath());
                opt.DesktopTokenProvider = CloudService.Instance().GetOAuth2Token;
                opt.DesktopTokenInvalidate = DesktopTokenInvalidate;
            });
            services.AddWipDmClientThreeLegged();
            var serviceProvider = services.BuildServiceProvider();
            return serviceProvider.GetRequiredService<T>();
        }
        private static void DesktopTokenInvalidate()
        {
        }
        /// <summary>
        /// Each of these three methods assigns the same three option fields as the lambda inside
        /// the matching Connect...Service method.
        /// </summary>
        private void ConfigureStorageOptions<T>(StorageThreeLeggedOptions opt)
        {
            opt.RestClientOptions = _BuildRestClientOptions(ConfigUtils.OSSPath());
            opt.DesktopTokenProvider = CloudService.Instance().GetOAuth2Token;
            opt.DesktopTokenInvalidate = DesktopTokenInvalidate;
        }
        private void ConfigureForgeDmOptions<T>(ForgeDmThreeLeggedOptions opt)
        {
            opt.RestClientOptions = _BuildRestClientOptions(ConfigUtils.ForgeDMPath());
            opt.DesktopTokenProvider = CloudService.Instance().GetOAuth2Token;
            opt.DesktopTokenInvalidate = DesktopTokenInvalidate;
        }
        private void ConfigureWipDmOptions<T>(WipDmThreeLeggedOptions opt)
        {
            opt.RestClientOptions = _BuildRestClientOptions(ConfigUtils.WIPDMPath());
            opt.DesktopTokenProvider = CloudService.Instance().GetOAuth2Token;
            opt.DesktopTokenInvalidate = DesktopTokenInvalidate;
        }
        /// <summary>
        /// Client for hubs, projects, storage creation, items, versions and permission checks.
        /// Rebuilt under the same null-or-logged-out rule as the storage properties.
        /// </summary>
        private IForgeDmClient ForgeDmClient
        {
            get
            {
                if ((_forgeDmClient == null)||(!CloudService.Instance().IsLoggedIn()))
                {
                    _forgeDmClient = ConnectForgeDMService<IForgeDmClient>(); 
                }
                return _forgeDmClient;
            }
        }
        /// <summary>
        /// Client for folder queries, lineages, versioned files, relationships and folder creation.
        /// Same rebuild rule.
        /// </summary>
        private IWipDmClient WIPDmClient
        {
            get
            {
                if ((_wipDmClient == null) || (!CloudService.Instance().IsLoggedIn()))
                {
                    _wipDmClient = ConnectWIPService<IWipDmClient>();
                }
                return _wipDmClient;
            }
        }

        /// <summary>
        /// Changes only the hub used for the Region header; no client is rebuilt, because the
        /// handler reads the field per request.
        /// </summary>
        public void SetActiveHub(HubItem connectedHub)
        {
            _connectedHub = connectedHub;
        }
        /// <summary>
        /// Fetches all hubs, keeps only those of type WipDm, and sorts them by Text using an
        /// ordinal, case-insensitive comparison (for example "beta", "Alpha" becomes "Alpha",
        /// "beta"). A null response yields an empty list. The callback, when given, receives the
        /// same list object that is returned.
        /// </summary>
        public async Task<List<HubItem>> DownloadTeamHubs(Action<List<HubItem>> callback, CancellationToken token)
        {
            var teamHubs = new List<HubItem>();
            var resp = await ForgeDmClient.GetHubs(new GetHubsRequest(),token).ConfigureAwait(false);
            if (resp != null)
            {
                foreach (var h in resp.Hubs)
                {
                    if (h.Type==HubType.WipDm)
                    {
                        // The cast uses 'as', so if the factory returns something other than a
                        // HubItem, a null entry is added.
                        teamHubs.Add(CloudItem.NewItemFromWIP(h,null) as HubItem);
                    }
                }
                teamHubs = teamHubs.OrderBy(c => c.Text, StringComparer.OrdinalIgnoreCase).ToList();
            } 
            callback?.Invoke(teamHubs);
            return teamHubs;
        }

        /// <summary>
        /// Same filter-and-sort flow as DownloadTeamHubs, applied to the projects of hubId and
        /// keeping only ProjectType.WipDm.
        /// </summary>
        public async Task<List<ProjectItem>> DownloadProjects(string hubId, Action<List<ProjectItem>> callback, CancellationToken token)
        {
            var projects = new List<ProjectItem>();
            var reqdata = new GetHubProjectsRequest() { HubId = hubId };
            var resp = await ForgeDmClient.GetHubProjects(reqdata, token).ConfigureAwait(false);
            if (resp != null)
            {
                foreach (var p in resp.Projects)
                {
                    if (p.Type == ProjectType.WipDm)
                    {
                        projects.Add(CloudItem.NewItemFromWIP(p,null) as ProjectItem);
                    }
                }
                projects = projects.OrderBy(c => c.Text, StringComparer.OrdinalIgnoreCase).ToList();
            }
            callback?.Invoke(projects);
            return projects;
        }
        /// <summary>
        /// Asks the data-management service to create a storage location for filename in the given
        /// folder of project; the response's Id is the storage URN. It uses CloudService's shared
        /// cancellation token, so cancelling that token aborts this step for every upload.
        /// </summary>
        private async Task<CreateStorageResponse> PrepareStorage(
            string filename, string project, string folder)
        {
            var dmClient = ForgeDmClient;
            var createStorageRequest = new CreateStorageRequest()
            {
                Project = project,
                FileName = filename,
                FolderUrn = ForgeDmUrn.FromString(folder)
            };

            return await dmClient.CreateStorage(
                createStorageRequest,
                CloudService.Instance().CancellationTokenSource.Token);
        }
        /// <summary>
        /// Converts the storage URN to an OSS bucket and key through CloudService.GetOssObject,
        /// then uploads the disk file there. Progress is reported as a byte position, not a
        /// fraction. The returned value is the input URN unchanged.
        /// </summary>
        private async Task<string> UploadToStorage(
            string filePath, string storageUrn,
            Action<long> progressCallback)
        {
            OssObject ossObject = CloudService.GetOssObject(ForgeDmUrn.FromString(storageUrn));
          
            // OSS - Using a seekable stream for possible uploads retries
            var ossProgress = new Progress<UploadProgress>(value =>
            {
                progressCallback(value.Position);
            });
            await SeekableStorageUploader.UploadDiskFileAsync(
                new UploadFileRequest
                {
                    ObjectCreationData = new CommonUploadComponents() { BucketKey = ossObject.Bucket, ObjectKey = ossObject.Key },
                    Parallel = true, // Responsible for chunks upload
                    Path = filePath
                }, ossProgress, CloudService.Instance().CancellationTokenSource.Token);
            return storageUrn;
        }
        /// <summary>
        /// Reserves storage with PrepareStorage, then uploads into it. An exception from either
        /// step propagates to the caller, which reports it.
        /// </summary>
        private async Task<string> UploadToStorage(string filePath, string filename, string project, string folder, Action<long> progressCallback)
        {
            var storageUrn = (await PrepareStorage(filename, project, folder)).Id;
            return await UploadToStorage(filePath, storageUrn, progressCallback);
        }
        /// <summary>
        /// Streams the storage object into filePath. FileMode.Create replaces any existing file.
        /// The stream is closed on both success and failure before the exception is rethrown, so
        /// the file handle is released in either case.
        /// </summary>
        private async Task DownloadFromStorage(string filePath, string storageUrn, Action<long> progressCallback)
        {
            OssObject ossObject = CloudService.GetOssObject(ForgeDmUrn.FromString(storageUrn));

            var ossProgress = new Progress<DownloadProgress>(value =>
            {
                progressCallback(value.Position);
            });

            var downloadStream = new System.IO.FileStream(filePath, System.IO.FileMode.Create);
            try
            {
                await StorageDownloader.DownloadToAsync(
                    new DownloadRequest
                    {
                        BucketKey = ossObject.Bucket,
                        ObjectKey = ossObject.Key
                    },
                    downloadStream, ossProgress,
                    CloudService.Instance().CancellationTokenSource.Token);
                downloadStream.Close();
            }
            catch
            {
                downloadStream.Close();
                throw;
            }
        }
        /// <summary>
        /// Runs three phases in order, each signalled through progressCallback: PreparingSpace,
        /// UploadingToSpace, and WipdmManipulation. The upload fraction is bytes sent divided by
        /// the local file size, so 5 MB of a 20 MB file reports 0.25. Failures go to errorReport
        /// with a null first argument, and the method then returns null instead of throwing.
        /// </summary>
        public async Task<UploadedFileInfo> UploadFile(FileToUploadInfo fileInfo, ProgCallback progressCallback, Action<string,Exception> errorReport)
        {
            LogFile.Log("Upload STARTED");
            progressCallback(Category.PreparingSpace, 0.0);
            var filePath = fileInfo._fullFileName;
            var filename = fileInfo._filename;
            var project = fileInfo._destination._projectId;
            var folder = fileInfo._destination._folderUrn;
            // FileInfo.Length throws if the local file does not exist, before any progress beyond
            // PreparingSpace is reported.
            var fileSize = new System.IO.FileInfo(filePath).Length;

            string uploadedStorageUrn;
            try
            {
                uploadedStorageUrn = await UploadToStorage(filePath, filename, project, folder,
                (val) =>
                {
                    progressCallback(Category.UploadingToSpace, 1.0 * val / fileSize);

                });
            }
            catch (Exception e)
            {
                // A failure here happens before any item exists, so only the error is reported.
                errorReport(null,e);
                return null;
            } 
            progressCallback(Category.WipdmManipulation, 0.0);
            // Creates a new item (a lineage) and its first version in one request, both pointing
            // at the uploaded storage URN, with the core File extension types at version 1.0.
            var createItemRequest = new CreateItemRequest()
            {
                Project = project,
                ParentFolderUrn = ForgeDmUrn.FromString(folder),
                VersionName = filename,
                StorageUrn = uploadedStorageUrn,
                ItemExtension = new RequestExtension("items:autodesk.core:File", "1.0"),
                VersionExtension = new RequestExtension("versions:autodesk.core:File", "1.0"),
            };

            try
            {
                var resp = await ForgeDmClient.CreateItem(createItemRequest).ConfigureAwait(false);
                LogFile.Log("Upload ENDED");
                progressCallback(Category.WipdmManipulation, 1.0);
                // NewLineage is true because this path always creates a new item. The URNs use
                // null-conditional access, so a partial response yields null URN fields rather
                // than an exception.
                return new UploadedFileInfo {
                    UploadedFileMetaData = new WIPFileMetaData
                    {
                        LineageUrn = resp?.Item?.Urn?.ToString(),
                        VersionUrn = resp?.Item?.TipVersion.Urn?.ToString(),
                        StorageUrn = uploadedStorageUrn,
                    }, 
                    NewLineage = true 
                };
            }
            catch (Exception e)
            {
                // The storage object now has no item referring to it, so it is deleted. Any
                // exception from the delete is swallowed so that the original error is the one
                // reported.
                try
                {
                    DeleteStorageItem(uploadedStorageUrn); // remove the orhpaned OSS object
                }
                catch { }
                errorReport(null,e);
                
                return null;
            }
        }

        /// <summary>
        /// Adds a new version to an existing lineage. It uploads the file to fresh storage,
        /// confirms the lineage can be read, and then creates the version. Progress and error
        /// reporting follow the same pattern as UploadFile.
        /// </summary>
        public async Task<UploadedFileInfo> UpdateExistingFile(FileToUploadInfo fileInfo, ProgCallback progressCallback, Action<string, Exception> errorReport)
        {
            var filePath = fileInfo._fullFileName;
            var filename = fileInfo._filename;
            var lineage = fileInfo._lineage;
            var project = fileInfo._destination._projectId;
            var folder = fileInfo._destination._folderUrn;
            var fileSize = new System.IO.FileInfo(filePath).Length;

            progressCallback(Category.PreparingSpace, 0.0);
            LogFile.Log("UploadVersion STARTED");
            string storageUrn;
            try
            {
                storageUrn = await UploadToStorage(filePath, filename, project, folder,
                (val) =>
                {
                    progressCallback(Category.UploadingToSpace, 1.0 * val/fileSize);
                });
            }
            catch (Exception e)
            {
                errorReport(null, e);
                return null;
            }
            progressCallback(Category.WipdmManipulation, 0.0);

            try
            {
                // Reads the lineage before creating the version. If this throws (for example
                // because the lineage is gone), the uploaded object is deleted and null is
                // returned before any version request is sent.
                var req = new GetLineageRequest() { Urn = lineage };
                var resp = await WIPDmClient.GetLineage(req, CloudService.Instance().CancellationTokenSource.Token);
                var serverUrn = ForgeDmUrn.FromString(resp.Body.Lineage.TipVersionUrn);
            }
            catch (Exception e)
            {
                try
                {
                    DeleteStorageItem(storageUrn); // remove the orhpaned OSS object
                }
                catch { }
                errorReport(null, e);
                return null;
            }

            // The parent is the lineage URN taken from fileInfo, not the folder. The folder was
            // used only for reserving storage.
            var createVersionRequest = new CreateVersionRequest()
            {
                Project = project,
                ParentItemUrn = ForgeDmUrn.FromString(lineage),
                Name = filename,
                StorageUrn = storageUrn,
                Extension = new RequestExtension("versions:autodesk.core:File", "1.0")
            };
            try
            {
                // resp.Version.Urn is read without null checks, so a missing field raises an
                // exception in this try block. That leads to the storage cleanup below.
                var resp = await ForgeDmClient.CreateVersion(createVersionRequest).ConfigureAwait(false);
                LogFile.Log("UploadVersion ENDED");
                progressCallback(Category.WipdmManipulation, 1.0);
                return new UploadedFileInfo
                {
                    UploadedFileMetaData = new WIPFileMetaData
                    {
                        VersionUrn = resp.Version.Urn.ToString(),
                        LineageUrn = lineage,
                        StorageUrn = storageUrn,
                    },
                    NewLineage = false,
                };
            }
            catch (Exception e)
            {
                // Same cleanup as in UploadFile: the unreferenced storage object is deleted and
                // any delete error is ignored.
                try
                {
                    DeleteStorageItem(storageUrn); // remove the orhpaned OSS object
                }
                catch { }
                errorReport(null, e);
                return null;
            }
        }
        /// <summary>
        /// Checks the requested actions on one folder for userId through the permissions call. It
        /// returns null when any identifier is empty, when the response is null, when the folder is
        /// missing from the response map, or when the call throws. Otherwise it returns that
        /// folder's entry.
        /// </summary>
        public async Task<PermissionsDetails> GetFolderPermissions(string userId,string projectId, string folderUrn, List<PermissionAction> permissionActions)
        {
            if (String.IsNullOrEmpty(userId) || String.IsNullOrEmpty(projectId) || String.IsNullOrEmpty(folderUrn))
            {
                return null;
            }
            // Note, this is the Authorization API!!
            var req = new CheckPermissionsRequest()
            {
                ImpersonatedUserId = userId,
                Project = projectId,
                Permissions = permissionActions,
                Type = PermissionEntityType.Folder,
                ResourceIds = new List<string>([folderUrn])
            };
            try // The call throws AuthenticationException when user is not admin or project owner
            { 
                var response = await ForgeDmClient.CheckPermissions(req);
                if (response == null)
                {
                    return null;
                }
                else
                {
                    // Only the entry keyed by the exact folderUrn string is returned.
                    if (response.PermissionsMap.IdMap.ContainsKey(folderUrn))
                    {
                        return response.PermissionsMap.IdMap[folderUrn];
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch
            {
                // presumably we have no permission ...
                return null;
            }
        }

        /// <summary>
        /// Fetches one page of a folder, keeping subfolders or Inventor part files (the two filters
        /// are joined with Or), sorted by entity type and then title, both ascending. It returns
        /// the items and the next offset, or -1 when the server gives no next URL. A null response
        /// returns null, not an empty tuple.
        /// </summary>
        public async Task<Tuple<List<CloudItem>, int>> GetFolderContent(string folderUrn, int offset, CancellationToken token)
        {
            var client = WIPDmClient;

            var request = new QueryFolderContentsRequest
            {
                Urn = folderUrn,
                FilterCriteria = new[]
                {
                    new QueryFolderContentsFilterCriteria
                    {
                        Operator = QueryFolderContentsOperator.Equals,
                        Property = new PropertyDescriptor("entityType", PropertyDataType.String)
                        {
                            IsSystem = true
                        },
                        Value = "FOLDER",
                    },

                    new QueryFolderContentsFilterCriteria
                    {
                        Operator = QueryFolderContentsOperator.Equals,
                        Property = new PropertyDescriptor("mimeType", PropertyDataType.String)
                        {
                            IsSystem = true
                        },
                        Value = "application/vnd.autodesk.inventor.part",
                    },
                },
                QueryConjunction = QueryConjunction.Or,
                Offset = offset,
                SortCriteria = new[]
                 {
                    new QueryFolderContentsSortCriteria
                    {
                        Property = new PropertyDescriptor("entityType", PropertyDataType.String)
                        {
                            IsSystem = true
                        },
                        SortDirection = SortDirection.Asc
                    },
                    new QueryFolderContentsSortCriteria
                    {
                        Property = new PropertyDescriptor("title", PropertyDataType.String)
                        {
                            IsSystem = true
                        },
                        SortDirection = SortDirection.Asc
                    },
                },
            };

            // The caller's token is used here, unlike the upload paths, which use CloudService's
            // shared token.
            var response = await client.QueryFolderContents(request, token);
            if (response != null)
            {
                // Dictionary.Add throws if the same URN appears twice among folders and files.
                // Lookups below parse SortedUrns afresh, so they only match if ForgeDmUrn compares
                // by value.
                var entities = new Dictionary<ForgeDmUrn, object>();

                foreach (var folder in response.Body.Folders)
                {
                    entities.Add(ForgeDmUrn.FromString(folder.Urn), folder);
                }
                foreach (var vl in response.Body.VersionedFiles)
                {
                    entities.Add(ForgeDmUrn.FromString(vl.VersionedFile.Urn), vl);
                }
                // 200 is only the initial capacity; the list grows as needed.
                var nodes = new List<CloudItem>(200);
                // Output order follows SortedUrns. URNs that are neither a returned folder nor a
                // versioned file are skipped.
                foreach (var urn in response.Body.SortedUrns)
                {
                    if (entities.ContainsKey(ForgeDmUrn.FromString(urn)))
                    {
                        nodes.Add(CloudItem.NewItemFromWIP(entities[ForgeDmUrn.FromString(urn)],folderUrn));
                    }
                }
                int next = -1;
                if (response.Body.Page.NextUrl != null)
                {
                    // The next offset is the server's page offset plus its page limit; for
                    // example, offset 0 with limit 50 gives 50, which the caller passes back as
                    // offset.
                    next = response.Body.Page.Offset + response.Body.Page.Limit;                
                }
                return new Tuple<List<CloudItem>, int>(nodes, next);
            }

            return null;
        }

        /// <summary>
        /// Looks up entries in a folder whose title equals displayName and which have the Inventor
        /// part MIME type (the filters are joined with And). It reads at most 10 results from
        /// offset 0 and returns folders and versioned files as separate lists. Because the MIME
        /// filter is also required, folders normally match only if they carry that type.
        /// </summary>
        public async Task<Tuple<List<FolderItem>, List<VersionedFileItem>>> QueryFolderContent(string folderUrn, string displayName)
        {
            var client = WIPDmClient;

            var request = new QueryFolderContentsRequest
            {
                Urn = folderUrn,
                FilterCriteria = new []
                {
                    new QueryFolderContentsFilterCriteria
                    {
                        Operator = QueryFolderContentsOperator.Equals,
                        Property = new PropertyDescriptor("title", PropertyDataType.String)
                        {
                            IsSystem = true
                        },
                        Value = displayName,
                    },
                    new QueryFolderContentsFilterCriteria
                    {
                        Operator = QueryFolderContentsOperator.Equals,
                        Property = new PropertyDescriptor("mimeType", PropertyDataType.String)
                        {
                            IsSystem = true
                        },
                        Value = "application/vnd.autodesk.inventor.part",
                    },
                },
                QueryConjunction = QueryConjunction.And,
                Offset = 0,
                Limit = 10,
            };

            // No cancellation token is passed, so this call cannot be cancelled by the caller.
            var response = await client.QueryFolderContents(request);

            List<FolderItem> folderItems = new List<FolderItem>();
            foreach (Folder f in response.Body.Folders)
            {
                folderItems.Add(CloudItem.NewItemFromWIP(f,folderUrn) as FolderItem);
            }
            List<VersionedFileItem> fileItems = new List<VersionedFileItem>();
            foreach (VersionAndLineage vl in response.Body.VersionedFiles)
            {
                fileItems.Add(CloudItem.NewItemFromWIP(vl,folderUrn) as VersionedFileItem);
            }
            return new Tuple<List<FolderItem>, List<VersionedFileItem>>(folderItems, fileItems);
        }

        /// <summary>
        /// Returns the parent folders reported by the service, in response order, with a null
        /// parent URN on each item. A null response gives an empty list.
        /// </summary>
        public async Task<List<FolderItem>> GetFolderParents(string folderUrn, CancellationToken token)
        {
            var folderItems = new List<FolderItem>();
            var response = await WIPDmClient.GetFolderParents( new GetFolderParentsRequest() { Urn = folderUrn },token);

            if (response != null)
            {
                foreach (Folder f in response.Body)
                {
                    folderItems.Add(CloudItem.NewItemFromWIP(f,null) as FolderItem);
                }
            }

          return folderItems;
        }
        /// <summary>
        /// The comparison is exact and case-sensitive, so "gear.ipt" maps to the Inventor part type
        /// while "gear.IPT" or any other extension returns null.
        /// </summary>
        private static string GetFileMimeType(string filePath)
        {
            if (System.IO.Path.GetExtension(filePath).Equals(".ipt"))
            {
                return "application/vnd.autodesk.inventor.part";
            }
            return null;
        }

        /// <summary>
        /// Returns the extension without its dot; for example "gear.ipt" gives "ipt", and a name
        /// with no extension gives "".
        /// </summary>
        private static string GetFileType(string fileName)
        {
            return System.IO.Path.GetExtension(fileName).Replace(".","");
        }
        /// <summary>
        /// Creates work-in-progress records for one file before its bytes are uploaded. For an
        /// update it attaches a new version to the existing lineage. Otherwise it sends a new
        /// lineage in the destination folder along with the version. It returns the lineage,
        /// version and storage URNs assigned by the server, which is the same metadata shape that
        /// UploadFileWithMeta reads from _invFileMetaData.
        /// </summary>
        public async Task<WIPFileMetaData> CreateWIPObjects(FileToUploadInfo fileToUploadInfo)
        {
            var filename = fileToUploadInfo._filename;
            var lineage = fileToUploadInfo._update ? fileToUploadInfo._lineage : null;
            var aVersionedFile = new VersionedFile
            {
                TempUrn = "tempVersionUrn",
                Title = filename,
                Name = filename,
                FileType = GetFileType(filename),
                MimeType = GetFileMimeType(filename),
                StorageType = StorageType.Oss,
                LineageUrn = lineage,
            };

            Lineage aLineage = null;
            // Lineage stays null for updates, so the request then carries only the versioned file,
            // tied to its lineage by LineageUrn.
            if (!fileToUploadInfo._update)
            {
                var folder = fileToUploadInfo._destination._folderUrn;
                aLineage = new Lineage
                {
                    TempUrn = "tempLineageUrn",
                    ParentFolderUrn = folder,
                    Title = filename,
                };
            }

            var req = new CreateVersionedFilesRequest()
            {
                VersionsAndLineages = new List<VersionAndLineage>()
                {
                    new VersionAndLineage
                    {
                        Lineage = aLineage,
                        VersionedFile = aVersionedFile,
                    }
                }
            };
            var response = await WIPDmClient.CreateVersionedFiles(req).ConfigureAwait(false);
            // First() throws if the response holds no entries. Only the first entry is read,
            // matching the single entry sent.
            var newItem = response.Body.LineageAndVersions.First().VersionedFile;
            lineage = newItem.LineageUrn;
            var versionUrn = newItem.Urn;
            var storageUrn = newItem.StorageUrn;
            return new WIPFileMetaData { LineageUrn = lineage, VersionUrn = versionUrn, StorageUrn = storageUrn };
        }
        /// <summary>
        /// Completes a file whose version and storage were created in advance, such as by
        /// CreateWIPObjects. It uploads into the existing storage URN, commits the version, and
        /// then writes the MIME type and size back onto the versioned file. On any failure it
        /// clears the prepared metadata through CloudService and returns null.
        /// </summary>
        public async Task<UploadedFileInfo> UploadFileWithMeta(FileToUploadInfo fileInfo, ProgCallback progressCallback, Action<string, Exception> errorReport)
        {
            LogFile.Log("Upload STARTED");
            string filePath = fileInfo._fullFileName;
            WIPFileMetaData invFileMetaData = fileInfo._invFileMetaData;
            var fileSize = new System.IO.FileInfo(filePath).Length;

            string storageUrn;
            string versionUrn;

            // storageUrn, versionUrn both exists
            {
                storageUrn = invFileMetaData.StorageUrn;
                versionUrn = invFileMetaData.VersionUrn;
                try
                {
                    await UploadToStorage(filePath, storageUrn,
                        (val) =>
                        {
                            progressCallback(Category.UploadingToSpace, 1.0 * val / fileSize);
                        });
                }
                catch (Exception e)
                {
                    // Clearing the metadata means a later attempt cannot reuse these URNs from
                    // fileInfo.
                    CloudService.ClearWIPFileMetaData(fileInfo._invFileMetaData);
                    errorReport(null,e);
                    return null;
                }
                progressCallback(Category.WipdmManipulation, 0.0);
            }

            try
            {
                // Commits the pre-created version. The fetch and update that follow rely on it
                // being committed, and all three calls use CancellationToken.None.
                await WIPDmClient.AggregateEntities(
                    new AggregateEntitiesRequest
                    {
                        Entities = new List<AggregateEntity>
                        {
                            new AggregateEntity
                            {
                                EntityUrn = versionUrn,
                                Operations = new List<Operation> { new Operation { Action = Autodesk.WipDm.Client.Entities.Action.Commit }, },
                            },
                        },
                    },
                    CancellationToken.None).ConfigureAwait(false);
                var getResponse = await WIPDmClient.GetVersionedFile(
                    new GetVersionedFileRequest { Urn = versionUrn },
                    CancellationToken.None).ConfigureAwait(false);
                // Rebuilds the versioned file and lineage from the server's current state, so the
                // update sends back every field unchanged except MIME type and size.
                var vl = new VersionAndLineage { VersionedFile = getResponse.Body.VersionedFile, Lineage = getResponse.Body.Lineage, };
                vl.VersionedFile.MimeType = GetFileMimeType(filePath);
                vl.VersionedFile.FileSize = fileSize;
                await WIPDmClient.UpdateVersionedFiles(
                    new UpdateVersionedFilesRequest
                    {
                        VersionedFileDetail = new VersionedFileDetail { LineageAndVersions = new List<VersionAndLineage> { vl, }, },
                    },
                    CancellationToken.None).ConfigureAwait(false);
                LogFile.Log("Upload ENDED");
                progressCallback(Category.WipdmManipulation, 1.0);
                return new UploadedFileInfo { UploadedFileMetaData = invFileMetaData, NewLineage = true };
            }
            catch (Exception e)
            {
                CloudService.ClearWIPFileMetaData(fileInfo._invFileMetaData);
                errorReport(null,e);               
                return null;
            }
        }


        /// <summary>
        /// Finds the f3d file derived from a file lineage. It gathers every version URN of the
        /// lineage, then queries one level of DependsOn relationships backwards from all of them,
        /// limited to versions. It returns the first f3d whose lineage property
        /// fusion.NonFusionCAD.Key equals DerivedF3dGuid, ignoring case.
        /// </summary>
        public async Task<VersionedFileItem> QueryF3DFile(WIPFileMetaData invFileMetaData, Action<CloudServiceResult, Exception> errorReport)
        {
            try
            {
                var getLineageResponse = await WIPDmClient.GetLineageVersions(
                new GetLineageVersionsRequest { Urn = invFileMetaData.LineageUrn },
                    CancellationToken.None).ConfigureAwait(false);

                var usedVersions = getLineageResponse.Body.Versions;
                // A HashSet removes repeated version URNs before they are used as start nodes.
                var searchFrom = new HashSet<string>();
                foreach (var uv in usedVersions)
                {
                    searchFrom.Add(uv.Urn);
                }

                var response = await WIPDmClient.QueryRelationships(new QueryRelationshipsRequest
                {
                    Query = new RelationshipQuery
                    {
                        Algorithm = RelationshipQueryAlgorithm.BreadthFirst,
                        Direction = RelationshipQueryDirection.Backwards,
                        Recursion = 1, // direct dependencies
                        RelationshipTypes = new List<RelationshipType> { RelationshipType.DependsOn, },
                        StartNodeUrns = searchFrom,
                        EntityTypes = new List<EntityType> { EntityType.V, }
                    },
                },
                CancellationToken.None);

                foreach (var vl in response.Body.VersionedFiles)
                {
                    if (vl.VersionedFile.FileType.Equals("f3d"))
                    {
                        var keyValue = vl.Lineage.GetProperty("fusion.NonFusionCAD.Key");
                        // Entries without the property are skipped; the GUID comparison is ordinal
                        // and ignores case.
                        if (keyValue.HasValue && keyValue.Value.Value.Equals(invFileMetaData.DerivedF3dGuid, StringComparison.OrdinalIgnoreCase))
                        {
                            // The returned item points at the tip version of the matching f3d
                            // lineage, not at the version found by the relationship query.
                            return new VersionedFileItem
                            {
                                VersionUrn = vl.Lineage.TipVersionUrn,
                                LineageUrn = vl.Lineage.Urn,
                                FileType = vl.VersionedFile.FileType,
                                Text = vl.Lineage.Title,
                            };
                        }
                    }
                }
                // No match is reported as a missing object with a null exception, which is
                // distinct from the exception paths below.
                errorReport?.Invoke(CloudServiceResult.IsWipObjectMissing, null);
                return null;
            }
            catch (WipDmException wde)
            {
                // Only the LIN_NOT_FOUND code counts as missing here; any other service error is
                // reported as WipDmError.
                if (String.Equals(wde.WipDmError.ErrorCode, "LIN_NOT_FOUND", StringComparison.OrdinalIgnoreCase))
                {
                    errorReport?.Invoke(CloudServiceResult.IsWipObjectMissing, wde);
                    return null;
                }
                errorReport?.Invoke(CloudServiceResult.WipDmError, wde);
                return null;
            }
            catch (Exception ex)
            {
                errorReport?.Invoke(CloudServiceResult.DefaultError, ex);
                return null;
            }
        }
        /// <summary>
        /// Has no error handling: service exceptions propagate, and the caller decides how to
        /// report them.
        /// </summary>
        public async Task<GetVersionedFileInfo> GetVersionedFileInfo(string versionFileUrn)
        {
            var resp = await WIPDmClient.GetVersionedFile(
                new GetVersionedFileRequest { Urn = versionFileUrn },
                CancellationToken.None).ConfigureAwait(false);
            return resp.Body;
        }
        /// <summary>
        /// The null-conditional chain covers a missing body or lineage, but exceptions from the
        /// fetch still propagate to the caller.
        /// </summary>
        public async Task<string> GetVersionedFileParentFolderUrn(string versionFileUrn)
        {
            var info = await GetVersionedFileInfo(versionFileUrn).ConfigureAwait(false);
            return info?.Lineage?.ParentFolderUrn;
        }
        /// <summary>
        /// Maps one version to a VersionedFileItem, taking size, type and storage from the version
        /// and the URNs, parent and title from its lineage. A missing lineage or version code is
        /// reported as IsWipObjectMissing; other failures go to WipDmError or DefaultError. Every
        /// failure returns null.
        /// </summary>
        public async Task<VersionedFileItem> QueryFileVersion(string fileVersionUrn, Action<CloudServiceResult, Exception> errorReport)
        {
            try
            {
                var info = await GetVersionedFileInfo(fileVersionUrn);

                var versionedFile = info.VersionedFile;
                var lineage = info.Lineage;
                return new VersionedFileItem
                {
                    FileSize = versionedFile.FileSize,
                    FileType = versionedFile.FileType,
                    LineageUrn = lineage.Urn,
                    VersionUrn = versionedFile.Urn,
                    StorageUrn = versionedFile.StorageUrn,
                    ParentUrn = lineage.ParentFolderUrn,
                    Text = lineage.Title,
                };
            }
            catch (WipDmException wde)
            {
                var error = wde.WipDmError;
                if ((String.Equals(error.ErrorCode, "LIN_NOT_FOUND", StringComparison.OrdinalIgnoreCase)) ||
                    (String.Equals(error.ErrorCode, "VER_DOES_NOT_EXIST", StringComparison.OrdinalIgnoreCase)))
                {
                    errorReport(CloudServiceResult.IsWipObjectMissing, wde);
                    return null;
                }

                errorReport(CloudServiceResult.WipDmError, wde);
                return null;
            }
            catch (Exception ex)
            {
                errorReport(CloudServiceResult.DefaultError, ex);
                return null;
            }
        }
        /// <summary>
        /// Resolves the lineage's tip version, then reuses QueryFileVersion. Errors inside
        /// QueryFileVersion are reported there and come back as null, so this catch only sees
        /// failures from the lineage fetch.
        /// </summary>
        public async Task<VersionedFileItem> QueryFileTipVersion(string fileLineageUrn, Action<CloudServiceResult,Exception> errorReport)
        {
            try
            {
                var req = new GetLineageRequest { Urn = fileLineageUrn };
                var resp = await WIPDmClient.GetLineage(req, CancellationToken.None).ConfigureAwait(false);
                var lineage = resp.Body.Lineage;

                string fileVersionUrn = lineage.TipVersionUrn;

                return await QueryFileVersion(fileVersionUrn, errorReport);
            }
            catch (WipDmException wde)
            {
                var error = wde.WipDmError;
                if ( (String.Equals(error.ErrorCode, "LIN_NOT_FOUND", StringComparison.OrdinalIgnoreCase)) ||
                    (String.Equals(error.ErrorCode, "VER_DOES_NOT_EXIST", StringComparison.OrdinalIgnoreCase)) )
                {
                    errorReport(CloudServiceResult.IsWipObjectMissing, wde);
                    return null;
                }

                errorReport(CloudServiceResult.WipDmError, wde);
                return null;
            }
            catch (Exception ex)
            {
                errorReport(CloudServiceResult.DefaultError,ex);
                return null;
            }
        }

        /// <summary>
        /// Resolves the version to download (the tip when IsDownloadTipVersion is set, otherwise
        /// VersionUrn), then streams its storage object to FullFilePath. A null lookup result
        /// returns null without another report, because the lookup already called errorReport.
        /// </summary>
        public async Task<DownloadedFileInfo> DownloadFile(FileToDownloadInfo fileInfo, ProgCallback progressCallback, Action<CloudServiceResult, Exception> errorReport)
        {
            LogFile.Log("Download STARTED");
            progressCallback(Category.WipdmManipulation, 0.0);

            var serverFile = fileInfo.IsDownloadTipVersion ?
                await QueryFileTipVersion(fileInfo.LineageUrn, errorReport).ConfigureAwait(false) :
                await QueryFileVersion(fileInfo.VersionUrn, errorReport).ConfigureAwait(false);
            if (serverFile == null)
            {
                return null;
            }
            try
            {
                // A missing size becomes 0, and then every progress report is 0.0 until the final
                // 1.0; this avoids dividing by zero.
                var fileSize = serverFile.FileSize.GetValueOrDefault();
                string storageUrn = serverFile.StorageUrn;
                await DownloadFromStorage(fileInfo.FullFilePath, storageUrn,
                        (val) =>
                        {
                            progressCallback(Category.DownloadingToSpace, fileSize > 0 ? 1.0 * val / fileSize : 0.0);
                        }).ConfigureAwait(false);
                progressCallback(Category.DownloadingToSpace, 1.0);
                return new DownloadedFileInfo
                {
                    FullFilePath = fileInfo.FullFilePath,
                    IsWipFileMissing = false,
                    FileItem = serverFile,
                };
            }
            catch (Exception ex)
            {
                // Any failure in the transfer, including resolving the storage object, is reported
                // as StorageError.
                errorReport(CloudServiceResult.StorageError, ex);
                return null;
            }
        }
        /// <summary>
        /// Deletes the storage object behind storageUrn. An empty URN, or one that GetOssObject
        /// cannot resolve to an object, returns without any request.
        /// </summary>
        public void DeleteStorageItem(string storageUrn)
        {
            if (string.IsNullOrEmpty(storageUrn))
            {
                return;
            }
            OssObject ossObject = CloudService.GetOssObject(ForgeDmUrn.FromString(storageUrn));
            if (ossObject == null)
            {
                return;
            }

            var req = new DeleteObjectRequest
            {
                BucketKey = ossObject.Bucket,
                ObjectKey = ossObject.Key
            };
            StorageClient.DeleteObjectAsync(req);
        }
        /// <summary>
        /// Requests deletion of a single versioned file by URN; an empty URN returns without any
        /// request.
        /// </summary>
        public void DeleteCloudVersionItem(string versionUrn)
        {
            if (string.IsNullOrEmpty(versionUrn))
            {
                return;
            }
            WIPDmClient.DeleteVersionedFiles(
                new DeleteVersionedFilesRequest
                {
                    VersionedFileUrns = new HashSet<string> { versionUrn },
                });
        }

        /// <summary>
        /// Creates one folder under parentFolderUrn and returns its new URN. Empty inputs return
        /// null without a call or a report. A failure, including Single() throwing when the
        /// response does not hold exactly one folder, is passed to errorReport and null is
        /// returned.
        /// </summary>
        public async Task<string> CreateFolder(string folderName, string parentFolderUrn, Action<Exception> errorReport)
        {
            if (String.IsNullOrEmpty(folderName)||String.IsNullOrEmpty(parentFolderUrn))
            {
                return null;
            }
            var newFolder = new Folder
            {
                Name = folderName,
                Title = folderName,
                TempUrn = "urn:temp:folder",
                ParentFolderUrn = parentFolderUrn,
            };
            try
            {
                var response = await
                     WIPDmClient.CreateFolders(new CreateFoldersRequest() { Folders = new[] { newFolder } });
                return response.Body.Single().Urn;
            }
            catch (Exception e)
            {
                errorReport(e);
            }
            return null;
        }
    }
}
