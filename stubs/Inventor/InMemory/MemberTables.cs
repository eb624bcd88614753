// Stand-in for the CAD host: the member tables of a factory, kept in the document file's JSON: an
// iPart factory on a part's ComponentDefinition, an iAssembly factory on an assembly's, e.g.
//   "iPartFactory": { "Columns": [ "Thread", "Length" ], "DefaultRow": "M4", "MemberEditScope": "kEditActiveMember",
//                     "Rows": [ { "MemberName": "M3", "Cells": { "Thread": "M3", "Length": "10 mm" } },
//                               { "MemberName": "M4", "Cells": { "Thread": "M4", "Length": "12 mm" } } ] }
// and the table of the model states (see Representations.cs). A row's cells are plain values under
// their column's heading; the default row is the first one unless the file names another. A
// member's document says so with "IsiPartMember": true (or "IsiAssemblyMember") on its definition.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Inventor.InMemory
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract partial class MemberFactory
    {
        [JsonProperty("Columns")]
        internal readonly List<string> columns = new List<string>();

        [JsonProperty(nameof(Rows))]
        internal readonly List<MemberTableRow> rows = new List<MemberTableRow>();

        [JsonProperty(nameof(DefaultRow))]
        private string defaultRow;

        [JsonProperty]
        public MemberEditScopeEnum MemberEditScope { get; set; }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            foreach (var row in rows)
                row.Owner = this;
        }

        internal MemberTableRows Rows => new MemberTableRows(rows);
        internal MemberTableColumns Columns => new MemberTableColumns(columns);

        internal MemberTableRow DefaultRow
        {
            get => rows.FirstOrDefault(row => row.MemberName == defaultRow) ?? rows.FirstOrDefault();
            set => defaultRow = value.MemberName;
        }
    }

    public partial class iPartFactory : MemberFactory, Inventor.iPartFactory
    {
        public Inventor.iPartTableRows TableRows => Rows;
        public Inventor.iPartTableColumns TableColumns => Columns;

        Inventor.iPartTableRow Inventor.iPartFactory.DefaultRow
        {
            get => DefaultRow;
            set => DefaultRow = (MemberTableRow)value;
        }
    }

    public partial class iAssemblyFactory : MemberFactory, Inventor.iAssemblyFactory
    {
        public Inventor.iAssemblyTableRows TableRows => Rows;
        public Inventor.iAssemblyTableColumns TableColumns => Columns;

        Inventor.iAssemblyTableRow Inventor.iAssemblyFactory.DefaultRow
        {
            get => DefaultRow;
            set => DefaultRow = (MemberTableRow)value;
        }
    }

    /// <summary>A member of an iPart or iAssembly factory: its name and its cells.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class MemberTableRow : Inventor.iPartTableRow, Inventor.iAssemblyTableRow
    {
        [JsonProperty]
        public string MemberName { get; set; }

        [JsonProperty("Cells")]
        internal readonly Dictionary<string, string> cells = new Dictionary<string, string>();

        internal MemberFactory Owner { get; set; }

        public int Index => Owner.rows.IndexOf(this) + 1;

        private MemberTableCell Cell(object index) => MemberTableCell.Of(cells, Owner.columns, index);
        Inventor.iPartTableCell Inventor.iPartTableRow.this[object Index] => Cell(Index);
        Inventor.iAssemblyTableCell Inventor.iAssemblyTableRow.this[object Index] => Cell(Index);

        /// <summary>A new member at the end of the table with this one's cells; a name that a member has fails.</summary>
        private MemberTableRow Copy(string memberName)
        {
            memberName = memberName ?? $"{MemberName}-{Owner.rows.Count + 1}";
            if (Owner.rows.Any(row => string.Equals(row.MemberName, memberName, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException($"A member is named '{memberName}' already.");
            var copy = new MemberTableRow { MemberName = memberName, Owner = Owner };
            foreach (var cell in cells)
                copy.cells[cell.Key] = cell.Value;
            Owner.rows.Add(copy);
            return copy;
        }

        Inventor.iPartTableRow Inventor.iPartTableRow.Copy(string MemberName) => Copy(MemberName);
        Inventor.iAssemblyTableRow Inventor.iAssemblyTableRow.Copy(string MemberName) => Copy(MemberName);

        public void Delete() => Owner.rows.Remove(this);
    }

    /// <summary>The rows of a member table (members, or model states), 1-based.</summary>
    public partial class MemberTableRows : ObjectsEnumerator, Inventor.iPartTableRows, Inventor.iAssemblyTableRows, Inventor.ModelStateTableRows
    {
        public MemberTableRows(IEnumerable rows) : base(rows)
        {
        }

        Inventor.iPartTableRow Inventor.iPartTableRows.this[int Index] => (Inventor.iPartTableRow)this[Index];
        Inventor.iAssemblyTableRow Inventor.iAssemblyTableRows.this[int Index] => (Inventor.iAssemblyTableRow)this[Index];
        Inventor.ModelStateTableRow Inventor.ModelStateTableRows.this[int Index] => (Inventor.ModelStateTableRow)this[Index];
    }

    public partial class MemberTableColumns : Inventor.iPartTableColumns, Inventor.iAssemblyTableColumns, Inventor.ModelStateTableColumns
    {
        private readonly List<string> headings;

        public MemberTableColumns(List<string> headings) => this.headings = headings;

        public int Count => headings.Count;
        public IEnumerator GetEnumerator() => headings.Select((heading, i) => new MemberTableColumn(heading, i + 1)).GetEnumerator();
    }

    public partial class MemberTableColumn : Inventor.iPartTableColumn, Inventor.iAssemblyTableColumn, Inventor.ModelStateTableColumn
    {
        public MemberTableColumn(string heading, int index)
        {
            Heading = heading;
            Index = index;
        }

        public string Heading { get; }
        public string DisplayHeading => Heading;
        public int Index { get; }
    }

    /// <summary>A row's value under one column's heading.</summary>
    public partial class MemberTableCell : Inventor.iPartTableCell, Inventor.iAssemblyTableCell, Inventor.ModelStateTableCell
    {
        private readonly Dictionary<string, string> cells;
        private readonly string heading;

        private MemberTableCell(Dictionary<string, string> cells, string heading)
        {
            this.cells = cells;
            this.heading = heading;
        }

        /// <summary>The cell under the column at that 1-based place or of that heading; another one fails.</summary>
        internal static MemberTableCell Of(Dictionary<string, string> cells, List<string> columns, object index) =>
            new MemberTableCell(cells, index is int place ? columns[place - 1]
                : columns.FirstOrDefault(heading => heading == (string)index) ?? throw new ArgumentException($"No column is headed '{index}'."));

        public string Value
        {
            get => cells.TryGetValue(heading, out var value) ? value : null;
            set => cells[heading] = value;
        }
    }
}
