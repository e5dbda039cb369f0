/*
 * Builds debug reports on what Unity has loaded, so leaked assets can be tracked down. Each method
 * asks Resources.FindObjectsOfTypeAll for loaded objects, which includes assets and hidden objects
 * as well as scene objects. The texture report is returned to the caller, while the other two
 * reports are written to the log. The reverse-dependency search reads every field of each given
 * holder by reflection and uses AddHolder to collect, for each target, the fields that reach it.
 * No state is kept between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Debug reports for finding leaked assets: what is loaded, and which objects still hold a
/// reference to it.
/// </summary>
public static class LeaksUtils
{
    /// <summary>
    /// One line per loaded texture ("name" or "name WxH ~N KB" with sizes), then the count and,
    /// with sizes, the estimated total at 4 bytes a pixel.
    /// </summary>
    public static string ListTexturesInMemory(string header, bool bWithSizes)
    {
        UnityEngine.Object[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture2D));
        StringBuilder report = new StringBuilder();
        report.Append(header).Append(" textures in memory:\n");

        long totalBytes = 0;
        foreach (UnityEngine.Object obj in textures)
        {
            Texture2D texture = (Texture2D)obj;
            // An uncompressed 32-bit estimate that ignores format, mipmaps and compression; the
            // long cast keeps the product out of int, e.g. 1024x1024 gives 4194304 bytes, shown as
            // ~4096 KB.
            long bytes = (long)texture.width * texture.height * 4;
            totalBytes += bytes;

            report.Append(texture.name);
            if (bWithSizes)
            {
                report.Append(' ').Append(texture.width).Append('x').Append(texture.height).Append(" ~").Append(bytes / 1024).Append(" KB");
            }
            report.Append('\n');
        }

        report.Append("count: ").Append(textures.Length);
        if (bWithSizes)
        {
            // Integer division truncates, so a total of 1500 bytes shows as ~1 KB.
            report.Append(", total ~").Append(totalBytes / 1024).Append(" KB");
        }
        return report.ToString();
    }

    public static void ListResourcesOfType(Type type, string info)
    {
        UnityEngine.Object[] resources = Resources.FindObjectsOfTypeAll(type);
        StringBuilder report = new StringBuilder();
        report.Append(info).Append(": ").Append(resources.Length).Append(' ').Append(type.Name).Append(" loaded\n");
        foreach (UnityEngine.Object obj in resources)
        {
            report.Append(obj.name).Append('\n');
        }
        Debug.Log(report.ToString());
    }

    /// <summary>
    /// For every loaded object of type T, logs which of the given objects hold it in a field
    /// (directly or in an array or list).
    /// </summary>
    public static void FindReverseDependeniesForAllObjectsOfType<T>(ref UnityEngine.Object[] objects) where T : UnityEngine.Object
    {
        UnityEngine.Object[] targets = Resources.FindObjectsOfTypeAll(typeof(T));
        // Each target starts with an empty list, so a target that no holder references is still
        // reported, as "(none)".
        Dictionary<UnityEngine.Object, List<string>> holders = new Dictionary<UnityEngine.Object, List<string>>();
        foreach (UnityEngine.Object target in targets)
        {
            holders[target] = new List<string>();
        }

        foreach (UnityEngine.Object holder in objects)
        {
            // Unity's == also treats destroyed objects as null, so those are skipped too.
            if (holder == null)
            {
                continue;
            }

            // DeclaredOnly plus the walk up the base types reads each class's private fields once;
            // the walk stops before UnityEngine.Object, so the engine base's own fields are not
            // read.
            for (Type type = holder.GetType(); type != null && type != typeof(UnityEngine.Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(holder);
                    if (value is T)
                    {
                        AddHolder(holders, (T)value, holder, field.Name);
                    }
                    else if (value is IEnumerable && !(value is string))
                    {
                        foreach (object item in (IEnumerable)value)
                        {
                            if (item is T)
                            {
                                AddHolder(holders, (T)item, holder, field.Name);
                            }
                        }
                    }
                }
            }
        }

        StringBuilder report = new StringBuilder();
        foreach (KeyValuePair<UnityEngine.Object, List<string>> entry in holders)
        {
            report.Append(entry.Key.name).Append(" <- ").Append(entry.Value.Count == 0 ? "(none)" : string.Join(", ", entry.Value.ToArray())).Append('\n');
        }
        Debug.Log(report.ToString());
    }

    private static void AddHolder(Dictionary<UnityEngine.Object, List<string>> holders, UnityEngine.Object target, UnityEngine.Object holder, string fieldName)
    {
        List<string> list;
        // A held value that was not among the gathered targets still gets its own entry here, so
        // it also appears in the report.
        if (!holders.TryGetValue(target, out list))
        {
            list = new List<string>();
            holders[target] = list;
        }
        // An object held in several fields, or several times in one list, is recorded once per
        // occurrence.
        list.Add(holder.name + "." + fieldName);
    }
}
