using System;
using System.Linq;
using System.Reflection;

namespace LitJson
{
    /// <summary>
    /// Marks a property or field that JsonMapper.ToJson leaves out: computed values and look-ups
    /// into the master data, which the client neither sends nor caches. Reading JSON is not
    /// affected.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class NoExport : Attribute
    {
        static bool registered;

        /// <summary>
        /// Gives JsonMapper, once, an exporter for each type of the assembly that has a member
        /// marked NoExport.
        /// </summary>
        public static void RegisterExporters(Assembly assembly)
        {
            if (registered)
            {
                return;
            }
            registered = true;
            MethodInfo register = typeof(JsonMapper).GetMethod("RegisterExporter");
            MethodInfo export = typeof(NoExport).GetMethod("Export", BindingFlags.NonPublic | BindingFlags.Static);
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsAbstract || type.ContainsGenericParameters || !HasNoExportMember(type))
                {
                    continue;
                }
                Type exporterType = typeof(ExporterFunc<>).MakeGenericType(type);
                Delegate exporter = Delegate.CreateDelegate(exporterType, export.MakeGenericMethod(type));
                register.MakeGenericMethod(type).Invoke(null, new object[] { exporter });
            }
        }

        static bool HasNoExportMember(Type type)
        {
            return type.GetProperties().Any(p => p.IsDefined(typeof(NoExport), true))
                || type.GetFields().Any(f => f.IsDefined(typeof(NoExport), true));
        }

        /// <summary>
        /// Writes the members in the order JsonMapper itself uses, properties then fields,
        /// skipping indexers and members marked NoExport.
        /// </summary>
        static void Export<T>(T obj, JsonWriter writer)
        {
            writer.WriteObjectStart();
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0
                    || property.IsDefined(typeof(NoExport), true))
                {
                    continue;
                }
                writer.WritePropertyName(property.Name);
                JsonMapper.ToJson(property.GetValue(obj, null), writer);
            }
            foreach (FieldInfo field in typeof(T).GetFields())
            {
                if (field.IsDefined(typeof(NoExport), true))
                {
                    continue;
                }
                writer.WritePropertyName(field.Name);
                JsonMapper.ToJson(field.GetValue(obj), writer);
            }
            writer.WriteObjectEnd();
        }
    }
}
