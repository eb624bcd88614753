/*
 * Saves a tutorial to local disk. It assigns a client id if one is missing, creates the tutorial's
 * folders, writes a default thumbnail when none is set, recomputes the size and writes the
 * tutorial as JSON. The static SaveTutorial checks only Product, Release and Lang before running
 * these steps in a fixed order.
 */
using System.IO;
using AddinNETFramework.Utility;


namespace InteractiveTutorial
{
    class TutorialWriter
    {
        private const string jsonExt = ".json";
        private const string zipExt = ".zip";
        private const string error = "error";

        private string m_tutorialRootDir;
        private DataContracts.Tutorial m_tutorial;

        internal TutorialWriter(DataContracts.Tutorial tutorial)
        {
            m_tutorial = tutorial;
        }

        public static bool SaveTutorial(DataContracts.Tutorial tutorial)
        {
            if (!IsValid(tutorial)) return false;

            var tutorialWriter = new TutorialWriter(tutorial);
            tutorialWriter.SaveTutorial();

            return true;
        }

        /// <summary>
        /// Order matters here: the id must exist before any path uses it, the thumbnail is written
        /// before sizing so that it is counted, and the size is set before the manifest so that the
        /// written JSON carries it.
        /// </summary>
        private void SaveTutorial()
        {
            InitClientId();
            InitTutorialDirectories();
            VerifyThumbnail();
            UpdateSize();
            WriteManifestFile();
        }

        private static bool IsValid(DataContracts.Tutorial tutorial) 
        {
            if (tutorial.Product == null || tutorial.Release == null || tutorial.Lang == null) return false;

            return true;
        }

        internal void InitClientId()
        {
            // An existing Id is kept, so repeated saves write to the same folders and manifest.
            if (m_tutorial.Id != null) return;

            m_tutorial.Id = TEUtil.MakeClientId();
        }

        private void InitTutorialDirectories()
        {
            // Initialize the local tutorials root directory
            m_tutorialRootDir = TEUtil.MakeTutorialPath(m_tutorial.Product, m_tutorial.Release, m_tutorial.Lang, null);

            // Initialize the tutorial with the "tutorial id" directory
            string tutorialPath = Path.Combine(m_tutorialRootDir, m_tutorial.Id);
            if (!Directory.Exists(tutorialPath)) Directory.CreateDirectory(tutorialPath);

            // Initialize the tutorial model directory
            string tutorialModelPath = Path.Combine(tutorialPath, "TutorialModelPath");
            if (!Directory.Exists(tutorialModelPath)) Directory.CreateDirectory(tutorialModelPath);

            // Initialize the tutorial video directory
            string tutorialVideoPath = Path.Combine(tutorialPath, "Video");
            if (!Directory.Exists(tutorialVideoPath)) Directory.CreateDirectory(tutorialVideoPath);
        }

        private void VerifyThumbnail()
        {
            // Only an unset thumbnail is replaced; the stored value is a path relative to the
            // tutorials root, while the PNG file goes into the tutorial's own folder.
            if (m_tutorial.Thumbnail == null || m_tutorial.Thumbnail == string.Empty) 
            {
                m_tutorial.Thumbnail = $"/{m_tutorial.Product}/{m_tutorial.Release}/{m_tutorial.Lang}/{m_tutorial.Id}/Thumbnail.png";
                
                string tutorialThumbnailPath = Path.Combine(TEUtil.MakeTutorialPath(m_tutorial.Product, m_tutorial.Release, m_tutorial.Lang, m_tutorial.Id), "Thumbnail.png");
                Properties.TutorialAddinResources.DefaultThumbnail.Save(tutorialThumbnailPath, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        private void WriteManifestFile() 
        {
            // The manifest sits under the root beside the tutorial's folder and is named by Id, so
            // Id X gives X.json next to folder X.
            string tutorialFile = Path.Combine(m_tutorialRootDir, m_tutorial.Id + jsonExt);
            string tutorialJson = JsonParser.Stringify(m_tutorial);
            File.WriteAllText(tutorialFile, tutorialJson);
        }

        private void UpdateSize()
        {
            // The JSON length is counted in characters and is taken before Size is updated, so it
            // reflects the previous Size value; the manifest lies outside the folder scanned
            // below, so it is not counted twice.
            long bytes = JsonParser.Stringify(m_tutorial).Length;
            
            // Calculate the total directory size
            string modelPath = TEUtil.MakeTutorialPath(m_tutorial.Product, m_tutorial.Release, m_tutorial.Lang, m_tutorial.Id);
            if (Directory.Exists(modelPath)) bytes += DirSize(new DirectoryInfo(modelPath));

            // convert bytes to MB
            m_tutorial.Size = ((double)bytes / 1000000);
        }

        /// <summary>
        /// Recursively sums the lengths of all files in the directory and all of its
        /// subdirectories.
        /// </summary>
        private static long DirSize(DirectoryInfo directory) 
        {    
            long size = 0;    
            FileInfo[] files = directory.GetFiles();
            
            foreach (FileInfo file in files) 
            {      
                size += file.Length;    
            }
            
            DirectoryInfo[] subdirectories = directory.GetDirectories();
            
            foreach (DirectoryInfo subdirectory in subdirectories) 
            {
                size+= DirSize(subdirectory);   
            }
            return size;  
        }
    }
}
