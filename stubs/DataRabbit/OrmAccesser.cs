// Stand-in for DataRabbit (the maker's closed ORM library): entity access over one table named after the class, one column per read/write property.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DataRabbit.AutogenCodeing;
using Microsoft.Data.Sqlite;

namespace DataRabbit.DBAccessing.ORM
{
    public enum AggregateQueryType
    {
        Max
    }

    public class ColumnUpdating
    {
        internal readonly string Column;
        internal readonly object Value;

        public ColumnUpdating(string column, object value)
        {
            this.Column = column;
            this.Value = value;
        }
    }

    public class Orderby
    {
        internal readonly string Column;
        internal readonly bool Ascending;

        public Orderby(string column, bool ascending)
        {
            this.Column = column;
            this.Ascending = ascending;
        }
    }

    public interface IOrmAccesser<T> where T : class, new()
    {
        void Insert(T entity);

        /// <summary>
        /// 第一条符合全部条件的记录；没有时为 null。
        /// </summary>
        T GetOne(params Filter[] filters);

        /// <summary>
        /// 按表的主键取记录；没有时为 null。
        /// </summary>
        T GetOne(object primaryKey);

        void Update(ColumnUpdating updating, IFilterTree tree);

        void Update(IList<ColumnUpdating> updatings, IFilterTree tree);

        /// <summary>
        /// tree 为 null 时删除全部记录。
        /// </summary>
        void Delete(IFilterTree tree);

        long GetCount(IFilterTree tree);

        /// <summary>
        /// pageIndex 从 0 起；totalCount 为符合条件的记录总数。
        /// </summary>
        T[] GetPage(IFilterTree tree, int pageSize, int pageIndex, string orderColumn, bool ascending, out int totalCount);

        List<T> GetMuch(IFilterTree tree, int topCount, params Orderby[] orderbys);

        /// <summary>
        /// 没有记录时为 default(TValue)。
        /// </summary>
        TValue GetAggregateValue<TValue>(AggregateQueryType type, string column, IFilterTree tree);

        TValue GetAggregateValue<TValue>(AggregateQueryType type, string column, params Filter[] filters);
    }

    internal class OrmAccesser<T> : IOrmAccesser<T> where T : class, new()
    {
        private static readonly string table = typeof(T).Name;
        private static readonly PropertyInfo[] columns = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && !p.IsDefined(typeof(NotDBFieldAttribute), true)).ToArray();
        private static readonly string columnList = string.Join(",", columns.Select(p => p.Name));
        private readonly Func<SqliteCommand> newCommand;

        internal OrmAccesser(Func<SqliteCommand> newCommand)
        {
            this.newCommand = newCommand;
        }

        public void Insert(T entity)
        {
            using (SqliteCommand cmd = this.newCommand())
            {
                string values = string.Join(",", columns.Select(p => SqlText.Param(cmd, p.GetValue(entity, null))));
                cmd.CommandText = "INSERT INTO " + table + " (" + columnList + ") VALUES (" + values + ")";
                cmd.ExecuteNonQuery();
            }
        }

        public T GetOne(params Filter[] filters)
        {
            return this.Select(new SimpleFilterTree(filters), string.Empty, 1).FirstOrDefault();
        }

        public T GetOne(object primaryKey)
        {
            string key;
            using (SqliteCommand cmd = this.newCommand())
            {
                cmd.CommandText = "SELECT name FROM pragma_table_info(" + SqlText.Param(cmd, table) + ") WHERE pk = 1";
                key = (string)cmd.ExecuteScalar();
            }
            return this.GetOne(new Filter(key, primaryKey));
        }

        public void Update(ColumnUpdating updating, IFilterTree tree)
        {
            this.Update(new ColumnUpdating[] { updating }, tree);
        }

        public void Update(IList<ColumnUpdating> updatings, IFilterTree tree)
        {
            using (SqliteCommand cmd = this.newCommand())
            {
                string sets = string.Join(",", updatings.Select(u => u.Column + " = " + SqlText.Param(cmd, u.Value)));
                cmd.CommandText = "UPDATE " + table + " SET " + sets + SqlText.Where(tree, cmd);
                cmd.ExecuteNonQuery();
            }
        }

        public void Delete(IFilterTree tree)
        {
            using (SqliteCommand cmd = this.newCommand())
            {
                cmd.CommandText = "DELETE FROM " + table + SqlText.Where(tree, cmd);
                cmd.ExecuteNonQuery();
            }
        }

        public long GetCount(IFilterTree tree)
        {
            using (SqliteCommand cmd = this.newCommand())
            {
                cmd.CommandText = "SELECT COUNT(*) FROM " + table + SqlText.Where(tree, cmd);
                return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        public T[] GetPage(IFilterTree tree, int pageSize, int pageIndex, string orderColumn, bool ascending, out int totalCount)
        {
            totalCount = (int)this.GetCount(tree);
            string order = " ORDER BY " + orderColumn + (ascending ? " ASC" : " DESC");
            return this.Select(tree, order, pageSize, (long)pageIndex * pageSize).ToArray();
        }

        public List<T> GetMuch(IFilterTree tree, int topCount, params Orderby[] orderbys)
        {
            string order = orderbys.Length == 0 ? string.Empty : " ORDER BY " + string.Join(",", orderbys.Select(o => o.Column + (o.Ascending ? " ASC" : " DESC")));
            return this.Select(tree, order, topCount);
        }

        public TValue GetAggregateValue<TValue>(AggregateQueryType type, string column, IFilterTree tree)
        {
            using (SqliteCommand cmd = this.newCommand())
            {
                cmd.CommandText = "SELECT " + type.ToString().ToUpperInvariant() + "(" + column + ") FROM " + table + SqlText.Where(tree, cmd);
                object value = cmd.ExecuteScalar();
                if (value == null || value is DBNull)
                {
                    return default(TValue);
                }
                // 结果按该列属性的类型还原，再作为 TValue 返回
                PropertyInfo property = columns.FirstOrDefault(p => p.Name == column);
                return (TValue)SqlText.FromDb(value, property != null ? property.PropertyType : typeof(TValue));
            }
        }

        public TValue GetAggregateValue<TValue>(AggregateQueryType type, string column, params Filter[] filters)
        {
            return this.GetAggregateValue<TValue>(type, column, new SimpleFilterTree(filters));
        }

        private List<T> Select(IFilterTree tree, string order, int limit, long offset = 0)
        {
            List<T> list = new List<T>();
            using (SqliteCommand cmd = this.newCommand())
            {
                string where = SqlText.Where(tree, cmd);
                cmd.CommandText = "SELECT " + columnList + " FROM " + table + where + order + " LIMIT " + SqlText.Param(cmd, limit) + " OFFSET " + SqlText.Param(cmd, offset);
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        T entity = new T();
                        for (int i = 0; i < columns.Length; i++)
                        {
                            columns[i].SetValue(entity, SqlText.FromDb(reader.GetValue(i), columns[i].PropertyType), null);
                        }
                        list.Add(entity);
                    }
                }
            }
            return list;
        }
    }
}
