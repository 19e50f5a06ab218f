// Stand-in for DataRabbit (the maker's closed ORM library): marks a property that is no table column.
using System;

namespace DataRabbit.AutogenCodeing
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NotDBFieldAttribute : Attribute
    {
    }
}
