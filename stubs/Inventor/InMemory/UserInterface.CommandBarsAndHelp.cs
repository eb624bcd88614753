// Stand-in for the CAD host: the command bars that an add-in creates, and its help, which the
// stand-in names on standard error, having no help viewer.
using System;
using System.Linq;

namespace Inventor.InMemory
{
    public partial class CommandBars
    {
        /// <summary>The internal name must be new.</summary>
        public Inventor.CommandBar Add(string DisplayName, string InternalName, CommandBarTypeEnum BarType = default, object ClientId = null)
        {
            if (bars.Any(bar => bar.InternalName == InternalName))
                throw new ArgumentException($"A command bar named '{InternalName}' already exists.");
            var commandBar = new CommandBar(InternalName);
            bars.Add(commandBar);
            return commandBar;
        }
    }

    public partial class HelpManager : Inventor.HelpManager
    {
        public void DisplayHelpTopic(string HelpFileName, string HelpTopic) =>
            Console.Error.WriteLine($"[help] {HelpFileName}: {HelpTopic}");
    }
}
