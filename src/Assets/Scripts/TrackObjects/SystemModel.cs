/*
 * Keeps the client's lists of vehicles, blocks, signals, automations, turns and track points, plus
 * the track centre. Clearing happens in two steps: callers set a Tag...ToClear flag, and
 * ClearSelected later empties each flagged list, destroys the matching scene objects for signals,
 * track, turns and vehicles, and resets the flag. ClearAll instead swaps in fresh lists and never
 * touches the scene. UpdateAutomation merges an incoming automation into the list by matching its
 * Id.
 */
using System.Collections.Generic;
using UnityEngine;
using AssemblyCSharp;
using AssemblyCSharp.Track;

namespace AssemblyCSharp.TrackObjects
{
    public class SystemModel
    {
        /// <summary>
        /// Setting a flag only marks that category; nothing is cleared until ClearSelected runs,
        /// which also resets the flag to false.
        /// </summary>
        public bool TagVehiclesToClear;
        public bool TagBlocksToClear;
        public bool TagSignalsToClear;
        public bool TagAutomatonsToClear;
        public bool TagTurnsToClear;
        public bool TagTrackToClear;

        public SystemModel()
        {
            Vehicles = new List<Vehicle>();
            Blocks = new List<Block>();
            Signals = new List<Signal>();
            Automations = new List<Automation>();
            Turns = new List<Turn>();
            TrackPoints = new List<TrackPoint>();

            CenterOfTrack = new Vector3(0, 0, 0);
        }

        public List<Vehicle> Vehicles { get; private set; }

        public List<Block> Blocks { get; private set; }

        public List<Signal> Signals { get; private set; }

        public List<Automation> Automations { get; private set; }

        public List<Turn> Turns { get; private set; }

        public List<TrackPoint> TrackPoints { get; private set; }

        public Vector3 CenterOfTrack { get; set; }

        /// <summary>
        /// Assigns new list instances rather than clearing in place, so any list reference taken
        /// earlier keeps its old contents. No scene objects are destroyed here.
        /// </summary>
        public void ClearAll()
        {
            Vehicles = new List<Vehicle>();
            Blocks = new List<Block>();
            Signals = new List<Signal>();
            Automations = new List<Automation>();
            Turns = new List<Turn>();
            TrackPoints = new List<TrackPoint>();

            CenterOfTrack = new Vector3(0, 0, 0);
        }

        public void ClearSelected()
        {
            // Automations and blocks have no scene cleanup in this method; only their lists are
            // emptied.
            if (TagAutomatonsToClear)
            {
                Automations.Clear();
                TagAutomatonsToClear = false;
            }

            if (TagBlocksToClear)
            {
                Blocks.Clear();
                TagBlocksToClear = false;
            }

            if (TagSignalsToClear)
            {
                Signals.Clear();

                Utility.ClearAllSignalModels();

                TagSignalsToClear = false;
            }

            if (TagTrackToClear)
            {
                TrackPoints.Clear();

                World3DBuilder.ClearAllTrackPieces();

                TagTrackToClear = false;
            }

            if (TagTurnsToClear)
            {
                Turns.Clear();

                Utility.ClearAllTurnModels();

                TagTurnsToClear = false;
            }

            if (TagVehiclesToClear)
            {
                Vehicles.Clear();

                Utility.ClearAllVehicleModels();

                TagVehiclesToClear = false;
            }
        }

        public void UpdateAutomation(Automation automation)
        {
            // Searches the automations of Main.SystemModel for the incoming Id. A match is updated
            // field by field, so the existing object and any references to it are kept.
            Automation model = Main.SystemModel.Automations.Find(a => a.Id == automation.Id);
            if (model != null)
            {
                model.Id = automation.Id;
                model.Comment = automation.Comment;
                model.State = automation.State;
                model.Name = automation.Name;
            }
            else
            {
                // With no match, the incoming object itself is stored, not a copy of its fields.
                Automations.Add(automation);
            }
        }
    }
}
