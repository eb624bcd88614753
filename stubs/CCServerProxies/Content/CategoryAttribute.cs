// Stand-in for the content server's attribute record: a name and a value.
namespace CCServerProxies.Content
{
    public class CategoryAttribute
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
