/*
 * Loads a case-insensitive lookup from a text file of name=path lines and reads assets out of two
 * bundles held by GameFacadeSingleton's bundle database. Init fills the static lookup. It keys
 * each entry by the upper-cased path, with "./Game/" removed, and maps it to the text left of '='.
 * CreateFromBundle instantiates a prefab by asset name from the global bundle. GetDetail scans the
 * details bundle for every asset under one mech folder, returning the game objects found and the
 * "object" nodes of a matching XML text asset.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

using SydaVio.Main.Services;
using SydaVio.Helpers;
using SydaVio;

public class BundleUtils
{
    private static Dictionary<string, string> bundleToPrefab = new Dictionary<string, string>();
    /// <summary>
    /// Set to true as soon as Init starts, before the file is read.
    /// </summary>
    private static bool _inited = false;

    public static void Init()
    {
        _inited = true;

        string filename_data = PathUtils.GetPath("data/prefabs_bundles.dat");
        string[] text_data = System.IO.File.ReadAllLines(filename_data);

        for (int i = 0; i < text_data.Length; i++)
        {
            // Only lines that split into exactly two parts are used, so blank lines and lines with
            // extra '=' are skipped; e.g. "Hero=./Game/Units/hero.prefab" stores key
            // "UNITS/HERO.PREFAB" with value "Hero".
            string[] entries = text_data[i].Split('=');
            if (entries.Length == 2)
            {
                string key = entries[1].Replace("./Game/", "");
                // On a duplicate key the error is logged and the first mapping is kept.
                if (bundleToPrefab.ContainsKey(key.ToUpper()))
                {
                    Debug.LogError("Dublicate key in prefabs_bundles:" + key);
                }
                else
                {
                    bundleToPrefab.Add(key.ToUpper(), entries[0]);
                }
            }
        }
    }

    public static GameObject CreateFromBundle(string filename)
    {
        AssetBundle bundle = GameFacadeSingleton.Instance.bundleDatabase.GetBundle("data/global.bundle");
        GameObject go = GameObject.Instantiate(bundle.LoadAsset<GameObject>(filename));
        return go;
    }

    public static XmlNodeList GetDetail(string type, string detail, string sub_type, out GameObject[] objects)
    {
        XmlNodeList node_list= null;
        objects = null;
        // The trailing slash makes the match a whole folder, so a sub_type "A" does not also match
        // a folder "AB".
        string folder = "Assets/Bundles/Mech/" + type + "/" + detail + "/" + sub_type + "/";
        AssetBundle bundle = GameFacadeSingleton.Instance.bundleDatabase.GetBundle("data/details.bundle");
        if (bundle != null)
        {
            var pathList = bundle.GetAllAssetNames();
            List<GameObject> go_list = new List<GameObject>();
            for (int i = 0; i < pathList.Length; i++)
            {
                // Both sides are upper-cased, so the substring match ignores case.
                if (pathList[i].ToUpper().Contains(folder.ToUpper()))
                {
                    Object target = bundle.LoadAsset<Object>(pathList[i]);

                    if (target is GameObject)
                    {
                        GameObject go = (GameObject)target;
                        go_list.Add(go);
                    }
                    else if (target is TextAsset)
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.XmlResolver = new XmlDummyResolver();
                        xmlDocument.LoadXml((target as TextAsset).text);
                        // SelectNodes("object") takes the root's direct children named object; if
                        // several text assets match, the last one loaded wins.
                        node_list = xmlDocument.DocumentElement.SelectNodes("object");
                    }
                }
            }
            // When the bundle exists but nothing matches, objects is an empty array and the node
            // list is null.
            objects = go_list.ToArray();
            return node_list;
        }
        else
        {
            Debug.LogError("Path not Found :data/bundles/details/" + type + "_" + sub_type + "_" + detail + ".bundle");
            // With a missing bundle, both the return value and objects are null.
            return null;
        }
    }
}
