/*
 * Keeps a per-key counter of how many more times each tutorial helper may be shown. The helper
 * window opens only while the counter allows it, and the counters are saved with the game. A
 * counter is created on the first Show for its key and is not reset by later calls that pass a
 * different count.
 */
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Services;
using SydaVio.UI.UISystem;
using SydaVio.UI.UISystem.TutorialHelpers;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SydaVio.Services
{
    /// <summary>
    /// Провайдер контроля хелперов
    /// </summary>
    public class TutorialHelperService : BaseService
    {
        Dictionary<string, int> data = new Dictionary<string, int>();

        public TutorialHelperService()
        {

        }

        public TutorialHelperService(Dictionary<string, int> data)
        {
            this.data = data;
        }

        /// <summary>
        /// Показывает хелпер который можно смотреть например count 3 раза
        /// </summary>
        /// <param name="key"></param>
        /// <param name="count"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool Show(string key, int count, Action callback = null)
        {
            if (!data.ContainsKey(key))
            {
                data.Add(key, count);
            }
            // Positive counters count down and stop at zero. A negative count passes this check
            // and keeps decreasing, so that helper shows every time. Example: count 3 shows three
            // times and then returns false.
            if (data[key] > 0 || data[key] < 0)
            {
                data[key]--;
                GameController.Service<UIWindowServices>().GetWindow<UITutorialHelpersWindow>().Show(key, callback);
                return true;
            }
            else
                return false;
        }

        public bool ShowOnce(string key, Action callback = null)
        {
            return Show(key, 1, callback);
        }

        public override void Serialize(string directory, Hashtable dt, Hashtable dtWorld)
        {
            base.Serialize(directory, dt, dtWorld);
            // A copy is stored, so later changes to the counters do not alter the saved table.
            dt["tutorialdata"] = new Dictionary<string, int>(data);
        }

        public static TutorialHelperService Deserialize(string directory, Hashtable dt, Hashtable dtWorld)
        {
            Dictionary<string, int> ndata = dt["tutorialdata"] as Dictionary<string, int>;
            // Missing or wrongly typed save data falls back to empty counters, so every helper can
            // show again.
            return new TutorialHelperService(ndata ?? new Dictionary<string, int>());
        }
    }
}
