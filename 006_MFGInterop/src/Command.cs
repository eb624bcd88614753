using Inventor;
using MFGInterop.Properties;
using System;
using System.Xml.Serialization;

namespace MFGInterop
{
	public abstract partial class Command
	{
		public abstract void UpdateIcon(ApplicationFrameColorTypeEnum theme);
		public abstract void ExecuteCommand();
		protected readonly Application Application;

		/// <summary>
		/// Reference to the Forge AddInServer
		/// </summary>
		protected MFGInteropAddInServer AddinServer { get; }

		/// <summary>
		/// Indicates if the Command is running
		/// </summary>
		public bool CommandIsRunning { get; protected set; }

		/// <summary>
		/// Reference to the ButtonDefinition that is associated to the command
		/// </summary>
		public ButtonDefinition ButtonDefinition { get; protected set; }

		/// <summary>
		/// Requires MFGInteropAddInServer.Instance to be set before any command is constructed.
		/// </summary>
		protected Command()
		{
			Application = MFGInteropAddInServer.Instance.InventorApplication;
			AddinServer = MFGInteropAddInServer.Instance;
		}

		/// <summary>
		/// Creates a Button for the command
		/// </summary>
		/// <param name="displayName">Display name of the command</param>
		/// <param name="internalName">Internal name of the command</param>
		/// <param name="commandType">Command Type(Ribbon,...)</param>
		/// <param name="description">Description of the command</param>
		/// <param name="toolTip">Tooltip of the command</param>
		/// <param name="icon">Picture that will be used as Icon if the command is shown in a button</param>
		public void CreateButton(string displayName, string internalName, CommandTypesEnum commandType,
			string description, string toolTip, System.Drawing.Icon icon)
		{
			// A 16x16 copy serves as the small icon; the icon as given is passed as the large one.
			System.Drawing.Icon smallIcon = null;
			if (icon != null)
			{
				smallIcon = new System.Drawing.Icon(icon, new System.Drawing.Size(16, 16));
			}

			CreateButton(displayName, internalName, commandType, description, toolTip, smallIcon, icon);
		}

		/// <summary>
		/// Event Delegate that is executed when user clicks on the button.
		/// </summary>
		protected virtual void ButtonDefinition_OnExecute(NameValueMap context)
		{
			// Check whether it is called for the first time or not.
			if (CommandIsRunning)
				StopCommand();

			StartCommand();
		}

		/// <summary>
		/// Starts the command. It is important to always do that step even if class is overridden
		/// </summary>
		public virtual void StartCommand()
		{
			if (ButtonDefinition != null)
				ButtonDefinition.Pressed = true;

			// Set the flag and the reference to this command object for the Invalidate Event handler
			CommandIsRunning = true;

			// Only the send command publishes its workspace; every other command resets the shared
			// value to eUndefined, so a stale workspace never outlives its command.
			if (this is SendToFusionWorkspaceCmd)
				MFGInteropAddInServer.Instance.ActiveFusionWorkspace = (this as SendToFusionWorkspaceCmd).ActiveFusionWorkspace;
			else
				MFGInteropAddInServer.Instance.ActiveFusionWorkspace = FusionWorkspace.eUndefined;
		}

		/// <summary>
		/// Wich code is executed when command stops
		/// </summary>
		public virtual void StopCommand()
		{
			try
			{
				// Update button status
				if (ButtonDefinition != null)
					ButtonDefinition.Pressed = false;

				// Set the flag and the reference to this command object for the Invalidate Event handler
				CommandIsRunning = false;
			}
			catch (Exception ex)
			{
				CommandUtil.ShowIFIErrorMessageBox(ex.ToString());
			}
		}

		/// <summary>
		/// Event Delegate that is executed when user query context-sensitive help for the command
		/// </summary>
		public virtual void ButtonDefinition_OnHelp(NameValueMap context, out HandlingCodeEnum handlingCode)
		{
			handlingCode = HandlingCodeEnum.kEventNotHandled;
		}

		/// <summary>
		/// Returns the imported data-exchange component only in the assembly environment with
		/// exactly one selected occurrence that is associatively imported; otherwise null.
		/// SelectSet is 1-based.
		/// </summary>
		public static ImportedDataExchangeComponent ImportedDataExchangeCompFromCurSel()
		{
			MFGInteropAddInServer addInServer = MFGInteropAddInServer.Instance;

			Inventor.Environment activeEnv = addInServer.InventorApplication.ActiveEnvironment;
			if (activeEnv == null || activeEnv.InternalName != "AMxAssemblyEnvironment")
				return null;

			SelectSet selectSet = addInServer.InventorApplication.ActiveDocument?.SelectSet;
			if (selectSet == null || selectSet.Count != 1)
				return null;

			ComponentOccurrence componentOccurrence = selectSet[1] as ComponentOccurrence;
			if (componentOccurrence == null || !componentOccurrence.IsAssociativelyImported || !componentOccurrence.HasAssociativeImportedComponent)
				return null;

			return componentOccurrence.ImportedComponent as ImportedDataExchangeComponent;
		}
	}
}
