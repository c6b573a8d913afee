/*
 * Carries per-well BHP, rate and temperature values keyed by well name. SyvoliaAdapter writes them
 * to keyword lines by position, so all three dictionaries should list the same wells in the same
 * order.
 */
using cmostx.connections.legacy;
using SYVOLIA.CmostPlus.Basics;
using CForce2.Engine.Controller;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.Generic;
using static CForce2.Engine.Controller.CONSTS;

namespace CForce2.Engine
{
    public class SyvoliaWellOperateData
    {
        public Dictionary<string, double> BHPDict { get; } = new();

        public Dictionary<string, double> RateDict { get; } = new();

        public Dictionary<string, double> TempDict { get; } = new();
    }
}
