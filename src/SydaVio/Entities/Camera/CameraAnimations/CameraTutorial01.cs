/*
 * Runs the first tutorial cutscene. The constructor starts a coroutine on the camera entity that
 * scripts two shots: a spawned enemy charging the hero, then, after a blink fade, the hero walking
 * between two places. The coroutine steers the camera only by rewriting target, lookTransform and
 * lookPosition, which Update reads each frame to place the camera 3 units above target and aim it.
 * The last fade's callback sets timeout to 0, which makes Update call FinishCallback.
 */
using System.Collections;
using SydaVio.Components.Avoiding;
using SydaVio.Entities.Enemies;
using SydaVio.Entities.Player;
using SydaVio.Main.Interfaces;
using SydaVio.Main.Services;
using SydaVio.QuestSystem;
using SydaVio.Services;
using UnityEngine;
using SydaVio.Helpers;
using SydaVio.Core;

namespace SydaVio.Entities.Camera.CameraAnimations
{
    public class CameraTutorial01 : CameraCustomCutscene
    {
        public Vector3 target;
        public Transform lookTransform;
        public Vector3 lookPosition;
        public float timeout = 10f;
        public float maxTimeout = 10f;

        public CameraTutorial01(XmlSectionAccessor sectionAccessor, object[] parameters) :
            base(sectionAccessor, parameters)
        {
            target = GameController.instance.playerEntity.transform.position;
            lookTransform = GameController.instance.playerEntity.transform;
            // StartCoroutine runs Animation up to its first yield before returning, so the values
            // set above are overwritten before the first Update.
            CameraEntity.current.StartCoroutine(Animation(this));
        }

        public IEnumerator Animation(CameraTutorial01 scene)
        {
            GameController.Service<MusicService>().StartState("battle", 8f);
            GameController.instance.playerEntity.Teleport(GameController.Service<WorldPlaceManager>().GetWorldPlaceVector3("tut01_hero_place"));
            var hero = GameController.instance.playerEntity.GetCurrentCharacter();
            // Spawns the enemy at the north spawn place; it is cast to EnemyEntity below, so the
            // created entity must be one.
            var hornerEntity = EntityFactory.CreateInWorld("BlackHornerQuestEntity", GameController.Service<WorldPlaceManager>().GetWorldPlaceVector3("Q121_north_monster_spawn_place"), null, true, "Q121_the_monster");

            scene.target = GameController.Service<WorldPlaceManager>().GetWorldPlaceVector3("tut01_cutscene_camera");
            // A null lookTransform makes Update aim at lookPosition instead.
            scene.lookTransform = null;
            scene.lookPosition = GameController.Service<WorldPlaceManager>().GetWorldPlaceVector3("Q121_north_find_place") + Vector3.up * 0.5f;
            CameraEntity.current.GetComponent<Skybox>().enabled = false;
            CameraEntity.current.GetComponent<SunShafts>().enabled = false;
            CameraEntity.current.EnableCustomDOF(hornerEntity.cachedTransform, 10f, 0.08f, 5f);

            (hornerEntity as EnemyEntity).GetComponent<IMover>().SetRotateTarget(hero.transform.position);
            (hornerEntity as EnemyEntity).SetActiveActionMachine(false);
            (hornerEntity as EnemyEntity).GetComponent<Animator>().CrossFadeInFixedTime("RunPrepare", 0f);
            
            // The hero turns toward the enemy's spawn point and switches to an active idle.
            hero.GetComponent<IMover>().SetRotateTarget(GameController.Service<WorldPlaceManager>().GetWorldPlaceVector3("Q121_north_monster_spawn_place"));
            hero.GetComponent<Animator>().SetFloat("idle_type", 1f);
            hero.GetComponent<Animator>().CrossFadeInFixedTime("ActiveIdle" , 0f);

			AudioHelper.PostEvent("Play_Tutorial_01");

            yield return new WaitForSeconds(2f);

            // The hero starts moving toward the first explosion place; 0.5 s later the enemy
            // switches to run at speed 8 toward the hero's game object.
            hero.GetComponent<CharacterMover>().AddTarget(GameController.Service<WorldPlaceManager>().GetWorldPlaceVector3("Q121_explosion_spawn_place_1"), 0.4f);
            yield return new WaitForSeconds(0.5f);

            (hornerEntity as EnemyEntity).GetComponent<Animator>().CrossFadeInFixedTime("Idle", 0f);            
            (hornerEntity as EnemyEntity).GetComponent<CharacterMover>().SetMoveType(1);
            (hornerEntity as EnemyEntity).GetComponent<CharacterMover>().SetSpeed(8f);
            (hornerEntity as EnemyEntity).GetComponent<CharacterMover>().AddTarget(hero.gameObject, 0.4f);            
            yield return new WaitForSeconds(1f);
            var blinking = true;
            // The callback destroys the enemy at the blink and clears the flag, and the loop waits
            // for it so the camera cut happens behind the fade.
            GameController.Service<Fader>().BlinkFade(() =>
            {
                EntityFactory.Destroy(hornerEntity);
                blinking = false;
            }, 1.0f);
            while (blinking)
            {
                yield return null;
            }
            // Second shot: the camera sits 10 units above the tut02 camera place, plus Update's 3,
            // and aims just above the hero's end place.
            scene.target = GameController.Service<WorldPlaceManager>().GetWorldPlaceVector3("tut02_cutscene_camera") + Vector3.up * 10f;
            scene.lookTransform = null;
            scene.lookPosition = GameController.Service<WorldPlaceManager>().GetWorldPlaceVector3("tut02_hero_end_place") + Vector3.up * 0.5f;

            GameController.instance.playerEntity.Teleport(GameController.Service<WorldPlaceManager>().GetWorldPlaceVector3("tut02_hero_start_place"));
            // Two frames pass after the teleport before the hero gets its move target.
            yield return null;
            yield return null;
            
            hero.GetComponent<CharacterMover>().AddTarget(GameController.Service<WorldPlaceManager>().GetWorldPlaceVector3("tut02_hero_end_place"), 0.4f);

            yield return new WaitForSeconds(4f);
            // This callback ends the scene, moves the player to the tut03 place and sends the
            // quest event, all at the blink.
            GameController.Service<Fader>().BlinkFade(() =>
            {
                scene.timeout = 0;
                GameController.instance.playerEntity.Teleport(GameController.Service<WorldPlaceManager>().GetWorldPlaceVector3("tut03_hero_place"));
                GameController.Service<QuestSystem.QuestSystem>().ProcessEvent("121_RADIO_COMMUNICATIONS_3");
            }, 1.0f);
        }

        public override bool Update(Transform transform, Vector3 needPosition, Quaternion needRotation)
        {
            transform.position = target + Vector3.up * 3f;
            if (lookTransform != null)
            {
                transform.rotation = Quaternion.LookRotation(lookTransform.position - transform.position);
            }
            else
            {
                transform.rotation = Quaternion.LookRotation(lookPosition - transform.position);
            }

            // timeout is never counted down here; only the coroutine's last fade callback sets it
            // to 0.
            if (timeout <= 0)
            {
                FinishCallback();
            }

            return false;
        }
    }
}
