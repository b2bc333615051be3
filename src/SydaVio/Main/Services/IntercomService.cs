/*
 * Every four seconds, Update calls Process. Process plays the next pack of the intercom story,
 * then of intercom_casual, when each story is available, posting the radio sound before each run.
 * Nothing runs while the input layer check fails or the player is in battle.
 */
using SydaVio.Services;
using UnityEngine;
using SydaVio.Core;
using SydaVio.QuestSystem;
using SydaVio.Main.QuestSystem;

namespace SydaVio.Main.Services
{
    public class IntercomService : BaseService
    {
        public float updateTimeout = 4;
        public float updateTimeoutMax = 4;

        public IntercomService()
        {

        }

        public override void OnServiceStart()
        {
            base.OnServiceStart();
        }

        public override bool NeedUpdate()
        {
            return true;
        }

        public override void Update()
        {
            base.Update();

            updateTimeout -= Time.deltaTime;

            if (updateTimeout < 0)
            {
                // Resetting to the maximum rather than adding it drops any overshoot, so checks
                // are at least four seconds apart.
                updateTimeout = updateTimeoutMax;
                Process();
            }
        }

        public void Process()
        {
            if (!GameController.instance.inputService.CheckLayer(null))
                return;

            if (GameController.instance.playerEntity.IsInBattle())
            {
                return;
            }

            // Both stories are checked on the same tick, so one pass can start two packs.
            if (GameController.Service<QuestStoryManager>().IsStoryAvailable("intercom"))
            {
                QuestPack pack = GameController.Service<QuestStoryManager>().GetStory("intercom").GetNextPack();

                // A null pack means the story has nothing to play, and no sound is posted.
                if (pack != null)
                {
                    AudioHelper.PostEvent("Play_Radio");
                    GameController.Service<QuestStoryRunner>().RunPack(pack, null);
                }
            }

            if (GameController.Service<QuestStoryManager>().IsStoryAvailable("intercom_casual"))
            {
                QuestPack pack = GameController.Service<QuestStoryManager>().GetStory("intercom_casual").GetNextPack();

                if (pack != null)
                {
                    AudioHelper.PostEvent("Play_Radio");
                    GameController.Service<QuestStoryRunner>().RunPack(pack, null);
                }
            }


        }

    }
}
