/*
 * Keeps tutorials and per-user settings as JSON files on an injected file system, laid out as
 * root/product line/release/language code. Tutorial files are named by client id, and the settings
 * file is named after the user. Every tutorial read goes through ReadTutorial, which drops files
 * without a cloud id and fills in defaults. Settings reads fall back to fresh defaults, which are
 * saved at once. Progress changes load the whole settings file, change one entry and save the file
 * again. A separate in-memory list flags tutorials being edited, and it is lost with the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Abstractions;
using InteractiveTutorial.Utility;
using InteractiveTutorial.DataContracts;
using WebAppBridge.Messaging;

namespace InteractiveTutorial.DocumentStore
{
    internal class DocStore
    {
        private readonly IFileSystem fileSystem;
        private readonly string rootPath;
        /// <summary>
        /// Client ids flagged through SetTutorialModified. The list is held only in memory and is
        /// never written to disk.
        /// </summary>
        private List<string> modifiedTutorials = new List<string>();
        private readonly string userName;

        /// <summary>
        /// Creates the current release/language folder up front. userName may be null; in that case
        /// UserName asks the server for the current user's name on every access.
        /// </summary>
        public DocStore(IFileSystem fileSystem, string rootPath, string currentReleaseAndLanguagePath, string userName = null)
        {
            this.fileSystem = fileSystem;
            this.rootPath = rootPath;

            EnsureReleaseAndLanguagePathExists(currentReleaseAndLanguagePath);

            this.userName = userName;
        }

        private string UserName => userName ?? InteractiveTutorialServer.Instance.AutodeskUser.UserName;

        /// <summary>
        /// Returns this user's stored settings for the product, release and language. It returns
        /// new defaults when the file is missing or cannot be read or deserialized. Those defaults
        /// are saved, so an unreadable file gets overwritten. The folder is created as a side
        /// effect through GetUserPath.
        /// </summary>
        internal UserSettings GetUserSettings(string productLine, string release, string langCode)
        {
            string userPath = GetUserPath(productLine, release, langCode);

            if (fileSystem.File.Exists(userPath))
            {
                try
                {
                    string json = fileSystem.File.ReadAllText(userPath);
                    var user = (UserSettings)Json.Deserialize(typeof(UserSettings), json);
                    // A null result from Deserialize throws here and lands in the catch. A missing
                    // id is filled with the user name, because SaveUserSettings names the file
                    // from Id.
                    if (user.Id == null)
                        user.Id = UserName;

                    return user;
                }
                catch (Exception)
                {
                    // Unable to read existing settings so we will return a new settings object
                }
            }

            return CreateUserSettings(productLine, release, langCode);
        }

        /// <summary>
        /// Builds default settings with an empty email and no started tutorials, and saves them
        /// immediately. DocstorePath records the folder that SaveUserSettings writes to.
        /// </summary>
        internal UserSettings CreateUserSettings(string productLine, string release, string langCode)
        {
            var releaseAndLang = GetReleaseAndLanguagePath(productLine, release, langCode);
            EnsureReleaseAndLanguagePathExists(releaseAndLang);

            var tutorialLanguage = InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetLanguage(true);

            var languages = new List<Language>();
            languages.Add(new Language { Val = "ENU", Text = "English" });
            // English is always the first entry. The tutorial language is added as a second entry
            // only when it is not ENU, so an ENU tutorial language yields one entry.
            if (tutorialLanguage != "ENU")
            {
                languages.Add(new Language { Val = tutorialLanguage, Text = LanguageDescriptions.GetDescription(tutorialLanguage) });
            }

            var user = new UserSettings
            {
                Id = UserName,
                Email = string.Empty,
                StartedTutorials = new TutorialProgress[] { },
                DocstorePath = releaseAndLang,
                PersistedSettings = new PersistedSettings
                {
                    Type = new TutorialType[] { },
                    SkillLevel = new SkillLevel[] { },
                    Language = languages.ToArray(),
                    SortBy = "Title",
                    ResultsPerPage = 90,
                    ViewType = "block"
                }

            };

            SaveUserSettings(user);
            return user;
        }

        /// <summary>
        /// Writes DocstorePath/Id.json and replaces any existing file. It uses the DocstorePath
        /// stored in the settings, not the folder they were read from.
        /// </summary>
        internal void SaveUserSettings(UserSettings user)
        {
            string serialized = Json.Serialize(typeof(UserSettings), user);
            var userFile = fileSystem.Path.Combine(user.DocstorePath, user.Id + ".json");
            fileSystem.File.WriteAllText(userFile, serialized);
        }

        /// <summary>
        /// Collects every readable tutorial for one product line across all of its release and
        /// language folders. A missing product folder gives an empty array. Files for which
        /// ReadTutorial returns null are skipped.
        /// </summary>
        internal Tutorial[] GetTutorials(string upi_line)
        {
            var tutorials = new List<Tutorial>();

            var productLocation = fileSystem.Path.Combine(this.rootPath, upi_line);
            if (Directory.Exists(productLocation))
            {
                foreach (string releaseDir in Directory.EnumerateDirectories(productLocation))
                {
                    var releaseLocation = fileSystem.Path.Combine(productLocation, releaseDir);
                    foreach (var languageDir in Directory.EnumerateDirectories(releaseLocation))
                    {
                        var languageLocation = fileSystem.Path.Combine(releaseLocation, languageDir);
                        var tutorialFiles = Directory.EnumerateFiles(languageLocation);
                        foreach (var tutorialPath in tutorialFiles)
                        {
                            var tutorial = ReadTutorial(tutorialPath);
                            if (tutorial != null)
                            {
                                tutorials.Add(tutorial);
                            }
                        }
                    }
                }
            }

            return tutorials.ToArray();
        }

        /// <summary>
        /// Finds a tutorial by client id among all local tutorials of the current product, scanning
        /// them through the server's shared DocStore. A null id or no match returns null.
        /// </summary>
        internal Tutorial GetTutorial(string clientId)
        {
            if (clientId == null)
                return null;

            var upi_line = InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetProduct();
            var tutorial = InteractiveTutorialServer.Instance.DocStore.GetTutorials(upi_line).FirstOrDefault(t => t.Id == clientId);
            return tutorial;
        }

        /// <summary>
        /// Finds the file from the metadata's product line, release and client id, turning the
        /// language description back into a code. Metadata built by GetLocalTutorials through
        /// GetDescription therefore maps back to its original folder.
        /// </summary>
        internal Tutorial GetTutorial(TutorialMetadata metadata)
        {
            if (metadata == null)
                return null;

            var upi_line = metadata.Upi_line;
            var upi_release = metadata.Upi_release;
            var langCode = LanguageDescriptions.GetCode(metadata.Language);

            return GetTutorial(upi_line, upi_release, langCode, metadata.ClientID);
        }

        /// <summary>
        /// Reads root/productLine/release/langCode/id.json. Returns null if the file is missing or
        /// ReadTutorial rejects it.
        /// </summary>
        private Tutorial GetTutorial(string productLine, string release, string langCode, string id)
        {
            string tutorialPath = fileSystem.Path.Combine(
                rootPath,
                productLine,
                release,
                langCode,
                id + ".json"
            );

            return ReadTutorial(tutorialPath);
        }

        /// <summary>
        /// marks the tutorial as dirty. We dont want to over-write the tutorial when a new event comes in, so prevent this from reading the regular tutorial
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="isModified"></param>
        internal void SetTutorialModified(string clientId, bool isModified)
        {
            // Both adding and removing check membership first. Each client id appears at most
            // once, and repeating a call with the same flag changes nothing.
            if (isModified && !modifiedTutorials.Contains(clientId))
                modifiedTutorials.Add(clientId);

            if (!isModified && modifiedTutorials.Contains(clientId))
                modifiedTutorials.Remove(clientId);
        }

        /// <summary>
        /// True while a client id is flagged. The flag is not kept across DocStore instances.
        /// </summary>
        internal bool IsTutorialModified(string clientId)
        {
            return modifiedTutorials.Contains(clientId);
        }

        /// <summary>
        /// Returns null for a missing file, a null deserialization result or a tutorial with no
        /// cloud id. Otherwise it normalizes the tutorial: Steps is never null, each step's sketch,
        /// model and video paths become empty strings instead of null, and a size and a thumbnail
        /// are always set.
        /// </summary>
        private Tutorial ReadTutorial(string tutorialPath)
        {
            if (!fileSystem.File.Exists(tutorialPath))
                return null;

            string json = fileSystem.File.ReadAllText(tutorialPath);
            var tutorial = (Tutorial)Json.Deserialize(typeof(Tutorial), json);
            if (tutorial == null || tutorial.CloudId == null)
                return null;

            tutorial.Steps = tutorial.Steps != null ? tutorial.Steps : new Step[] { };
            foreach (Step step in tutorial.Steps)
            {
                if (step.StepProps.DefaultActiveSketchName == null)
                    step.StepProps.DefaultActiveSketchName = "";
                if (step.StepProps.TutorialModelPath == null)
                    step.StepProps.TutorialModelPath = "";
                if (step.StepProps.VideoPath == null)
                    step.StepProps.VideoPath = "";
            }
            // Default size to 1 cm for old tutorials
            if (!tutorial.Size.HasValue)
                tutorial.Size = 0.01;

            // Null, empty, and any path ending in default_Thumbnail.png all collapse to the same
            // root value.
            if (tutorial.Thumbnail == null || tutorial.Thumbnail == string.Empty || tutorial.Thumbnail.EndsWith("default_Thumbnail.png"))
                tutorial.Thumbnail = "/default_Thumbnail.png"; // This will trigger the image to default in the UI

            return tutorial;
        }

        /// <summary>
        /// Reloads the settings file on each call and returns the tutorial's entry, or null if
        /// there is none. SingleOrDefault throws if two entries share the id.
        /// </summary>
        internal TutorialProgress GetTutorialProgress(string tutorialId, string productLine, string release, string langCode)
        {
            return GetUserSettings(productLine, release, langCode).StartedTutorials
                .SingleOrDefault(item => item.TutorialId == tutorialId);
        }

        /// <summary>
        /// Records one completed step. With no entry, a new entry holding just this step is
        /// appended and saved. Otherwise the step is appended only if absent: completing 3 after
        /// [1, 2] stores [1, 2, 3], while completing 2 again saves nothing.
        /// </summary>
        internal void CompleteTutorialStep(string tutorialId, string productLine, string release, string langCode, int stepNumber)
        {
            UserSettings settings = GetUserSettings(productLine, release, langCode);
            TutorialProgress progress = GetTutorialProgress(tutorialId, productLine, release, langCode);

            if (progress == null)
            {
                progress = new TutorialProgress();
                progress.TutorialId = tutorialId;
                progress.CompletedSteps = new[] { stepNumber };

                settings.StartedTutorials = settings.StartedTutorials.Append(progress).ToArray();

                SaveUserSettings(settings);
            }
            else
            {
                if (!progress.CompletedSteps.Contains(stepNumber))
                {
                    progress.CompletedSteps = progress.CompletedSteps.Append(stepNumber).ToArray();
                    // progress comes from a second load inside GetTutorialProgress, not from
                    // settings. It must be copied into settings before saving, or the new step
                    // would be lost.
                    SetTutorialProgress(tutorialId, settings, progress);
                    SaveUserSettings(settings);
                }
            }
        }

        /// <summary>
        /// Resets progress to no completed steps by replacing the existing entry. If the tutorial
        /// has no entry yet, nothing is added, but the settings are still saved.
        /// </summary>
        internal void RestartTutorial(string tutorialId, string productLine, string release, string langCode)
        {
            UserSettings settings = GetUserSettings(productLine, release, langCode);

            var progressItem = new TutorialProgress
            {
                TutorialId = tutorialId,
                CompletedSteps = new int[0] { }
            };
            SetTutorialProgress(tutorialId, settings, progressItem);
            SaveUserSettings(settings);
        }

        /// <summary>
        /// Replaces the first entry with a matching id in place. The array is unchanged when no
        /// entry matches.
        /// </summary>
        private void SetTutorialProgress(string tutorialId, UserSettings settings, TutorialProgress progress)
        {
            for (int i = 0; i < settings.StartedTutorials.Length; i++)
            {
                if (settings.StartedTutorials[i].TutorialId == tutorialId)
                {
                    settings.StartedTutorials[i] = progress;
                    break;
                }
            }
        }

        private void EnsureReleaseAndLanguagePathExists(string releaseAndLanguagePath)
        {
            if (!fileSystem.Directory.Exists(releaseAndLanguagePath))
            {
                fileSystem.Directory.CreateDirectory(releaseAndLanguagePath);
            }
        }

        private string GetReleaseAndLanguagePath(string productLine, string release, string langCode)
        {
            return fileSystem.Path.Combine(rootPath, productLine, release, langCode);
        }

        /// <summary>
        /// Builds root/product/release/lang/UserName.json and creates the folder if needed, so even
        /// a settings read can create directories.
        /// </summary>
        private string GetUserPath(string productLine, string release, string langCode)
        {
            string releaseAndLang = GetReleaseAndLanguagePath(productLine, release, langCode);
            EnsureReleaseAndLanguagePathExists(releaseAndLang);

            var fileName = UserName + ".json";

            return fileSystem.Path.Combine(releaseAndLang, fileName);
        }
    }
}
