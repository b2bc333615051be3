/*
 * Reports whether a portal power source is on and announces changes through global events. When an
 * EnviromentStateComponent is present, "working" means its state is day; otherwise a
 * PortalPowerSmartEntity's active flag decides. OnLoad raises "PortalPowerLoaded" and then goes
 * through OnStateChanged, which lets the smart entity change state before it raises
 * "PortalPowerChanged".
 */
using UnityEngine;

using SydaVio.Core;
using SydaVio.Main;
using SydaVio.Extensions;

using SydaVio.Entities.Constructions;

namespace SydaVio.Components.Nature{
	public class  PortalPowerComponent:BaseComponent
	{

		private EnviromentStateComponent natureComponent;
		private PortalPowerSmartEntity smart;
		public override void Awake()
		{
			base.Awake();
			{
				natureComponent = GetComponent<EnviromentStateComponent>();
				smart = GetComponent<PortalPowerSmartEntity>();
			}
		}
		
		public bool isWorking
		{
		 get {
			// The environment component takes priority: when it exists, the smart entity's flag is
			// not consulted.
			if(natureComponent != null)
				return natureComponent.currentState == EnviromentStateComponent.EnviromentState.EnviromentState_Day;
			if(smart != null)
			{
				return smart.active;
			}
			return false;}
		}
		
		public void OnStateChanged()
		{
			if(smart != null)
			{
				smart.ChangeState();
			}
			GlobalEvents.Execute("PortalPowerChanged", this);
		}

		public override void OnLoad(SydaVio.Zentevel.WorldStream.Grid.SpaceStorage storage)
		{
			base.OnLoad(storage);
			{
				GlobalEvents.Execute("PortalPowerLoaded", this);
				OnStateChanged();
			}
		}
	}

}
