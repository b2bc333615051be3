namespace SydaVio.Main.QuestSystem
{
    using SydaVio.Core;
    using SydaVio.Main.Helpers;
    using SydaVio.QuestSystem;
    using SydaVio.QuestSystem.Quests;
    using SydaVio.Services;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// Исполнитель квестовых цепочек
    /// </summary>
    public class QuestStoryRunner : BaseService
    {
        /// <summary>
        /// Список квестов, которые идут прямо сейчас
        /// </summary>
        List<QuestPack> runList;

        /// <summary>
        /// Максимальное время ожидания до следующего прогона наборов
        /// </summary>
        float mMaxTimeout = 1.0f;

        /// <summary>
        /// Оставшееся время ожидания
        /// </summary>
        float mTimeout = 0;

        /// <summary>
        /// Двигать ли историю вальше в случае остановки пак с GUI
        /// </summary>
        bool _toggleMoveStory = true;
        /// <summary>
        /// Конструктор
        /// </summary>
        public QuestStoryRunner()
        {
            runList = new List<QuestPack>();
            // Every instance registers its own console entry, including the one built by
            // Deserialize.
            MegaConsole.AddFunc("QuestPacks Debug", OnMegaConsoleGui, null);
        }

        /// <summary>
        /// Отобразить по нажатию кнопки
        /// </summary>
        public int OnMegaConsoleGui()
        {
            // Debug panel with one button per running pack. Each button is labelled with the
            // folder that holds the pack's file, e.g. "quests/forest/pack.xml" gives "forest". A
            // file with no folder in its path gets no button.
            GUILayout.BeginVertical(GUILayout.Width(150f));
            _toggleMoveStory = GUILayout.Toggle(_toggleMoveStory, "Move story");

            // список паков
            foreach(var item in runList)
            {
                var parts = item.filename.Split(new char[] { '/', '\\' }, System.StringSplitOptions.RemoveEmptyEntries);
                string lastPart = item.filename;
                if(parts.Length > 1)
                {
                    lastPart = parts[parts.Length - 2];
                    string qid = item.GetQuestId();
                    if (GUILayout.Button(lastPart))
                    {
                        // Pressing a button completes the pack's quest if that quest is found,
                        // then stops the pack. The story moves on only when the toggle is on.
                        if (!string.IsNullOrEmpty(qid))
                        {
                            var quest = GameController.Service<QuestSystem>().GetQuestById(qid);
                            if(quest != null)
                            {
                                quest.Complete();
                            }
                        }
                        StopPack(item, _toggleMoveStory);
                        // StopPack removes the item from runList, so the foreach must end here or
                        // its next step would throw InvalidOperationException.
                        break;
                    }
                }
            }
            GUILayout.EndVertical();
            return 0;
        }

        /// <summary>
        /// Запустить цепочку по имени файда и предназначенную для исполнения на определённом объекте.
        /// </summary>
        /// <param name="filename">Путь к файлу цепочки</param>
        /// <param name="entity">Сущность, для которой запускается комплекс квестов. Нужна для того, чтобы менять историю этого объекта</param>
        public void RunSinglePack(string filename, GameEntity entity = null)
        {
            var pack = GameController.Service<QuestStoryManager>().LoadSinglePack(filename);
            if (entity != null)
            {
                // Owner id and label are set before RunStart. The label comes only from an
                // InteractReceiverComponent; without one, ownerName stays unchanged.
                pack.AddOwnerId(entity.GUID);
                if (entity.GetComponent<SydaVio.Components.Nature.InteractReceiverComponent>() != null)
                {
                    pack.ownerName = entity.GetComponent<SydaVio.Components.Nature.InteractReceiverComponent>().GetInteractLabel();
                }
            }
            else
            {

            }
            pack.RunStart();
            runList.Add(pack);
        }

        /// <summary>
        /// Запустить квестовый набор
        /// </summary>
        /// <param name="pack">Сам набор</param>
        public void RunPack(QuestPack pack, GameEntity entity)
        {
            if(entity != null)
            {
                pack.AddOwnerId(entity.GUID);
                if (entity.GetComponent<SydaVio.Components.Nature.InteractReceiverComponent>() != null)
                {
                    pack.ownerName = entity.GetComponent<SydaVio.Components.Nature.InteractReceiverComponent>().GetInteractLabel();
                }
            }
            // Unlike RunSinglePack, the pack is added to runList before RunStart, so IsRunning
            // already returns true during RunStart.
            runList.Add(pack);
            pack.RunStart();
        }

        /// <summary>
        /// Проверить, запущен ли набор
        /// </summary>
        /// <param name="pack">Пак для проверки</param>
        /// <returns></returns>
        public bool IsRunning(QuestPack pack)
        {
            bool result = runList.IndexOf(pack) > -1;
            return result;
        }

        /// <summary>
        /// Получить список работающих наборов для сущности
        /// </summary>
        /// <param name="guid">Идентификатор сущности</param>
        /// <returns>список работающих наборов</returns>
        public List<QuestPack> GetRunningForEntity(string guid)
        {
            // Returns a new list, so changing it does not touch runList. A pack with several
            // owners appears for each of its owners.
            List<QuestPack> result = new List<QuestPack>();

            for(int i = 0; i < runList.Count; i++)
            {
                if (runList[i].HasOwnerId(guid))
                {
                    result.Add(runList[i]);
                }
            }

            return result;
        }

        /// <summary>
        /// Получить, сколько раз история была завершена на объекте
        /// </summary>
        /// <param name="story">история</param>
        /// <param name="guid">объект</param>
        /// <returns>количество</returns>
        public int GetStoryCountFinishedOnEntity(string story, string guid)
        {
            // Key example: guid "e1" and story "intro" give "pack_finished_e1_intro". A missing
            // key reads as 0. A stored value must be a decimal string, since int.Parse throws on
            // anything else.
            var key = string.Format("pack_finished_{0}_{1}", guid, story);
            if (GameController.Service<GlobalStorageService>().ContainsKey(key))
            {
                return int.Parse(GameController.Service<GlobalStorageService>().GetKey(key) as string);
            }
            return 0;
        }

        /// <summary>
        /// Увеличить счётчик завершений истории на объекте
        /// </summary>
        /// <param name="story">история</param>
        /// <param name="guid">объект</param>
        public void IncreaseStoryCountFinishedOnEntity(string story, string guid)
        {
            var key = string.Format("pack_finished_{0}_{1}", guid, story);
            // The counter is kept as a string: it is read, raised by one and written back.
            var count = GetStoryCountFinishedOnEntity(story, guid);
            ++count;
            GameController.Service<GlobalStorageService>().SetKey(key, count.ToString());
            
        }

        /// <summary>
        /// Получить сколько раз история была завершена в мире
        /// </summary>
        /// <param name="story"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public int GetStoryCountFinishedOnWorld(string story, string guid)
        {
            // Same scheme as the entity counter, with a "world_" prefix and the world uuid in
            // place of the entity guid.
            var key = string.Format("pack_finished_world_{0}_{1}", guid, story);
            if (GameController.Service<GlobalStorageService>().ContainsKey(key))
            {
                return int.Parse(GameController.Service<GlobalStorageService>().GetKey(key) as string);
            }
            return 0;
        }

        /// <summary>
        /// Увеличить счётчик завершения история в мире
        /// </summary>
        /// <param name="story">история</param>
        /// <param name="guid">уникальный идентификатор мира</param>
        public void IncreaseStoryCountFinishedOnWorld(string story, string guid)
        {
            var key = string.Format("pack_finished_world_{0}_{1}", guid, story);
            var count = GetStoryCountFinishedOnWorld(story, guid);
            ++count;
            GameController.Service<GlobalStorageService>().SetKey(key, count.ToString());
        }

        /// <summary>
        /// Остановить выполняющийся квестовый набор
        /// </summary>
        /// <param name="pack">набор</param>
        /// <param name="moveStory">глобальная история должна переместить свой указатель вперёд?</param>
        public void StopPack(QuestPack pack, bool moveStory = false)
        {
            // Only with moveStory is the pack marked completed, the story advanced and the finish
            // counters raised. Without it, the pack is just finished and dropped.
            if (moveStory)
            {
                pack.isCompleted = true;
                // заставить историю работать дальше
                GameController.Service<QuestStoryManager>().MoveStory(pack);
                var l = GameController.Service<QuestStoryManager>().GetStoryForPack(pack);
                // залогировать завершение прогона
                if (l != null)
                {
                    // The entity counter goes to the pack's first owner id, the world counter to
                    // the loaded world's uuid.
                    IncreaseStoryCountFinishedOnEntity(l.name, pack.GetOwnerId(0));
                    IncreaseStoryCountFinishedOnWorld(l.name, GameController.instance.worldLoadInfo.uuid);
                }
            }
            // RunFinish and removal happen in both cases.
            pack.RunFinish();
            runList.Remove(pack);
        }

        /// <summary>
        /// Остановить набор по идентификатору
        /// </summary>
        /// <param name="packId">идентификатор набора</param>
        /// <param name="moveStory">переместить ли историю</param>
        public void StopPack(string packId, bool moveStory = false)
        {
            StopPack(GameController.Service<QuestStoryManager>().GetPack(packId), moveStory);
        }

        /// <summary>
        /// Нужно обновлять
        /// </summary>
        /// <returns></returns>
        public override bool NeedUpdate()
        {
            return true;
        }

        /// <summary>
        /// Основной цикл работы
        /// </summary>
        public override void Update()
        {
            base.Update();
            mTimeout -= Time.deltaTime;
            // Packs run at most once per mMaxTimeout (1 s), not every frame: at 60 fps that is
            // about one pass per 60 frames. mTimeout starts at 0, so the first pass happens on the
            // first update.
            if(mTimeout <= 0)
            {
                mTimeout = mMaxTimeout;
                // Iterate over a copy so that packs started or stopped during Run do not change
                // the list being enumerated. A pack stopped mid-pass still gets its Run call this
                // pass if it comes later in the copy.
                var scanList = new List<QuestPack>(runList);
                foreach(var item in scanList)
                {
                    item.Run();
                }
            }
        }

        /// <summary>
        /// Сохранить состояние
        /// </summary>
        /// <param name="directory">каталог, куда нужно сохранить</param>
        /// <param name="data">данные для мира</param>
        /// <param name="dtWorld">данные для сущности</param>
        public override void Serialize(string directory, System.Collections.Hashtable data, System.Collections.Hashtable dtWorld)
        {
            base.Serialize(directory, data, dtWorld);
            // Only pack ids are saved; Deserialize looks the packs up again by id.
            string[] ids = runList.Select(x => x.id).ToArray();
            data["running_packs"] = ids;
        }

        /// <summary>
        /// Десериализовать данные
        /// </summary>
        /// <param name="directory">каталог</param>
        /// <param name="data">данные для мира</param>
        /// <param name="dtWorld">данные для сущности</param>
        /// <returns>восстановленный объект</returns>
        public static QuestStoryRunner Deserialize(string directory, System.Collections.Hashtable data, System.Collections.Hashtable dtWorld)
        {
            var result = new QuestStoryRunner();
            // data must hold "running_packs" as a string[]. Restored packs go back into runList
            // without RunStart or owner setup.
            result.runList = (data["running_packs"] as string[]).Select(x => GameController.Service<QuestStoryManager>().GetPack(x)).ToList();
            return result;
        }
    }
}
