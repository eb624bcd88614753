using System;
using Inventor;

namespace Autodesk.JalbeMex.StyleManager {

public partial class Utilities {

	/// <summary>
	/// Creates the Apprentice server; any failure leaves it null instead of throwing from the
	/// static initializer.
	/// </summary>
	private static ApprenticeServerComponent LoadApprenticeServer()
	{
			ApprenticeServerComponent apprenticeServer = null;
			try
			{
					apprenticeServer = new ApprenticeServerComponent();
			}
			catch (Exception ex)
			{
			}

			return apprenticeServer;
	}
}
}
