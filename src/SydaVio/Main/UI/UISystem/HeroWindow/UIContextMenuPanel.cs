/*
 * Shows a rich-text info block for an item or a string key in a single Text field, with a coloured
 * price line in exchange or priced modes. Each SetInfo overload empties the text on null or empty
 * input. Otherwise it activates the panel's GameObject before writing. Reset only clears the text
 * and never hides the panel.
 */
using UnityEngine.UI;
using SydaVio.UI.UISystem.Base;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.UI.UISystem.HeroWindow;
using SydaVio.Core;
using SydaVio.Helpers;
using SydaVio.Services.Money;
namespace SydaVio.Main.UI.UISystem.HeroWindow
{
    internal class UIContextMenuPanel : UIControl
    {
        /// <summary>
        /// Key for the info header, passed to T._ or TranslationsDataBase.GetString depending on
        /// the overload.
        /// </summary>
        private string m_Prefix = "_ITEM_INFO_HEADER";

        private string m_PricePrefix = "_ITEM_PRICE_HEADER";

        private Text m_TextField;

        public override void Awake()
        {
            base.Awake();
            m_TextField = GetComponentInChildren<Text>();
            // Clears whatever text the field started with.
            Reset();
        }

        public void Reset()
        {
            m_TextField.text = "";
        }

        public void SetInfo(Item item, bool exchangeMode = false, bool sellMode = false)
        {
            if (item == null)
            {
                Reset();
            }
            else
            {
                base.gameObject.SetActive(true);
                if (exchangeMode)
                {
                    string text = "green";
                    // Sell mode multiplies the sell price by the exchange control's sell rate;
                    // otherwise the price is multiplied by its buy rate. Example: price 10 at rate
                    // 0.37 gives 3.7, which rounds to 4.
                    float num = sellMode ? (item.GetSellPrice() * GetControl<UIExchangeControl>().GetSellRateForItem(item)) : (item.GetPrice() * GetControl<UIExchangeControl>().GetBuyRateForItem(item));
                    int num2 = UnityEngine.Mathf.RoundToInt(num);
                    if (sellMode)
                    {
                        // Only sell mode can turn red, when MoneyService.CanDecrease reports false
                        // for the rounded price; buy mode always stays green.
                        text = ((GameController.Service<MoneyService>().CanDecrease(num2)) ? "green" : "red");
                    }
                    string format = "<color=aqua>{0}</color>: <color={1}>{2}</color>\n<color=aqua>{3}:</color>{4}";
                    m_TextField.text = string.Format(format, T._(m_PricePrefix), text, num2, item.GetTextName(), T._(item.GetDescription()));
                }
                else
                {
                    string format = "<color=aqua>{0}:</color> {1}";
                    m_TextField.text = string.Format(format, item.GetTextName(), T._(item.GetDescription()));
                }
            }
        }

        public void SetInfo(string info)
        {
            if (string.IsNullOrEmpty(info))
            {
                Reset();
            }
            else
            {
                base.gameObject.SetActive(true);
                m_TextField.text = "<color=aqua>" + TranslationsDataBase.GetString(m_Prefix) + ":</color> " + TranslationsDataBase.GetString(info);
            }
        }

        public void SetInfo(string info, int price, bool sellMode = false)
        {
            if (string.IsNullOrEmpty(info))
            {
                Reset();
            }
            else
            {
                base.gameObject.SetActive(true);
                string text = "green";
                if (sellMode)
                {
                    text = ((GameController.Service<MoneyService>().CanDecrease(price)) ? "green" : "red");
                }
                // Placeholder {4} carries the colour, so the argument order differs from the order
                // shown on screen.
                m_TextField.text = string.Format("<color=aqua>{0}:</color><color={4}>{1}</color>\n<color=aqua>{2}:</color>{3}", TranslationsDataBase.GetString(m_PricePrefix), price, TranslationsDataBase.GetString(m_Prefix), TranslationsDataBase.GetString(info), text);
            }
        }
    }
}
