/*
 * Quest contract that also serves for objectives, since GetObjectives returns the same interface
 * and so lets quests nest. Each quest has an id, a tag, a status and header, description and
 * objective texts. It processes QuestSystemEvent instances and saves to or loads from hashtables,
 * and can also load from XML. Flags for visibility, tracking, auto-track, experience and reward
 * complete its state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace SydaVio.QuestSystem.Quests
{
    public interface IQuestInterface
    {
        String GetId();

        void OnSystemStart();

        eQuestStatus GetStatus();

        bool ProcessEvent(QuestSystemEvent ev);

        void Serialize(Hashtable data);

        void Deserialize(Hashtable data);

        void DeserializeXML(XmlNode node);

        void SetDescription(String header, String description, String objective);

        void SetAdditionalStringVariables(Hashtable table, bool includeChildren);

        IQuestInterface[] GetObjectives();

        bool IsComplete();

        void Update();

        QuestTrackingTarget[] GetTrackingTarget();

        String GetHeaderWithoutTimer();

        String GetHeader();

        String GetDescription();

        String GetObjective();

        bool IsTrackingEnabled();

        void SetVisible(bool flag);

        int GetExp();

        void SetExp(int exp);

        List<string> GetZones();

        List<Vector2> GetPositionZones();

        bool IsImportant();

        bool IsVisible();

        bool IsVisibleAfterComplete();

        bool IsTrackingVisible();

        void SetTrackingVisible(bool flag);

        bool Contain(String id);

        IQuestInterface FindQuestWithTag(String tag);

        IQuestInterface[] FindQuestsWithTag(String tag);

        String GetTag();

        void Failure();

        void Complete();

        void OnQuestStart();

        void SetAutoTrack();

        bool GetAutoTrack();

        bool IsRewarded();

        void SetRewarded();
    }

    public enum eQuestStatus
    {
        /// <summary>
        /// NONE shares RUNNING's underlying value 0, so the two compare equal. The other members
        /// are COMPLETED 1, FAILED 2 and TIMEOUT 3.
        /// </summary>
        RUNNING, COMPLETED, FAILED, TIMEOUT, NONE = RUNNING
    }
}
