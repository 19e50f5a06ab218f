// Stand-in for ESBasic (the maker's closed library): marks a property that the compact serializer skips.
using System;

namespace ESBasic.Serialization
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NotSerializedCompactlyAttribute : Attribute
    {
    }
}
