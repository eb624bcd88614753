/*
 * Builds the OnFetchTutorialsChange event that answers a tutorial list request. Depending on the
 * requested location, it lists local tutorials, backend results, or backend results merged with
 * the user's own local tutorials. Local tutorials from DocStore are converted into the metadata
 * shape the backend returns, so both kinds can share one list. Listed entries that have a local
 * copy then take their title, description, skill and thumbnail from that copy, and a differing
 * status is written to the local file. The result is serialized under metadata, together with a
 * requiresProcessing flag.
 */
using System.Linq;
using WebAppBridge.Events;
using WebAppBridge.Messaging;
using InteractiveTutorial.DataContracts;
using InteractiveTutorial.Utility;

namespace InteractiveTutorial.EventPayloads
{
    internal class OnFetchTutorialsChangePayload : AppEvent<FetchTutorialsData>
    {
        internal OnFetchTutorialsChangePayload(FetchTutorialsData fetchData)
            : base("OnFetchTutorialsChange")
        {
            // Installed skips the backend entirely. It keeps the local tutorials whose author
            // differs from the current user's name, resets TotalCount to that count and sets
            // requiresProcessing to true.
            if (fetchData.Location == TutorialType.Installed)
            {
                var localTutorials = GetLocalTutorials();
                var installedTutorials = localTutorials.GTShortMetadataList
                    .Where(t => t.Author != InteractiveTutorialServer.Instance.AutodeskUser.UserName)
                    .ToList();

                localTutorials.GTShortMetadataList = installedTutorials.ToArray();
                localTutorials.TotalCount = installedTutorials.Count;
                data["metadata"] = Json.Serialize(localTutorials);
                data["requiresProcessing"] = Json.Serialize(true);
                return;
            }

            // Every other location queries the backend with the same filters. The call returns its
            // result directly, inside the constructor.
            var fetchClient = new FetchTutorialsBackendClient();

            var metadata = fetchClient.GetTutorialMetaData(fetchData);

            var publicTutorials = metadata.GTShortMetadataList.ToList();
            // For MyTutorials, the user's own local tutorials are added when their cloud id is
            // empty or absent from the backend ids, and each one raises TotalCount by one. For
            // example, a backend count of 5 plus 2 local tutorials, one already listed, gives 6
            // entries and a count of 6.
            if (fetchData.Location == TutorialType.MyTutorials)
            {
                var myLocalTutorials = GetLocalTutorials().GTShortMetadataList
                    .Where(t => t.Author == InteractiveTutorialServer.Instance.AutodeskUser.UserName)
                    .ToList();
                var myTutorials = metadata.GTShortMetadataList.ToList();
                myLocalTutorials.ForEach(local =>
                {
                    if (local.Id == "" ||
                        !myTutorials.Any(cloud => cloud.Id == local.Id))
                    {
                        myTutorials.Add(local);
                        metadata.TotalCount++;
                    }
                });

                publicTutorials = myTutorials;
            }

            publicTutorials.ForEach(t =>
            {
                // The lookup uses the entry's product line, release, language and client id.
                // Entries with no matching local file are left as they are.
                var tutorial = InteractiveTutorialServer.Instance.DocStore.GetTutorial(t);
                if (tutorial != null)
                {
                    // This is the best place to make sure our localized titles/descriptions are used 
                    // while we wait for cloud to republish all tutorials.
                    // Specifically fixing for 31.0PRE yes, but will also allow is to use localized names from all upcoming releases.
                    t.Title = t.Title != tutorial.Name ? tutorial.Name : t.Title;
                    // Each conditional yields the local value when the two differ and an equal
                    // value otherwise, so the local copy's description, skill and thumbnail are
                    // what get listed.
                    t.Description = t.Description != tutorial.Description ? tutorial.Description : t.Description;
                    t.Skill = t.Skill != tutorial.SkillLevel ? tutorial.SkillLevel : t.Skill;
                    t.Thumbnail = t.Thumbnail != tutorial.Thumbnail ? tutorial.Thumbnail : t.Thumbnail;

                    // Status goes the other way. The listed status is copied into the local
                    // tutorial and saved only when they differ, so unchanged entries cause no
                    // write.
                    if (t.Status != tutorial.Status)
                    {
                        tutorial.Status = t.Status;
                        TutorialWriter.SaveTutorial(tutorial);
                    }
                }
            });

            metadata.GTShortMetadataList = publicTutorials.ToArray();
            data["metadata"] = Json.Serialize(metadata);
            // True only for MyTutorials on this path.
            data["requiresProcessing"] = Json.Serialize(fetchData.Location == TutorialType.MyTutorials);
        }

        /// <summary>
        /// Turns every local tutorial of the current product into metadata, marked Private and
        /// Downloaded with zero downloads. The creation date fills all three date fields. Id holds
        /// the cloud id and ClientID holds the local id.
        /// </summary>
        private TutorialMetaDataResponse GetLocalTutorials()
        {
            var product = InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetProduct();
            var localTutorials = InteractiveTutorialServer.Instance.DocStore.GetTutorials(product);

            var localTutorialMeta = new TutorialMetaDataResponse
            {
                GTShortMetadataList = localTutorials.Select(t =>
                {
                    // Loads the user settings file once for each tutorial.
                    var progress = InteractiveTutorialServer.Instance.DocStore.GetTutorialProgress(t.Id, t.Product, t.Release, t.Lang);
                    var meta = new TutorialMetadata
                    {
                        Id = t.CloudId,
                        Title = t.Name,
                        Description = t.Description,
                        Author = t.CreatorName,
                        DateCreated = t.CreatedOn,
                        LastModifiedDate = t.CreatedOn,
                        ClientCreationDate = t.CreatedOn,
                        ClientID = t.Id,
                        Privacy = "Private",
                        SharedDate = "",
                        Thumbnail = t.Thumbnail,
                        Skill = t.SkillLevel,
                        Language = LanguageDescriptions.GetDescription(t.Lang),
                        Downloads = 0,
                        Status = t.Status,
                        Upi_line = t.Product,
                        Upi_release = t.Release,
                        ReadOnly = t.ReadOnly,
                        Topics = t.Topics,
                        Installed = "Downloaded"
                    };
                    meta.Size = t.Size.HasValue ? t.Size.Value : 0d;
                    meta.SharedWith = t.SharedWith != null ? t.SharedWith.Length : 0;
                    // Progress is the last recorded completed step divided by the step count; for
                    // example, completed [1, 3] of 4 steps gives 0.75. It is 0 when there is no
                    // progress entry, no steps or no completed steps.
                    meta.TutorialProgress = progress != null && t.Steps.Length != 0 && progress.CompletedSteps.Length != 0
                        ? (double)progress.CompletedSteps[progress.CompletedSteps.Length - 1] / t.Steps.Length
                        : 0d;
                    return meta;
                }).ToArray()
            };
            localTutorialMeta.TotalCount = localTutorialMeta.GTShortMetadataList.Length;
            return localTutorialMeta;
        }
    }
}
