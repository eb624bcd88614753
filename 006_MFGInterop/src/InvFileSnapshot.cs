namespace MFGInterop
{
	/// <summary>
	/// Minimal persisted settings for an IPT in an assembly, or for a drawing with its referenced primary model.
	/// </summary>
	public sealed class InvFileSnapshot
	{
		/// <summary>
		/// Empty string when the model has no model states; otherwise the active model state name.
		/// </summary>
		public string ModelStateName;

		/// <summary>
		/// Empty string when there is no design view representation; otherwise the active design view name.
		/// </summary>
		public string DesignViewName;

		/// <summary>
		/// Empty string when there are no positional representations; otherwise the active positional representation name.
		/// </summary>
		public string PositionalRepName;
	}
}
