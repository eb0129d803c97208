/*
 * Thin wrappers around Json.NET for serialising objects and for saving and loading them as UTF-8
 * JSON files. Save and Read lock on the interned path string, so calls for the same path within
 * the process do not overlap. Both log failures instead of throwing.
 */
using System;
using Newtonsoft.Json;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace norlenex.Util
{
    public static class JsonUtil
    {
        public static string ToJsonString(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Takes a snapshot under syncRoot, so callers can enumerate it after the lock is released.
        /// A null source gives an empty list, and a null lock object throws.
        /// </summary>
        public static List<T> CopyLocked<T>(IEnumerable<T> source, object syncRoot)
        {
            if (syncRoot == null)
            {
                throw new ArgumentNullException(nameof(syncRoot));
            }

            lock (syncRoot)
            {
                return source == null ? new List<T>() : source.ToList();
            }
        }

        /// <summary>
        /// 序列化对象为json字符串时，忽略为null的字段
        /// </summary>
        public static string ToJsonString_IgnoreNull(object obj)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            return JsonConvert.SerializeObject(obj, settings);
        }

        public static string ToJsonString_NoneFormatting(object obj)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                Formatting = Formatting.None
            };
            return JsonConvert.SerializeObject(obj, settings);
        }

        public static T Deserialize<T>(string jsonString)
        {
            // Ignore makes null JSON values skip the member, so the member keeps whatever value
            // the new object was constructed with.
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            return JsonConvert.DeserializeObject<T>(jsonString, settings);
        }

        public static object Deserialize(string jsonString, Type type)
        {
            return JsonConvert.DeserializeObject(jsonString, type);
        }

        public static void Save(string filePath, object data)
        {
            try
            {
                //判断文件存放路径是否存在
                var dir = Path.GetDirectoryName(filePath);
                // A bare file name has no directory part and is written relative to the current
                // directory.
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                var fstring = ToJsonString_IgnoreNull(data);
                // Interning maps equal path strings to one object, so the lock is shared per
                // spelling. Two different spellings of the same file get separate locks.
                lock (string.Intern(filePath))
                {
                    File.WriteAllText(filePath, fstring, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }
        }

        public static T Read<T>(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    lock (string.Intern(filePath))
                    {
                        var data = Deserialize<T>(File.ReadAllText(filePath, Encoding.UTF8));
                        return data;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
            }

            // A missing file, unreadable text and a failed parse all give default, which is null
            // for reference types.
            return default;
        }
    }
}
