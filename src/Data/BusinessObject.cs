/*
 * Maps a business object to its table by reflection: the schema, table and key come from the
 * runtime type, and the columns are the public properties that subclasses declare. Every read goes
 * through Query, which fills a DataTable that Load then copies into properties by column name.
 * Insert and Delete build their SQL from the same properties. Every command is made by
 * CreateCommand on the one transaction the object holds, so objects made from a parent join its
 * work. Search needs AddSearchParameter calls first, and the filters it collects stay on the
 * object for later searches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace SuperMap.RealEstate.Data
{
    /// <summary>
    /// 业务对象基类: an object stands for one row of the table T_&lt;class name&gt;, keyed by
    /// &lt;class name&gt;_ID, in the schema that its namespace names (HighWay.Running.Business gives
    /// HIGHWAY_RUNNING); each column is a property of the same name. An object made from another
    /// shares its transaction. A table suffix is appended to the table's name (T_COMMODITY + "_32").
    /// </summary>
    public abstract class BusinessObject
    {
        /// <summary>
        /// Maps a column name to its value for Search. An entry can be replaced but is never
        /// removed, so filters outlive ResetProperty.
        /// </summary>
        Dictionary<string, object> _SearchParameters = new Dictionary<string, object>();

        protected BusinessObject(BusinessObject Parent) : this(Parent.Transaction) { }

        protected BusinessObject(DbTransaction Transaction)
        {
            this.Transaction = Transaction;
        }

        public DbTransaction Transaction { get; private set; }

        string SchemaName
        {
            get
            {
                string[] _NAMES = GetType().Namespace.Split('.');
                // Drops the first two namespace parts and the last one:
                // SuperMap.RealEstate.ExchangeData.Business keeps only ExchangeData, which gives
                // EXCHANGEDATA.
                return string.Join("_", _NAMES.Skip(2).Take(_NAMES.Length - 3)).ToUpper();
            }
        }

        string TableName
        {
            // Uses the runtime type, so a Storage subclass of a Running class maps to
            // HIGHWAY_STORAGE.T_COMMODITY while it inherits every column.
            get { return SchemaName + ".T_" + GetType().Name; }
        }

        string KeyName
        {
            get { return GetType().Name + "_ID"; }
        }

        Dictionary<string, object> KeyParameter
        {
            // The type must have a property named KeyName. A null key is sent as DBNull, so Select
            // and Delete then match no row.
            get { return new Dictionary<string, object> { { KeyName, GetType().GetProperty(KeyName).GetValue(this) } }; }
        }

        IEnumerable<PropertyInfo> Columns
        {
            // Leaves out Transaction, the one public property that BusinessObject declares, but
            // keeps properties that a subclass inherits from another business class.
            get { return GetType().GetProperties().Where(_PropertyInfo => _PropertyInfo.DeclaringType != typeof(BusinessObject)); }
        }

        #region 查询
        public List<BusinessObject> FillCollection(string WhereString)
        {
            List<BusinessObject> _List = new List<BusinessObject>();
            // WhereString is appended as raw text with no parameters, and no table suffix is
            // applied here.
            foreach (DataRow _DataRow in Query("SELECT * FROM " + TableName + " " + WhereString, null).Rows)
            {
                // Needs a public constructor that takes a BusinessObject; passing this makes each
                // row object share this transaction.
                BusinessObject _BusinessObject = (BusinessObject)Activator.CreateInstance(GetType(), this);
                _BusinessObject.Load(_DataRow);
                _List.Add(_BusinessObject);
            }
            return _List;
        }

        public bool Select(string TableSuffix = "")
        {
            // Only the first matching row is loaded. With no row it returns false and leaves the
            // properties as they were.
            return Load(Query("SELECT * FROM " + TableName + TableSuffix + " WHERE " + KeyName + " = :" + KeyName, KeyParameter));
        }

        public void AddSearchParameter(string ColumnName, object Value)
        {
            // An enum is stored as its int value so that the database compares numbers. A second
            // call for the same column replaces the first value.
            _SearchParameters[ColumnName] = Value is Enum ? Convert.ToInt32(Value) : Value;
        }

        public bool Search()
        {
            string _WHERE = string.Join(" AND ", _SearchParameters.Keys.Select(_Key => _Key + " = :" + _Key));
            // With no filter there is no WHERE, and the first row of the whole table is loaded. A
            // null filter value compares with = NULL and matches nothing.
            return Load(Query("SELECT * FROM " + TableName + (_WHERE == "" ? "" : " WHERE " + _WHERE), _SearchParameters));
        }

        public int GetCount(string WhereString, string TableSuffix)
        {
            return Convert.ToInt32(CreateCommand("SELECT COUNT(*) FROM " + TableName + TableSuffix + " " + WhereString, null).ExecuteScalar());
        }
        #endregion

        #region 增删
        /// <summary>
        /// Writes the properties that hold a value, so an empty key takes the table's generated one.
        /// </summary>
        public void Insert(string TableSuffix = "")
        {
            // Unset properties are left out, and the generated key is not read back. For example,
            // UpdateDataVersion after ResetProperty inserts only UPDATE_CODE, TABLE_NAME and
            // UPDATE_DATE.
            Dictionary<string, object> _Parameters = Columns.Where(_PropertyInfo => _PropertyInfo.GetValue(this) != null).ToDictionary(_PropertyInfo => _PropertyInfo.Name, _PropertyInfo => _PropertyInfo.GetValue(this));
            CreateCommand("INSERT INTO " + TableName + TableSuffix + " (" + string.Join(",", _Parameters.Keys) + ") VALUES (:" + string.Join(",:", _Parameters.Keys) + ")", _Parameters).ExecuteNonQuery();
        }

        public void Delete(string TableSuffix = "")
        {
            CreateCommand("DELETE FROM " + TableName + TableSuffix + " WHERE " + KeyName + " = :" + KeyName, KeyParameter).ExecuteNonQuery();
        }
        #endregion

        #region 属性
        public void ResetProperty()
        {
            // Clears only the column properties; Transaction and the search filters remain. Load
            // does not clear properties that a result lacks, so an object must be reset before it
            // is reused.
            foreach (PropertyInfo _PropertyInfo in Columns)
                _PropertyInfo.SetValue(this, null);
        }

        /// <summary>
        /// Copies the properties of the same name from another business object, of any class; with
        /// IgnoreNull, only those that hold a value.
        /// </summary>
        public void CopyFrom(BusinessObject Source, bool IgnoreNull)
        {
            foreach (PropertyInfo _PropertyInfo in Source.Columns)
            {
                // A property missing on this type is skipped; a property of the same name but
                // another type makes SetValue throw.
                PropertyInfo _Target = GetType().GetProperty(_PropertyInfo.Name);
                object _Value = _PropertyInfo.GetValue(Source);
                if (_Target != null && (_Value != null || !IgnoreNull))
                    _Target.SetValue(this, _Value);
            }
        }

        bool Load(DataTable _DataTable)
        {
            if (_DataTable.Rows.Count == 0)
                return false;
            Load(_DataTable.Rows[0]);
            return true;
        }

        void Load(DataRow _DataRow)
        {
            foreach (DataColumn _DataColumn in _DataRow.Table.Columns)
            {
                // Column names are matched ignoring case, so the provider may return them in upper
                // or lower case; a column with no property is skipped.
                PropertyInfo _PropertyInfo = GetType().GetProperty(_DataColumn.ColumnName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                if (_PropertyInfo == null)
                    continue;
                // Convert.ChangeType cannot target Nullable<T>, so the underlying type is used: a
                // decimal 7 read from a numeric column becomes the int 7 for an int? property.
                Type _Type = Nullable.GetUnderlyingType(_PropertyInfo.PropertyType) ?? _PropertyInfo.PropertyType;
                _PropertyInfo.SetValue(this, _DataRow.IsNull(_DataColumn) ? null : Convert.ChangeType(_DataRow[_DataColumn], _Type));
            }
        }
        #endregion

        #region 执行SQL
        /// <summary>
        /// Runs with this object's schema as the default, so an unqualified table name is this
        /// schema's.
        /// </summary>
        public DataTable ExecuteDataTable(string Sql)
        {
            // The schema setting is a session one, so it stays for later commands on this
            // connection. SQL built from TableName is schema-qualified and is not affected.
            UseOwnSchema();
            return Query(Sql, null);
        }

        public int ExecuteNonQuery(string Sql)
        {
            UseOwnSchema();
            return CreateCommand(Sql, null).ExecuteNonQuery();
        }

        void UseOwnSchema()
        {
            CreateCommand("ALTER SESSION SET CURRENT_SCHEMA = " + SchemaName, null).ExecuteNonQuery();
        }

        DataTable Query(string Sql, Dictionary<string, object> Parameters)
        {
            DataTable _DataTable = new DataTable();
            // The using closes the reader before returning, which frees the connection for the
            // next command.
            using (DbDataReader _DbDataReader = CreateCommand(Sql, Parameters).ExecuteReader())
                _DataTable.Load(_DbDataReader);
            return _DataTable;
        }

        /// <summary>
        /// The one place where SQL is handed to the connection.
        /// </summary>
        DbCommand CreateCommand(string Sql, Dictionary<string, object> Parameters)
        {
            // Requires a transaction on an open connection. The command is enlisted in it, so it
            // sees the rows the transaction has not yet committed.
            DbCommand _DbCommand = Transaction.Connection.CreateCommand();
            _DbCommand.Transaction = Transaction;
            _DbCommand.CommandText = OracleSql.Translate(Sql);
            foreach (KeyValuePair<string, object> _Parameter in Parameters ?? new Dictionary<string, object>())
            {
                DbParameter _DbParameter = _DbCommand.CreateParameter();
                _DbParameter.ParameterName = _Parameter.Key;
                // ADO.NET sends a SQL NULL only as DBNull.Value. Parameter names carry no colon,
                // while the SQL text refers to each as :Name.
                _DbParameter.Value = _Parameter.Value ?? DBNull.Value;
                _DbCommand.Parameters.Add(_DbParameter);
            }
            return _DbCommand;
        }
        #endregion
    }
}
