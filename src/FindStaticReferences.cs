/*
 * Walks every loaded assembly, or only those named in assemblyNames, and gathers the non-null
 * values of reference-typed static fields into a list, which it returns. When writeFile is set, it
 * also writes one report line per value to StaticReferences.txt and logs the file path. A failure
 * on one field skips that field. A failure during type enumeration abandons the remaining types of
 * that assembly. Each failure calls Debug.Break, which pauses the editor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

public class FindStaticReferences
{
    public static List<object> ProcessStatics(bool writeFile, string[] assemblyNames = null)
    {
        StreamWriter streamWriter = null;
        string path = string.Empty;
        if (writeFile)
        {
            // Places the report one folder above the data folder, using backslash separators; an
            // existing report is deleted and recreated.
            path = Application.dataPath + "\\..\\StaticReferences.txt";
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            streamWriter = File.CreateText(path);
            streamWriter.WriteLine("********************");
            streamWriter.WriteLine("Static References");
            streamWriter.WriteLine("********************");
        }
        List<object> list = new List<object>();
        AppDomain currentDomain = AppDomain.CurrentDomain;
        Assembly[] assemblies = currentDomain.GetAssemblies();
        for (int i = 0; i < assemblies.Length; i++)
        {
            Assembly assembly = assemblies[i];
            // A name must equal assembly.ToString() exactly, i.e. the full display name with
            // version and culture, for that assembly to be scanned.
            if (assemblyNames != null)
            {
                bool flag = false;
                foreach (string text in assemblyNames)
                {
                    if (text.CompareTo(assembly.ToString()) == 0)
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    continue;
                }
            }
            if (writeFile)
            {
                streamWriter.WriteLine("********************");
                streamWriter.WriteLine("Assembly " + assembly.ToString());
                streamWriter.WriteLine("********************");
            }
            // GetTypes is called before the try, so a failure here is not caught by the handlers
            // below.
            Type[] types = assembly.GetTypes();
            try
            {
                foreach (Type type in types)
                {
                    if (type.IsInterface)
                    {
                        continue;
                    }
                    // Abstract types, static classes included, are skipped only when they declare no
                    // static fields of their own.
                    if (type.IsAbstract && type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly).Length == 0)
                    {
                        continue;
                    }
                    // FlattenHierarchy adds public and protected statics of base classes, so an
                    // inherited field is reported, and its value added again, under every derived
                    // type.
                    BindingFlags bindingAttr = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy;
                    FieldInfo[] fields = type.GetFields(bindingAttr);
                    try
                    {
                        foreach (FieldInfo fieldInfo in fields)
                        {
                            if (!fieldInfo.IsStatic)
                            {
                                continue;
                            }
                            try
                            {
                                Type fieldType = fieldInfo.FieldType;
                                // Value types such as ints, structs and enums are excluded; only
                                // class and interface fields can hold references.
                                if (!fieldType.IsClass && !fieldType.IsInterface)
                                {
                                    continue;
                                }
                                // Pointer-typed fields are excluded before their value is read.
                                if (fieldType.IsPointer)
                                {
                                    continue;
                                }
                                // A null target is used because the field is static.
                                object value = fieldInfo.GetValue(null);
                                if (value != null)
                                {
                                    list.Add(value);
                                    if (writeFile)
                                    {
                                        Type type2 = value.GetType();
                                        string text2 = "<unnamed>";
                                        // The label is the object's own text for Unity objects,
                                        // "array(n)" or "list(n)" for collections, else
                                        // "<unnamed>"; arrays are tested before IList because
                                        // arrays also implement IList.
                                        if (type2.IsSubclassOf(typeof(UnityEngine.Object)))
                                        {
                                            text2 = value.ToString();
                                        }
                                        else if (type2.IsArray)
                                        {
                                            Array array5 = value as Array;
                                            text2 = "array(" + array5.Length + ")";
                                        }
                                        else if (typeof(IList).IsAssignableFrom(type2))
                                        {
                                            IList list2 = value as IList;
                                            text2 = "list(" + list2.Count + ")";
                                        }
                                        // For example: "STATIC REFERENCE : Foo.items<List`1> =
                                        // list(2) <List`1>", with the declared type first and the
                                        // runtime type last.
                                        streamWriter.WriteLine("STATIC REFERENCE : " + type.Name + "." + fieldInfo.Name + "<" + fieldType.Name + "> = " + text2 + " <" + type2.Name + ">");
                                        // Flushing each line keeps the report readable up to the
                                        // point where a later Debug.Break pauses execution.
                                        streamWriter.Flush();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Only this field is skipped; the loop continues with the next
                                // field.
                                Debug.Break();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        Debug.Break();
                    }
                }
            }
            catch (Exception)
            {
                Debug.Break();
            }
        }
        if (writeFile)
        {
            streamWriter.Close();
            Starship.Log("REPORT SAVED TO " + path);
        }
        // The list is returned whether or not a report file was written.
        return list;
    }
}
