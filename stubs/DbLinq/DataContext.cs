// Stand-in for DbLinq's DataContext (DbLinq is not served): hands the connection and the SQL
// to MySql.Data. Tables and columns come from the System.Data.Linq.Mapping attributes of the
// row classes; every value goes as a parameter. Rows read are tracked by primary key, so
// SubmitChanges writes the inserted, the deleted and the changed ones, in one transaction.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;
using DbLinq.Vendor;

namespace DbLinq.Data.Linq
{
    public class DataContext
    {
        private readonly IDbConnection connection;
        private readonly IVendor vendor;
        private readonly object sync = new object();
        private readonly Dictionary<Type, object> tables = new Dictionary<Type, object>();
        private readonly Dictionary<Type, MetaTable> metaTables = new Dictionary<Type, MetaTable>();
        // Rows read or inserted: type -> primary key -> (row, column values as last stored).
        private readonly Dictionary<Type, Dictionary<string, Tracked>> tracked = new Dictionary<Type, Dictionary<string, Tracked>>();
        private readonly List<object> pendingInserts = new List<object>();
        private readonly List<object> pendingDeletes = new List<object>();

        public DataContext(string connectionString)
            : this(new global::MySql.Data.MySqlClient.MySqlConnection(connectionString), new DbLinq.MySql.MySqlVendor())
        {
        }

        /// <summary>
        /// mappingSource is ignored here: tables and columns always come from the TableAttribute
        /// and ColumnAttribute of the row classes, whereas DbLinq builds its mapping from the
        /// source it is given.
        /// </summary>
        public DataContext(string connection, MappingSource mappingSource)
            : this(connection)
        {
        }

        /// <summary>
        /// As above, mappingSource plays no part in this stub.
        /// </summary>
        public DataContext(IDbConnection connection, MappingSource mappingSource)
            : this(connection, new DbLinq.MySql.MySqlVendor())
        {
        }

        public DataContext(IDbConnection connection, IVendor vendor)
        {
            this.connection = connection;
            this.vendor = vendor;
        }

        /// <summary>
        /// mappingSource is dropped here as well; only the connection and the vendor are kept.
        /// </summary>
        public DataContext(IDbConnection connection, MappingSource mappingSource, IVendor vendor)
            : this(connection, vendor)
        {
        }

        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            lock (sync)
            {
                object table;
                if (!tables.TryGetValue(typeof(TEntity), out table))
                {
                    table = new Table<TEntity>(this);
                    tables.Add(typeof(TEntity), table);
                }
                return (Table<TEntity>)table;
            }
        }

        /// <summary>True when the connection opens and its database exists.</summary>
        public bool DatabaseExists()
        {
            lock (sync)
            {
                bool opened = false;
                try
                {
                    opened = OpenIfClosed();
                    using (IDbCommand cmd = CreateCommand("SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @p0", connection.Database))
                    {
                        return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    if (opened)
                        connection.Close();
                }
            }
        }

        public void SubmitChanges()
        {
            lock (sync)
            {
                bool opened = OpenIfClosed();
                try
                {
                    List<KeyValuePair<Tracked, object[]>> stored = new List<KeyValuePair<Tracked, object[]>>();
                    using (IDbTransaction transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            foreach (object entity in pendingInserts)
                                stored.Add(new KeyValuePair<Tracked, object[]>(new Tracked(entity, null), Insert(entity, transaction)));
                            foreach (Dictionary<string, Tracked> rows in tracked.Values)
                            {
                                foreach (Tracked row in rows.Values)
                                {
                                    if (pendingDeletes.Contains(row.Entity))
                                        continue;
                                    object[] values = Update(row, transaction);
                                    if (values != null)
                                        stored.Add(new KeyValuePair<Tracked, object[]>(row, values));
                                }
                            }
                            foreach (object entity in pendingDeletes)
                                Delete(entity, transaction);
                            transaction.Commit();
                        }
                        catch
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }
                    foreach (object entity in pendingDeletes)
                        Untrack(entity);
                    foreach (KeyValuePair<Tracked, object[]> item in stored)
                    {
                        item.Key.Values = item.Value;
                        if (pendingInserts.Contains(item.Key.Entity))
                            TrackedRows(item.Key.Entity.GetType())[KeyOf(GetMeta(item.Key.Entity.GetType()), item.Value)] = item.Key;
                    }
                    pendingInserts.Clear();
                    pendingDeletes.Clear();
                }
                finally
                {
                    if (opened)
                        connection.Close();
                }
            }
        }

        internal void InsertOnSubmit(object entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            lock (sync)
            {
                if (!pendingInserts.Contains(entity))
                    pendingInserts.Add(entity);
            }
        }

        internal void DeleteOnSubmit(object entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            lock (sync)
            {
                if (pendingInserts.Remove(entity))
                    return;
                if (!pendingDeletes.Contains(entity))
                    pendingDeletes.Add(entity);
            }
        }

        /// <summary>Reads every row of the table; a row already tracked keeps its instance.</summary>
        internal List<TEntity> Load<TEntity>() where TEntity : class
        {
            lock (sync)
            {
                MetaTable meta = GetMeta(typeof(TEntity));
                Dictionary<string, Tracked> rows = TrackedRows(typeof(TEntity));
                List<TEntity> result = new List<TEntity>();
                bool opened = OpenIfClosed();
                try
                {
                    string sql = string.Format("SELECT {0} FROM {1}",
                        string.Join(", ", meta.Columns.Select(c => vendor.GetSqlIdentifier(c.Name))), meta.SqlName);
                    using (IDbCommand cmd = CreateCommand(sql))
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            object[] values = new object[meta.Columns.Count];
                            for (int i = 0; i < values.Length; i++)
                                values[i] = meta.Columns[i].FromDb(reader.GetValue(i));
                            string key = KeyOf(meta, values);
                            Tracked row;
                            if (!rows.TryGetValue(key, out row))
                            {
                                object entity = Activator.CreateInstance(typeof(TEntity));
                                for (int i = 0; i < values.Length; i++)
                                    meta.Columns[i].SetValue(entity, values[i]);
                                row = new Tracked(entity, values);
                                rows.Add(key, row);
                            }
                            result.Add((TEntity)row.Entity);
                        }
                    }
                }
                finally
                {
                    if (opened)
                        connection.Close();
                }
                return result;
            }
        }

        private object[] Insert(object entity, IDbTransaction transaction)
        {
            MetaTable meta = GetMeta(entity.GetType());
            List<MetaColumn> columns = meta.Columns.Where(c => !c.IsDbGenerated).ToList();
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", meta.SqlName,
                string.Join(", ", columns.Select(c => vendor.GetSqlIdentifier(c.Name))),
                string.Join(", ", columns.Select((c, i) => "@p" + i)));
            using (IDbCommand cmd = CreateCommand(sql, columns.Select(c => c.GetValue(entity)).ToArray()))
            {
                cmd.Transaction = transaction;
                cmd.ExecuteNonQuery();
            }
            foreach (MetaColumn column in meta.Columns.Where(c => c.IsDbGenerated))
            {
                using (IDbCommand cmd = CreateCommand(vendor.SqlLastInsertId))
                {
                    cmd.Transaction = transaction;
                    column.SetValue(entity, column.FromDb(cmd.ExecuteScalar()));
                }
            }
            return meta.Columns.Select(c => c.GetValue(entity)).ToArray();
        }

        /// <summary>Writes the columns changed since the row was read; null when none changed.</summary>
        private object[] Update(Tracked row, IDbTransaction transaction)
        {
            MetaTable meta = GetMeta(row.Entity.GetType());
            object[] values = meta.Columns.Select(c => c.GetValue(row.Entity)).ToArray();
            List<int> changed = Enumerable.Range(0, values.Length).Where(i => !Equals(values[i], row.Values[i])).ToList();
            if (changed.Count == 0)
                return null;
            List<int> keys = meta.KeyIndexes();
            string sql = string.Format("UPDATE {0} SET {1} WHERE {2}", meta.SqlName,
                string.Join(", ", changed.Select((c, i) => vendor.GetSqlIdentifier(meta.Columns[c].Name) + " = @p" + i)),
                string.Join(" AND ", keys.Select((k, i) => vendor.GetSqlIdentifier(meta.Columns[k].Name) + " = @p" + (changed.Count + i))));
            object[] parameters = changed.Select(c => values[c]).Concat(keys.Select(k => row.Values[k])).ToArray();
            using (IDbCommand cmd = CreateCommand(sql, parameters))
            {
                cmd.Transaction = transaction;
                cmd.ExecuteNonQuery();
            }
            return values;
        }

        private void Delete(object entity, IDbTransaction transaction)
        {
            MetaTable meta = GetMeta(entity.GetType());
            List<int> keys = meta.KeyIndexes();
            string sql = string.Format("DELETE FROM {0} WHERE {1}", meta.SqlName,
                string.Join(" AND ", keys.Select((k, i) => vendor.GetSqlIdentifier(meta.Columns[k].Name) + " = @p" + i)));
            using (IDbCommand cmd = CreateCommand(sql, keys.Select(k => meta.Columns[k].GetValue(entity)).ToArray()))
            {
                cmd.Transaction = transaction;
                cmd.ExecuteNonQuery();
            }
        }

        private void Untrack(object entity)
        {
            Dictionary<string, Tracked> rows = TrackedRows(entity.GetType());
            foreach (KeyValuePair<string, Tracked> row in rows.Where(r => r.Value.Entity == entity).ToList())
                rows.Remove(row.Key);
        }

        private bool OpenIfClosed()
        {
            if (connection.State == ConnectionState.Open)
                return false;
            connection.Open();
            return true;
        }

        private IDbCommand CreateCommand(string sql, params object[] values)
        {
            IDbCommand cmd = connection.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                IDbDataParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                cmd.Parameters.Add(parameter);
            }
            return cmd;
        }

        private Dictionary<string, Tracked> TrackedRows(Type type)
        {
            Dictionary<string, Tracked> rows;
            if (!tracked.TryGetValue(type, out rows))
            {
                rows = new Dictionary<string, Tracked>();
                tracked.Add(type, rows);
            }
            return rows;
        }

        private static string KeyOf(MetaTable meta, object[] values)
        {
            return string.Join("\u0001", meta.KeyIndexes().Select(k => Convert.ToString(values[k])));
        }

        private MetaTable GetMeta(Type type)
        {
            MetaTable meta;
            if (!metaTables.TryGetValue(type, out meta))
            {
                meta = new MetaTable(type, vendor);
                metaTables.Add(type, meta);
            }
            return meta;
        }

        private sealed class Tracked
        {
            public readonly object Entity;
            public object[] Values;

            public Tracked(object entity, object[] values)
            {
                Entity = entity;
                Values = values;
            }
        }

        /// <summary>Table name and columns read from the TableAttribute / ColumnAttribute of a row class.</summary>
        private sealed class MetaTable
        {
            public readonly string SqlName;
            public readonly List<MetaColumn> Columns = new List<MetaColumn>();

            public MetaTable(Type type, IVendor vendor)
            {
                TableAttribute table = (TableAttribute)type.GetCustomAttributes(typeof(TableAttribute), true).FirstOrDefault();
                string name = (table != null && !string.IsNullOrEmpty(table.Name)) ? table.Name : type.Name;
                SqlName = string.Join(".", name.Split('.').Select(vendor.GetSqlIdentifier));
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    ColumnAttribute column = (ColumnAttribute)property.GetCustomAttributes(typeof(ColumnAttribute), true).FirstOrDefault();
                    if (column != null)
                        Columns.Add(new MetaColumn(type, property, column));
                }
                if (!Columns.Any(c => c.IsPrimaryKey))
                    throw new InvalidOperationException(type.Name + " has no primary key column");
            }

            public List<int> KeyIndexes()
            {
                return Enumerable.Range(0, Columns.Count).Where(i => Columns[i].IsPrimaryKey).ToList();
            }
        }

        private sealed class MetaColumn
        {
            public readonly string Name;
            public readonly bool IsPrimaryKey;
            public readonly bool IsDbGenerated;
            private readonly PropertyInfo property;
            private readonly FieldInfo storage;
            private readonly Type valueType;

            public MetaColumn(Type type, PropertyInfo property, ColumnAttribute column)
            {
                this.property = property;
                Name = string.IsNullOrEmpty(column.Name) ? property.Name : column.Name;
                IsPrimaryKey = column.IsPrimaryKey;
                IsDbGenerated = column.IsDbGenerated;
                if (!string.IsNullOrEmpty(column.Storage))
                    storage = type.GetField(column.Storage, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                valueType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            }

            public object GetValue(object entity)
            {
                return storage != null ? storage.GetValue(entity) : property.GetValue(entity, null);
            }

            /// <summary>Rows are filled through the storage field, as LINQ to SQL does.</summary>
            public void SetValue(object entity, object value)
            {
                if (storage != null)
                    storage.SetValue(entity, value);
                else
                    property.SetValue(entity, value, null);
            }

            public object FromDb(object value)
            {
                if (value == null || value is DBNull)
                    return null;
                return value.GetType() == valueType ? value : Convert.ChangeType(value, valueType);
            }
        }
    }
}
