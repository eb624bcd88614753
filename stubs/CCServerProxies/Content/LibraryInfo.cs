// Stand-in for the content server's library record, as GetLibraryInfo returns it.
using System;

namespace CCServerProxies.Content
{
    public class LibraryInfo
    {
        public Guid LibraryId { get; set; }

        public bool ReadOnly { get; set; }

        public CategoryAttribute[] Attributes { get; set; } = new CategoryAttribute[0];

        public Guid RevisionId { get; set; }
    }
}
