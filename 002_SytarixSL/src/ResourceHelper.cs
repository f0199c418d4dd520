/*
 * Collects overloads for reading embedded manifest resources, either as streams or as whole
 * strings. Every overload ends up calling Assembly.GetManifestResourceStream, and the Type
 * overloads scope the name by that type's namespace. The string readers dispose both the stream
 * and the reader before returning.
 */
using System;
using System.IO;
using System.Reflection;

namespace Sytarix.SL
{
    public static class ResourceHelper
    {
        public static string GetResourceString(Assembly assembly, Type type, string name)
        {
            using (Stream stream = GetResourceStream(assembly, type, name))
            {
                // If the resource is missing, the stream is null and the StreamReader constructor
                // throws ArgumentNullException.
                using (StreamReader reader = new StreamReader(stream))
                {
                    // StreamReader defaults to UTF-8 and detects a byte-order mark.
                    return reader.ReadToEnd();
                }
            }
        }

        public static string GetResourceString(Type type, string name)
        {
            return GetResourceString(type.Assembly, type, name);
        }

        public static string GetResourceString(Assembly assembly, string name)
        {
            using (Stream stream = GetResourceStream(assembly, name))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public static string GetResourceString(string name)
        {
            // GetExecutingAssembly resolves to the assembly containing this helper, not the
            // caller's assembly.
            return GetResourceString(Assembly.GetExecutingAssembly(), name);
        }

        public static Stream GetResourceStream(Assembly assembly, Type type, string name)
        {
            // The name is resolved relative to type's namespace, so a short file name is enough.
            return assembly.GetManifestResourceStream(type, name);
        }

        public static Stream GetResourceStream(Assembly assembly, string name)
        {
            return assembly.GetManifestResourceStream(name);
        }

        public static Stream GetResourceStream(Type type, string name)
        {
            return GetResourceStream(type.Assembly, type, name);
        }

        public static Stream GetResourceStream(string name)
        {
            // Returns null when no resource with this name exists in this helper's assembly.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
        }
    }
}
