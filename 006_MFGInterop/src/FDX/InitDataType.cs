using System.Collections.Generic;

namespace MFGInterop.FDX
{
    /// <summary>
    /// Dictionary for getInitData API
    /// </summary>
    public sealed class InitDataType : Dictionary<string, object>
    {
    }
}
