// Stand-in for ESBasic (the maker's closed library): the text of an enum field.
using System;
using System.Reflection;

namespace ESBasic
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDescription : Attribute
    {
        public EnumDescription(string text)
        {
            this.Text = text;
        }

        public string Text { get; private set; }

        /// <summary>
        /// 枚举值的描述文字；没有描述时返回其名称。
        /// </summary>
        public static string GetFieldText(object enumValue)
        {
            if (enumValue == null)
            {
                return null;
            }
            string name = enumValue.ToString();
            FieldInfo field = enumValue.GetType().GetField(name);
            EnumDescription desc = field == null ? null : (EnumDescription)Attribute.GetCustomAttribute(field, typeof(EnumDescription));
            return desc == null ? name : desc.Text;
        }
    }
}
