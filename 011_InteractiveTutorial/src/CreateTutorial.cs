/*
 * Fills a new or given tutorial with the running product, version and language, the creator's
 * details and default values, then saves it through TutorialWriter. CreateTutorialData returns
 * null only when one of those three values cannot be read; otherwise it returns the filled
 * tutorial.
 */
using System;

namespace InteractiveTutorial
{
    class CreateTutorial
    {
        private const string error = "error";
        private DataContracts.Tutorial m_tutorial;

        internal CreateTutorial(DataContracts.Tutorial tutorial)
        {
            m_tutorial = tutorial;
        }

        internal DataContracts.Tutorial CreateTutorialData(string tutorialName)
        {
            if (!InitTutorial(tutorialName)) return null;

            TutorialWriter.SaveTutorial(m_tutorial);
            return m_tutorial;
        }

        private bool InitTutorial(string tutorialName)
        {
            // Product, version and language are each required; a null stops initialization before
            // the tutorial is touched.
            string product = InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetProduct();
            if (product == null) return false;
            string version = InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetVersion();
            if (version == null) return false;
            string language = InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetLanguage(true);
            if (language == null) return false;

            DataContracts.UserSettings user = InteractiveTutorialServer.Instance.DocStore.GetUserSettings(product, version, language);

            if (m_tutorial == null) m_tutorial = new DataContracts.Tutorial();

            // Identity, creation time and creator are overwritten even on an existing tutorial,
            // while most fields below are defaulted only when null.
            m_tutorial.Product = product;
            m_tutorial.Release = version;
            m_tutorial.Lang = language;
            // UTC time in ISO 8601 form with milliseconds and a literal Z suffix.
            m_tutorial.CreatedOn = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            m_tutorial.CreatorName = user.Id;
            m_tutorial.CreatorEmail = user.Email;

            // A given name always wins; otherwise an existing name is kept, and only a missing one
            // gets the placeholder text.
            if (tutorialName != null)
            {
                m_tutorial.Name = tutorialName;
            }
            else if(m_tutorial.Name == null)
            {
                m_tutorial.Name = "Enter tutorial name";
            }
            
            if (m_tutorial.Description == null) m_tutorial.Description = "";
            if (m_tutorial.Privacy == null) m_tutorial.Privacy = "private";
            if (m_tutorial.ImportDir == null) m_tutorial.ImportDir = "";
            if (m_tutorial.ImportFrom == null) m_tutorial.ImportFrom = "";
            if (m_tutorial.ProgramData == null) m_tutorial.ProgramData = "";

            m_tutorial.ReadOnly = false;

            if (m_tutorial.Topics == null) m_tutorial.Topics = new string[0];
            if (m_tutorial.SkillLevel == null) m_tutorial.SkillLevel = "Basic";
            if (m_tutorial.Size == null) m_tutorial.Size = 0.0;

            if (m_tutorial.Steps == null)
            {
                // A tutorial without steps gets exactly one empty step numbered 1, with no clues
                // and empty text.
                m_tutorial.Steps = new DataContracts.Step[1];
                m_tutorial.Steps[0] = new DataContracts.Step
                {
                    StepNo = 1,
                    StepProps = new DataContracts.StepProps(),
                    Clues = new DataContracts.Clue[0],
                    Description = string.Empty,
                    Title = string.Empty
                };
            }

            if (m_tutorial.CloudId == null) m_tutorial.CloudId = "";
            if (m_tutorial.SharedWith == null) m_tutorial.SharedWith = new string[0];
            if (m_tutorial.Status == null) m_tutorial.Status = "Not Published";

            // Version is reset to "1" on every call, as ReadOnly is reset to false above.
            m_tutorial.Version = "1";

            return true;
        }
    }
}
