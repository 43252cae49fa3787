using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;

using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity
{
    /// <summary>
    /// This class stores objects in files under Application.temporaryCachePath and only works once UnityEngine.Caching is ready.
    /// The objects are stored using the serializable keyword and System.Runtime.Serialization.Formatters.Binary.
    /// You can simply call CacheObjects to cache objects for later retrieval.
    /// Or you can call RetrieveCachedObjects to get objects that have been previously cached.
    /// Make sure that there is sufficient time for the cache system to be ready when deserializing objects.
    /// Just because you serialize an object it doesn't mean it will be cached properly etc. Think of this as a best effort situatuion.
    /// </summary>
    public class ObjectCache
    {
        public static string Channel = "ObjectCache";

        /// <summary>
        /// Chunk size for copying the unread tail of the cache file into the temp file.
        /// </summary>
        private static int BytesToReadAtOnce = 1000;

        /// <summary>
        /// Appended to the key before hashing so the temp file name never matches the main cache
        /// file name.
        /// </summary>
        private static string TemporaryCachePathSalt = "akjqw3498ysadw96jvh";

        /// <summary>
        /// Takes up to objectsToRetrieve objects from the front of the cache file and removes them:
        /// the unread tail is copied to a temp file that replaces the original. Returns an empty
        /// list if Caching is not ready, and any failure deletes both files.
        /// </summary>
        public static List<T> RetrieveCachedObjects<T>(string key, int objectsToRetrieve) where T : class
        {
            if (!Caching.ready) //This call is required as the init step may need some time to be able to serialize objects
            {
                return new List<T>();
            }

            List<T> objects = new List<T>();

            string fileName = string.Empty;
            string filePath = string.Empty;
            string tempFilePath = string.Empty;
            try
            {
                fileName = GetCacheFileName(key);
                filePath = GetCachePath(key);
                tempFilePath = GetTempCachePath(key);

                // A null or empty key makes the path helpers throw before this check, which still
                // ends in the catch below.
                if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(tempFilePath))
                {
                    string message = string.Format("ObjectCache.RetrieveCachedObjects encountered invalid file system paths fileName={0} filePath={1} tempFilePath={2}", fileName, filePath, tempFilePath);
                    throw new Exception(message);
                }

                BinaryFormatter bf = new BinaryFormatter();

                //Guaranteec we have a read/write files in place
                if (!UnifiedIO.File.Exists(filePath))
                {
                    UnifiedIO.File.CreateEmpty(filePath);
                }

                if (!UnifiedIO.File.Exists(tempFilePath))
                {
                    UnifiedIO.File.CreateEmpty(tempFilePath);
                }

                using (Stream readStream = UnifiedIO.File.GetReadStream(filePath))
                {
                    //Read all objects that are requested
                    while (objects.Count < objectsToRetrieve && readStream.Position != readStream.Length)
                    {
                        // An entry that is not a T becomes null and is dropped, but the stream has
                        // already moved past it, so it is consumed and lost.
                        T readObj = (T)(bf.Deserialize(readStream) as T);

                        if (readObj != null)
                        {
                            objects.Add(readObj);
                        }
                    }

                    using (Stream writeStream = UnifiedIO.File.GetWriteStream(tempFilePath))
                    {
                        //Copy remaining objects over to the temporary file.
                        byte[] bytes = new byte[BytesToReadAtOnce];
                        // Everything after the last object read is copied byte for byte, keeping
                        // the remaining entries in their original order.
                        while (readStream.Position != readStream.Length)
                        {
                            int bytesRead = readStream.Read(bytes, 0, BytesToReadAtOnce);

                            if (bytesRead > 0)
                            {
                                writeStream.Write(bytes, 0, bytesRead);
                            }
                        }
                    }
                }
                // Both streams are closed by now, so the original can be deleted and the temp file
                // moved into its place.
                UnifiedIO.File.SafeDelete(filePath);
                UnifiedIO.File.Rename(tempFilePath, fileName);
            }
            catch (Exception e)
            {
                // Deleting here discards every cached object for this key, including ones not yet
                // read.
                Log.instance.Channel(Channel, "Failed deserializing object of type={0} with key={1} with exception={2}. Cache file is corrupted, so deleting it.", typeof(T).ToString(), key, e.Message);
                
                if (!string.IsNullOrEmpty(filePath))
                {
                    UnifiedIO.File.SafeDelete(filePath);
                }

                if (!string.IsNullOrEmpty(tempFilePath))
                {
                    UnifiedIO.File.SafeDelete(tempFilePath);
                }
            }

            return objects;
        }

        /// <summary>
        /// Appends objects to the end of the file. The size check runs before each write, so the
        /// file can exceed maxCacheSize by one object: with a limit of 1000 and a length of 990,
        /// one more object is still written. Objects past the limit are dropped.
        /// </summary>
        public static void CacheObjects<T>(string key, List<T> objects, int maxCacheSize) where T : class
        {
            if (!Caching.ready) //This call is required as the init step may need some time to be able to serialize objects
            {
                return;
            }

            string filePath = string.Empty;
            try
            {
                filePath = GetCachePath(key);
                if (string.IsNullOrEmpty(filePath))
                {
                    string message = string.Format("ObjectCache.CacheObjects encountered invalid filePath={0}", filePath);
                    throw new Exception(message);
                }

                BinaryFormatter bf = new BinaryFormatter();
                if (!UnifiedIO.File.Exists(filePath))
                {
                    UnifiedIO.File.CreateEmpty(filePath);
                }

                using (Stream writeStream = UnifiedIO.File.GetWriteStream(filePath))
                {
                    // Writing after existing data means retrieval, which reads from the front,
                    // returns the oldest objects first.
                    writeStream.Seek(0, SeekOrigin.End);

                    for (int i = 0; i < objects.Count && writeStream.Length < maxCacheSize; i++)
                    {
                        bf.Serialize(writeStream, objects[i]);
                        // Flushed per object so each one reaches the file before the next size
                        // check.
                        writeStream.Flush();
                    }
                }
            }
            catch (Exception e)
            {
                // A failure deletes the whole file, including objects cached by earlier calls.
                Log.instance.Channel(Channel, "Failed serializing object of type={0} with key={1} with exception={2}. Cache file is corrupted, so deleting it.", typeof(T).ToString(), key, e.Message);
                if (!string.IsNullOrEmpty(filePath))
                {
                    UnifiedIO.File.SafeDelete(filePath);
                }
            }
        }

        /// <summary>
        /// The same key always hashes to the same file name, so callers must reuse a key to read
        /// back what they cached.
        /// </summary>
        private static string GetCacheFileName(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("ObjectCache.GetCacheFileName Passed key=" + key + " was null or empty", "key");
            }

            return key.Md5Hash();
        }

        private static string GetCachePath(string key)
        {
            string fileName = GetCacheFileName(key);
            // Files live under Application.temporaryCachePath, which the platform may clear.
            return System.IO.Path.Combine(Application.temporaryCachePath, fileName);
        }

        private static string GetTempCacheFileName(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("ObjectCache.GetTempCacheFileName Passed key=" + key + " was null or empty", "key");
            }

            key += TemporaryCachePathSalt;

            return key.Md5Hash();
        }

        private static string GetTempCachePath(string key)
        {
            string fileName = GetTempCacheFileName(key);
            return System.IO.Path.Combine(Application.temporaryCachePath, fileName);
        }
    }
}
