/*
 * Holds metadata about one simulation result: its time range, simulator, grid dimensions, origins,
 * timestamps and component names. It also has helpers that suggest a working unit system and look
 * up an origin.
 */
using SYVOLIA.CmostPlus.Basics;
using System;
using System.Collections.Generic;

namespace cmostx.connections.shared
{
    public class SimulationMetadata
    {
        private SimulationMetadata()
        { }

        public SimulationMetadata(string simulationResultURI)
        {
            SimulationResultURI = simulationResultURI;
        }

        public DateTime LoadTimeStampUtc { get; set; } = Constants.VeryOldDateTimeUtc;

        public string SimulationResultURI { get; set; }
        /// <summary>
        /// Start defaults to the last day of year 9999 and stop to the first day of year 1000,
        /// which is an inverted range until real dates are set.
        /// </summary>
        public DateTime StartDateTime { get; set; } = new (9999, 12, 31);
        public DateTime StopDateTime { get; set; } = new (1000, 1, 1);
        public Simulator Simulator { get; set; }

        public string WellLiquidVolumeOutUnitSpecifiedBySimulator { get; set; } = "unknown";

        public List<IJKDims> GridDimensions { get; } = new();
        public List<Origin> Origins2018 { get; } = new();

        public List<SourceTimestamp> SpatialPropertyTimestamps { get; } = new(); // this holds all the timestamps across all properties

        public List<SourceTimestamp> FlowPropertyTimestamps { get; } = new();
        public List<string> ComponentNames { get; } = new();

        /// <summary>
        /// A routine may be helpful if user does not specify the unit system in their commands (Simulation/Observation)
        /// </summary>
        /// <returns></returns>
        public WorkingUnits SuggestStudyWorkingUnits()
        {
            // Matching is exact and case-sensitive. "STB" gives Field, "10³m³" gives SI and "cm³"
            // gives Lab, while anything else, including the default "unknown", falls back to SI.
            return this.WellLiquidVolumeOutUnitSpecifiedBySimulator switch
            {
                "bbl" or "STB" or "RBL" or "MBBL" or "MMBBL" or "ft3" or "ft³" => WorkingUnits.Field,
                "m3" or "E3m3" or "m³" or "10³m³" => WorkingUnits.SI,
                "cm3" or "cm³" => WorkingUnits.Lab,
                _ => WorkingUnits.SI // Default case treat it as SI units
            };
        }

        /// <summary>
        /// A linear search returns the first origin whose source and type both match, or null when
        /// none does, so callers must check for null.
        /// </summary>
        public Origin GetOrigin(DataSource source, OriginTypes type)
        {
            foreach (Origin origin in this.Origins2018)
            {
                if (origin.Source == source && origin.Type == type) return origin;
            }

            return null;
        }
    }
}
