/*
 * Gives short translation calls that look messages up in TranslationsDataBase, using the message
 * itself as the fallback. It also translates every UI Text under a transform in place.
 */
using System.Text;
using UnityEngine.UI;

namespace SydaVio.Helpers {
    public static class T {
        public static string _(this string msg) { return _(msg, msg); }
        public static string _(string msg, string def)
        {
            return TranslationsDataBase.GetString(msg, def, true);
        }

        public static string __(int number, string msg)
        {
            return _(number, msg, msg);
        }

        /// <summary>
        /// Passes a count of 5 to get the numbered form used for larger amounts.
        /// </summary>
        public static string Many(string msg)
        {
            return __(5, msg);
        }

        public static string _(int number, string msg, string def)
        {
            return TranslationsDataBase.GetNummedString(number, msg, def, true);
        }
    }

    public static class TextTranslationHelper{
		public static void SetTranslation(UnityEngine.Transform parent){

			// This finds Text components on the parent and on all of its descendants, not just its
			// direct children.
			var all = parent.GetComponentsInChildren<Text>();
			for (int i = 0; i < all.Length; i++)
                all[i].text = TranslationsDataBase.GetString(all[i].text, true);

			for (int i = 0; i < parent.childCount; i++)
				SetTranslation(parent.GetChild(i));
		}

	}
}
