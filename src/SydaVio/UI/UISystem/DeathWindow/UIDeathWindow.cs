/*
 * Hosts the death screen. Awake creates its text control, and SetActive shows or hides the window
 * while holding the "deathwindow" input frame. Hide starts a one-second fade-out that ends in
 * SetActive(false).
 */
using Assets;
using UnityEngine;
using SydaVio.Services;
using SydaVio.UI.UISystem.Base;
using SydaVio.UI.UISystem.DeathWindow;
using SydaVio.Core;
using SydaVio.Entities.Camera;


namespace SydaVio.UI.UISystem.DeathWindow
{
	class UIDeathWindow : UIWindow
	{
		public const string inputlayer = "deathwindow";
		float hideTimeout = 0f;

		public void Awake()
		{
			base.Awake();
            
            UIDeathController deathController = (UIDeathController)this.CreateControl(typeof(UIDeathController), "text");
			this.mf = GetComponent<CanvasGroup>();

		}

		public void Update()
		{
			if (this.hideTimeout > 0)
			{
				this.hideTimeout -= Time.deltaTime;
				if (this.hideTimeout <= 0)
				{
					SetActive(false);
				}
				else
				{
					// hideTimeout starts at 1, so it doubles as alpha: 0.4 s left gives alpha 0.4.
					this.mf.alpha = hideTimeout;
				}
			}
		}

		public void Hide()
		{
			this.hideTimeout = 1f;
		}

		public override void SetActive(bool flag)
		{
			base.SetActive(flag);
			// The frame is pushed only when absent, so repeated activation never stacks
			// duplicates, and hiding removes it.
			if (!GameController.instance.inputService.ContainsFrame(UIDeathWindow.inputlayer) & flag)
			{
				GameController.instance.inputService.PushFrame(UIDeathWindow.inputlayer);
			}
            if (!flag)
            {
                GameController.instance.inputService.RemoveFrame(UIDeathWindow.inputlayer);
            }
			if (flag)
			{
				mf.alpha = 1;
				this.GetControl<UIDeathController>().SetActive(true);

			}
			else if (CameraEntity.current != null)
			{
				CameraEntity.current.ReturnAnimation();
			}


			this.mf.interactable = flag;
			this.mf.blocksRaycasts = flag;
		}
	}
}
