// Stand-in for EntityDataSource (System.Web.Entity, which Mono lacks and no registry here serves);
// not Microsoft's code. It reads and writes the table named by EntitySetName through the connection
// string that ConnectionString names in web.config ("name=..."), turning the Entity SQL of Where and
// OrderBy ("it.FIELD", "datetime'...'") into SQL. Setting Where makes its bound controls bind again.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Web.UI.WebControls
{
    public class EntityDataSource : DataSourceControl
    {
        private EntityDataSourceView view;
        private string where;

        public string ConnectionString { get; set; }
        public string EntitySetName { get; set; }
        public string OrderBy { get; set; }

        public string Where
        {
            get { return where; }
            set
            {
                if (where == value)
                    return;
                where = value;
                View.RaiseChanged();
            }
        }

        private EntityDataSourceView View
        {
            get { return view ?? (view = new EntityDataSourceView(this)); }
        }

        protected override DataSourceView GetView(string viewName)
        {
            return View;
        }

        internal DbConnection Open()
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[ConnectionString.Replace("name=", "")];
            DbConnection connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            connection.ConnectionString = settings.ConnectionString;
            connection.Open();
            return connection;
        }
    }

    /// <summary>
    /// Has no delete: the base DataSourceView's ExecuteDelete throws NotSupportedException, while
    /// the real view deletes when EnableDelete is set.
    /// </summary>
    public class EntityDataSourceView : DataSourceView
    {
        private readonly EntityDataSource owner;

        public EntityDataSourceView(EntityDataSource owner) : base(owner, "DefaultView")
        {
            this.owner = owner;
        }

        public override bool CanInsert
        {
            // Always true here, whereas the real view allows inserts only when the data source's
            // EnableInsert is set, and that is false by default.
            get { return true; }
        }

        public override bool CanUpdate
        {
            // Always true here, whereas the real view allows updates only when EnableUpdate is
            // set, and that is false by default.
            get { return true; }
        }

        internal void RaiseChanged()
        {
            OnDataSourceViewChanged(EventArgs.Empty);
        }

        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
        {
            string sql = "select * from " + owner.EntitySetName;
            if (!string.IsNullOrEmpty(owner.Where))
                sql += " where " + ToSql(owner.Where);
            if (!string.IsNullOrEmpty(owner.OrderBy))
                sql += " order by " + ToSql(owner.OrderBy);
            return Select(sql).DefaultView;
        }

        protected override int ExecuteInsert(IDictionary values)
        {
            return Execute(values, null);
        }

        protected override int ExecuteUpdate(IDictionary keys, IDictionary values, IDictionary oldValues)
        {
            return Execute(values, keys);
        }

        private static string ToSql(string entitySql)
        {
            return Regex.Replace(entitySql, @"\bit\.|\bdatetime'", match => match.Value == "it." ? "" : "timestamp'");
        }

        private DataTable Select(string sql)
        {
            using (DbConnection connection = owner.Open())
            {
                DbCommand command = connection.CreateCommand();
                command.CommandText = sql;
                DataTable table = new DataTable();
                table.Load(command.ExecuteReader());
                return table;
            }
        }

        // An insert of the values, or with keys an update of the row they name; each value is
        // converted to its column's type.
        private int Execute(IDictionary values, IDictionary keys)
        {
            DataTable schema = Select("select * from " + owner.EntitySetName + " where 1 = 0");
            using (DbConnection connection = owner.Open())
            {
                DbCommand command = connection.CreateCommand();
                List<string> columns = new List<string>(), parameters = new List<string>();
                foreach (DictionaryEntry value in values)
                {
                    columns.Add((string)value.Key);
                    parameters.Add(AddParameter(command, schema, value));
                }
                if (keys == null)
                    command.CommandText = string.Format("insert into {0} ({1}) values ({2})", owner.EntitySetName, string.Join(", ", columns), string.Join(", ", parameters));
                else
                    command.CommandText = string.Format("update {0} set {1} where {2}", owner.EntitySetName,
                        string.Join(", ", columns.Select((column, i) => column + " = " + parameters[i])),
                        string.Join(" and ", keys.Cast<DictionaryEntry>().Select(key => key.Key + " = " + AddParameter(command, schema, key))));
                return command.ExecuteNonQuery();
            }
        }

        private static string AddParameter(DbCommand command, DataTable schema, DictionaryEntry value)
        {
            Type type = schema.Columns[(string)value.Key].DataType;
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "p" + command.Parameters.Count;
            parameter.Value = value.Value == null || (type != typeof(string) && value.Value as string == "") ? DBNull.Value : Convert.ChangeType(value.Value, type);
            command.Parameters.Add(parameter);
            return "@" + parameter.ParameterName;
        }
    }
}
