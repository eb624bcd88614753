/*
 * Opens context help for the first selected browser node. One topic is shown for an individual
 * Fusion export node and another for the folder node that holds them. Any other selection shows
 * nothing. The button is registered as query-only, with its tooltip title and description taken
 * from resources.
 */
using System;
using System.Linq;
using Inventor;
using MFGInterop.Properties;

namespace MFGInterop
{
    public sealed class HowToCmd : Command
    {
        #region Constructors

        public HowToCmd(): base()
        {
            // command definition
            CreateButton(Resources.HowTo, "Autodesk:MFGInterop:HowToCmd", CommandTypesEnum.kQueryOnlyCmdType, string.Empty, string.Empty);
            ProgressiveToolTip tooltip = this.ButtonDefinition.ProgressiveToolTip;
            ButtonDefinition.IntroducedInVersion = "2023";
            tooltip.Title = Resources.HowToTitle;
            tooltip.Description = Resources.HowToDescription;
            ButtonDefinition.Enabled = true;
        }
        #endregion Constructors

        #region Overriders

        protected override void ButtonDefinition_OnExecute(NameValueMap context)
        {
            this.ExecuteCommand();
        }

        public override void ExecuteCommand()
        {
            Document doc = Application.ActiveEditDocument;
            SelectSet selectSet = doc?.SelectSet;

            // Non IFI node, no help
            if (selectSet == null || selectSet.Count <= 0)
            {
                return;
            }

            // Select sets are 1-based; only the first selected item decides which topic opens.
            object node = selectSet[1];
            if (node is null)
            {
                return;
            }

            bool bIsIFINode = DocModelBrowser.IsIFINode(doc, node);
            // An individual node is tested before the root folder node, and a match ends the
            // method, so at most one topic opens.
            if (bIsIFINode)
            {
                MFGInteropAddInServer.ShowHelpTopic("BROWSER_F360_EXPORT");
                return;
            }

            bool bIsIFIRootNode = DocModelBrowser.IsIFIRootNode(node);
            if (bIsIFIRootNode)
            {
                MFGInteropAddInServer.ShowHelpTopic("BROWSER_F360_EXPORTS_FOLDER");
            }
        }

        /// <summary>
        /// Left empty: this button sets no theme-dependent icon.
        /// </summary>
        public override void UpdateIcon(ApplicationFrameColorTypeEnum theme)
        {
        }

        #endregion Overriders
    }
}
