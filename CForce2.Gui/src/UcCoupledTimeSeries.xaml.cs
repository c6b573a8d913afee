/*
 * Shows a coupled SYVOLIA/LedaFlow time series plot for the view model and handles its
 * context-menu actions. On activation it installs a plot controller and watches the controller's
 * model change count. It rebuilds the plot model on the resolved scheduler whenever that count
 * changes. The menu handlers reset zoom, copy or save a JPEG bitmap of the plot, and export the
 * plotted values to CSV. The export reads the same result lists the plot uses and pairs SYVOLIA
 * samples with unit-converted LedaFlow values shifted by an offset.
 */
using CForce2.Engine;
using CForce2.Gui;
using CForce2.ViewModels;
using OxyPlot;
using OxyPlot.Wpf;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace CForce2.Gui
{
    public partial class UcCoupledTimeSeries : ReactiveUserControl<VmCoupledTimeSeries>
    {
        public UcCoupledTimeSeries()
        {
            InitializeComponent();

            // Subscriptions added to d during activation are disposed when the view deactivates,
            // so each activation sets up a fresh plot update subscription.
            this.WhenActivated(d => this.activateView(d));
        }

        private void activateView(CompositeDisposable disposables)
        {
            Plot.Controller = OxyPlotControllerFactory.GetPc_Result();
            // updatePlot assigns Plot.Model, a WPF element property, so this registered scheduler
            // must deliver notifications on the dispatcher thread.
            var uiThreadScheduler = Splat.Locator.Current.GetService<System.Reactive.Concurrency.IScheduler>();

            // WhenAnyValue emits the current value on subscribe, so the plot is built once on
            // activation and again on every later change of ModelChangeCount.
            this.WhenAnyValue(x => x.ViewModel.Controller.ModelChangeCount)
                .ObserveOn(uiThreadScheduler)
                .Subscribe(_ => updatePlot())
                .DisposeWith(disposables);
        }

        private void updatePlot()
        {
            // When there are no SYVOLIA times, the model is built from the series alone, without any
            // time lists.
            if (this.ViewModel.Cfc.Result.SyvoliaTimesDay.Count > 0)
            {
                // The last flag asks for per-layer zone plotting only when the PerLayerZone
                // setting is on and well IPR is not forced.
                Plot.Model = OxyPlotModelFactory.GetPm_CoupledTimeSeries(this.ViewModel.CoupledTs,
                                                                         this.ViewModel.Cfc.Result.SyvoliaTimesDay,
                                                                         this.ViewModel.Cfc.Result.LedaFlowTimesDay,
                                                                         this.ViewModel.Cfc.Result.LedaFlowValueFlags,
                                                                         this.ViewModel.Controller.Settings.PerLayerZone && !ViewModel.Controller.bForceWellIPR);
            }
            else
            {
                Plot.Model = OxyPlotModelFactory.GetPm_CoupledTimeSeries(this.ViewModel.CoupledTs);
            }
        }

        private void MenuUnZoom_Click(object sender, RoutedEventArgs e)
        {
            if (Plot == null)
            {
                return;
            }
            // ResetAllAxes drops any zoom or pan, and InvalidatePlot(true) refreshes the data
            // before redrawing.
            Plot.Model.ResetAllAxes();
            Plot.Model.InvalidatePlot(true);
        }

        private void MenuCopyImage_Click(object sender, RoutedEventArgs e)
        {
            if (Plot == null)
            {
                return;
            }

            // The background is set before rendering so the bitmap is not transparent, and it
            // stays white on the model afterwards.
            Plot.ActualModel.Background = OxyColors.White;
            Clipboard.SetImage(Plot.ToBitmap());
        }

        private void MenuSaveImage_Click(object sender, RoutedEventArgs e)
        {
            if (Plot == null)
            {
                return;
            }

            Plot.ActualModel.Background = OxyColors.White;
            BitmapSource bmp = Plot.ToBitmap();
            if (bmp == null)
            {
                return;
            }

            var dialog = new System.Windows.Forms.SaveFileDialog
            {
                InitialDirectory = Directory.GetCurrentDirectory(),
                Title = "Save Plot as Jpeg File",
                Filter = "JPeg Image|*.jpg",
                FileName = Plot.Model.Title + " - " + DateTime.Now.ToString("yyyyMMddhhmmss") + ".jpg"
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // FileMode.Create overwrites a file of the same name.
                using (var fileStream = new FileStream(dialog.FileName, FileMode.Create))
                {
                    var jpgEncoder = new JpegBitmapEncoder();
                    jpgEncoder.Frames.Add(BitmapFrame.Create(bmp));
                    jpgEncoder.Save(fileStream);
                }
            }
        }

        private void MenuPlotData_Click(object sender, RoutedEventArgs e)
        {
            if (Plot == null)
            {
                return;
            }

            // Export stops when both the SYVOLIA and LedaFlow time lists are empty.
            if (this.ViewModel.Cfc.Result.SyvoliaTimesDay.Count <= 0 && this.ViewModel.Cfc.Result.LedaFlowTimesDay.Count <= 0)
            {
                return;
            }

            var dialog = new System.Windows.Forms.SaveFileDialog
            {
                InitialDirectory = Directory.GetCurrentDirectory(),
                Title = "Export Plot Data to SpreadSheet File",
                Filter = "CSV File|*.csv",
                FileName = Plot.Model.Title + "_PlotData-" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".csv"
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                using (var fileStream = new FileStream(dialog.FileName, FileMode.Create))
                {
                    var sw = new StreamWriter(fileStream);
                    OxyPlot.PlotModel pm = Plot.Model;
                    CoupledTimeSeries cTS = this.ViewModel.CoupledTs;
                    // These flags and the offset come from the coupled series and decide which of
                    // the two sections below is written.
                    bool plotWellOnly = cTS.plotWellOnly();
                    bool plotZoneLayerOnly = cTS.plotZoneLayerOnly() && !ViewModel.Controller.bForceWellIPR;
                    int syvoliaOffset = cTS.plotSYVOLIADataOffset();

                    string strLine = "Time, " + cTS.SyvoliaPropertyName + ", Ledaflow_" + cTS.DisplayName;
                    sw.WriteLine(strLine);

                    // The SYVOLIA sample count bounds the row loops of both sections.
                    int nValuecnt = cTS.SyvoliaValues.Count;
                    List<double> lfValues;
                    // write Well Phys. Output
                    if (!this.ViewModel.Cfc.Controller.Settings.PerLayerZone || ViewModel.Controller.bForceWellIPR || plotWellOnly)
                    {
                        // Both value columns use the SYVOLIA unit because the LedaFlow values are
                        // converted into it before writing.
                        strLine = "s, " + cTS.SyvoliaValueUnit + ", " + cTS.SyvoliaValueUnit;
                        sw.WriteLine(strLine);

                        // The list is copied so the by-ref unit conversion works on a local list
                        // rather than on cTS.LedaFlowValues.
                        lfValues = new List<double>(cTS.LedaFlowValues);
                        OxyPlotModelFactory.lstLFValuesUnitConverted(cTS.SyvoliaPropertyName, cTS.SyvoliaValueUnit, ref lfValues);
                        
                        // Rows start at index 1, so the first SYVOLIA sample is never written. Each
                        // row pairs SyvoliaValues[i] with LedaFlow value i - 1 + syvoliaOffset. For
                        // example, with 10 SYVOLIA values and syvoliaOffset 2, i runs from 1 to 7 and the
                        // LedaFlow indices run from 2 to 8.
                        for (int i = 1; i < nValuecnt - syvoliaOffset; i++)
                        {
                            // Times are stored in days and written in seconds, so 0.5 day becomes
                            // 43200.
                            strLine = (this.ViewModel.Cfc.Result.SyvoliaTimesDay[i] * 86400.0) + ",";
                            // With no LedaFlow values, a row holds only the time and the SYVOLIA
                            // value.
                            strLine += cTS.SyvoliaValues[i] + (lfValues.Count > 0 ? ", " + lfValues[i - 1 + syvoliaOffset] : "");
                            sw.WriteLine(strLine);
                        }
                    }

                    // write Physical zone Output
                    if (this.ViewModel.Cfc.Controller.Settings.PerLayerZone && !ViewModel.Controller.bForceWellIPR && plotZoneLayerOnly)
                    {
                        int LFZLength = cTS.LedaFlowZoneValues.Count;
                        // A single zone is treated as no zones, so the unit line is just "s" and
                        // each row holds only the time.
                        if (LFZLength == 1)
                            LFZLength = 0;
                        strLine = "s, ";
                        for (int i = 1; i <= LFZLength; i++)
                            strLine += cTS.SyvoliaValueUnit + ", " + cTS.SyvoliaValueUnit + ", ";

                        // TrimEnd removes the separator left after the last unit pair.
                        sw.WriteLine(strLine.TrimEnd(new char[] { ',', ' ' }));

                        var syvoliaZoneValues = new List<List<double>>();
                        var lfZoneValues = new List<List<double>>();
                        for (int j = 1; j <= LFZLength; j++)
                        {
                            // SYVOLIA perforation values are taken in order, while the LedaFlow
                            // zones below are taken in reverse.
                            syvoliaZoneValues.Add(cTS.SyvoliaPerfValues[j - 1]); // SYVOLIA zone value
                            // Physical zone index conversion
                            int zid = LFZLength - j + 1;
                            // zid reverses the order, so with 3 zones j = 1 gives zid 3. When the
                            // physical zone list has one entry per zone, zid is mapped through it,
                            // and its entries are used as 1-based indices. Otherwise the reversed
                            // index is used directly.
                            int zoneIdx = cTS.WellCouple.lstLFZonePhysical != null && cTS.WellCouple.lstLFZonePhysical.Count == LFZLength
                                            ? cTS.WellCouple.lstLFZonePhysical[zid - 1]
                                            : zid;
                            // Each zone's values are copied before conversion, as in the well
                            // section.
                            lfValues = new List<double>(cTS.LedaFlowZoneValues[zoneIdx - 1]);
                            OxyPlotModelFactory.lstLFValuesUnitConverted(cTS.SyvoliaPropertyName, cTS.SyvoliaValueUnit, ref lfValues);
                            lfZoneValues.Add(lfValues);                            
                        }
                        // Rows use the same index range and LedaFlow offset as the well section,
                        // with one SYVOLIA and one LedaFlow column per zone.
                        for (int i = 1; i < nValuecnt - syvoliaOffset; i++)
                        {
                            strLine = (this.ViewModel.Cfc.Result.SyvoliaTimesDay[i] * 86400.0) + ", ";
                            for (int j = 1; j <= LFZLength; j++)
                                strLine += syvoliaZoneValues[j-1][i] + ",  " + lfZoneValues[j-1][i -1 + syvoliaOffset] + ",";
                            sw.WriteLine(strLine.TrimEnd(new char[] { ',', ' ' }));
                        }
                    }
                    // The writer is not in a using block, so closing it here flushes the buffered
                    // text before the file stream is disposed.
                    sw.Close();
                }
            }
        }
    }
}
