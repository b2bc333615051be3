/*
 * Caches configuration accessors by the exact path string passed in, so repeated calls share one
 * loaded accessor until Clear empties the cache.
 */
using System;
using System.Collections.Generic;
using SydaVio.Helpers;
using UnityEngine;

namespace SydaVio.Helpers
{
	public class XmlConfigDatabase
	{
		private static Dictionary<string, XmlConfigAccessor> cache = new Dictionary<string, XmlConfigAccessor>();

		public static XmlConfigAccessor GetConfigAccessor(string filepath)
		{
			if (cache.ContainsKey(filepath))
				return cache[filepath];
			// A path containing ".xml" is one file; anything else is a directory scanned
			// recursively for XML files whose sections are merged into one accessor.
			if (filepath.Contains(".xml") )
			{
				var accessor = new XmlConfigAccessor().Load(filepath);
				cache.Add(filepath, accessor);
				return accessor;
			}else
			{
				var accessors = new List<XmlConfigAccessor>();
				var files = System.IO.Directory.GetFiles(
					PathUtils.GetPath(filepath), "*.xml",
					System.IO.SearchOption.AllDirectories
				);
				foreach (var file in files)
				{
					if (!file.Contains(".xml")) continue;
					// The absolute root from PathUtils is stripped so that Load, which resolves
					// the path again, receives a relative one.
					var accessor = new XmlConfigAccessor().Load(file.Replace(PathUtils.GetPath(""), ""));
					accessors.Add( accessor );
				}
				
				// The merged accessor's own document stays empty; its sections keep the nodes of
				// the documents they were loaded from.
				var Final = new XmlConfigAccessor();
				var mergeSection = new Dictionary<string, XmlSectionAccessor>();
				foreach (var accessorOne in accessors)
				{
					var sections = accessorOne.GetSections();
					foreach (var section in sections)
					{
						// Section names must be unique across all files of the directory; a
						// repeated name throws from Add.
						mergeSection.Add(section.Key, section.Value);
					}
				}
				Final.SetSections(mergeSection);
				cache.Add(filepath, Final);
				return Final;
			}
		}

		/// <summary>
		/// Удалить кэшированные файлы настроек
		/// </summary>
		public static void Clear()
		{
			cache.Clear();
		}

	}
}
