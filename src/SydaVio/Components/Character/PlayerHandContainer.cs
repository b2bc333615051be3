/*
 * Keeps a character's set of owned tool names and shows at most one tool model in its hand. Awake
 * finds the pick and axe objects by names read from the entity config and hides both.
 * SetInstrument switches which one is visible, and the name list is written to and read from the
 * "instruments" storage key.
 */
using SydaVio.Core;
using SydaVio.Entities.Camera;
using SydaVio.Entities.Player;
using SydaVio.Extensions;
using SydaVio.Main;
using SydaVio.Main.Services;
using System;
using System.Collections.Generic;
using UnityEngine;
using SydaVio.Zentevel.WorldStream.Grid;

namespace SydaVio.Components.Character {
    class PlayerHandContainer : BaseComponent {
        private CharacterEntity entity;

        /// <summary>
        /// Instrument names the character owns, without duplicates when filled through
        /// AddInstrument; OnLoad replaces the whole list.
        /// </summary>
        private List<string> availableInstruments = new List<string>();


        private GameObject pick_transform;
        private GameObject axe_transform;

        public override void Awake() {
            base.Awake();
            this.entity = (CharacterEntity)this.gameObject.GetGameEntity();
            // Both lookups run in Awake, so the pick and axe objects must exist under the entity
            // before any other method here is called.
            this.pick_transform = this.entity.transform.FindTransformByName(this.entity.config.GetString("pick_transform", "")).gameObject;
            this.axe_transform = this.entity.transform.FindTransformByName(this.entity.config.GetString("axe_transform", "")).gameObject;
            this.pick_transform.SetActive(false);
            this.axe_transform.SetActive(false);
            
        }

        public float GetCurrentInteractScale() {
            return 1.0f;
        }

        public bool HasInstrument(string name) {
            return this.availableInstruments.Contains(name);
        }

        public void SetInstrument(string name) {
            // Both models are hidden first, so any name other than "axe" or "pick" leaves the hand
            // empty.
            this.pick_transform.SetActive(false);
            this.axe_transform.SetActive(false);
            if (name == "axe") {
                this.axe_transform.SetActive(true);
            }
            if(name == "pick") {
                this.pick_transform.SetActive(true);
            }
        }

        public string[] GetInstruments() {
            return this.availableInstruments.ToArray();
        }

        public void AddInstrument(string instrument) {
            if (!availableInstruments.Contains(instrument)) {
                this.availableInstruments.Add(instrument);
            }
        }

        public override void OnLoad(SpaceStorage storage) {
            string[] insts = storage.GetStringArray("instruments");
            // Any names added before loading are dropped.
            this.availableInstruments = new List<string>(insts);
        }

        public override void OnSave(SpaceStorage storage) {
            base.OnSave(storage);
            storage.SetStringArray("instruments", this.availableInstruments.ToArray());
        }

    }
}
