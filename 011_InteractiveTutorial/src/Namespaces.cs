// Namespaces of the add-in that files import and of which nothing is used here.
namespace InteractiveTutorial.Diagnostic
{
}

namespace InteractiveTutorial.Event
{
}
