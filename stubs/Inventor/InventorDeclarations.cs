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
    public interface _Document : Document { }
    public enum ObjectTypeEnum { }
    public interface SoftwareVersion { }
    public interface ApplicationEvents { }
    public interface TransientObjects { }
    public interface ColorScheme { }
    public interface CommandManager { }
    public interface HelpManager { }
    public interface UserInterfaceManager { }
    public interface ApplicationAddIn { }
    public interface UnitsOfMeasure { }
    public interface PanelBar { }
    public interface ProgressBar { }
    public interface FileDialog { }
}
