// Stand-in for the rules engine's prompts (namespace iLogic.Utility). The engine shows a message
// box; the stand-in host has no screen to show it on, so the prompt is asked on the console: the
// caption, the text and the choices go to standard error and the answer is read from standard
// input. The first letters of a choice pick it; an empty line or the end of the input gives the
// default button.
using System;
using System.Linq;
using System.Windows.Forms;
using Inventor;

namespace iLogic.Utility
{
    public static class PromptUtil
    {
        public static DialogResult ShowPrompt(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon,
            MessageBoxDefaultButton defaultButton, PromptMessageRestrictionsEnum restrictions)
        {
            DialogResult[] choices = Choices(buttons);
            DialogResult defaultChoice = choices[defaultButton == MessageBoxDefaultButton.Button2 && choices.Length > 1 ? 1 : 0];

            Console.Error.WriteLine($"[{icon}] {caption}: {text}");
            Console.Error.Write($"  {string.Join("/", choices)} (default {defaultChoice})? ");
            string answer = Console.In.ReadLine()?.Trim();
            Console.Error.WriteLine(answer);
            if (string.IsNullOrEmpty(answer))
                return defaultChoice;
            DialogResult picked = choices.FirstOrDefault(c => c.ToString().StartsWith(answer, StringComparison.OrdinalIgnoreCase));
            return picked == DialogResult.None ? defaultChoice : picked;
        }

        private static DialogResult[] Choices(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.YesNo:
                    return new[] { DialogResult.Yes, DialogResult.No };
                default:
                    return new[] { DialogResult.OK };
            }
        }
    }
}
