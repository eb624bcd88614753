// Stand-in for the web app bridge library (namespace WebAppBridge). Part 002 imports the namespace
// and uses none of its types; the bridge is a partial class, which the parts that call it extend.
namespace WebAppBridge
{
    public partial class AppBridge
    {
    }
}
