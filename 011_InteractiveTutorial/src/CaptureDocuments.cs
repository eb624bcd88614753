/*
 * Copies a tutorial step's model document and its dependency files into the tutorial's folder
 * tree, then records the copied path on that step. The static CopyDocuments builds an instance,
 * which runs in order: check required fields, create TutorialModelPath and a per-step subfolder,
 * copy the main file, copy the dependencies into a shared folder, and rewrite the step's
 * TutorialModelPath. The tutorial is saved through TutorialWriter only when every stage succeeds,
 * but the same object is returned in every case.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace InteractiveTutorial
{
    class CaptureDocuments
    {
        private const string TutorialModelPath = "TutorialModelPath";
        private const string SharedFiles = "SharedFiles";
        private const string TutorialFile = "TutorialFile";

        private string m_tutorialPath;
        private string m_tutorialModelPath;
        private string m_stepDir;
        private string m_tutorialFile;
        private DataContracts.Tutorial m_tutorial;
        private int m_stepNo;
        /// <summary>
        /// Zero-based index derived from the one-based stepNo; it names the step folder and indexes
        /// Steps, so stepNo 3 uses folder "2" and Steps[2].
        /// </summary>
        private int stepIndexNo;
        private DataContracts.ModelDocs m_modelDocs;

        internal CaptureDocuments(DataContracts.Tutorial tutorial, int stepNo, DataContracts.ModelDocs modelDocs)
        {
            m_tutorial = tutorial;
            m_stepNo = stepNo;
            stepIndexNo = stepNo - 1;
            m_modelDocs = modelDocs;
            m_tutorialFile = string.Empty;
        }

        public static DataContracts.Tutorial CopyDocuments(DataContracts.Tutorial tutorial, int stepNo, DataContracts.ModelDocs modelDocs)
        {
            var captureDocuments = new CaptureDocuments(tutorial, stepNo, modelDocs);
            if (!captureDocuments.CopyDocuments()) return tutorial;
            TutorialWriter.SaveTutorial(tutorial);
            return tutorial;
        }

        private bool CopyDocuments()
        {
            // Any exception from the file system or from indexing Steps ends the run with false;
            // files copied before that point stay on disk, and the tutorial is not saved.
            try
            {
                if (!IsValid()) return false;

                if (!InitModelDirectories()) return false;

                if (!CopyModelDocuments()) return false;

                UpdateTutorialModelPath();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private bool IsValid()
        {
            // Id must already be set because it is part of the target folder path.
            if (m_tutorial.Product == null || m_tutorial.Release == null ||
                m_tutorial.Lang == null || m_tutorial.Id == null || m_modelDocs == null) return false;

            return true;
        }

        private bool InitModelDirectories()
        {
            m_tutorialPath = TEUtil.MakeTutorialPath(m_tutorial.Product, m_tutorial.Release, m_tutorial.Lang, m_tutorial.Id);
            m_tutorialModelPath = Path.Combine(m_tutorialPath, TutorialModelPath);
            if (!Directory.Exists(m_tutorialModelPath)) Directory.CreateDirectory(m_tutorialModelPath);

            m_stepDir = Path.Combine(m_tutorialModelPath, stepIndexNo.ToString());
            if (!Directory.Exists(m_stepDir)) Directory.CreateDirectory(m_stepDir);

            return true;
        }

        private string GetDocument()
        {
            var modelDocsData = m_modelDocs.Data;
            if (modelDocsData == null) return string.Empty;

            return modelDocsData.Value;
        }

        private bool CopyModelDocuments()
        {
            // The stored document value may carry a model state; it is stripped here to get a file
            // path, and UpdateTutorialModelPath reads it back from the same value.
            string sourcePath = PlaybackApiHelper.GetPathWithoutModelState(GetDocument());
            if (sourcePath == null || !File.Exists(sourcePath)) return false;

            string ext = TEUtil.GetFileExtension(sourcePath);
            // The copy is renamed to "TutorialFile" followed by whatever TEUtil.GetFileExtension
            // returns for the source, whatever the source file was called.
            m_tutorialFile = TutorialFile + ext;

            string tutorialFilePath = Path.Combine(m_stepDir, m_tutorialFile);
            if (tutorialFilePath == null) return false;

            // File.Copy without the overwrite flag throws when the target exists, so the old copy
            // is deleted first.
            if (File.Exists(tutorialFilePath)) File.Delete(tutorialFilePath);
            File.Copy(sourcePath, tutorialFilePath);

            List<string> dependencies = m_modelDocs.Data.Dependencies;
            if (dependencies != null)
            {
                // Dependencies go into one SharedFiles folder for the whole tutorial, placed flat
                // by file name, so two dependencies with the same name overwrite each other and
                // the later one in the list wins.
                var targetSharedDir = Path.Combine(m_tutorialModelPath, SharedFiles);
                if (!Directory.Exists(targetSharedDir)) Directory.CreateDirectory(targetSharedDir);

                for (int iDep = 0; iDep < dependencies.Count; iDep++)
                {
                    string dependentPath = dependencies[iDep];
                    if (dependentPath == null) continue;

                    string fileName = Path.GetFileName(dependentPath).ToString();
                    if (fileName == null) continue;

                    string targetPath = Path.Combine(targetSharedDir, fileName);

                    if (File.Exists(targetPath)) File.Delete(targetPath);
                    File.Copy(dependentPath, targetPath);
                }
            }
            return true;
        }

        private void UpdateTutorialModelPath()
        {
            // Builds a slash-separated path below the tutorials root: Product P, Release R, Lang
            // L, Id X and stepNo 2 give "/P/R/L/X/TutorialModelPath/1/" followed by
            // m_tutorialFile, with "<state>" appended when a model state was found.
            string tutorialModelPath = "/" + m_tutorial.Product + "/" + m_tutorial.Release + "/" + m_tutorial.Lang + "/" +
                        m_tutorial.Id + "/TutorialModelPath/" + stepIndexNo.ToString() + "/" + m_tutorialFile;

            string modelStatePath = PlaybackApiHelper.GetModelStateFromPath(GetDocument());
            if (modelStatePath != string.Empty)
                tutorialModelPath = tutorialModelPath + "<" + modelStatePath + ">";

            m_tutorial.Steps[stepIndexNo].StepNo = m_stepNo;
            m_tutorial.Steps[stepIndexNo].StepProps.TutorialModelPath = tutorialModelPath;
        }
    }
}
