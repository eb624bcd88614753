// Stand-in for the add-in framework library: the packet that an add-in's pages and its event
// handler exchange, named by its event.
namespace AddinNETFramework
{
    public partial class PacketBase
    {
        public string LwsEvent { get; set; }
    }
}
