// Namespaces of the add-in that its files name in using directives and that hold nothing yet.
namespace MFGInterop.ViewModels { }
namespace MFGInterop.ViewModels.Docking { }
namespace MFGInterop.Support { }
namespace MFGInterop.Configuration { }
namespace MFGInterop.Helpers { }
