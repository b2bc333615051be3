/*
 * Plays cutscenes defined as sections of cutscenes.xml. Show pushes the "cutscene" input frame and
 * locks the player controller. Inside a fade callback it hides the main UI canvas, moves and turns
 * the player to the section's place and lookat targets, and starts a camera animation. Clip-based
 * scenes undo all of this in the clip's completion callback. Class-based scenes are created from a
 * type name and end through OnFinishCallback, which does the same cleanup. CreateCutscene_Editor
 * appends a new section to the same file.
 */
using UnityEngine;
using SydaVio.Helpers;
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Camera.CameraAnimations;
using SydaVio.Main.Services;
using System;
using System.Collections.Generic;
using SydaVio.Components.ControlSystem;
using SydaVio.Extensions;

namespace SydaVio.Services
{
	public class CutSceneService : BaseService
	{
        private CanvasGroup group;

		public CutSceneService()
		{
		}

		public override void OnServiceStart()
		{
			base.OnServiceStart();

            // Needs a scene object named "cutscene" with a CanvasGroup. The Hide call then starts
            // the service with the cutscene group hidden and the main canvas shown.
            group = GameObject.Find("cutscene").GetComponent<CanvasGroup>();

            Hide();

            SydaVio.Main.Helpers.MegaConsole.AddFunc("Cutscene Controller", MegaConsoleGui);

            XmlConfigDatabase.GetConfigAccessor("data/config/cutscenes/cutscenes.xml");
		}

        int MegaConsoleGui()
        {
            GUILayout.BeginVertical(new GUILayoutOption[] { GUILayout.Width(150) });

            XmlConfigAccessor config_accessor = XmlConfigDatabase.GetConfigAccessor("data/config/cutscenes/cutscenes.xml");

            // One console button per section name; clicking it plays that cutscene with no extra
            // parameters.
            foreach (KeyValuePair<string, XmlSectionAccessor> pair in config_accessor.GetSections())
            {
                if (GUILayout.Button(pair.Key))
                {
                    this.Show(pair.Key);
                }
                    
            }

            GUILayout.EndVertical();

            return 0;
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            base.Update();

            
        }

        public void Hide()
        {
            group.alpha = 0.0f;

            CanvasGroup canvas_group = GameObject.Find("UI").transform.FindChild("Canvas").GetComponent<CanvasGroup>();
            canvas_group.alpha = 1.0f;
        }

        
        /// <summary>
        /// Loads the XML file, appends a section named after the cutscene with
        /// "Cutscenes/&lt;name&gt;" as its animation plus place and lookat values, and saves the
        /// file. Nothing checks for an existing section with the same name. The animation value is
        /// later passed to Resources.Load in Show.
        /// </summary>
        public void CreateCutscene_Editor(string cutsceneName, string placeStart, string placeLooking)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

            doc.Load(PathUtils.GetPath("data/config/cutscenes/cutscenes.xml"));
            System.Xml.XmlElement root = doc.DocumentElement;
            System.Xml.XmlNode section = root.AppendChildFast("section", new Dictionary<string, string> { {"name", cutsceneName} });

            section.AppendChildFast("animation", new Dictionary<string, string> { { "val", "Cutscenes/" + cutsceneName } });
            section.AppendChildFast("place", new Dictionary<string, string> { { "val", placeStart } });
            section.AppendChildFast("lookat", new Dictionary<string, string> { { "val", placeLooking } });

            doc.Save(PathUtils.GetPath("data/config/cutscenes/cutscenes.xml"));
        }

        public void Show(string scene, params object[] parameters)
        {
            XmlConfigAccessor config_accessor = XmlConfigDatabase.GetConfigAccessor("data/config/cutscenes/cutscenes.xml");
            // The section is looked up before the fade, and its values are read inside the
            // callback.
            XmlSectionAccessor section_accessor = config_accessor.GetSection(scene);

            GameController.instance.inputService.PushFrame("cutscene");

            GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<PlayerController>().Lock = true;

            // Input is already blocked by the frame and the controller lock above by the time this
            // callback runs the scene setup.
            GameController.Service<Fader>().BlinkFade(() =>
            {
                CanvasGroup canvas_group = GameObject.Find("UI").transform.FindChild("Canvas").GetComponent<CanvasGroup>();
                canvas_group.alpha = 0.0f;


                string place = section_accessor.GetString("place", "");
                if(!string.IsNullOrEmpty(place))
                {
                    // A GUID position of exactly Vector3.zero is treated as not found, and the
                    // place is resolved through WorldPlaceManager as a 2D point whose y becomes
                    // world z. A real target at the origin therefore also takes this path.
                    Vector3 player_position = GameController.instance.streamController.GetPositionByGUID(place);

                    if(player_position == Vector3.zero)
                    {
                        Vector2 player_position_2d = GameController.Service<WorldPlaceManager>().GetWorldPlace(place);
                        player_position.x = player_position_2d.x;
                        player_position.z = player_position_2d.y;
                    }

                    // The ground height at the resolved x,z is looked up before teleporting.
                    player_position.y = GameController.instance.worldFacade.GetHeight(player_position);
                    GameController.instance.playerEntity.Teleport(player_position);
                }

                string lookat = section_accessor.GetString("lookat", "");
                if (!string.IsNullOrEmpty(lookat))
                {
                    Vector3 player_position = GameController.instance.streamController.GetPositionByGUID(lookat);

                    if (player_position == Vector3.zero)
                    {
                        Vector2 player_position_2d = GameController.Service<WorldPlaceManager>().GetWorldPlace(lookat);
                        player_position.x = player_position_2d.x;
                        player_position.z = player_position_2d.y;
                    }

                    // The look target is set to the player's own height, so it differs from the
                    // player's position only horizontally.
                    player_position.y = GameController.instance.playerEntity.transform.position.y;
                    GameController.instance.playerEntity.RotateTo(player_position);
                }
                
                group.alpha = 1.0f;

                // A non-empty animation value means a camera clip from Resources. Otherwise
                // animationClass names a type that is constructed with the section and the
                // parameters given to Show.
                if (!string.IsNullOrEmpty(section_accessor.GetString("animation", "")))
                {

                    AnimationClip animationClip = Resources.Load(section_accessor.GetString("animation", ""), typeof(AnimationClip)) as AnimationClip;

                    CameraEntity.current.SetAnimation(new CameraCutsceneAnimation(animationClip, () =>
                    {
                        GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<PlayerController>().Lock = false;

                        GameController.instance.inputService.RemoveFrame("cutscene");
                        Hide();
                        CameraEntity.current.ReturnAnimation();
                    }
                    , CameraEntity.current.gameObject));
                }
                else
                {
                    string c = section_accessor.GetString("animationClass", "");
                    Type type = CodeLoader.instance.LoadClass(c);

                    // Activator needs a constructor that matches these two arguments. The as-cast
                    // yields null if the created object is not a CameraCustomCutscene.
                    var ani = Activator.CreateInstance(type, section_accessor, parameters) as CameraCustomCutscene;
                    CameraEntity.current.SetAnimation(ani);
                }
                

            }, 1.0f);

        }

        /// <summary>
        /// Performs the same cleanup as the clip completion callback in Show, for cutscenes that do
        /// not use a clip.
        /// </summary>
        public void OnFinishCallback()
        {
            GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<PlayerController>().Lock = false;

            GameController.instance.inputService.RemoveFrame("cutscene");
            Hide();
            CameraEntity.current.ReturnAnimation();
        }

	}
}
