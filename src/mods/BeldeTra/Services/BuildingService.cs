using UnityEngine;
using Goliath.Handler;
using SydaVio.Core;
using SydaVio.Ui;
using Goliath.UI;
using SydaVio.Ui.Windows;
using Goliath.Constants.UI;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Main.Services;
using SydaVio.Extensions;
using SydaVio.Components.Buffs.Perks;
using SydaVio.Ui.Debug;
using SydaVio.Extensions.Components.UI;
using SydaVio.Entities.Constructions;
using SydaVio.Entities;
using SydaVio.Profile;
using SydaVio.Components.Buffs;
using SydaVio.Entities.Items;
using SydaVio.Crafting;
using Goliath.UI.Data;

namespace SydaVio.Services
{
	public class BuildingService : BaseService
	{

        BuildingBrush m_Brush;

        #region constructors
        public BuildingService()
		{

		}
        #endregion

        #region start instance sequence

        public override void OnServiceStart()
        {
            base.OnServiceStart();
            
        }

        #endregion

        #region update

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            base.Update();

            if(m_Brush != null)
            {
                if(m_Brush.Update())
                {
                    StopBrush();
                }
            }
        }
        #endregion

        public void StartBrush(BuildingBrush brush)
        {
            StopBrush();
            m_Brush = brush;
            m_Brush.Start();
        }

        public void StopBrush()
        {
            if(m_Brush != null)
            {
                m_Brush.Stop();
                m_Brush = null;
            }
        }
    }
}
