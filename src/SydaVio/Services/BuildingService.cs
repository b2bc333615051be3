/*
 * Holds at most one active BuildingBrush and runs its Update each frame, stopping it as soon as
 * that Update reports completion. StartBrush stops any current brush first, so only one draft and
 * one building input frame are live at a time.
 */
using UnityEngine;
using SydaVio.Core;
using SydaVio.Extensions.Components.Inventory;
using SydaVio.Main.Services;
using SydaVio.Extensions;
using SydaVio.Entities.Constructions;
using SydaVio.Entities;
using SydaVio.Profile;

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

            // A true result means the brush placed its entity or was cancelled. Either way,
            // StopBrush destroys the draft and releases the input frame.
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
            // The null check lets StopBrush be called repeatedly, or before any brush has started.
            if(m_Brush != null)
            {
                m_Brush.Stop();
                m_Brush = null;
            }
        }
    }
}
