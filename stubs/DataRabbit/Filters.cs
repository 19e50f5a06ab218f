// Stand-in for DataRabbit (the maker's closed ORM library): the filter trees that become the WHERE clause.
using System.Collections.Generic;

namespace DataRabbit
{
    public enum LogicType
    {
        And,
        Or
    }

    public enum ComparisonOperators
    {
        Equal,
        In,
        NotIn,
        /// <summary>
        /// 值为 {起, 止} 两个元素的数组，含两端。
        /// </summary>
        InScope,
        LessThan,
        /// <summary>
        /// 同 LessThan。
        /// </summary>
        less,
        Like
    }

    /// <summary>
    /// 过滤条件树；null 表示不过滤。
    /// </summary>
    public interface IFilterTree
    {
    }

    /// <summary>
    /// 一个条件：列 运算符 值。
    /// </summary>
    public class Filter : IFilterTree
    {
        internal readonly string Column;
        internal readonly object Value;
        internal readonly ComparisonOperators Operator;

        public Filter(string column, object value) : this(column, value, ComparisonOperators.Equal)
        {
        }

        public Filter(string column, object value, ComparisonOperators op)
        {
            this.Column = column;
            this.Value = value;
            this.Operator = op;
        }
    }

    /// <summary>
    /// 同一逻辑（默认 And）连接的若干条件。
    /// </summary>
    public class SimpleFilterTree : IFilterTree
    {
        internal readonly LogicType Logic;
        internal readonly List<Filter> Filters;

        public SimpleFilterTree(params Filter[] filters) : this(LogicType.And, filters)
        {
        }

        public SimpleFilterTree(List<Filter> filters) : this(LogicType.And, filters.ToArray())
        {
        }

        public SimpleFilterTree(LogicType logic, params Filter[] filters)
        {
            this.Logic = logic;
            this.Filters = new List<Filter>(filters);
        }
    }

    /// <summary>
    /// 两棵子树以 And/Or 连接。
    /// </summary>
    public class ComplexFilterTree : IFilterTree
    {
        internal readonly LogicType Logic;
        internal readonly IFilterTree Left;
        internal readonly IFilterTree Right;

        public ComplexFilterTree(LogicType logic, IFilterTree left, IFilterTree right)
        {
            this.Logic = logic;
            this.Left = left;
            this.Right = right;
        }
    }
}
