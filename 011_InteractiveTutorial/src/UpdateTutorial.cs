/*
 * Saves an edited tutorial through TutorialWriter and marks it modified in the document store,
 * after checking that the tutorial and its Id, Product, Release and Lang are set.
 */
namespace InteractiveTutorial
{
    class UpdateTutorial
    {
        private const string error = "error";
        private DataContracts.Tutorial m_tutorial;

        internal UpdateTutorial(DataContracts.Tutorial tutorial)
        {
            m_tutorial = tutorial;
        }

        internal bool UpdateTutorialData()
        {
            if (!IsValid()) return false;

            TutorialWriter.SaveTutorial(m_tutorial);

            // IsValid already covers TutorialWriter's own check, so that check cannot return false
            // here.
            InteractiveTutorialServer.Instance.DocStore.SetTutorialModified(m_tutorial.Id, true);

            return true;
        }

        private bool IsValid()
        {
            if (m_tutorial == null ||
                m_tutorial.Id == null ||
                m_tutorial.Product == null ||
                m_tutorial.Release == null ||
                m_tutorial.Lang == null)
                return false;

            return true;
        }
    }
}
