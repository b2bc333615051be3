/*
 * Manages the visual parts of one mech slot, such as head or legs. For a chosen sub type it
 * fetches prefabs and an XML layout through BundleUtils, attaches the prefabs under bones of the
 * owning object, and tracks them in three lists: general, right hand and weapon. ChangeDetail is
 * the entry point: it swaps stat effects through MechDetailService, optionally removes the
 * previous parts via Clear, then attaches the new ones. The Animator is rebound after changes so
 * it picks up the new hierarchy. SetWeapon switches a hand between its right-hand parts and a
 * weapon loaded into the weapon list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Services;
using UnityEngine;
using SydaVio.Core;

namespace SydaVio.Components.Character
{
	public class MechDetail
	{

		public string name;
		public string type;
		public string sub_type;
		public string sub_type_weapon;
		
		private XmlNodeList nodes;
		private GameObject entity;
		
		/// <summary>
		/// These lists stay null until the first Clear. ChangeDetail triggers Clear by default; the
		/// constructor does so only when a sub type is given.
		/// </summary>
		private List<GameObject> current;
		private List<GameObject> currentRight;
		private List<GameObject> currentWeapon;
		
		public MechDetail(string name, string type, string sub_type, GameObject entity)
		{
			this.name = name;
			this.sub_type = sub_type;
			this.type = type;
			this.entity = entity;
			this.nodes = null;

			if (!string.IsNullOrEmpty(sub_type))	ChangeDetail(sub_type);
		}
		
		/// <summary>
		/// With noDestroy the objects are only deactivated and stay parented under their bones, so
		/// a later ChangeDetail in shootWeapon mode can find and reactivate them by name. Otherwise
		/// they are unparented and destroyed. In both cases the lists are replaced with empty ones
		/// and the weapon sub type is forgotten.
		/// </summary>
		public void Clear( bool noDestroy = false)
		{
			
			if (this.current != null) {
				for (int i = 0; i < this.current.Count; i++) {
					{
						if (!noDestroy)
						{
							this.current[i].transform.parent = null;
							EntityFactory.Destroy(this.current[i]);
							Rebind();
						}
						else
						{
							this.current[i].SetActive(false);
						}
					}
				}
			}
			
			if (this.currentRight != null) {
				for (int i = 0; i < this.currentRight.Count; i++) {
					{
						
						if (!noDestroy)
							{
							this.currentRight[i].transform.parent = null;
							EntityFactory.Destroy(this.currentRight[i]);
							Rebind();
							}
						else
						{
							this.currentRight[i].SetActive(false);
						}
					}
				}
			}
			
			if (this.currentWeapon != null) {
				for (int i = 0; i < this.currentWeapon.Count; i++) {
					{
						
						if (!noDestroy)
						{
							this.currentWeapon[i].transform.parent = null;
							EntityFactory.Destroy(this.currentWeapon[i]);
							Rebind();
						}
						else
						{
							this.currentWeapon[i].SetActive(false);
						}
							
						
					}
				}
			}	
			
			this.current = new List<GameObject>();
			this.currentWeapon = new List<GameObject>();
			this.currentRight = new List<GameObject>();
			sub_type_weapon = null;
			
			entity.GetComponent<Animator> ().Rebind ();
		}

		/// <summary>
		/// A name containing "Hand" means bare hands: weapon objects are hidden and the right-hand
		/// parts are shown again. Any other name hides the right-hand parts and loads the weapon
		/// without clearing, so only the weapon list is replaced.
		/// </summary>
		public void SetWeapon(string weapon)
		{
			if (weapon.Contains("Hand"))
			{
				if (currentWeapon!=null)
				{
					for(int i = 0; i< currentWeapon.Count; i++)
					{
						currentWeapon[i].gameObject.SetActive(false);
					}
					
					entity.GetComponent<Animator> ().Rebind ();
				}
				
				
				this.currentWeapon = new List<GameObject>();
				
				if (this.currentRight!=null)
				{
					for(int i = 0; i< currentRight.Count; i++)
					{
						currentRight[i].SetActive(true);
					}
				}
			}
			else
			{
				if (currentRight!=null)
				{
					for(int i = 0; i< currentRight.Count; i++)
					{
						currentRight[i].SetActive(false);
					}
				}
				
				if (currentWeapon!=null)
				{
					for(int i = 0; i< currentWeapon.Count; i++)
					{
						currentWeapon[i].gameObject.SetActive(false);
					}
					
					entity.GetComponent<Animator> ().Rebind ();
				}
				
				this.currentWeapon = new List<GameObject>();
				
				ChangeDetail(weapon, false, true);
			}
		}
		
		/// <summary>
		/// Parses "x;y;z", so "0;1.5;-2" gives (0, 1.5, -2). Input without exactly three non-empty
		/// parts, such as "1;2", yields Vector3.one. A part that fails to parse becomes 0, because
		/// TryParse writes 0 on failure.
		/// </summary>
		private Vector3 StringToVector(string Value)
		{
			string[] args = Value.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
			if (args.Length == 3)
			{
				float x = 1f;
				float.TryParse(args[0], out x);
				float y = 1f;
				float.TryParse(args[1], out y);
				float z = 1f;
				float.TryParse(args[2], out z);
				
				return new Vector3(x, y, z);

			}
			return Vector3.one;
		}
		
		public void ChangeDetail(string new_sub_type, bool clear = true, bool weapon = false, bool noDestroy=false, bool shootWeapon = false)
		{
			if ( type == null ||   new_sub_type == null || name == null) 
				return;
				
			// Stat effects are swapped only for body parts on a real mech. Weapon loads, shoot
			// weapons and objects whose name contains "_MechMaker" skip the service. The old sub
			// type's effects are removed, when there is one, before the new ones are added.
			if (!weapon && !this.entity.name.Contains("_MechMaker") && !shootWeapon) {
			    if (!string.IsNullOrEmpty(sub_type))
				{
				    GameController.instance.serviceManager.GetService<MechDetailService>().RemoveEffects(type, sub_type, name, this.entity.GetGameEntity());
				}
				
			    GameController.instance.serviceManager.GetService<MechDetailService>().AddEffects(type, new_sub_type , name, this.entity.GetGameEntity());
			}

			if (clear) Clear(noDestroy);
			
			GameObject[] details;
			if (weapon) nodes = BundleUtils.GetDetail(this.type, "Weapon", new_sub_type, out details); else nodes = BundleUtils.GetDetail(this.type, this.name, new_sub_type, out details);
			
			if (weapon)
			{
				sub_type_weapon = new_sub_type;
			}
			else
			{
				sub_type = new_sub_type;
			}
			
			if ((details != null) && (nodes != null) && entity != null) {
				
			    for (int i = 0; i < details.Length; i++) {
					{
						foreach (XmlNode childNode in this.nodes)
						{
							XmlNode nameNode = childNode.Attributes.GetNamedItem("name");
							XmlNode rootBoneNode = childNode.Attributes.GetNamedItem("rootBone");
							XmlNode handNode = childNode.Attributes.GetNamedItem("hand");
							// Each prefab is matched to the first XML node whose name attribute
							// equals the prefab name, and the break below stops after that node. A
							// prefab with no matching node gets nothing attached.
							if ((nameNode != null) && (nameNode.Value == details[i].name))
							{
								XmlNodeList boneList = childNode.SelectNodes("bone");
								
								foreach (XmlNode bone in boneList)
								{
									XmlNode boneName = bone.Attributes.GetNamedItem("name");

									if (boneName != null)
									{

										Transform rootBone = entity.transform.FindTransformByName(boneName.Value);

										GameObject gameObject = null;
										
										if (rootBone == null)
										{
											// A bone that cannot be found falls back to the owning
											// object's root transform.
											rootBone = entity.transform;
										}

										if (weapon)
										{
											
											// An already attached child with the prefab's name is
											// reactivated instead of instantiating a duplicate. In
											// weapon mode it is also tracked, so the next switch
											// hides it.
											Transform weaponTransform = rootBone.FindChild(details[i].name);
											
											if (weaponTransform!=null)
											{

												gameObject = weaponTransform.gameObject;

												gameObject.SetActive(true);
												this.currentWeapon.Add(gameObject);
												
												continue;
											}
											
										}
										
										if (shootWeapon)
										{
											Transform weaponTransform = rootBone.FindChild(details[i].name);

											if (weaponTransform!=null)
											{
												gameObject = weaponTransform.gameObject;
												gameObject.SetActive(true);
												continue;
											}
										}
										gameObject = UnityEngine.Object.Instantiate<GameObject>(details[i]);
										gameObject.name = details[i].name;
										gameObject.transform.parent = rootBone;
										SkinnedMeshRenderer skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
										
										if (skinnedMeshRenderer != null)
										{
											if (rootBoneNode != null)
											{
												// Binds the skinned mesh to the owner's skeleton.
												// Each skinedBone entry names a bone in the order
												// the mesh expects, and the rootBone attribute names
												// its root.
												XmlNodeList skinnedBoneList = childNode.SelectNodes("skinedBone");
												Transform[] bones = new Transform[skinnedBoneList.Count];
												int boneIndex = 0;
												
												foreach (XmlNode skinnedBone in skinnedBoneList)
												{
													bones[boneIndex] = entity.transform.FindTransformByName(skinnedBone.Attributes.GetNamedItem("name").Value);
													boneIndex++;
												}
												
												skinnedMeshRenderer.bones = bones;
												skinnedMeshRenderer.rootBone = entity.transform.FindTransformByName(rootBoneNode.Value);
											}
										}
										
										// These defaults apply when the bone entry omits
										// attributes: origin position, a -90 degree turn about Y,
										// and unit scale. A rotation attribute holds Euler angles
										// in degrees.
										Vector3 position = Vector3.zero;
										Quaternion rotation = Quaternion.Euler(0f, -90f, 0f);
										Vector3 scale = new Vector3(1f, 1f, 1f);
										XmlNode positionNode = bone.Attributes.GetNamedItem("position");
										
										if (positionNode != null)
										{
											position = StringToVector(positionNode.Value);
										}

										XmlNode scaleNode = bone.Attributes.GetNamedItem("scale");

										if (scaleNode != null)
										{
											scale = StringToVector(scaleNode.Value);
										}

										XmlNode rotationNode = bone.Attributes.GetNamedItem("rotation");

										if (rotationNode != null)
										{
											rotation = Quaternion.Euler(StringToVector(rotationNode.Value));
										}

										gameObject.transform.localPosition = position;
										gameObject.transform.localRotation = rotation;
										gameObject.transform.localScale = scale;
										
										// Tags every object in the new hierarchy with this
										// detail's name, for example "Head".
										AddTagRecursively(gameObject.transform, name);
										
										// With no hand attribute, weapon loads go to the weapon
										// list and other loads to the general list. hand="right"
										// goes to the right-hand list so SetWeapon can toggle it;
										// any other hand value goes to the general list.
										if (handNode == null)
										{
											if (weapon) currentWeapon.Add(gameObject); else current.Add(gameObject);
										}
										else
										{
											if (handNode.Value == "right") currentRight.Add(gameObject); else current.Add(gameObject);
										}
										
										Rebind();

									}
									
								}
								
								break;
							}
						}
					}
				}

			}
		}
		
		private void AddTagRecursively(Transform trans, string tag)
		{
			trans.gameObject.tag = tag;
			
			if (trans.childCount>0)
			{
				foreach (Transform tr2 in trans)
				{
					AddTagRecursively(tr2, tag);
				}
			}
		}
		
		
		public void Rebind()
		{
			entity.GetComponent<Animator> ().Rebind ();
		}
	}
}
