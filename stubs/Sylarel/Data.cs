// Stand-in for the Sylarel host SDK: tables and data providers (Sylarel.Data), written from how
// NcKoridor calls them. Tables are DataTables with a row cursor; spatial tables are read from files
// (first line "WKT;Col;...", then one row a line); the "Access File" provider keeps its tables in
// memory.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Sylarel.Data.Filtering;
using Sylarel.Topology.Geometries;

namespace Sylarel.Data.Filtering
{
    public enum OgcBinaryOperatorType
    {
        EQ
    }

    public class Criteria
    {
        public List<Tuple<string, OgcBinaryOperatorType, object>> Operands { get; } =
            new List<Tuple<string, OgcBinaryOperatorType, object>>();

        public void AddBinaryOperator(string column, OgcBinaryOperatorType op, object value)
        {
            Operands.Add(Tuple.Create(column, op, value));
        }

        internal bool Matches(DataRow row)
        {
            return Operands.All(o => Equal(row[o.Item1], o.Item3));
        }

        private static bool Equal(object a, object b)
        {
            if (a is IConvertible && b is IConvertible && !(a is string) && !(b is string))
                return Convert.ToDouble(a) == Convert.ToDouble(b);
            return Equals(a, b);
        }
    }
}

namespace Sylarel.Data
{
    public enum SylarelDataType
    {
        Short,
        Int,
        Integer32,
        Float,
        Real,
        Double,
        String,
        Geometry
    }

    public interface ISylarelColumn
    {
        string ColumnName { get; }
        string Caption { get; set; }
    }

    public interface IGeometryColumn : ISylarelColumn
    {
    }

    public class SylarelColumn : DataColumn, IGeometryColumn
    {
        public SylarelColumn(string name, SylarelDataType type) : base(name, ToType(type))
        {
        }

        private static Type ToType(SylarelDataType type)
        {
            switch (type)
            {
                case SylarelDataType.Short: return typeof(short);
                case SylarelDataType.Int:
                case SylarelDataType.Integer32: return typeof(int);
                case SylarelDataType.Float: return typeof(float);
                case SylarelDataType.Real:
                case SylarelDataType.Double: return typeof(double);
                case SylarelDataType.Geometry: return typeof(Geometry);
                default: return typeof(string);
            }
        }
    }

    public class SylarelColumnCollection
    {
        private readonly DataTable table;

        internal SylarelColumnCollection(DataTable table)
        {
            this.table = table;
        }

        public void Add(ISylarelColumn column)
        {
            table.Columns.Add((DataColumn)column);
        }

        public ISylarelColumn this[string name, bool caseSensitive] =>
            table.Columns.Cast<DataColumn>().FirstOrDefault(c => string.Equals(c.ColumnName, name,
                caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase)) as ISylarelColumn;
    }

    public interface ISylarelRow
    {
        object this[string column] { get; set; }
        Geometry Geometry { get; }
        void SetValue(ISylarelColumn column, object value);
    }

    public class SylarelRow : DataRow, ISylarelRow
    {
        internal SylarelRow(DataRowBuilder builder) : base(builder)
        {
        }

        /// <summary>The value of the row's first geometry column.</summary>
        public Geometry Geometry =>
            Table.Columns.Cast<DataColumn>().Where(c => c.DataType == typeof(Geometry)).Select(c => this[c]).FirstOrDefault() as Geometry;

        public void SetValue(ISylarelColumn column, object value)
        {
            this[(DataColumn)column] = value ?? DBNull.Value;
        }
    }

    /// <summary>A primary key; integer key columns of a new table number their rows.</summary>
    public class PrimaryIndex
    {
        private readonly DataTable table;
        private readonly string[] columns;

        public PrimaryIndex(ISylarelTable table, string name, string[] columns)
        {
            this.table = (DataTable)table;
            this.columns = columns;
        }

        public void CreateIndex()
        {
            var keys = columns.Select(c => table.Columns[c]).ToArray();
            foreach (var key in keys.Where(k => k.DataType == typeof(short) || k.DataType == typeof(int)))
            {
                key.AutoIncrement = true;
                key.AutoIncrementSeed = 1;
            }
            table.PrimaryKey = keys;
            // As in a database, rows meet the key when they are committed (Update): callers add a
            // row first and set its key values after.
            table.BeginLoadData();
        }
    }

    public class IndexCollection
    {
        private readonly SylarelTable table;

        internal IndexCollection(SylarelTable table)
        {
            this.table = table;
        }

        public T NewIndex<T>(string[] columns) where T : PrimaryIndex
        {
            return (T)new PrimaryIndex(table, "PK_" + table.TableName, columns);
        }

        public void Add(PrimaryIndex index)
        {
            index.CreateIndex();
        }
    }

    public interface ISylarelTable : IDisposable
    {
        SylarelColumnCollection Columns { get; }
        DataRowCollection Rows { get; }
        Criteria Criteria { get; }
        ISylarelRow Current { get; }
        ISylarelColumn NewColumn(string name, SylarelDataType type);
        T NewColumn<T>(string name, SylarelDataType type) where T : ISylarelColumn;
        SylarelRow NewRow();
        void Create();
        void DeleteAll();
        void Update();
        void FetchRows();
        bool Read();
        T Clone<T>() where T : ISylarelTable;
    }

    public interface ISpatialTable : ISylarelTable
    {
        bool IsClosed { get; }
        void Open();
        void Close();
        bool Next();
        void Reset();
    }

    /// <summary>A table with a cursor over its rows, or over the rows its criteria fetched.</summary>
    public class SylarelTable : DataTable, ISpatialTable
    {
        private readonly AccessDatabase database;
        private List<DataRow> cursorRows;
        private int position = -1;

        public SylarelTable(string name) : this(name, null)
        {
        }

        internal SylarelTable(string name, AccessDatabase database) : base(name)
        {
            this.database = database;
            Columns = new SylarelColumnCollection(this);
            Indexes = new IndexCollection(this);
        }

        /// <summary>Reads a spatial table file: a WKT column and text columns, ';' separated.</summary>
        public static SylarelTable Load(string path)
        {
            var lines = File.ReadAllLines(path).Where(l => l.Trim().Length > 0).ToArray();
            var header = lines[0].Split(';');
            var table = new SylarelTable(Path.GetFileNameWithoutExtension(path));
            var geometry = new SylarelColumn("Geometry", SylarelDataType.Geometry);
            table.Columns.Add(geometry);
            var reader = new NetTopologySuite.IO.WKTReader();
            foreach (var name in header.Skip(1))
                table.Columns.Add(new SylarelColumn(name.Trim(), SylarelDataType.String));
            foreach (var line in lines.Skip(1))
            {
                var cells = line.Split(';');
                var row = table.NewRow();
                row.SetValue(geometry, Geometry.FromNts(reader.Read(cells[0])));
                for (int i = 1; i < cells.Length && i < header.Length; i++)
                    row[header[i].Trim()] = cells[i].Trim();
                table.Rows.Add(row);
            }
            return table;
        }

        public new SylarelColumnCollection Columns { get; }

        public IndexCollection Indexes { get; }

        public Criteria Criteria { get; } = new Criteria();

        public bool IsClosed { get; private set; } = true;

        public ISylarelRow Current =>
            cursorRows != null && position >= 0 && position < cursorRows.Count ? (ISylarelRow)cursorRows[position] : null;

        protected override Type GetRowType() => typeof(SylarelRow);

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new SylarelRow(builder);

        public new SylarelRow NewRow() => (SylarelRow)base.NewRow();

        public ISylarelColumn NewColumn(string name, SylarelDataType type) => new SylarelColumn(name, type);

        public T NewColumn<T>(string name, SylarelDataType type) where T : ISylarelColumn => (T)NewColumn(name, type);

        public void Open()
        {
            IsClosed = false;
            Reset();
        }

        public void Close()
        {
            IsClosed = true;
        }

        /// <summary>Puts the cursor before the first row; the rows stay.</summary>
        public override void Reset()
        {
            // DataTable.Reset would remove every row, column and constraint, but this override
            // keeps them all and only rebuilds the cursor list from every row, so a subset chosen
            // earlier by FetchRows is lost.
            cursorRows = Rows.Cast<DataRow>().ToList();
            position = -1;
        }

        public bool Next()
        {
            if (cursorRows == null)
                Reset();
            position++;
            return position < cursorRows.Count;
        }

        public void FetchRows()
        {
            cursorRows = Rows.Cast<DataRow>().Where(Criteria.Matches).ToList();
            position = -1;
        }

        public bool Read() => Next();

        public void Create()
        {
            database?.Register(this);
        }

        public void DeleteAll() => Rows.Clear();

        /// <summary>Commits the rows; a key index refuses a missing or repeated key here.</summary>
        public void Update()
        {
            if (PrimaryKey.Length > 0)
            {
                EndLoadData();
                BeginLoadData();
            }
            AcceptChanges();
        }

        /// <summary>Tables are shared handles: a clone is the table itself.</summary>
        public T Clone<T>() where T : ISylarelTable => (T)(object)this;

        /// <summary>Ending a use of the table drops its criteria and cursor.</summary>
        protected override void Dispose(bool disposing)
        {
            Criteria.Operands.Clear();
            cursorRows = null;
            base.Dispose(disposing);
        }
    }

    public interface IConnectionString
    {
        string ConnectionString { get; set; }
        IDatabase CreateDatabase();
    }

    public interface IDatabase : IDisposable
    {
        TableCollection Tables { get; }
        IConnectionString Connection { get; }
        ISylarelTable NewTable(string name, string description);
    }

    public class TableCollection
    {
        private readonly Dictionary<string, SylarelTable> tables;

        internal TableCollection(Dictionary<string, SylarelTable> tables)
        {
            this.tables = tables;
        }

        public bool Contains(string name) => tables.ContainsKey(name);

        public ISylarelTable this[string name] => tables[name];
    }

    public interface IDataProvider
    {
        IConnectionString CreateConnectionString();
    }

    internal class AccessProvider : IDataProvider
    {
        public IConnectionString CreateConnectionString() => new AccessConnectionString();
    }

    internal class AccessConnectionString : IConnectionString
    {
        public string ConnectionString { get; set; } = "Provider=Access File";

        public IDatabase CreateDatabase()
        {
            var source = ConnectionString.Split(';').Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2 && p[0].Trim() == "Data Source").Select(p => p[1].Trim()).LastOrDefault() ?? "";
            return new AccessDatabase(this, Path.GetFullPath(source == "" ? "." : source));
        }
    }

    /// <summary>An "Access File" database: tables live in memory, one set for each file.</summary>
    internal class AccessDatabase : IDatabase
    {
        private static readonly Dictionary<string, Dictionary<string, SylarelTable>> Files =
            new Dictionary<string, Dictionary<string, SylarelTable>>();

        private readonly Dictionary<string, SylarelTable> tables;

        public AccessDatabase(IConnectionString connection, string file)
        {
            Connection = connection;
            if (!Files.TryGetValue(file, out tables))
                Files[file] = tables = new Dictionary<string, SylarelTable>();
            Tables = new TableCollection(tables);
        }

        public TableCollection Tables { get; }

        public IConnectionString Connection { get; }

        public ISylarelTable NewTable(string name, string description) => new SylarelTable(name, this);

        internal void Register(SylarelTable table) => tables[table.TableName] = table;

        public void Dispose()
        {
        }
    }

    public static class SylarelDataProviderFactories
    {
        public static IDataProvider FindByName(string name)
        {
            return name == "Access File" ? new AccessProvider() : null;
        }

        public static SylarelTable NewMemoryTable(string name)
        {
            return new SylarelTable(name);
        }
    }
}
