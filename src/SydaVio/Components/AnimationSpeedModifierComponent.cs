/*
 * Scales an Animator's playback speed from named multipliers grouped by animator state tag.
 * Callers add multipliers with AddSpeedAffector under a tag and a name, and remove them with
 * either RemoveSpeedAffector overload. Each OnUpdate multiplies together the multipliers whose tag
 * matches the current layer-0 state, or whose tag is "[*]". It writes that product, times an
 * optional animator curve parameter, into Animator.speed. Awake must run first, because it creates
 * the dictionary and caches the Animator on this GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SydaVio.Components
{
	public class AnimationSpeedModifierComponent : BaseComponent
	{
		private const float defaultAnimatorSpeed = 1f;

		/// <summary>
		/// The outer key is a state tag, the inner key an affector name, and the value its
		/// multiplier. The same name may sit under several tags, and each copy counts separately.
		/// </summary>
		private Dictionary<string, Dictionary<string, float>> speedAffectors;

		private Animator animator;

		public override void Awake()
		{
			base.Awake();
			this.speedAffectors = new Dictionary<string, Dictionary<string, float>>();
			this.animator = base.GetComponent<Animator>();
		}

		/// <summary>
		/// Adding a name again under the same tag overwrites its value rather than stacking it.
		/// </summary>
		public void AddSpeedAffector(string tag, string name, float value)
		{
			if (this.speedAffectors.ContainsKey(tag))
			{
				if (this.speedAffectors [tag].ContainsKey (name)) {
					this.speedAffectors [tag] [name] = value;
				} else
					this.speedAffectors[tag].Add(name, value);
				
			}
			else
				this.speedAffectors.Add(tag, new Dictionary<string, float>
				{
					{ name, value }
				});
		}

		/// <summary>
		/// Removes the name from every tag that holds it. Tags left empty stay in the dictionary
		/// and add a factor of 1.
		/// </summary>
		public void RemoveSpeedAffector(string name)
		{
			foreach (KeyValuePair<string, Dictionary<string, float>> current in this.speedAffectors)
			{
				if (current.Value.ContainsKey(name))
				{
					current.Value.Remove(name);
				}
			}
		}

		public void RemoveSpeedAffector(string tag, string name)
		{
			if (this.speedAffectors.ContainsKey(tag))
			{
				if (this.speedAffectors[tag].ContainsKey(name))
				{
					this.speedAffectors[tag].Remove(name);
				}
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			// Example: "[*]" holding slow 0.5 and "Attack" holding haste 1.5 give 0.75 in a state
			// tagged Attack and 0.5 in any other state. With no affectors the product stays 1.
			float num = 1f;
			if (this.speedAffectors != null)
			{
				foreach (KeyValuePair<string, Dictionary<string, float>> current in this.speedAffectors)
				{
					if (current.Key == "[*]" || this.animator.GetCurrentAnimatorStateInfo(0).IsTag(current.Key))
					{
						foreach (KeyValuePair<string, float> current2 in current.Value)
						{
							num *= current2.Value;
						}
					}
				}
			}
			float num2 = 1f;
			if (Entity.IsAnimatorParameterExists("animator_speed_curve"))
			{
				num2 = this.animator.GetFloat("animator_speed_curve");
			}
			
			// With a curve value of 2, the 0.75 above becomes a speed of 1.5.
			this.animator.speed = 1f * num * (num2);
		}

		/// <summary>
		/// Returns the same product OnUpdate builds, without the curve factor.
		/// </summary>
		public float GetModifiedSpeed()
		{
			float num = 1f;
			if (this.speedAffectors != null)
			{
				foreach (KeyValuePair<string, Dictionary<string, float>> current in this.speedAffectors)
				{
					if (current.Key == "[*]" || this.animator.GetCurrentAnimatorStateInfo(0).IsTag(current.Key))
					{
						foreach (KeyValuePair<string, float> current2 in current.Value)
						{
							num *= current2.Value;
						}
					}
				}
			}
			return num;
		}
	}
}
