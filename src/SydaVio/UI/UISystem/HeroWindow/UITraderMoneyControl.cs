/*
 * Shows a money amount in the child Text and plays a short pulse on request. Punch() sets timeout
 * to 0, and Update then advances it by 10 per second, through 0..π in about 0.31 s. The sine of
 * timeout scales each child up to 1.1 and tints it toward red at the peak, then resets to scale 1
 * and white. A timeout of -1 means idle.
 */
using UnityEngine;
using UnityEngine.UI;
using SydaVio.UI.UISystem.Base;

namespace SydaVio.UI.UISystem.HeroWindow
{
	public class UITraderMoneyControl : UIControl
	{
		Text text;
		float timeout = -1f;

		public override void Awake()
		{
			base.Awake();
			this.text = this.GetComponentInChildren<Text>();
		}

		public void SetMoney(int value)
		{
			this.text.text = value.ToString();
		}

		public void Punch(float val)
		{
			foreach (Transform item in transform)
			{
				item.GetComponent<RectTransform>().localScale = Vector3.one * (1 + val * 0.1f);
				item.GetComponent<CanvasRenderer>().SetColor(Color.Lerp(Color.white, Color.red, val));
			}
		}

		public void Punch()
		{
			timeout = 0;
		}


		public void Update()
		{
			if (timeout > -1f)
			{
				timeout += Time.deltaTime * 10f;
				this.Punch(Mathf.Sin(timeout));
				if (timeout >= Mathf.PI)
				{
					timeout = -1f;
					this.Punch(0);
				}
			}
		}
	}
}
