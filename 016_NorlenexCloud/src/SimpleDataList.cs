/*
 * Keeps a whole list of items in one JSON file named after Name and replaces it from the cloud on
 * Refresh. On construction it copies the file from the old directory when only that copy exists,
 * then loads it. Reads fall back to the old path, but saves always go to the new one.
 */
using System.Runtime;

namespace Norlenex.Cloud
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using Utils;


    public abstract class SimpleDataList<T> : List<T>
    {
        public SimpleDataList()
        {
            // Name and the path methods are called here, before any subclass constructor body
            // runs, so they must not rely on fields a subclass sets. Upgrade runs first so that a
            // file left only in the old directory is copied and then read from the new path.
            Upgrade();
            var data = GetLocalData();
            if (data != null)
            {
                AddRange(data);
            }
        }

        protected virtual void Upgrade()
        {
            try
            {
                //已经升级
                if (File.Exists(GetFilePath()))
                    return;
                //没有旧数据
                if (!File.Exists(GetOldFilePath()))
                    return;
                //复制过去
                FileUtil.CopyFile(GetOldFilePath(), GetFilePath());
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// 获取数据名称
        /// </summary>
        public abstract string Name { get; }

        public virtual List<T> GetLocalData()
        {
            try
            {
                var path = GetFilePath();
                // When neither path has a file, the read throws. The error is logged and null is
                // returned, so the list starts empty.
                if (!File.Exists(path))
                    path = GetOldFilePath();
                var data = File.ReadAllText(path, Encoding.UTF8);
                lock (string.Intern(path))
                {
                    return JsonUtil.Deserialize<List<T>>(data);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
            return null;
        }

        public virtual string GetFilePath()
        {
            return Path.Combine(EnvironmentUtil.GetDocDataDir(), Name + ".json");
        }
        public virtual string GetOldFilePath()
        {
            return Path.Combine(EnvironmentUtil.GetOldDocDataDir(), Name + ".json");
        }


        public virtual void Refresh()
        {
            try
            {
                var data = GetCloundDataList();
                if (data != null)
                {
                    // The list and its file are replaced only when the cloud returns a list; null
                    // leaves both unchanged.
                    this.Clear();
                    this.AddRange(data);
                    Save();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
        }

        /// <summary>
        /// 从云端获取数据
        /// </summary>
        protected abstract List<T> GetCloundDataList();

        public virtual void Save()
        {
            var path = GetFilePath();
            var dir = Path.GetDirectoryName(path);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            var data = JsonUtil.ToJsonString_IgnoreNull(this);
            lock (string.Intern(path))
            {
                File.WriteAllText(path, data, Encoding.UTF8);
            }
        }
    }
}
