/*
 * Turns an IPortableRepresentable into bytes and back. Its public instance properties are copied
 * into a dictionary, with its full type name under "__type", and BinaryFormatter writes the
 * dictionary. Reading limits the formatter to the dictionary's own types through LocalTypesBinder.
 * The object is then rebuilt only if the named type is in this assembly and implements
 * IPortableRepresentable, with each property assigned from the dictionary by name.
 */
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
            // Only public instance properties are sent; fields and non-public state are not.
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
            // GetType with throwOnError true raises TypeLoadException, before the interface check
            // runs, if the name is not a type in this assembly.
            if (!typeof(IPortableRepresentable).IsAssignableFrom(Assembly.GetExecutingAssembly().GetType(typeName, true)))
            {
                throw new SerializationException("Type not allowed: " + typeName);
            }
            // Requires the type to have a public parameterless constructor.
            var obj = Activator.CreateInstance(assemblyName, typeName).Unwrap();
            foreach (var prop in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Every public property of the local type must have a key in the dictionary, or
                // KeyNotFoundException is thrown; a property without a setter makes SetValue
                // throw.
                prop.SetValue(obj, dict[prop.Name], null);
            }
            return obj;
        }

        public static byte[] GetPortableMessage(IPortableRepresentable obj)
        {
            var dict = ToDict(obj);
            using(var bufferStream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(bufferStream, dict);
                // ToArray copies the bytes out before the stream is disposed.
                return bufferStream.ToArray();
            }
        }

        public static IPortableRepresentable FromPortableMessage(byte[] buffer)
        {
            using (var bufferStream = new MemoryStream(buffer))
            {
                var formatter = new BinaryFormatter();
                formatter.Binder = new LocalTypesBinder();
                var dict = (Dictionary<String, Object>)formatter.Deserialize(bufferStream);
                return (IPortableRepresentable)FromDict(dict);
            }
        }

        /// <summary>
        /// Only lets the types that a message's dictionary is made of be deserialized: the
        /// dictionary itself, its parts, and the Guid of the ID. Strings and numbers are written
        /// as primitives and never reach the binder.
        /// </summary>
        private sealed class LocalTypesBinder : SerializationBinder
        {
            private static readonly Type[] AllowedTypes =
            {
                typeof(Dictionary<String, Object>), typeof(KeyValuePair<String, Object>),
                EqualityComparer<String>.Default.GetType(), typeof(Guid)
            };

            public override Type BindToType(String assemblyName, String typeName)
            {
                var name = new AssemblyName(assemblyName).Name;
                // Assemblies are checked by simple name, so only the core library and this
                // assembly qualify, whatever their versions.
                if (name != typeof(Object).Assembly.GetName().Name
                    && name != Assembly.GetExecutingAssembly().GetName().Name)
                {
                    throw new SerializationException("Type not allowed: " + typeName);
                }
                foreach (var allowed in AllowedTypes)
                {
                    // Both the full type name and its assembly must match an allowed entry;
                    // anything else throws.
                    if (allowed.FullName == typeName && allowed.Assembly.GetName().Name == name)
                    {
                        return allowed;
                    }
                }
                throw new SerializationException("Type not allowed: " + typeName);
            }
        }
    }
}
