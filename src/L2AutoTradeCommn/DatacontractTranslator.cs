using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace L2AutoTradeCommn
{
    /// <summary>
    /// Basic serializer interface used to translate object to packet
    /// </summary>
    public static class DatacontractTranslator
    {

        private static Dictionary<String, Object> ToDict(Object obj)
        {
            var dict = new Dictionary<String, Object>();
            dict["__type"] = obj.GetType().FullName;
            foreach (PropertyInfo prop in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var val = prop.GetValue(obj, null);
                dict.Add(prop.Name, val);
            }
            return dict;
        }

        private static Object FromDict(Dictionary<String, Object> dict)
        {
            String assemblyName = Assembly.GetExecutingAssembly().FullName;
            var typeName = (String)dict["__type"];
            var obj = Activator.CreateInstance(assemblyName, typeName).Unwrap();
            foreach (var prop in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                prop.SetValue(obj, dict[prop.Name], null);
            }
            return obj;
        }

        public static byte[] GetPortableMessage(IPortableRepresentable obj)
        {
            var dict = ToDict(obj);
            using(var bufferStream = new MemoryStream())
            {
                var b = new BinaryFormatter();
                b.Serialize(bufferStream, dict);
                byte[] buffer = bufferStream.ToArray();
                return buffer;
            }
        }

        public static IPortableRepresentable FromPortableMessage(byte[] buffer)
        {
            using (var bufferStream = new MemoryStream(buffer))
            {
                var b = new BinaryFormatter();
                b.Binder = new LocalTypesBinder();
                var dict = (Dictionary<String, Object>)b.Deserialize(bufferStream);
                var obj = FromDict(dict);
                return (IPortableRepresentable)obj;
            }
        }

        /// <summary>
        /// Only lets types of the core library and of this assembly be deserialized
        /// </summary>
        private sealed class LocalTypesBinder : SerializationBinder
        {
            public override Type BindToType(String assemblyName, String typeName)
            {
                var name = new AssemblyName(assemblyName).Name;
                if (name != typeof(Object).Assembly.GetName().Name
                    && name != Assembly.GetExecutingAssembly().GetName().Name)
                {
                    throw new SerializationException("Type not allowed: " + typeName);
                }
                return Type.GetType(typeName + ", " + assemblyName, true);
            }
        }
    }
}
