/*
 * A List<T> saved as one JSON file named after Name. On construction, it copies the file over from
 * the old location if only the old one exists, then loads it and fills itself. Refresh replaces
 * the contents with the cloud list and saves. Save and GetLocalData share a lock on the interned
 * file path, and errors in loading, upgrading and refreshing are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using norlenex.util;
using norlenex.Util;

namespace Norlenex.Templates.Cloud;

public abstract class SimpleDataList<T> : List<T>
{
    /// <summary>
    /// Upgrade and GetLocalData, and through them Name, run here before a subclass constructor
    /// body, so they must not depend on state that body sets.
    /// </summary>
    public SimpleDataList()
    {
        Upgrade();
        var list = GetLocalData();
        if (list != null) AddRange(list);
    }

    public abstract string Name { get; }

    protected virtual void Upgrade()
    {
        try
        {
            // An existing new file always wins, and nothing is copied.
            if (File.Exists(GetFilePath())) return;
            if (!File.Exists(GetOldFilePath())) return;
            FileUtil.CopyFile(GetOldFilePath(), GetFilePath(), false, true);
        }
        catch (Exception e)
        {
            Log.Error($"Error:{e}");
        }
    }

    public virtual List<T> GetLocalData()
    {
        try
        {
            var filePath = GetFilePath();
            // If neither file exists, reading throws, the error is logged, and null is returned,
            // so the list starts empty.
            if (!File.Exists(filePath)) filePath = GetOldFilePath();
            var content = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
            lock (String.Intern(filePath))
            {
                return JsonUtil.Deserialize<List<T>>(content);
            }
        }
        catch (Exception e)
        {
            Log.Error($"Error:{e}");
        }
        return null;
    }

    public virtual string GetFilePath()
    {
        return Path.Combine(EnvironmentUtil.GetDocDataDir(true), Name + ".json");
    }

    public virtual string GetOldFilePath()
    {
        return Path.Combine(EnvironmentUtil.GetOldDocDataDir(false), Name + ".json");
    }

    public virtual void Refresh()
    {
        try
        {
            var list = GetCloundDataList();
            if (list != null)
            {
                // The list is cleared only after a non-null cloud list arrives; on a null result
                // or an exception, the old contents stay.
                Clear();
                AddRange(list);
                Save();
            }
        }
        catch (Exception e)
        {
            Log.Error($"Error:{e}");
        }
    }

    protected abstract List<T> GetCloundDataList();

    /// <summary>
    /// Creates the folder if needed, serializes without null members, and writes under the same
    /// path lock that loading uses.
    /// </summary>
    public virtual void Save()
    {
        var filePath = GetFilePath();
        var directory = Path.GetDirectoryName(filePath);
        if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
        var json = JsonUtil.ToJsonString_IgnoreNull(this);
        lock (string.Intern(filePath))
        {
            File.WriteAllText(filePath, json, System.Text.Encoding.UTF8);
        }
    }
}
