/*
 * Lists the theme colors the panel knows, with Undefined as the enum's default value.
 */
namespace JalbeMex.AssistantAddin.UI
{
    internal enum InvThemeColor
    {
        Undefined,
        Dark_Blue,
        Light_Gray
    }
}
