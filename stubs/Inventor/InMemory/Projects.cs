// Stand-in for the CAD host: its design projects. The host knows the project "Default" (it has no
// file) and each project file added to it; a project file (.ipj) is only named, not read: a
// project's name is its file's name. One project is the active one; activating another needs all
// documents closed, as the host asks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Inventor.InMemory
{
    public partial class Application
    {
        public Inventor.DesignProjectManager DesignProjectManager { get; }
    }

    public partial class DesignProjectManager : Inventor.DesignProjectManager
    {
        public DesignProjectManager(Documents documents)
        {
            DesignProjects = new DesignProjects(this, documents);
            ActiveDesignProject = DesignProjects.AddExisting("");
        }

        public ObjectTypeEnum Type => default;
        public Inventor.DesignProject ActiveDesignProject { get; internal set; }
        public Inventor.DesignProjects DesignProjects { get; }
    }

    public partial class DesignProjects : Inventor.DesignProjects
    {
        private readonly List<DesignProject> projects = new List<DesignProject>();
        private readonly DesignProjectManager manager;
        private readonly Documents documents;

        public DesignProjects(DesignProjectManager manager, Documents documents)
        {
            this.manager = manager;
            this.documents = documents;
        }

        /// <summary>Adds the project of the file (the default project for no file).</summary>
        public Inventor.DesignProject AddExisting(string FullFileName)
        {
            var project = new DesignProject(FullFileName == "" ? "" : Path.GetFullPath(FullFileName), this);
            projects.Add(project);
            return project;
        }

        public IEnumerator GetEnumerator() => projects.ToList().GetEnumerator();

        internal void Activate(DesignProject project)
        {
            if (documents.Count > 0)
                throw new InvalidOperationException("A project is activated when all documents are closed.");
            manager.ActiveDesignProject = project;
        }
    }

    public partial class DesignProject : Inventor.DesignProject
    {
        private readonly DesignProjects projects;

        public DesignProject(string fullFileName, DesignProjects projects)
        {
            FullFileName = fullFileName;
            this.projects = projects;
        }

        public ObjectTypeEnum Type => default;
        public string Name => FullFileName == "" ? "Default" : Path.GetFileNameWithoutExtension(FullFileName);
        public string FullFileName { get; }
        public string TemplatesPath { get; set; } = "";

        public void Activate(bool activateDependents = true) => projects.Activate(this);
    }
}
