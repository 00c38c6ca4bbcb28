/*
 * Static fields marked with this attribute are saved to a file and restored from it. Save scans
 * only the assemblies passed to AddAssembly, so registration must come first. It reads each marked
 * static field of each marked class under the key "type full name.field name" and hands the
 * dictionary to Sys.SaveCurl. Load reads the dictionary back, splits each key at its last dot,
 * finds the type in the registered assemblies and sets the static field, skipping keys it cannot
 * resolve and swallowing any exception.
 */
using System.Reflection;
using System.Collections.Generic;
using Flux.API;
using System;

namespace PelbeRex
{
    /// <summary>
    /// This is an attribute for a class or a static field that can be saved and loaded from/to disk.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public sealed class PStaticAttribute : Attribute
    {
        /// <summary>
        /// A set, so adding the same assembly twice has no effect.
        /// </summary>
        static HashSet<Assembly> sAssemblies = [];
        /// <summary>
        /// Static fields only, public or not; instance fields are never saved.
        /// </summary>
        const BindingFlags sBindFlags = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public;

        public static void Save(string fileName)
        {
            // Save all
            Dictionary<string, object> Keys = [];
            foreach (Assembly a in sAssemblies)
            {
                foreach (var t in a.GetTypes())
                {
                    // A marked field in an unmarked class is skipped.
                    var ca = t.GetCustomAttribute<PStaticAttribute>();
                    if (ca is null)  // There is no attribute on this class. Skip
                        continue;
                    foreach (var f in t.GetFields(sBindFlags))
                    {
                        ca = f.GetCustomAttribute<PStaticAttribute>();
                        if (ca is null)  // There is no attribute on this field. Skip
                            continue;
                        // E.g. field sCount in type PelbeRex.Foo gives "PelbeRex.Foo.sCount";
                        // nested types use '+' in FullName, so the last dot still splits type from
                        // field.
                        string key = t.FullName + "." + f.Name;
                        Keys[key] = f.GetValue(null);
                    }
                }
            }
            Data d = new()
            {
                Version = 1,
                Keys = Keys,
            };
            Sys.SaveCurl(d, fileName);
        }

        class Data
        {
            /// <summary>
            /// Written as 1; Load does not check it.
            /// </summary>
            public int Version;
            public Dictionary<string, object> Keys;
        }

        static Type GetType(string typename)
        {
            foreach (var ass in sAssemblies)
            {
                var t = ass.GetType(typename);
                if (t != null) return t;
            }
            return null;
        }

        public static void Load(string fileName)
        {
            string curSpace = "";
            Type curType = null;
            try
            {
                var d = (Data)Sys.LoadCurl(fileName);
                if (d == null) return;
                foreach (var item in d.Keys)
                {
                    string fullKey = item.Key;
                    // Keys without a dot are skipped.
                    int indexDot = fullKey.LastIndexOf('.');
                    if (indexDot == -1) continue;
                    string spaceName = fullKey[..indexDot];
                    string memberName = fullKey[(indexDot + 1)..];
                    // The type is looked up again only when the type part changes; curSpace starts
                    // empty, so the first key always triggers a lookup. A type that is not found
                    // leaves curType null, and that type's fields are skipped.
                    if (spaceName != curSpace) curType = GetType(curSpace = spaceName);
                    // Load does not check for the attribute; any static field with that name is
                    // set.
                    var fi = curType is null ? null : curType.GetField(memberName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    // A value whose type does not fit the field throws here, and that field is
                    // skipped while loading goes on.
                    try { fi?.SetValue(null, item.Value); }
                    catch (Exception) { }
                }
            }
            catch (Exception)
            {
            }
        }

        public static void AddAssembly(Assembly assy) => sAssemblies.Add(assy);
    }
}
