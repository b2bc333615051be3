/*
 * Drives one UI spell button through three modes. In Ready it is idle. In Wait a spell is
 * preparing: a comet image spins while SpellAction.PrepareUpdate is polled. In Recharge, fill and
 * pulse images animate while a countdown runs, scaled by the character's
 * "spell_cooldown_modifier". TryUseSpell builds a SpellAction from the character's spell config by
 * matching the slot's action number. It then enters Wait, uses the spell at once and recharges, or
 * hands the action to the PlayerController, whose stop event starts recharge and clears
 * SpellSystemService's current event and slot. Update must run every frame, and SpellStatus
 * carries the remaining cooldown through save and load against game time.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using SydaVio;
using SydaVio.Components;
using SydaVio.Components.ControlSystem;
using SydaVio.Components.ControlSystem.SpellActions;
using SydaVio.Core;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Helpers;
using SydaVio.Main.Services;
using SydaVio.QuestSystem;
using SydaVio.Zentevel.WorldStream.Grid;

public class SpellSlot
{
    /// <summary>
    /// The value "Empty" marks an unassigned slot; SetWaitMode, SetRechargeMode and IsEmpty test
    /// for it.
    /// </summary>
    public string spell;
    public string iconPath;
    /// <summary>
    /// Compared with the "action" integer of each spell config section in CreateAction, and used to
    /// find the child "SpellSlot " + id.
    /// </summary>
    public int action;

    public bool useCursor = false;

    public SpellMode mode;
    private bool activeSpell = false;

    private Transform buttonTransform;
    private Image iconImage;
    private Image fillImage;
    private Image cometImage;
    private Image pulseImage;
    private SpellAction actionSpell;

    private Text spellText;

    /// <summary>
    /// rechargeTimeout is the configured cooldown; latestRechargeTimeout is the length the current
    /// countdown started from and is the divisor for the fill ratio.
    /// </summary>
    private float rechargeTimeout = 1f;
    private float latestRechargeTimeout = 1f;

    public float CurrentTimeout { get { return currentTimeout; } }

    private float cometSpeed = 1f;
    private float pulseSpeed = 1f;

    /// <summary>
    /// Bounds of the pulse image's alpha during recharge.
    /// </summary>
    private float pulseMinCutoff = 0.2f;
    private float pulseMaxCutoff = 0.8f;

    /// <summary>
    /// -1 marks a counter that is not running.
    /// </summary>
    private float cometCounter = -1f;
    private float currentTimeout = -1f;

    private float pulseCounter = -1f;
    private bool pulseDirection = true;

    private Color cometDefaultColor = new Color(1, 1, 1, 0);

    /// <summary>
    /// If no child "SpellSlot " + id exists, the images stay unassigned, and every method that uses
    /// them needs that child.
    /// </summary>
    public SpellSlot(GameObject slotWindow, int id)
    {
        this.action = id;
        this.buttonTransform = slotWindow.transform.FindChild("SpellSlot " + id);

        if (this.buttonTransform != null)
        {
            this.iconImage = this.buttonTransform.FindChild("Image").GetComponent<Image>();
            this.fillImage = this.buttonTransform.FindChild("Fill").GetComponent<Image>();
            this.cometImage = this.buttonTransform.FindChild("Comet").GetComponent<Image>();
            this.pulseImage = this.buttonTransform.FindChild("Pulse").GetComponent<Image>();
            this.spellText = this.buttonTransform.FindChild("Text").GetComponent<Text>();

            // The comet starts rotated -90 degrees; SetRechargeMode restores the same rotation
            // when it leaves Wait.
            this.cometImage.transform.Rotate(new Vector3(0, 0, -90));
            this.cometImage.gameObject.SetActive(false);
            SetReadyMode();
        }
    }

    /// <summary>
    /// step is the rotation angle for this frame; the counter drops by deltaTime times the cooldown
    /// modifier and is clamped to [0, circleSpeed], while ratio uses the counter from before the
    /// drop, e.g. counterIn 2, circleSpeed 4, modifier 1 and deltaTime 0.1 give counterOut 1.9,
    /// ratio 0.5 and step 0.375.
    /// </summary>
    private void GetTick(float counterIn, float circleSpeed, out float counterOut, out float ratio, out float step)
    {
        step = Time.deltaTime / circleSpeed * 15.0f;

        // recharge speed depends on 'spell_cooldown_modifier'
        counterOut = counterIn - Time.deltaTime * GameController.instance.playerEntity.GetCurrentCharacter().modifierStorage.GetModifier("spell_cooldown_modifier");
        counterOut = Mathf.Clamp(counterOut, 0, circleSpeed);
        ratio = counterIn / circleSpeed;
    }

    private void ResetRechargeTimeout()
    {
        currentTimeout = rechargeTimeout;
        latestRechargeTimeout = currentTimeout;
    }

    public void SetData(string spell, string iconPath, float rechargeTimeout, bool useCursor, string text = "", bool isActive = true)
    {
        this.iconPath = iconPath;
        this.iconImage.sprite = GameFacadeSingleton.Instance.textureDatabase.GetSprite(iconPath);
        // An inactive spell's icon is drawn black.
        this.iconImage.color = isActive ? Color.white : Color.black;

        this.spell = spell;
        this.rechargeTimeout = rechargeTimeout;
        this.useCursor = useCursor;

        spellText.text = text;
        this.currentTimeout = -1f;
    }

    public void SetReadyMode()
    {
        // Leaving Wait sets the comet counter back to its full value.
        if (this.mode == SpellMode.Wait)
        {
            this.cometCounter = this.cometSpeed;
        }
        this.mode = SpellMode.Ready;
        this.iconImage.color = new Color(1, 1, 1, 1);
        this.fillImage.fillAmount = 0;
        this.pulseImage.fillAmount = 0;
        // -1 means a later Recharge call would go straight back to Ready.
        this.currentTimeout = -1f;
    }

    public bool SetWaitMode()
    {
        // Waiting can only start from Ready on a slot that holds a spell.
        if (mode == SpellMode.Ready && spell != "Empty")
        {
            cometImage.gameObject.SetActive(true);
            this.mode = SpellMode.Wait;
            return true;
        }

        return false;
    }

    public void SetRechargeMode()
    {
        // With a cooldown of zero or less, SetReadyMode runs but the code carries on, so a
        // non-empty slot still enters Recharge; its countdown is then not above zero, and the next
        // Recharge call returns it to Ready.
        if (this.rechargeTimeout <= 0)
        {
            SetReadyMode();
        }

        if (this.spell != "Empty")
        {
            this.iconImage.color = new Color(1, 1, 1, 0.48f);

            // Coming out of Wait, the comet is hidden, made transparent and set back to -90
            // degrees.
            if (this.mode == SpellMode.Wait)
            {
                this.cometCounter = -1f;
                this.cometImage.color = new Color(1, 1, 1, 0f);
                this.cometImage.gameObject.SetActive(false);
                this.cometImage.transform.rotation = Quaternion.Euler(0, 0, -90);
            }

            this.mode = SpellMode.Recharge;

            ResetRechargeTimeout();

            this.cometImage.gameObject.SetActive(true);
        }
    }

    private void Wait()
    {
        cometImage.gameObject.SetActive(true);
        cometImage.color = new Color(1, 1, 1, 1);

        if (this.cometCounter < 0)
        {
            this.cometCounter = this.cometSpeed;
        }

        float step;
        float ratio;
        // Passing deltaTime as circleSpeed makes the step deltaTime/deltaTime*15, so the comet
        // turns a fixed 15 degrees each frame.
        GetTick(
            this.cometCounter,
            Time.deltaTime,
            out this.cometCounter,
            out ratio,
            out step
        );


        if (Mathf.Abs(step) > 0.01f)
        {
            this.cometImage.transform.Rotate(new Vector3(0, 0, -step));
        }

        if (actionSpell != null)
        {
            // A positive result means preparation finished and the action is pushed to the player;
            // a negative one cancels it and returns the slot to Ready; zero keeps waiting.
            int num = actionSpell.PrepareUpdate();
            if (num > 0)
            {
                actionSpell.PrepareStop();
                actionSpell.OnStopRunningEvent += new SpellAction.SpellActionEvent(this.OnStopRunningEvent);
                GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<PlayerController>().AddAction(actionSpell);
                GameController.Service<SpellSystemService>().currentEvent = UseSpellResult.PushAction;
            }
            else if (num < 0)
            {
                actionSpell.PrepareStop();
                GameController.Service<SpellSystemService>().currentEvent = UseSpellResult.None;
                SetReadyMode();
            }
        }
    }

    private void Recharge()
    {
        if (currentTimeout > 0f)
        {
            float num;
            float ratio;
            GetTick(
                this.currentTimeout,
                this.latestRechargeTimeout,
                out this.currentTimeout,
                out ratio,
                out num
            );
            // Fill is 1 minus the pre-tick ratio; e.g. a countdown started at 10 with 7.5 left
            // gives ratio 0.75 and fill 0.25.
            this.fillImage.fillAmount = 1f - ratio;
            this.pulseImage.fillAmount = 1f - ratio;
            // The pulse counter bounces between 0 and pulseSpeed and flips direction at each end.
            if (this.pulseCounter <= 0f || this.pulseCounter >= this.pulseSpeed)
            {
                if (this.pulseCounter <= 0f)
                {
                    this.pulseCounter = 0f;
                }
                else
                {
                    this.pulseCounter = this.pulseSpeed;
                }
                this.pulseDirection = !this.pulseDirection;
            }
            float num2;
            if (this.pulseDirection)
            {
                this.pulseCounter -= Time.deltaTime;
                this.pulseCounter = Mathf.Clamp(this.pulseCounter, 0f, this.pulseSpeed);
                num2 = this.pulseCounter / this.pulseSpeed;
            }
            else
            {
                this.pulseCounter += Time.deltaTime;
                this.pulseCounter = Mathf.Clamp(this.pulseCounter, 0f, this.pulseSpeed);
                num2 = this.pulseCounter / this.pulseSpeed;
            }
            // Alpha runs from 0.2 when num2 is 1 up to 0.8 when num2 is 0.
            this.pulseImage.color = new Color(1f, 1f, 1f, this.pulseMinCutoff + (this.pulseMaxCutoff - this.pulseMinCutoff) * (1f - num2));
        }
        else
        {
            // Once the countdown is not above zero, the bar is shown full and the slot returns to
            // Ready.
            fillImage.fillAmount = 1;
            this.pulseImage.fillAmount = 0;
            SetReadyMode();
        }
    }

    public void Update()
    {
        switch (this.mode)
        {
            case SpellMode.Ready:
                if (cometImage.color != cometDefaultColor)
                {
                    cometImage.color = cometDefaultColor;
                }
                break;
            case SpellMode.Recharge:
                Recharge();
                break;
            case SpellMode.Wait:
                Wait();
                break;
            default:
                break;
        }
    }

    public bool IsReady()
    {
        switch (this.mode)
        {
            case SpellMode.Ready:
                return true;
            case SpellMode.Recharge:
                return false;
            case SpellMode.Wait:
                // Only Recharge makes the slot unusable; a slot in Wait still reports ready.
                return true;
        }
        return false;
    }

    public bool IsEmpty()
    {
        if (this.spell == "Empty")
        {
            return true;
        }
        return false;
    }

    public void SetActiveGameObject(bool p)
    {
        this.buttonTransform.gameObject.SetActive(p);
    }

    public UseSpellResult TryUseSpell()
    {
        // No spell can be cast while the current character is underwater.
        if (!IsReady() || GameController.instance.playerEntity.GetCurrentCharacter().playerController.isUnderwater)
        {
            return UseSpellResult.None;
        }

        actionSpell = CreateAction();
        if (actionSpell == null)
        {
            return UseSpellResult.None;
        }

        // Spells that need preparation go into Wait and report Prepare; Wait pushes the action
        // later.
        if (actionSpell.NeedPrepare())
        {
            actionSpell.PrepareStart();
            SetWaitMode();
            return UseSpellResult.Prepare;
        }

        GameController.Service<QuestSystem>().ProcessEvent("SPELL_USED", new string[] { actionSpell.name });

        // Instant spells start their cooldown at once and return None, because no action is
        // queued.
        if (actionSpell.CanUseWithoutAction())
        {
            actionSpell.UseWithoutAction();
            SetRechargeMode();
            return UseSpellResult.None;
        }

        // Subscribing here makes the slot start its cooldown when the pushed action stops.
        actionSpell.OnStopRunningEvent += new SpellAction.SpellActionEvent(this.OnStopRunningEvent);
        GameController.instance.playerEntity.GetCurrentCharacter().GetComponent<PlayerController>().AddAction(actionSpell);
        return UseSpellResult.PushAction;

    }

    public SpellAction CreateAction()
    {
        if (string.IsNullOrEmpty(this.spell))
        {
            return null;
        }

        CharacterEntity character = GameController.instance.playerEntity.GetCurrentCharacter();
        XmlConfigAccessor spellConfigAccessor = XmlConfigDatabase.GetConfigAccessor(GameController.instance.playerEntity.GetCurrentCharacter().config.GetString("spellConfigPath", ""));
        string[] spellNames = character.config.GetStringArray("spellName");
        string name = null;
        // The first configured spell whose "action" equals this slot's number is chosen; the
        // slot's own spell string only rules out null or empty here.
        foreach (string spellName in spellNames)
        {
            XmlSectionAccessor section = spellConfigAccessor.GetSection(spellName);
            int actionN = section.GetInt("action", 0);
            if (actionN == this.action)
            {
                name = spellName;
                break;
            }
        }

        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        XmlSectionAccessor spellSection = spellConfigAccessor.GetSection(name);
        string spellConfigPath = character.config.GetString("spellConfigPath", "");
        // The class named by "spellRequare" must have a constructor taking (name, config path,
        // character); a type that is not a SpellAction gives null, and TryUseSpell then returns
        // None.
        Type type = CodeLoader.instance.LoadClass(spellSection.GetString("spellRequare", ""));

        SpellAction spellAction = Activator.CreateInstance(type, new object[]
        {
            name, spellConfigPath, character
        }) as SpellAction;

        return spellAction;
    }

    private void OnStopRunningEvent()
    {
        activeSpell = false;
        SetRechargeMode();
        GameController.Service<SpellSystemService>().currentEvent = UseSpellResult.None;
        GameController.Service<SpellSystemService>().currentSlot = null;
        actionSpell = null;
    }

    /// <summary>
    /// Unlike StopPrepare, this drops the action without calling PrepareStop.
    /// </summary>
    public void StopWaitMode()
    {
        if (this.mode == SpellMode.Wait)
        {
            actionSpell = null;
            this.SetReadyMode();
        }
    }

    public void StopPrepare()
    {
        if (actionSpell != null)
        {
            actionSpell.PrepareStop();
        }
        actionSpell = null;
        // A slot in Recharge keeps its cooldown.
        if (mode == SpellMode.Ready || mode == SpellMode.Wait)
        {
            SetReadyMode();
        }
    }

    /// <summary>
    /// Spell Saving
    /// </summary>
    internal SpellStatus GetStatus()
    {
        return new SpellStatus(currentTimeout, this.mode);
    }

    /// <summary>
    /// Spell Loading
    /// </summary>
    internal void LoadStatuse(SpellStatus spellStatus)
    {
        if (spellStatus.Mode == SpellMode.Recharge)
        {
            this.SetRechargeMode();
            // The remaining cooldown is the saved one minus the game time passed since saving;
            // e.g. 8 saved at time 100 and loaded at 103 leaves 5, and a negative result sends the
            // slot to Ready on the next Recharge call.
            this.currentTimeout = spellStatus.Timeout - (GameController.instance.gameTime - spellStatus.now);
        }
        else
        {
            this.SetReadyMode();
        }
    }

    public enum SpellMode
    {
        Ready,
        Wait,
        Recharge
    }

    public enum UseSpellResult
    {
        None,
        Prepare,
        PushAction
    }
}

public class SpellStatus
{
    public float Timeout;
    public float now;
    public SpellSlot.SpellMode Mode;

    public SpellStatus(float timeout, SpellSlot.SpellMode mode)
    {
        this.Mode = mode;
        this.Timeout = timeout;
        // The creation time is stamped, so LoadStatuse can take the elapsed time off the saved
        // timeout.
        this.now = GameController.instance.gameTime;
    }
}
