// Stand-in for the Dalvetra store helper (Assets.Scripts.DalvetraHelper; billing). This is the store build, so
// IsDalvetraBuild is true. There is no store: CheckPurchase answers unpaid (it never calls onProcessPurchase) and a
// purchase started by OnPurchaseEvent is only recorded in `requests`; only a caller's own onProcessPurchase call reports one.
using System;
using System.Collections.Generic;

namespace Assets.Scripts.DalvetraHelper
{
    public class DalvetraPurchaseHelper
    {
        private static DalvetraPurchaseHelper instance;

        public Action<string> onProcessPurchase;
        public readonly List<string> requests = new List<string>();

        public static DalvetraPurchaseHelper Instance
        {
            get { return instance ?? (instance = new DalvetraPurchaseHelper()); }
        }

        public bool IsDalvetraBuild()
        {
            return true;
        }

        public void CheckPurchase(string productId)
        {
        }

        public void OnPurchaseEvent(string productId)
        {
            requests.Add(productId);
        }

        public void Dispose()
        {
            onProcessPurchase = null;
            instance = null;
        }
    }
}
