using System;
using System.IO;
using System.Reflection;

namespace InstResources
{
    /// <summary>
    /// Gives the embedded (manifest) resources of the loaded assemblies: the setup program carries its archives and installers as resources.
    /// </summary>
    public static class ResourcesProvider
    {
        public static Stream GetStream(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                    continue;
                Stream stream = assembly.GetManifestResourceStream(name);
                if (stream != null)
                    return stream;
            }
            throw new FileNotFoundException("Resource not found: " + name);
        }

        public static byte[] GetResource(string name)
        {
            using (Stream stream = GetStream(name))
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
