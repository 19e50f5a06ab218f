// Stand-in for DataRabbit (the maker's closed ORM library): filter trees to SQL text with parameters, and value conversion.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace DataRabbit
{
    internal static class SqlText
    {
        /// <summary>
        /// 时间按同一可排序的文本格式存储和比较。
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

        internal static string Where(IFilterTree tree, SqliteCommand cmd)
        {
            string condition = Condition(tree, cmd);
            return condition == null ? string.Empty : " WHERE " + condition;
        }

        private static string Condition(IFilterTree tree, SqliteCommand cmd)
        {
            if (tree == null)
            {
                return null;
            }
            Filter filter = tree as Filter;
            if (filter != null)
            {
                return Condition(filter, cmd);
            }
            SimpleFilterTree simple = tree as SimpleFilterTree;
            if (simple != null)
            {
                List<string> parts = new List<string>();
                foreach (Filter f in simple.Filters)
                {
                    parts.Add(Condition(f, cmd));
                }
                return parts.Count == 0 ? null : "(" + string.Join(Logic(simple.Logic), parts) + ")";
            }
            ComplexFilterTree complex = (ComplexFilterTree)tree;
            string left = Condition(complex.Left, cmd);
            string right = Condition(complex.Right, cmd);
            if (left == null || right == null)
            {
                return left ?? right;
            }
            return "(" + left + Logic(complex.Logic) + right + ")";
        }

        private static string Logic(LogicType logic)
        {
            return logic == LogicType.Or ? " OR " : " AND ";
        }

        private static string Condition(Filter f, SqliteCommand cmd)
        {
            switch (f.Operator)
            {
                case ComparisonOperators.In:
                case ComparisonOperators.NotIn:
                    List<string> names = new List<string>();
                    foreach (object v in (IEnumerable)f.Value)
                    {
                        names.Add(Param(cmd, v));
                    }
                    return f.Column + (f.Operator == ComparisonOperators.NotIn ? " NOT IN (" : " IN (") + string.Join(",", names) + ")";
                case ComparisonOperators.InScope:
                    IList scope = (IList)f.Value;
                    return f.Column + " BETWEEN " + Param(cmd, scope[0]) + " AND " + Param(cmd, scope[1]);
                case ComparisonOperators.LessThan:
                case ComparisonOperators.less:
                    return f.Column + " < " + Param(cmd, f.Value);
                case ComparisonOperators.Like:
                    return f.Column + " LIKE " + Param(cmd, f.Value);
                default:
                    return f.Column + " = " + Param(cmd, f.Value);
            }
        }

        internal static string Param(SqliteCommand cmd, object value)
        {
            string name = "@p" + cmd.Parameters.Count;
            cmd.Parameters.AddWithValue(name, ToDb(value));
            return name;
        }

        private static object ToDb(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);
            }
            if (value is Enum)
            {
                return Convert.ToInt64(value);
            }
            if (value is bool)
            {
                return (bool)value ? 1L : 0L;
            }
            if (value is ulong)
            {
                return (long)(ulong)value;
            }
            return value;
        }

        internal static object FromDb(object value, Type type)
        {
            if (value == null || value is DBNull)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(bool))
            {
                return Convert.ToInt64(value) != 0;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, Convert.ToInt64(value));
            }
            if (type == typeof(object))
            {
                return value;
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
