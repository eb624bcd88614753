/*
 * Builds list queries for the tutorials service and enriches each returned entry with local state.
 * GetTutorialMetaData gets its query from GetTutorialsUrl, which turns the location, page, sort
 * order and filters into a path and query string. It then marks entries already in the local doc
 * store as downloaded, with their progress and size. For the user's own private tutorials it also
 * counts the people they are shared with. Network failures yield an empty list rather than an
 * exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using InteractiveTutorial.DataContracts;
using WebAppBridge.Messaging;

namespace InteractiveTutorial
{
    internal class FetchTutorialsBackendClient : GuidedTutorialsBackendClient
    {
        internal FetchTutorialsBackendClient() : base()
        {
        }

        internal TutorialMetaDataResponse GetTutorialMetaData(FetchTutorialsData fetchData)
        {
            string responseJson = GetTutorialMetaDataRequest(fetchData);

            TutorialMetaDataResponse tutorialMetaDataResponse = Json.Deserialize<TutorialMetaDataResponse>(responseJson);

            // Shared-with-me lists all private tutorials and then drops those authored by the
            // current user, so paging is handled here. If the first page holds fewer items than
            // the total, the query is repeated from offset 0 with a page size equal to the total.
            // For example, a total of 30 with a page of 10 leads to a second request for 30 items.
            // TotalCount is then reset to the filtered length.
            if (fetchData.Location == TutorialType.SharedWithMe)
            {
                tutorialMetaDataResponse = Json.Deserialize<TutorialMetaDataResponse>(responseJson);

                if (tutorialMetaDataResponse.TotalCount > tutorialMetaDataResponse.GTShortMetadataList.Length)
                {
                    fetchData.PageNumber = 0;
                    fetchData.PaginationSize = tutorialMetaDataResponse.TotalCount;
                    tutorialMetaDataResponse = Json.Deserialize<TutorialMetaDataResponse>(GetTutorialMetaDataRequest(fetchData));
                }

                tutorialMetaDataResponse.GTShortMetadataList = tutorialMetaDataResponse.GTShortMetadataList.Where(t => t.Author != InteractiveTutorialServer.Instance.AutodeskUser.UserName).ToArray();
                tutorialMetaDataResponse.TotalCount = tutorialMetaDataResponse.GTShortMetadataList.Length;
                responseJson = Json.Serialize(tutorialMetaDataResponse);
            }

            (tutorialMetaDataResponse.GTShortMetadataList).ToList().ForEach(t =>
            {
                Tutorial thisTutorial = InteractiveTutorialServer.Instance.DocStore.GetTutorial(t);

                if (thisTutorial != null)
                {
                    TutorialProgress thisTutorialProgress = InteractiveTutorialServer.Instance.DocStore.GetTutorialProgress(thisTutorial.Id, thisTutorial.Product, thisTutorial.Release, thisTutorial.Lang);

                    t.Installed = "Downloaded";
                    // Progress is the last entry of CompletedSteps divided by the step count, e.g.
                    // 3 with 12 steps gives 0.25. It is 0 when there are no steps, no progress
                    // record, or no completed steps.
                    t.TutorialProgress = thisTutorial.Steps.Length > 0 && thisTutorialProgress != null && thisTutorialProgress.CompletedSteps.Length > 0 ? (double)thisTutorialProgress.CompletedSteps[thisTutorialProgress.CompletedSteps.Length - 1] / thisTutorial.Steps.Length : 0;
                }

                if (fetchData.Location == TutorialType.MyTutorials)
                {
                    if (t.Privacy == "Private")//this API Supports only Private.
                    {
                        var permissionsClient = new GetTutorialPermissionsClient();
                        // Makes one permissions request per listed private tutorial, and that call
                        // also saves the list into the matching local tutorial.
                        t.SharedWith = permissionsClient.GetSharedWith(t.Id).Length;
                    }
                }

                // Entries not found locally get size 0 and keep their deserialized Installed and
                // TutorialProgress values.
                t.Size = thisTutorial?.Size ?? 0;
            });
            return tutorialMetaDataResponse;
        }

        private string GetTutorialMetaDataRequest(FetchTutorialsData fetchData)
        {
            try
            {
                string url = GetTutorialsUrl(fetchData);
                HttpWebResponse httpWebResponse = Request(url, WebRequestMethods.Http.Get);

                if (httpWebResponse != null)
                {
                    using (StreamReader sr = new StreamReader(httpWebResponse.GetResponseStream()))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }    
            catch(WebException)
            {                
            }

            // An empty result in the shape GetTutorialMetaData deserializes, returned on a null
            // response or a WebException.
            return "{\"TotalCount\":0,\"GTShortMetadataList\":[]}";
        }

        private string GetProductReleaseParam()
        {
            try
            {
                List<string> releases = new List<string>();
                int version = int.Parse(InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetVersion());
                // Adds one entry per release from 2017 through the host's version, e.g. version
                // 2019 gives "INVNTOR:2017,INVNTOR:2018,INVNTOR:2019"; a version below 2017 gives
                // an empty string.
                for (int release = 2017; release <= version; release++)
                {
                    releases.Add($"INVNTOR:{release}");
                }

                return string.Join(",", releases);
            }
            catch
            {
                // Used when the version cannot be read or parsed.
                return $"INVNTOR:2017,INVNTOR:2018,INVNTOR:2019,INVNTOR:2020,INVNTOR:2021,INVNTOR:2022,INVNTOR:2023,INVNTOR:2024";
            }
        }

        private string GetTutorialsUrl(FetchTutorialsData fetchData)
        {
            // The offset counts items, not pages: page 2 with a page size of 20 starts at item 40.
            int offset = fetchData.PaginationSize * fetchData.PageNumber;
            string url = $"{GetBaseUrl()}/ShortMetadata/List/{fetchData.PaginationSize}/{offset}/{fetchData.SortBy}";

            var parameters = new Dictionary<string, string>()
            {
                {"upi_ProductLine_Release", GetProductReleaseParam() }
            };

            if (fetchData.Location == TutorialType.MyTutorials)
            {
                parameters["UserName"] = InteractiveTutorialServer.Instance.AutodeskUser.UserName;
            }

            if (fetchData.Location == TutorialType.Community)
            {
                parameters["Privacy"] = "Public";
            }

            if (fetchData.Location == TutorialType.SharedWithMe)
            {
                parameters["Privacy"] = "Private";
            }

            // When GetSkillLevels returns nothing because All was selected, the key is still sent,
            // with an empty value.
            if (fetchData.SkillLevel.Length > 0)
            {
                parameters["SkillLevel"] = string.Join(",", GetSkillLevels(fetchData.SkillLevel));
            }

            if (fetchData.Langauges.Length > 0)
            {
                parameters["Language"] = string.Join(",", fetchData.Langauges);
            }

            if (fetchData.Keywords != string.Empty)
            {
                parameters["Keyword"] = fetchData.Keywords;
            }

            // Always true, because the release parameter is always added. Values are URL-escaped.
            if (parameters.Count > 0)
            {
                var query = string.Join("&", parameters.Select(kv => kv.Key + "=" + Uri.EscapeDataString(kv.Value)).ToArray());
                url = string.Format("{0}?{1}", url, query);
            }

            return url;
        }

        /// <summary>
        /// Maps UI skill levels to service labels, some covering two labels. All anywhere in the
        /// list returns an empty array at once, discarding labels already collected.
        /// </summary>
        private string[] GetSkillLevels(SkillLevel[] skillLevels)
        {
            List<string> levels = new List<string>();
            foreach (SkillLevel skillLevel in skillLevels)
            {
                switch (skillLevel)
                {
                    case SkillLevel.All:
                        return new string[] { }; // Skip the parameter altogether if all supported
                    case SkillLevel.Basic:
                        levels.AddRange(new string[] { "Basic", "Novice" });
                        break;
                    case SkillLevel.Intermediate:
                        levels.AddRange(new string[] { "Advanced", "Intermediate" });
                        break;
                    case SkillLevel.QuickStart:
                        levels.AddRange(new string[] { "QuickStart" });
                        break;
                }
            }

            return levels.ToArray();
        }
    }
}
