/*
 * Three ways of filling "{{key}}" placeholders. Template replaces keys with string values from one
 * or more dictionaries in order. TemplateTranslated passes each value with a number to T.__.
 * TemplateAdvanced fills each line through callbacks and drops any line where a placeholder isn't
 * shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SydaVio.Helpers
{
	public static class StringHelper
	{
		public static string Template(string source, params IDictionary[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				var arg = args[i];
				// Non-string keys or values are skipped, and earlier dictionaries win because
				// their placeholders are already gone; e.g. "Hi {{name}}" with {name: "A"} then
				// {name: "B"} gives "Hi A".
				if (arg is IDictionary)
				{
					var map = arg;

					foreach (var key in map.Keys)
					{
						if (key is string && map[key] is string)
						{
							var skey = key as string;
							var value = map[key] as string;

							source = source.Replace("{{" + skey + "}}", value);
						}
					}
				}
			}
			return source;
		}

        public static string TemplateTranslated(this string source, params IDictionary[] args)
        {
            if (args == null)
                return source;

            if (string.IsNullOrEmpty(source))
                return "";



            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                if (arg is IDictionary)
                {
                    if (arg == null)
                        continue;
                    
                    var map = arg;

                    foreach (DictionaryEntry entry in map)
                    {
                        if (entry.Key is string && entry.Value != null)
                        {
                            var skey = entry.Key as string;
                            var value = entry.Value.ToString();

                            // The number defaults to 1; a "key_numeric" entry holding an int or
                            // numeric string overrides it, and an unparsable or non-string value
                            // leaves 0, since TryParse sets 0 on failure.
                            int num = 1;

                            if (map.Contains(skey + "_numeric"))
                            {
                                if (map[skey + "_numeric"] is int)
                                {
                                    num = (int)map[skey + "_numeric"];
                                }
                                else
                                {
                                    int.TryParse(map[skey + "_numeric"] as string, out num);
                                }
                            }

                            source = source.Replace("{{" + skey + "}}", T.__(num, value));
                        }
                    }
                }
            }

            return source;
        }

        public static string TemplateAdvanced(this string template, System.Func<string, string> getKeyFunc, System.Func<string, bool> isShowingFunc)
        {
            // Placeholder names may use letters, digits, underscore and #, and matching ignores
            // case.
            string pattern = @"\{\{([a-zA-Z0-9_\#]+)\}\}";

            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // RemoveEmptyEntries drops blank lines, and each kept line gets its newline back from
            // AppendLine.
            string[] lines = template.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

            StringBuilder stringBuilder = new StringBuilder();
            foreach (var line in lines)
            {
                string localLine = line;
                var matches = regex.Matches(line);
                bool acccumulator = true;
                foreach (System.Text.RegularExpressions.Match item in matches)
                {
                    var strMatch = item.Groups[1].Value;
                    // A line is kept only if isShowingFunc is true for every placeholder in it, so
                    // a line with none is always kept; after the first false, && skips
                    // isShowingFunc, but getKeyFunc still runs for each match.
                    acccumulator = acccumulator && isShowingFunc(strMatch);
                    localLine = localLine.Replace("{{" + strMatch + "}}", getKeyFunc(strMatch));
                }

                if (acccumulator)
                {
                    stringBuilder.AppendLine(localLine);
                }
            }

            return stringBuilder.ToString();
        }
	}

}
