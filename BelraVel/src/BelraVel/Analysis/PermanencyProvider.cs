using System;
using System.Linq;
using BelraVel.Util;
using Sylarel.Data;

namespace BelraVel.Analysis
{
    /// <summary>
    /// provides an ability to open or create and maintain a permanency database
    /// </summary>
    class PermanencyProvider : IDisposable
    {
        /// <summary>
        /// All segment costs share one table, and each writable open reuses it.
        /// </summary>
        const string TableName = "COSTS";
        const string IdColumnName = "ID";
        public const string SrcColumnName = "SourceId";
        public const string DstColumnName = "DestinationId";
        public const string CostColumnName = "Cost";


        IDatabase db;
        
        /// <summary>
        /// provides instance of PermanencyProvider class 
        /// </summary>
        public PermanencyProvider(string path)
        {
            db = CorridorUtil.Instance.GetDatabase(path);                 
        }


        /// <summary>
        /// returns an instance of table on which we have read-write privilege
        /// </summary>
        public ISylarelTable GetWritableTable()
        {
            return GetWritableTable(true);
        }

        /// <summary>
        /// With deletePreviousRecords false, the rows already stored are kept and can be added to.
        /// </summary>
        public ISylarelTable GetWritableTable(bool deletePreviousRecords)
        {
            ISylarelTable result = null;
            if (db.Tables.Contains(TableName))
            {
                result = db.Tables[TableName].Clone<ISylarelTable>();
                if (deletePreviousRecords)
                {
                    result.DeleteAll();
                }
            }
            else
            {
                // create a new table
                result = db.NewTable(TableName, string.Empty).Clone<ISylarelTable>();
                result.Columns.Add(result.NewColumn(IdColumnName, SylarelDataType.Integer32));
                // Node ids are stored as Double, which holds every uint id exactly.
                result.Columns.Add(result.NewColumn(SrcColumnName, SylarelDataType.Double));
                result.Columns.Add(result.NewColumn(DstColumnName, SylarelDataType.Double));
                result.Columns.Add(result.NewColumn(CostColumnName, SylarelDataType.Double));
                result.Create();

                // The key on (SourceId, DestinationId) stops the same directed segment from being
                // stored twice.
                new PrimaryIndex(result, "PK_COSTS", new string[] { SrcColumnName, DstColumnName }).CreateIndex();
                // Reopens the database after the schema change and reads the table back from the
                // fresh connection, so the returned table reflects the new columns and index.
                var tmpdb = db.Connection.CreateDatabase();
                this.db.Dispose();
                this.db = tmpdb;
                result = db.Tables[TableName].Clone<ISylarelTable>();
            }
            return result;
        }

        /// <summary>
        /// open table on which we have only read privilege
        /// </summary>
        public ISylarelTable GetReadableTable()
        {
            // Returns null when the table has never been created, and callers must handle that.
            ISylarelTable result = null;
            if (db.Tables.Contains(TableName))
            {
                result = db.Tables[TableName].Clone<ISylarelTable>();
            }
            return result;
        }



        #region IDisposable Members

        public void Dispose()
        {
            // Clearing the field after disposing makes repeated Dispose calls harmless.
            if (db != null)
            {
                db.Dispose();
                db = null;
            }
        }

        #endregion
    }
}
