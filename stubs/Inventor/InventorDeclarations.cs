// Stand-in for the CAD host's API: declarations that Inventor.cs and InventorInterops.cs name
// and do not define. Members are added as the parts call them.
// The seed declarations carry [TypeIdentifier], which marks a type embedded from an interop
// assembly: compilers hide such types in a referenced assembly. Here they are the definitions,
// so this attribute of the same name, which the declarations bind to, is never emitted.
namespace System.Runtime.InteropServices
{
    [System.Diagnostics.Conditional("EMBEDDED_INTEROP_TYPES")]
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Delegate | AttributeTargets.Struct)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}

namespace Inventor
{
    public partial interface _Document : Document { }
    public enum ObjectTypeEnum { kDocumentObject }
    public partial interface SoftwareVersion { }
    public partial interface ApplicationEvents { }
    public partial interface TransientObjects { }
    public partial interface ColorScheme { }
    public partial interface CommandManager { }
    public partial interface HelpManager { }
    public partial interface UserInterfaceManager { }
    public partial interface ApplicationAddIn { }
    public partial interface UnitsOfMeasure { }
    public partial interface PanelBar { }
    public partial interface ProgressBar { }
    public partial interface FileDialog { }
}
