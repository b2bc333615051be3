/*
 * Turns named game actions into per-call answers. For each action it reads a keyboard and a
 * joystick binding from a controls INI file into an AdaptiveBindKey, then combines the keys'
 * IsUsed, WasUsed and GetMoveValue results. A stack of layer names acts as input focus: most
 * action queries also call CheckLayer, so they answer true only while their layer is on top, and
 * callers push and pop layers. Each call also asks InputService whether a gamepad is present, and
 * the answer changes several rules, such as vector normalization and whether spell keys need
 * select_spell held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace SydaVio.Libs.Input
{
	public class AdaptiveControll
	{
		InputService inputService;
		IniDataAcessor ini;

		/// <summary>
		/// The top entry is the layer whose queries are answered. The constructor seeds it with
		/// DefaultLayer, and PopFrame never removes that entry while it is on top.
		/// </summary>
		Stack<string> inputLayersStack;
		string DefaultLayer;

		AdaptiveBindKey move_up = new AdaptiveBindKey();
		AdaptiveBindKey move_down = new AdaptiveBindKey();
		AdaptiveBindKey move_left = new AdaptiveBindKey();
		AdaptiveBindKey move_right = new AdaptiveBindKey();

		AdaptiveBindKey run = new AdaptiveBindKey();
		AdaptiveBindKey attack = new AdaptiveBindKey();
		AdaptiveBindKey strong_attack = new AdaptiveBindKey();
		AdaptiveBindKey interact = new AdaptiveBindKey();
		AdaptiveBindKey special_attack = new AdaptiveBindKey();
		AdaptiveBindKey fire = new AdaptiveBindKey();

		AdaptiveBindKey gadget_0 = new AdaptiveBindKey();
		AdaptiveBindKey gadget_1 = new AdaptiveBindKey();
		AdaptiveBindKey gadget_2 = new AdaptiveBindKey();
		AdaptiveBindKey gadget_3 = new AdaptiveBindKey();

		AdaptiveBindKey select_spell = new AdaptiveBindKey();
		AdaptiveBindKey cencel_spell = new AdaptiveBindKey();
		AdaptiveBindKey spell_0 = new AdaptiveBindKey();
		AdaptiveBindKey spell_1 = new AdaptiveBindKey();
		AdaptiveBindKey spell_2 = new AdaptiveBindKey();

		AdaptiveBindKey change_slot = new AdaptiveBindKey();
		AdaptiveBindKey exit_mech = new AdaptiveBindKey();

		AdaptiveBindKey journal = new AdaptiveBindKey();
		AdaptiveBindKey inventory = new AdaptiveBindKey();
		AdaptiveBindKey map = new AdaptiveBindKey();

		AdaptiveBindKey exit = new AdaptiveBindKey();

		AdaptiveBindKey scale_rotate_modifer = new AdaptiveBindKey();
		AdaptiveBindKey scale_up = new AdaptiveBindKey();
		AdaptiveBindKey scale_down = new AdaptiveBindKey();
		AdaptiveBindKey scale_switch = new AdaptiveBindKey();
		AdaptiveBindKey rotate_camera_left = new AdaptiveBindKey();
		AdaptiveBindKey rotate_camera_right = new AdaptiveBindKey();
		AdaptiveBindKey rotate_camera_mode = new AdaptiveBindKey();

		AdaptiveBindKey rotate_building_left = new AdaptiveBindKey();
		AdaptiveBindKey rotate_building_right = new AdaptiveBindKey();
		AdaptiveBindKey move_building_right = new AdaptiveBindKey();
		AdaptiveBindKey move_building_left = new AdaptiveBindKey();
		AdaptiveBindKey move_building_up = new AdaptiveBindKey();
		AdaptiveBindKey move_building_down = new AdaptiveBindKey();
		AdaptiveBindKey building_confirm = new AdaptiveBindKey();
		AdaptiveBindKey building_cancel = new AdaptiveBindKey();
		AdaptiveBindKey track_quest = new AdaptiveBindKey();

		public AdaptiveControll(InputService inputService)
		{
			this.inputService = inputService;
			// The path is relative, so the file is resolved against the process working directory.
			ini = new IniDataAcessor(new IniParser.FileIniDataParser().ReadFile("Profile/controls.ini"));
			inputLayersStack = new Stack<string>();
			DefaultLayer = "Default Layer";
			inputLayersStack.Push(DefaultLayer);
			// Every action reads the same key name from the "keyboard" and "joystick" sections,
			// with an empty string when the key is missing. These instances replace the field
			// initializers, so INI keys must match these strings exactly as spelled, e.g.
			// "cencel_spell".
			move_up = new AdaptiveBindKey(ini.GetString("keyboard", "move_up", ""), 
				ini.GetString("joystick", "move_up", ""));
			move_down = new AdaptiveBindKey(ini.GetString("keyboard", "move_down", ""),
				ini.GetString("joystick", "move_down", ""));
			move_left = new AdaptiveBindKey(ini.GetString("keyboard", "move_left", ""),
				ini.GetString("joystick", "move_left", ""));
			move_right = new AdaptiveBindKey(ini.GetString("keyboard", "move_right", "") ,
				ini.GetString("joystick", "move_right", ""));

			run = new AdaptiveBindKey(ini.GetString("keyboard", "run", ""),
				ini.GetString("joystick", "run", ""));
			attack = new AdaptiveBindKey(ini.GetString("keyboard", "attack", ""),
				ini.GetString("joystick", "attack", ""));
			strong_attack = new AdaptiveBindKey(ini.GetString("keyboard", "strong_attack", ""),
				ini.GetString("joystick", "strong_attack", ""));
			interact = new AdaptiveBindKey(ini.GetString("keyboard", "interact", ""),
				ini.GetString("joystick", "interact", ""));
			special_attack = new AdaptiveBindKey(ini.GetString("keyboard", "special_attack", ""),
				ini.GetString("joystick", "special_attack", ""));
			fire = new AdaptiveBindKey(ini.GetString("keyboard", "fire", ""),
				ini.GetString("joystick", "fire", ""));

			gadget_0 = new AdaptiveBindKey(ini.GetString("keyboard", "gadget_0", ""),
				ini.GetString("joystick", "gadget_0", ""));
			gadget_1 = new AdaptiveBindKey(ini.GetString("keyboard", "gadget_1", ""),
				ini.GetString("joystick", "gadget_1", ""));
			gadget_2 = new AdaptiveBindKey(ini.GetString("keyboard", "gadget_2", ""),
				ini.GetString("joystick", "gadget_2", ""));
			gadget_3 = new AdaptiveBindKey(ini.GetString("keyboard", "gadget_3", ""),
				ini.GetString("joystick", "gadget_3", ""));

			select_spell = new AdaptiveBindKey(ini.GetString("keyboard", "select_spell", ""),
				ini.GetString("joystick", "select_spell", ""));
			cencel_spell = new AdaptiveBindKey(ini.GetString("keyboard", "cencel_spell", ""),
				ini.GetString("joystick", "cencel_spell", ""));
			spell_0 = new AdaptiveBindKey(ini.GetString("keyboard", "spell_0", ""),
				ini.GetString("joystick", "spell_0", ""));
			spell_1 = new AdaptiveBindKey(ini.GetString("keyboard", "spell_1", ""),
				ini.GetString("joystick", "spell_1", ""));
			spell_2 = new AdaptiveBindKey(ini.GetString("keyboard", "spell_2", ""),
				ini.GetString("joystick", "spell_2", ""));

			change_slot = new AdaptiveBindKey(ini.GetString("keyboard", "change_slot", ""),
				ini.GetString("joystick", "change_slot", ""));
			exit_mech = new AdaptiveBindKey(ini.GetString("keyboard", "exit_mech", ""),
				ini.GetString("joystick", "exit_mech", ""));
			journal = new AdaptiveBindKey(ini.GetString("keyboard", "journal", ""),
				ini.GetString("joystick", "journal", ""));
			inventory = new AdaptiveBindKey(ini.GetString("keyboard", "inventory", ""),
				ini.GetString("joystick", "inventory", ""));
			map = new AdaptiveBindKey(ini.GetString("keyboard", "map", ""),
				ini.GetString("joystick", "map", ""));
			exit = new AdaptiveBindKey(ini.GetString("keyboard", "exit", ""),
				ini.GetString("joystick", "exit", ""));

			scale_rotate_modifer = new AdaptiveBindKey(ini.GetString("keyboard", "scale_rotate_modifer", ""),
				ini.GetString("joystick", "scale_rotate_modifer", ""));
			scale_up = new AdaptiveBindKey(ini.GetString("keyboard", "scale_up", ""),
				ini.GetString("joystick", "scale_up", ""));
			scale_down = new AdaptiveBindKey(ini.GetString("keyboard", "scale_down", ""),
				ini.GetString("joystick", "scale_down", ""));
			scale_switch = new AdaptiveBindKey(ini.GetString("keyboard", "scale_switch", ""),
				ini.GetString("joystick", "scale_switch", ""));
			rotate_camera_left = new AdaptiveBindKey(ini.GetString("keyboard", "rotate_camera_left", ""),
				ini.GetString("joystick", "rotate_camera_left", ""));
			rotate_camera_right= new AdaptiveBindKey(ini.GetString("keyboard", "rotate_camera_right", ""),
				ini.GetString("joystick", "rotate_camera_right", ""));
			rotate_camera_mode = new AdaptiveBindKey(ini.GetString("keyboard", "rotate_camera_mode", ""),
				ini.GetString("joystick", "rotate_camera_mode", ""));

			rotate_building_left = new AdaptiveBindKey(ini.GetString("keyboard", "rotate_building_left", ""),
				ini.GetString("joystick", "rotate_building_left", ""));
			rotate_building_right = new AdaptiveBindKey(ini.GetString("keyboard", "rotate_building_right", ""),
				ini.GetString("joystick", "rotate_building_right", ""));
			move_building_right = new AdaptiveBindKey(ini.GetString("keyboard", "move_building_right", ""),
				ini.GetString("joystick", "move_building_right", ""));
			move_building_left = new AdaptiveBindKey(ini.GetString("keyboard", "move_building_left", ""),
				ini.GetString("joystick", "move_building_left", ""));
			move_building_down = new AdaptiveBindKey(ini.GetString("keyboard", "move_building_down", ""),
				ini.GetString("joystick", "move_building_down", ""));
			move_building_up = new AdaptiveBindKey(ini.GetString("keyboard", "move_building_up", ""),
				ini.GetString("joystick", "move_building_up", ""));
			building_confirm = new AdaptiveBindKey(ini.GetString("keyboard", "building_confirm", ""),
				ini.GetString("joystick", "building_confirm", ""));
			building_cancel = new AdaptiveBindKey(ini.GetString("keyboard", "building_cancel", ""),
				ini.GetString("joystick", "building_cancel", ""));
			track_quest = new AdaptiveBindKey(ini.GetString("keyboard", "track_quest", ""),ini.GetString("joystick", "track_quest", ""));

		}

		/// <summary>
		/// Duplicates are allowed, so pushing a name already present adds a second entry.
		/// RemoveFrame clears all copies of it; PopFrame clears only the top one.
		/// </summary>
		public void PushFrame(string name)
		{
			inputLayersStack.Push(name);
		}

		/// <summary>
		/// Removes every occurrence of name anywhere in the stack, not just at the top. ToList
		/// lists the top first and the Stack constructor pushes in list order, so the list is
		/// reversed before rebuilding. Example: top-to-bottom [B, A, Default Layer] minus A gives
		/// [B, Default Layer], which reverses to [Default Layer, B] and rebuilds with B back on
		/// top.
		/// </summary>
		public void RemoveFrame(string name)
		{
			List<string> arr = inputLayersStack.ToList();
			while (arr.IndexOf(name) > -1)
			{
				arr.Remove(name);
			}
			arr.Reverse();
			inputLayersStack = new Stack<string>(arr);
		}

		/// <summary>
		/// Pops only when the top is not DefaultLayer, so repeated calls stop at the base layer.
		/// </summary>
		public void PopFrame()
		{
			if (inputLayersStack.Peek() != DefaultLayer)
			{
				inputLayersStack.Pop();
			}
		}

		/// <summary>
		/// A null or empty layer means DefaultLayer. The name "ignore" passes whatever is on the
		/// stack: with "Inventory" on top, CheckLayer() is false and CheckLayer("ignore") is true.
		/// </summary>
		public bool CheckLayer(string layer = null)
		{
			if (string.IsNullOrEmpty(layer))
			{
				layer = DefaultLayer;
			}
			return layer == inputLayersStack.Peek() || layer == "ignore";
		}

		/// <summary>
		/// Builds a ground-plane vector, up minus down on z and right minus left on x, with no
		/// layer check. Without a gamepad the vector is normalized, so up plus right gives about
		/// (0.707, 0, 0.707) instead of (1, 0, 1). It is then halved to length 0.5 while Left Shift
		/// is held. With a gamepad the raw differences pass through.
		/// </summary>
		public Vector3 Move()
		{
			Vector3 pos = Vector3.zero;
			pos.z = move_up.GetMoveValue(true) - move_down.GetMoveValue(false);
			pos.x = move_right.GetMoveValue(true) - move_left.GetMoveValue(false);
			if(!InputService.HaveGamepad())
			{
				pos = pos.normalized;
				if (IsRun())
					pos /= 2;
			}

			return pos;
		}

		public bool IsMove()
		{
			return move_up.IsUsed() || move_down.IsUsed() || move_left.IsUsed() || move_right.IsUsed();
		}

		public bool WasMove()
		{
			return move_up.WasUsed() || move_down.WasUsed() || move_left.WasUsed() || move_right.WasUsed();
		}

		/// <summary>
		/// Reads Left Shift directly through Unity, not the configured run binding, so rebinding
		/// run in the INI does not affect this or Move.
		/// </summary>
		public bool IsRun()
		{
			return UnityEngine.Input.GetKey(KeyCode.LeftShift);
		}

		public bool WasScaleSwitch()
		{
			return scale_switch.WasUsed() && CheckLayer(DefaultLayer);
		}
		public bool WasRun()
		{
			return run.WasUsed();
		}

		/// <summary>
		/// On a gamepad, attack is suppressed while select_spell is held. Without one, only attack
		/// and the default layer count.
		/// </summary>
		public bool IsAttack()
		{
			if(InputService.HaveGamepad())
			{
				return attack.IsUsed() && !select_spell.IsUsed() &&  CheckLayer(DefaultLayer);
			}
			else
				return attack.IsUsed() && CheckLayer(DefaultLayer);
		}

		public bool IsTrackQuest()
		{
			return track_quest.IsUsed();
		}

		public bool IsRotateCameraMode()
		{
			return rotate_camera_mode.IsUsed();
		}

		/// <summary>
		/// Same rules as IsAttack but using WasUsed. A null layer falls back to DefaultLayer, so
		/// callers in another layer can pass their own name.
		/// </summary>
		public bool WasAttack(string layer=null)
		{

			if(InputService.HaveGamepad())
			{
				return attack.WasUsed() && !select_spell.IsUsed() && CheckLayer(layer ?? DefaultLayer);
			}
			else
				return attack.WasUsed() && CheckLayer(layer ?? DefaultLayer);
		}

		/// <summary>
		/// Counts either run and attack together or the separate strong_attack binding. In
		/// WasStrongAttack, run and attack must both report WasUsed in the same call.
		/// </summary>
		public bool IsStrongAttack()
		{
			return ((run.IsUsed() && attack.IsUsed()) || strong_attack.IsUsed()) && CheckLayer(DefaultLayer);
		}

		public bool WasStrongAttack()
		{
			return ((run.WasUsed() && attack.WasUsed()) || strong_attack.WasUsed()) && CheckLayer(DefaultLayer);
		}

		/// <summary>
		/// Uses WasUsed, so it gives the same result as WasInteract. The IsUsed form is
		/// IsInteracting.
		/// </summary>
		public bool IsInteract()
		{
			return interact.WasUsed() && CheckLayer(DefaultLayer);
		}

		public bool IsInteracting()
		{
			return interact.IsUsed() && CheckLayer(DefaultLayer);
		}

		public string GetTrackKeyName()
		{
			return track_quest.GetName();
		}

		public string GetInteractKey()
		{
			return interact.GetName();
		}

		public bool WasInteract()
		{
			return interact.WasUsed() && CheckLayer(DefaultLayer);
		}

		public bool IsSpecialAttack()
		{
			return special_attack.IsUsed() && CheckLayer(DefaultLayer);
		}

		public bool WasSpecialAttack(string layer=null)
		{
			return special_attack.WasUsed() && CheckLayer(layer??DefaultLayer);
		}


		public bool IsShoot()
		{
			return fire.IsUsed() && CheckLayer(DefaultLayer);
		}

		public bool WasShoot()
		{
			return fire.WasUsed() && CheckLayer(DefaultLayer);
		}

		public bool IsExit()
		{
			return false;
		}

		/// <summary>
		/// Gadget slots answer only while select_spell is not held. While it is held, the same
		/// bindings feed the alternative-gadget and spell queries instead.
		/// </summary>
		public bool IsSelectGadget0()
		{
			return gadget_0.IsUsed() && CheckLayer(DefaultLayer) && !select_spell.IsUsed();
		}

		public bool IsSelectGadget1()
		{
			return gadget_1.IsUsed() && CheckLayer(DefaultLayer) && !select_spell.IsUsed();
		}

		public bool IsSelectGadget2()
		{
			return gadget_2.IsUsed() && CheckLayer(DefaultLayer) && !select_spell.IsUsed();
		}

		public bool IsSelectGadget3()
		{
			return gadget_3.IsUsed() && CheckLayer(DefaultLayer) && !select_spell.IsUsed();
		}

		public bool WasSelectGadget0()
		{
			return gadget_0.WasUsed() && CheckLayer(DefaultLayer) && !select_spell.IsUsed();
		}

		public bool WasSelectGadget1()
		{
			return gadget_1.WasUsed() && CheckLayer(DefaultLayer) && !select_spell.IsUsed(); 
		}

		public bool WasSelectGadget2()
		{
			return gadget_2.WasUsed() && CheckLayer(DefaultLayer) && !select_spell.IsUsed();
		}

		public bool WasSelectGadget3()
		{
			return gadget_3.WasUsed() && CheckLayer(DefaultLayer) && !select_spell.IsUsed();
		}

		/// <summary>
		/// On a gamepad, a spell key counts only while select_spell is held. Without a gamepad the
		/// modifier test is always true, so the spell bindings act on their own.
		/// </summary>
		public bool IsSelectSpell1()
		{
			return spell_0.IsUsed() && (select_spell.IsUsed() || !InputService.HaveGamepad()) && CheckLayer(DefaultLayer);
		}

		public bool IsSelectSpell2()
		{
			return spell_1.IsUsed() && (select_spell.IsUsed() || !InputService.HaveGamepad()) && CheckLayer(DefaultLayer);
		}

		public bool IsSelectSpell3()
		{
			return spell_2.IsUsed() && (select_spell.IsUsed() || !InputService.HaveGamepad()) && CheckLayer(DefaultLayer); 
		}

		public bool WasSelectSpell1()
		{
			return spell_0.WasUsed() && (select_spell.IsUsed() || !InputService.HaveGamepad()) && CheckLayer(DefaultLayer);
		}

		public bool WasSelectSpell2()
		{
			return spell_1.WasUsed() && (select_spell.IsUsed() || !InputService.HaveGamepad()) && CheckLayer(DefaultLayer);
		}

		public bool WasSelectSpell3()
		{
			return spell_2.WasUsed() && (select_spell.IsUsed() || !InputService.HaveGamepad()) && CheckLayer(DefaultLayer);
		}

		/// <summary>
		/// Reads the gadget bindings under the spell-modifier rule, and the numbering starts at 1
		/// for gadget_0. On a gamepad, gadget_0 with select_spell held reports here and not in
		/// WasSelectGadget0. Without a gamepad, a gadget press with select_spell not held reports
		/// both here and in WasSelectGadget0.
		/// </summary>
		public bool WasSelectAlternativeGadget1()
		{
			return gadget_0.WasUsed() && (select_spell.IsUsed() || !InputService.HaveGamepad()) && CheckLayer(DefaultLayer);
		}

		public bool WasSelectAlternativeGadget2()
		{
			return gadget_1.WasUsed() && (select_spell.IsUsed() || !InputService.HaveGamepad()) && CheckLayer(DefaultLayer);
		}

		public bool WasSelectAlternativeGadget3()
		{
			return gadget_2.WasUsed() && (select_spell.IsUsed() || !InputService.HaveGamepad()) && CheckLayer(DefaultLayer);
		}

		public bool WasSelectAlternativeGadget4()
		{
			return gadget_3.WasUsed() && (select_spell.IsUsed() || !InputService.HaveGamepad()) && CheckLayer(DefaultLayer);
		}

		/// <summary>
		/// With a gamepad, true while select_spell is held. Without one, true on every call except
		/// those where attack reports WasUsed.
		/// </summary>
		public bool IsSelectSpell()
		{
			if(InputService.HaveGamepad())
				return select_spell.IsUsed();
			else 
				if(attack.WasUsed())
					return false;
				else
					return true;

		}

		/// <summary>
		/// Neither cancel query checks the layer.
		/// </summary>
		public bool WasCencelSelectSpell()
		{
			return cencel_spell.WasUsed();
		}

		public bool IsCencelSelectSpell()
		{
			return cencel_spell.IsUsed();
		}

		/// <summary>
		/// True when change_slot reports WasUsed and DefaultLayer is on top. The overload checks
		/// the given layer instead, where null or empty also means DefaultLayer.
		/// </summary>
		public bool SelectMechStart()
		{
			return change_slot.WasUsed() && CheckLayer(DefaultLayer);
		}

		public bool SelectMechStart(string layer)
		{
			return change_slot.WasUsed() && CheckLayer(layer);
		}

		/// <summary>
		/// Has no layer check; true whenever change_slot is not held.
		/// </summary>
		public bool SelectMechStop()
		{
			return !change_slot.IsUsed();
		}

		/// <summary>
		/// By default change_slot acts as a modifier: exit_mech with change_slot held counts as
		/// exit, and without it EnterMech answers true instead. forKeyboard drops the modifier, so
		/// exit_mech alone counts, and EnterMech can then be true in the same call.
		/// </summary>
		public bool ExitMech(bool forKeyboard=false)
		{
			if(forKeyboard)
				return exit_mech.WasUsed();
			else
				return exit_mech.WasUsed() && change_slot.IsUsed();
		}

		public bool EnterMech()
		{
			return exit_mech.WasUsed() && !change_slot.IsUsed();
		}

		public bool OpenInventory()
		{
			return false;
		}

		public bool OpenJournal()
		{
			return false;
		}

		public bool OpenMap()
		{
			return false;
		}

		public Vector2 ScaleRotate()
		{
			return Vector2.zero;
		}
		/// <summary>
		/// Has no layer check, unlike most action queries.
		/// </summary>
		public bool ExitPressed()
		{
			return exit.WasUsed();
		}
		public bool IsRotateLeft()
		{
			return rotate_camera_left.IsUsed();
		}
		public bool IsRotateRight()
		{
			return rotate_camera_right.IsUsed();
		}
		/// <summary>
		/// Left minus right, so holding both cancels to zero. Without a gamepad the result is
		/// clamped to -1..1; with one the difference is returned as is.
		/// </summary>
		public float RotateBuilding()
		{
			float pos = 0;
			pos = rotate_building_left.GetMoveValue(true) - rotate_building_right.GetMoveValue(false);
			if(!InputService.HaveGamepad())
			{
				pos = Mathf.Clamp(pos, -1, 1);
			}

			return pos;
		}
		/// <summary>
		/// Same axis layout as Move, but never normalized or scaled and with no layer check.
		/// </summary>
		public Vector3 MoveBuilding()
		{
			Vector3 pos=Vector3.zero;
			pos.z= move_building_up.GetMoveValue(true) - move_building_down.GetMoveValue(false);
			pos.x= move_building_right.GetMoveValue(true) - move_building_left.GetMoveValue(false);
			return pos;
		}
		/// <summary>
		/// The layer argument is required, but null or empty still resolves to DefaultLayer through
		/// CheckLayer.
		/// </summary>
		public bool BuildingConfirm(string layer)
		{
			return building_confirm.WasUsed() && CheckLayer(layer);
		}
		public bool BuildingCancel(string layer)
		{
			return building_cancel.WasUsed() && CheckLayer(layer);
		}

	}
}
