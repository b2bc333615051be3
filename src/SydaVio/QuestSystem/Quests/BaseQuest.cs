/*
 * Holds the shared state and behaviour of one quest: status, id, display texts, timing, visibility
 * flags and a tracking target, with virtual hooks for subclasses to override. A new quest gets a
 * fresh GUID and starts as RUNNING. OnQuestStart or OnSystemStart records the start time from the
 * game clock the first time either of them runs. When a timeout is set, Update notifies the owning
 * QuestSystem on each call and switches the quest to TIMEOUT once no time remains. Display texts
 * are translated first and then filled from the variable table that GetStringVars builds. State
 * round-trips through a Hashtable, while DeserializeXML reads only the display and visibility
 * settings.
 */
namespace SydaVio.QuestSystem.Quests
{
    using System.Collections;
    using System.Collections.Generic;
    using SydaVio.Core;
    using SydaVio.Helpers;
    using UnityEngine;
    using Xml = System.Xml;

    public class BaseQuest : IQuestInterface
    {
        /// <summary>
        /// Complete changes this only while it is RUNNING; Failure, Timeout and subclass Update
        /// overrides assign it directly.
        /// </summary>
        protected eQuestStatus status = eQuestStatus.RUNNING;

        protected QuestSystem questSystem;

        protected string id;

        /// <summary>
        /// Extra template variables that are laid over the built-in ones in GetStringVars.
        /// SetAdditionalStringVariables replaces this table; it does not merge into it.
        /// </summary>
        protected Hashtable additionalStringVariables = new Hashtable();

        protected string tag;

        protected QuestTrackingTarget trackingTarget;

        protected bool trackingEnabled = true;

        /// <summary>
        /// -1 means "not started yet". The start hooks set this only while it still holds -1, so a
        /// start time restored from a save is kept.
        /// </summary>
        protected float startTime = -1;

        /// <summary>
        /// Timeout length in game-time units. Zero or less, including the default -1, means the
        /// quest is untimed.
        /// </summary>
        protected float fullTime = -1;

        protected bool isImportant = false;

        protected bool isVisible = true;

        protected bool isVisibleAfterComplete = true;

        protected bool isTrackingVisible = true;

        protected bool isRewarded = false;

        protected string description = "NO_DESCRIPTION";

        protected string header = "NO_HEADER";

        protected string objective = "NO_OBJECTIVE";

        protected int exp = 0;

        protected bool isAutoTrack = false;

        public BaseQuest(QuestSystem qSystem)
        {
            this.questSystem = qSystem;
            // Each new instance gets a new id. Deserialize overwrites it with the saved id, so a
            // restored quest keeps its identity.
            this.id = System.Guid.NewGuid().ToString();
            this.trackingTarget = new QuestTrackingTarget(GameController.instance.worldLoadInfo.uuid);
        }

        public bool IsTrackingVisible()
        {
            return this.isTrackingVisible;
        }

        public void SetTrackingVisible(bool flag)
        {
            this.isTrackingVisible = flag;
        }

        public void SetTag(string tag)
        {
            this.tag = tag;
        }

        public void SetVisible(bool flag)
        {
            this.isVisible = flag;
        }

        public void SetTimeout(float time)
        {
            this.fullTime = time;
        }

        public int GetExp()
        {
            return this.exp;
        }

        public void SetImportant(bool flag)
        {
            this.isImportant = flag;
        }

        public void SetExp(int e)
        {
            this.exp = e;
        }

        public void ToggleTracking(bool flag)
        {
            this.trackingEnabled = flag;
        }

        /// <summary>
        /// The base class ignores includeChildren; ParallelQuest uses it to pass the table down.
        /// The reference is stored, so later changes the caller makes to the table show up in the
        /// templates.
        /// </summary>
        public virtual void SetAdditionalStringVariables(Hashtable table, bool includeChildren = false)
        {
            additionalStringVariables = table;
        }

        /// <summary>
        /// Builds a new table on each call, with "time" set to the remaining-time text. The
        /// additional variables are merged on top, so an additional "time" key takes precedence.
        /// </summary>
        protected virtual Hashtable GetStringVars()
        {
            var ret = new Hashtable() { { "time", this.GetTimeVariable() } };
            Merge(ret, additionalStringVariables);
            return ret;
        }

        /// <summary>
        /// Copies every key of addHash into target and overwrites keys that are already there. Does
        /// nothing when addHash is null or is the same object as target. Hashtable does not
        /// override Equals, so this test is by reference.
        /// </summary>
        public static void Merge(IDictionary target, IDictionary addHash)
        {
            if (addHash == null || target.Equals(addHash))
            {
                return;
            }

            foreach (var item in addHash.Keys)
            {
                target[item] = addHash[item];
            }
        }

        public virtual void SetDescription(string header, string description, string objective)
        {
            this.header = header;
            this.description = description;
            this.objective = objective;
        }

        public virtual string GetId()
        {
            return this.id;
        }

        /// <summary>
        /// The -1 check keeps the first recorded start, so calling this after OnQuestStart or after
        /// a load does not restart the countdown.
        /// </summary>
        public virtual void OnSystemStart()
        {
            if (this.startTime == -1)
            {
                this.startTime = GameController.instance.gameTime;
            }
        }

        public virtual bool IsTimed()
        {
            return this.fullTime > 0;
        }

        public virtual eQuestStatus GetStatus()
        {
            return this.status;
        }

        public virtual bool ProcessEvent(QuestSystemEvent ev)
        {
            return false;
        }

        /// <summary>
        /// Uses Add, which throws on a duplicate key, so data must not already hold these keys.
        /// "type" is written with the indexer so that subclasses can overwrite it after calling
        /// base. A null tracking target is left out of the table.
        /// </summary>
        public virtual void Serialize(Hashtable data)
        {
            data.Add("id", this.id);
            data.Add("isRewarded", this.isRewarded);
            data.Add("status", this.status);
            data.Add("startTime", this.startTime);
            data.Add("fullTime", this.fullTime);
            data.Add("description", this.description);
            data.Add("header", this.header);
            data.Add("objective", this.objective);
            data.Add("variables", this.additionalStringVariables);
            data.Add("exp", this.exp);
            data.Add("isImportant", this.isImportant);
            data.Add("isVisible", this.isVisible);
            data.Add("isVisibleAfterComplete", this.isVisibleAfterComplete);
            data.Add("tag", this.tag);
            data.Add("isTrackingVisible", this.isTrackingVisible);

            if (trackingTarget != null)
            {
                data.Add("trackingTarget", this.trackingTarget.Serialize());
            }

            data.Add("trackingEnabled", this.trackingEnabled);
            data["type"] = "SydaVio.QuestSystem.Quest";
        }

        /// <summary>
        /// Expects the keys that Serialize writes. Only fullTime and trackingTarget are optional.
        /// The value-type entries are unboxed directly, so a missing one throws.
        /// </summary>
        public virtual void Deserialize(Hashtable data)
        {
            this.id = data["id"] as string;
            this.isRewarded = (bool)data["isRewarded"];
            this.status = (eQuestStatus)data["status"];
            this.startTime = (float)data["startTime"];

            if (data.ContainsKey("fullTime"))
            {
                this.fullTime = (float)data["fullTime"];
            }
            // The target is always recreated here and then cleared further down when the save has
            // none, which matches Serialize leaving out a null target.
            this.trackingTarget = new QuestTrackingTarget();
            this.description = data["description"] as string;
            this.header = data["header"] as string;
            this.objective = data["objective"] as string;
            this.additionalStringVariables = data["variables"] as Hashtable;
            this.exp = (int)data["exp"];
            this.isImportant = (bool)data["isImportant"];
            this.isVisible = (bool)data["isVisible"];
            this.isVisibleAfterComplete = (bool)data["isVisibleAfterComplete"];
            this.tag = (string)data["tag"];
            this.isTrackingVisible = (bool)data["isTrackingVisible"];

            if (data.ContainsKey("trackingTarget"))
            {
                var trackingTargetData = data["trackingTarget"] as Hashtable;
                this.trackingTarget.Deserialize(trackingTargetData);
            }
            else
            {
                trackingTarget = null;
            }

            this.trackingEnabled = (bool)data["trackingEnabled"];
        }

        /// <summary>
        /// Only display and visibility settings are read. The string defaults match the field
        /// initialisers, so a missing element leaves the usual placeholder; the tag defaults to
        /// "none".
        /// </summary>
        public virtual void DeserializeXML(Xml.XmlNode node)
        {
            var data = new XmlSectionAccessor(node, "none");
            this.isVisible = data.GetBool("visible", true);
            this.isVisibleAfterComplete = data.GetBool("visibleAfterComplete", true);
            this.isImportant = data.GetBool("important", false);
            this.description = data.GetString("description", "NO_DESCRIPTION");
            this.objective = data.GetString("objective", "NO_OBJECTIVE");
            this.header = data.GetString("header", "NO_HEADER");
            this.tag = data.GetString("tag", "none");
        }

        public virtual IQuestInterface[] GetObjectives()
        {
            return new IQuestInterface[] { this };
        }

        public virtual string GetDescription()
        {
            // The raw description is passed through T._ first, and only then are the template
            // variables filled in.
            return StringHelper.TemplateTranslated(T._(this.description), new IDictionary[] { GetStringVars() });
        }

        public virtual string GetHeaderWithoutTimer()
        {
            return StringHelper.TemplateTranslated(T._(this.header), new IDictionary[] { GetStringVars() });
        }

        /// <summary>
        /// For a timed quest the countdown is appended. Example: header "Escape" with 75 units left
        /// gives "Escape (1:15)".
        /// </summary>
        public virtual string GetHeader()
        {
            var ret = StringHelper.TemplateTranslated(T._(this.header), new IDictionary[] { GetStringVars() });

            if (this.IsTimed())
            {
                ret = string.Format("{0} ({1})", ret, this.GetTimeVariable());
            }

            return ret;
        }

        public virtual string GetObjective()
        {
            // A null or empty objective returns the placeholder as is, without translation or
            // templating.
            if (string.IsNullOrEmpty(this.objective))
            {
                return "NO_OBJECTIVE";
            }

            var ret = StringHelper.TemplateTranslated(T._(this.objective), new IDictionary[] { GetStringVars() });

            if (this.IsTimed())
            {
                ret = string.Format("{0} ({1})", ret, this.GetTimeVariable());
            }

            return ret;
        }

        /// <summary>
        /// Remaining time is fullTime minus the time elapsed since startTime, clamped at zero and
        /// formatted as minutes:seconds with two-digit seconds. Example: fullTime 130, started at
        /// 10, now 25 gives 115, which is shown as "1:55".
        /// </summary>
        public string GetTimeVariable()
        {
            if (!this.IsTimed())
            {
                return "0:00";
            }

            var time = this.fullTime - (GameController.instance.gameTime - this.startTime);

            if (time < 0)
            {
                time = 0;
            }

            int sec = (int)(time % 60);
            int min = (int)(time / 60);
            return string.Format("{0}:{1:D2}", min, sec);
        }

        /// <summary>
        /// Not clamped: this goes negative once time has run out, and Update uses that for its
        /// &lt;= 0 test.
        /// </summary>
        public float GetTimeLeft()
        {
            return this.fullTime - (GameController.instance.gameTime - this.startTime);
        }

        /// <summary>
        /// Only a timed quest with an owning system does anything here. It notifies the system on
        /// every call so the displayed countdown refreshes, then times out once no time is left.
        /// </summary>
        public virtual void Update()
        {
            if (this.IsTimed() && this.questSystem != null)
            {
                this.questSystem.OnInfoChanged(this);

                if (this.GetTimeLeft() <= 0)
                {
                    this.Timeout();
                    return;
                }
            }
        }

        public virtual bool IsComplete()
        {
            return false;
        }

        public virtual bool IsTrackingEnabled()
        {
            return this.trackingEnabled;
        }

        public virtual QuestTrackingTarget[] GetTrackingTarget()
        {
            return new QuestTrackingTarget[] { this.trackingTarget };
        }

        public virtual List<Vector2> GetPositionZones()
        {
            return new List<Vector2>();
        }

        public virtual List<string> GetZones()
        {
            return new List<string>();
        }

        public virtual bool IsImportant()
        {
            return this.isImportant;
        }

        public virtual bool IsVisible()
        {
            // A completed quest whose visibleAfterComplete is false is hidden, whatever isVisible
            // says.
            if (!this.isVisibleAfterComplete && this.GetStatus() == eQuestStatus.COMPLETED)
            {
                return false;
            }

            return this.isVisible;
        }

        public virtual bool IsVisibleAfterComplete()
        {
            return this.isVisibleAfterComplete;
        }

        /// <summary>
        /// A single quest matches only its own id; ParallelQuest also searches its children.
        /// </summary>
        public virtual bool Contain(string id)
        {
            return this.id == id;
        }

        public virtual IQuestInterface[] FindQuestsWithTag(string tag)
        {
            var ret = new List<IQuestInterface>();

            if (this.GetTag() == tag)
            {
                ret.Add(this);
            }

            return ret.ToArray();
        }

        public virtual IQuestInterface FindQuestWithTag(string tag)
        {
            if (this.GetTag() == tag)
            {
                return this;
            }

            return null;
        }

        public virtual string GetTag()
        {
            return this.tag;
        }

        public virtual void Failure()
        {
            this.status = eQuestStatus.FAILED;
            this.questSystem.OnStatusChanged(this);
        }

        public virtual void Timeout()
        {
            this.status = eQuestStatus.TIMEOUT;
            this.questSystem.OnStatusChanged(this);
        }

        /// <summary>
        /// Only a RUNNING quest becomes COMPLETED and notifies the system. A quest that has already
        /// failed, timed out or completed is left unchanged.
        /// </summary>
        public virtual void Complete()
        {
            if (this.status != eQuestStatus.RUNNING)
            {
                return;
            }

            this.status = eQuestStatus.COMPLETED;
            this.questSystem.OnStatusChanged(this);
        }

        public virtual void OnQuestStart()
        {
            if (this.startTime == -1)
            {
                this.startTime = GameController.instance.gameTime;
            }
        }

        public virtual void SetAutoTrack()
        {
            this.isAutoTrack = true;
        }

        public virtual bool GetAutoTrack()
        {
            return this.isAutoTrack;
        }

        public virtual bool IsRewarded()
        {
            return this.isRewarded;
        }

        public virtual void SetRewarded()
        {
            isRewarded = true;
        }
    }
}
