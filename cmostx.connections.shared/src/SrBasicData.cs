/*
 * Carries basic data read from simulation results: BlockUba entries, an inverted default date
 * range, the result unit system, origins, a field vector store and four option flags that all
 * default to true.
 */
using System;
using System.Collections.Generic;

namespace cmostx.connections.shared
{
    public class SrBasicData
    {
        public List<BlockUba> BlockUbaList { get; } = new();
        public DateTime StartDateTime { get; set; } = new (9999, 12, 31);
        public DateTime StopDateTime { get; set; } = new (1000, 1, 1);

        public WorkingUnits SrResultWorkingUnit { get; set; }
        public bool SrDataFiltering { get; set; } = true;
        public List<Origin> Origins2018 { get; } = new();

        public CmostVectorDataStore FieldDataStore { get; set; }
        public bool FhfDateMeansPeriodEnd { get; set; } = true;
        public bool UsePvdDatesValidation { get; set; } = true;
        public bool UseZValueForFirstMdAlongWellPath { get; set; } = true;
    }
}
