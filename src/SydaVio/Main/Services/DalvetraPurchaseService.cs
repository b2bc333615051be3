/*
 * Keeps a persisted full-version purchase flag behind a lazily created singleton. Each read of
 * Purchase or Instance first runs Init. On a Dalvetra build, Init registers OnProcessPurchase as
 * the helper's callback and asks the helper to check the product. Outside such builds, Purchase
 * always reads true. A purchase reported for ProductId sets the flag, which stores it in user
 * profile storage.
 */
using Assets.Scripts.DalvetraHelper;
using SydaVio.Profile;

namespace SydaVio.Main.Services
{
    public class DalvetraPurchaseService
    {

        public const string ProductId = "full-version";

        public static bool Purchase
        {
            get
            {
                Init();
                if (!DalvetraPurchaseHelper.Instance.IsDalvetraBuild())
                {
                    return true;
                }
                bool result = UserProfileManager.GetStorageBool("dalvetra-purchase");
                return result;
            }
            
            set
            {
                // Each assignment saves the whole profile immediately.
                UserProfileManager.storage["dalvetra-purchase"] = value;
                UserProfileManager.GetInstance().Save();
            }
        }

        private static DalvetraPurchaseService mInstance;

        public static DalvetraPurchaseService Instance
        {
            get
            {
                Init();
                return mInstance;
            }
        }

        private static void OnProcessPurchase(string iProduct)
        {
            if (!DalvetraPurchaseHelper.Instance.IsDalvetraBuild())
            {
                return;
            }
            if (iProduct == ProductId) {
                Purchase = true;
            }
        }

        private static void Init()
        {
            // mInstance doubles as the init-done flag, so the callback registration and the
            // purchase check happen only on the first access.
            if (mInstance == null)
            {
                if (DalvetraPurchaseHelper.Instance.IsDalvetraBuild())
                {
                    DalvetraPurchaseHelper.Instance.onProcessPurchase = OnProcessPurchase;
                    DalvetraPurchaseHelper.Instance.CheckPurchase(ProductId);
                }

                mInstance = new DalvetraPurchaseService();
            }
        }

        public void PurchaseCall() 
        {
            if (!DalvetraPurchaseHelper.Instance.IsDalvetraBuild())
            {
                return;
            }
            DalvetraPurchaseHelper.Instance.OnPurchaseEvent(ProductId);
        }

    }

}
