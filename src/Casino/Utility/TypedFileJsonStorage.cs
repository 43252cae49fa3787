using System;
using System.Collections.Generic;
using System.IO;
using Wellezo.Casino.JSON;


namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// Typed version of file storage. This can be used to store data serialized,
    /// and acts as a typed interface, where input will need to be typed.
    /// </summary>
    public class TypedFileJsonStorage<K, V> : TypedStorage<K, V> where V : IJsonSerializable
    {
        private readonly string basePath;
        public TypedFileJsonStorage(string basePath, Func<IDictionary<string, object>, V> factory, Func<K,string> nameGenerator)
            :
            base(
                deserializer: ((serialized) =>
                              {
                                  // A JSON document whose top level is not an object fails this
                                  // cast; Get logs it and returns default(V).
                                  return factory((IDictionary<string, object>)Json.Deserialize(serialized));
                              }),
                serializer: ((val) =>
                            {
                                return Json.Serialize(val.ToDictionary());
                            }),
            nameGenerator: nameGenerator
            )
        {
            this.basePath = basePath;
        }

        /// <summary>
        /// Writes a file in the basePath using the key name.
        /// </summary>
        protected override void Write(string name, string serialized)
        {
            // The directory is created on first write, so reads before that find no file.
            if(!Directory.Exists(basePath)) 
            {
                Directory.CreateDirectory(basePath);
            }
            File.WriteAllText(Path(name), serialized);
        }

        /// <summary>
        /// Reads and returns the file in base path with the key name.
        /// </summary>
        protected override string Read(string name)
        {
            var path = Path(name);
            // A missing file reads as empty, which Get reports as default(V).
            return File.Exists(path) ? File.ReadAllText(path)
                : string.Empty;
        }

        /// <summary>
        /// Generate a complete path from the base path and the key name
        /// </summary>
        private string Path(string name)
        {
            // The generated name is used directly as the file name under basePath.
            return System.IO.Path.Combine(basePath, name);
        }
    }
}
