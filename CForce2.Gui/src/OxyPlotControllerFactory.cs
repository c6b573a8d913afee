/*
 * Supplies series colours from a fixed 25-entry palette and builds OxyPlot controllers with custom
 * mouse and keyboard bindings. Colour lookups wrap round the palette by index. Each controller
 * request returns a new PlotController whose built-in bindings are cleared before the listed
 * gestures are added.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace CForce2.Gui
{
    public static class OxyPlotControllerFactory
    {
        static readonly OxyColor[] colorLib = new OxyColor[]
        {
                OxyColors.Red,
                OxyColors.Blue,
                OxyColors.Orange,
                OxyColors.Green,
                OxyColors.Aqua,
                OxyColors.Lime,
                OxyColors.Pink,
                OxyColors.AliceBlue,
                OxyColors.Salmon,
                OxyColors.Gold,
                OxyColors.Orchid,
                OxyColors.Navy,
                OxyColors.DarkGray,
                OxyColors.Wheat,
                OxyColors.Purple,
                OxyColors.DarkSlateGray,
                OxyColors.DarkViolet,
                OxyColors.DarkSlateBlue,
                OxyColors.DeepPink,
                OxyColors.SandyBrown,
                OxyColors.DarkCyan,
                OxyColors.Teal,
                OxyColors.LightCoral,
                OxyColors.LawnGreen,
                OxyColors.Silver
       };

        public static OxyColor gemSeriesColor(
            int idxColor)
        {
            // Wraps round the palette: index 27 gives 27 % 25 = 2, which is Orange.
            return (colorLib[idxColor % colorLib.Length]);
        }

        public static OxyColor ledaFlowSeriesColor(
            int idxColor)
        {
            // Uses the same palette and wrapping as gemSeriesColor, so equal indices give equal
            // colours.
            return (colorLib[idxColor % colorLib.Length]);
        }

        public static PlotController DefaultController 
        {
            get
            {
                // Builds a new controller on every read rather than sharing one instance.
                return GetPc_Default();
            }
        }

        private static PlotController GetPc_Default() 
        {
            PlotController pc = new PlotController();

            // Removes OxyPlot's built-in gestures so that only the bindings below are active.
            pc.UnbindAll();

            pc.BindMouseDown(OxyMouseButton.Left, PlotCommands.ZoomRectangle);

            pc.BindMouseEnter(PlotCommands.HoverPointsOnlyTrack);

            return pc;
        }

        /// <summary>
        /// Like the default controller, but adds wheel zoom, finer wheel zoom with Control,
        /// snapping hover tracking and Ctrl+Home to reset the axes.
        /// </summary>
        public static PlotController GetPc_Result()
        {
            PlotController pc = new PlotController();

            pc.UnbindAll();

            pc.BindMouseDown(OxyMouseButton.Left, PlotCommands.ZoomRectangle);

            pc.BindMouseWheel(PlotCommands.ZoomWheel);

            pc.BindMouseWheel(OxyModifierKeys.Control, PlotCommands.ZoomWheelFine);

            pc.BindMouseEnter(PlotCommands.HoverSnapTrack);

            pc.BindKeyDown(OxyKey.Home, OxyModifierKeys.Control, PlotCommands.Reset);

            return pc;
        }
    }
}
