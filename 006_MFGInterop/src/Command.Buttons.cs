using Inventor;

namespace MFGInterop
{
	public abstract partial class Command
	{
		/// <summary>
		/// Creates the button definition of the command under the add-in's client id, and routes
		/// its clicks and help requests to this command.
		/// </summary>
		public void CreateButton(string displayName, string internalName, CommandTypesEnum commandType,
			string description = "", string toolTip = "", System.Drawing.Icon? smallIcon = null, System.Drawing.Icon? largeIcon = null)
		{
			ButtonDefinition = Application.CommandManager.ControlDefinitions.AddButtonDefinition(displayName, internalName,
				commandType, MFGInteropAddInServer.ADD_IN_CLSID_STRING, description, toolTip,
				smallIcon != null ? PictureDispConverter.ToIPictureDisp(smallIcon) : null,
				largeIcon != null ? PictureDispConverter.ToIPictureDisp(largeIcon) : null);
			ButtonDefinition.OnExecute += ButtonDefinition_OnExecute;
			ButtonDefinition.OnHelp += ButtonDefinition_OnHelp;
		}
	}
}
