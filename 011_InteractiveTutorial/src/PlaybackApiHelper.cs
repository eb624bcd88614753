using System.IO;
using Inventor;
using InteractiveTutorial.DataContracts;

namespace InteractiveTutorial
{
    /// <summary>
    /// The document of the tutorial being played, and the model paths of its steps:
    /// "path&lt;model state&gt;", the model state being optional.
    /// </summary>
    internal class PlaybackApiHelper
    {
        private readonly InteractiveTutorialServer server;
        private Document tutorialDocument;

        internal PlaybackApiHelper(InteractiveTutorialServer server)
        {
            this.server = server;
        }

        internal Document GetTutorialDocument() => tutorialDocument;

        /// <summary>
        /// Opens the step's model, a path under the doc store, as the tutorial's document; a step
        /// without a model leaves none.
        /// </summary>
        internal void LoadStep(LoadStepData step)
        {
            string modelPath = GetPathWithoutModelState(step.DataPath ?? "").TrimStart('/', '\\');
            if (modelPath == string.Empty)
            {
                tutorialDocument = null;
                return;
            }
            string docStoreRoot = server.TEEventsHandler.TutorialsApiHelper.GetPlugInDocStorePath();
            tutorialDocument = server.InventorApplication.Documents.Open(Path.Combine(docStoreRoot, modelPath));
        }

        internal static string GetPathWithoutModelState(string path)
        {
            int start = path.IndexOf('<');
            return start < 0 ? path : path.Substring(0, start);
        }

        internal static string GetModelStateFromPath(string path)
        {
            int start = path.IndexOf('<');
            return start < 0 || !path.EndsWith(">") ? string.Empty : path.Substring(start + 1, path.Length - start - 2);
        }
    }
}
