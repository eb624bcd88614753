using Inventor;


namespace MFGInterop
{
    /// <summary>
    /// Progress callback function type for cloud service calls.
    /// </summary>
    public delegate void ProgCallback(Category cat, double progress);
}
