// Stand-in for ESPlus (the maker's closed library): the serializer of contracts (public read-write properties, JSON in UTF-8 here).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using ESBasic.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ESPlus.Serialization
{
    public class CompactPropertySerializer
    {
        private static CompactPropertySerializer defaultSerializer = new CompactPropertySerializer();

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new PropertyContractResolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static CompactPropertySerializer Default
        {
            get { return defaultSerializer; }
        }

        public static void SetDefault(CompactPropertySerializer serializer)
        {
            defaultSerializer = serializer;
        }

        public virtual byte[] Serialize<T>(T obj)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj, typeof(T), settings));
        }

        public virtual T Deserialize<T>(byte[] buff, int offset)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(buff, offset, buff.Length - offset), settings);
        }

        /// <summary>
        /// Public properties that have a getter and a setter (private setters too), except those marked NotSerializedCompactly; no fields.
        /// </summary>
        private class PropertyContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                Dictionary<string, PropertyInfo> byName = new Dictionary<string, PropertyInfo>();
                foreach (PropertyInfo inherited in objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (inherited.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }
                    // Seen from its declaring class, so that a private setter of a base class is found.
                    PropertyInfo p = inherited.DeclaringType.GetProperty(inherited.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (p.GetGetMethod() == null || p.GetSetMethod(true) == null || p.IsDefined(typeof(NotSerializedCompactlyAttribute), true))
                    {
                        continue;
                    }
                    PropertyInfo seen;
                    // A property hidden with 'new' is met once per class: keep the most derived one.
                    if (!byName.TryGetValue(p.Name, out seen) || seen.DeclaringType.IsAssignableFrom(p.DeclaringType))
                    {
                        byName[p.Name] = p;
                    }
                }
                return new List<MemberInfo>(byName.Values);
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Writable = true;
                return property;
            }
        }
    }
}
