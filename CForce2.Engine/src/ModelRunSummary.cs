using System;

namespace CForce2.Engine
{
    /// <summary>
    /// One model's row of CForceResult.RunSummaryList: the dataset path or wellbore case uuid as
    /// ModelId, its status and the simulation time accumulated while the controller waited on it.
    /// </summary>
    public class ModelRunSummary
    {
        public string ModelId { get; set; }
        public string ModelName { get; set; }
        /// <summary>
        /// "LedaFlow" for wellbore cases; anything else counts as reservoir time.
        /// </summary>
        public string ModelType { get; set; }
        public ModelRunStatus RunStatus { get; set; }
        public TimeSpan RunTime { get; set; }
        /// <summary>
        /// Run time expected for all steps, estimated after the first step.
        /// </summary>
        public double EstimedMaxTimeS { get; set; }

        public string RunTimeDisplay_HMS => $"{(int)RunTime.TotalHours:00}:{RunTime:mm\\:ss}";
        public string RunTimeDisplay_MSms => RunTime.ToString(@"mm\:ss\.fff");
        public string RunTimeDisplay_Sms => RunTime.ToString(@"ss\.fff");
    }
}
