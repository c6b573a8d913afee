/*
 * Lets the user edit which LedaFlow wells pair with which SYVOLIA wells, and which components of
 * each LedaFlow/SYVOLIA model pair map onto each other. The constructor copies the case's models
 * into working collections. LedaFlow models are keyed by a case-plus-UUID string and SYVOLIA
 * models by their dat path. Wells that are already coupled are taken out of the free lists, and a
 * component map is built for every model pair. One combo box switches all three list boxes between
 * wells and components, and Add and Remove edit only the working collections. Only OK writes back:
 * it rebuilds the case's couplings and stores a component map on each of them.
 */
using CForce2.Engine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace CForce2.Gui
{
    /// <summary>
    /// Interaction logic for DlgWellMatching.xaml
    /// </summary>
    public partial class DlgWellMatching : Window
    {
        /// <summary>
        /// Stays false while the constructor fills the controls, so the SelectionChanged handlers
        /// fired by those SelectedIndex assignments return at once. It is set true only as the last
        /// constructor step.
        /// </summary>
        bool bDoEvent;
        /// <summary>
        /// Separator that joins a LedaFlow case name and UUID into one key; getCaseUuid splits the
        /// key at its first occurrence.
        /// </summary>
        private static readonly string sMid = "@@";
        private CForceCase theCfc;
        /// <summary>
        /// Auto-coupled couplings are kept aside untouched: they never appear in the pair list, and
        /// OK puts them back first.
        /// </summary>
        private List<WellCoupling> lstAutoCoupled = new List<WellCoupling>();
        /// <summary>
        /// LedaFlow wells still free for pairing, per case-plus-UUID key. A well leaves this list
        /// when it is paired and returns when its pair is removed.
        /// </summary>
        private SortedList<string, List<string>> lfUuidWells = new SortedList<string, List<string>>();
        /// <summary>
        /// SYVOLIA wells still free for pairing, per dat path, kept the same way as lfUuidWells.
        /// </summary>
        private SortedList<string, List<string>> syvoliaDatWells = new SortedList<string, List<string>>();
        /// <summary>
        /// Manual well pairs, in the order the pair list box shows them in wells mode, so a list
        /// box index is also an index into this list.
        /// </summary>
        private List<WellCouplingBase> lstWellPairs = new List<WellCouplingBase>();
        /// <summary>
        /// Component names per LedaFlow key, keyed by 1-based position; e.g. components [C1, CO2]
        /// give 1→C1 and 2→CO2.
        /// </summary>
        private SortedList<string, SortedList<int, string>> lfUuidComps = new SortedList<string, SortedList<int, string>>();
        /// <summary>
        /// Component names per SYVOLIA dat path, keyed by 1-based position as in lfUuidComps.
        /// </summary>
        private SortedList<string, SortedList<int, string>> syvoliaDatComps = new SortedList<string, SortedList<int, string>>();
        /// <summary>
        /// Keyed by (LedaFlow model key, SYVOLIA dat path). Each entry pairs a 1-based LedaFlow
        /// component with a 1-based SYVOLIA component.
        /// </summary>
        private SortedList<(string, string), List<((int, string), (int, string))>> lfSyvoliaCompMap = new SortedList<(string, string), List<((int, string), (int, string))>>();

        /// <summary>
        /// The order of calls matters. The working data must exist before the combos list its keys,
        /// and the list boxes read the combos' selected items, so they are filled after the combos.
        /// Button states are set directly here because the handlers still return early until
        /// bDoEvent becomes true.
        /// </summary>
        public DlgWellMatching(CForceCase cfc)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            theCfc = cfc;
            initData();
            setCboLFModels();
            setCboSyvoliaModels();
            changeListBoxes();
            btnAdd.IsEnabled = canAddWCPair();
            btnRemove.IsEnabled = canRemoveWCPair();
            bDoEvent = true;
        }

        private static string lfKey(string lCase, string lUuid)
        {
            return lCase + sMid + lUuid;
        }

        private static void getCaseUuid(string sKey, out string lCase, out string lUuid)
        {
            lCase = "";
            lUuid = "";
            if (sKey.Length >= 4)
            {
                int sepIdx = sKey.IndexOf(sMid);
                lCase = sKey.Substring(0, sepIdx);
                lUuid = sKey.Substring(sepIdx + sMid.Length);
            }
        }

        /// <summary>
        /// Copies each model's wells and 1-based component lists into the working collections. It
        /// then sorts the existing couplings into manual and auto lists and removes every coupled
        /// well from the free lists.
        /// </summary>
        private void initData()
        {
            foreach (LedaFlowModel lfModel in theCfc.LedaFlowModels)
            {
                // The list constructor copies, so removing paired wells below leaves the model's
                // own well list unchanged.
                lfUuidWells[lfKey(lfModel.CaseName, lfModel.Uuid)] = new List<string>(lfModel.WellNames);
                lfUuidComps[lfKey(lfModel.CaseName, lfModel.Uuid)] = new SortedList<int, string>();
                for (int n = 0; n < lfModel.ComponentNames.Count; n++)
                {
                    lfUuidComps[lfKey(lfModel.CaseName, lfModel.Uuid)].Add(n + 1, lfModel.ComponentNames[n]);
                }
            }
            foreach (SyvoliaModel syvoliaModel in theCfc.SyvoliaModels)
            {
                syvoliaDatWells[syvoliaModel.SyvoliaDatPath] = new List<string>(syvoliaModel.WellNames);
                syvoliaDatComps[syvoliaModel.SyvoliaDatPath] = new SortedList<int, string>();
                for (int n = 0; n < syvoliaModel.ComponentNames.Count; n++)
                {
                    syvoliaDatComps[syvoliaModel.SyvoliaDatPath].Add(n + 1, syvoliaModel.ComponentNames[n]);
                }
            }
            foreach (WellCoupling wc in theCfc.WellCouplings)
            {
                if (false == wc.AutoCoupled)
                {
                    lstWellPairs.Add(wc);
                }
                else
                {
                    lstAutoCoupled.Add(wc);
                }
                //to avoid doing lots of bookkeeping
                lfUuidWells[lfKey(wc.LedaFlowCaseName, wc.LedaFlowUuid)].Remove(wc.LedaFlowWellName);
                syvoliaDatWells[wc.SyvoliaDatPath].Remove(wc.SyvoliaWellName);
            }
            // Runs last because it needs every model key, and it then overlays the maps saved on
            // the existing couplings.
            allPossibleDefaultCompMaps();
        }

        /// <summary>
        /// Rebuilds all three list boxes from the working data for the current mode and model
        /// selection. Exclusion runs last because it removes items that the first two calls have
        /// just added.
        /// </summary>
        private void changeListBoxes()
        {
            setListBoxLF_WC();
            setListBoxSyvolia_WC();
            setListBoxWCPairs();
            excludePairedComponents();
        }

        /// <summary>
        /// Builds a default component map for each LedaFlow/SYVOLIA model pair by matching
        /// component names. It then lets the maps saved on the couplings replace those defaults.
        /// </summary>
        private void allPossibleDefaultCompMaps()
        {
            foreach (LedaFlowModel lfModel in theCfc.LedaFlowModels)
            {
                foreach (SyvoliaModel syvoliaModel in theCfc.SyvoliaModels)
                {
                    string datPath = syvoliaModel.SyvoliaDatPath;
                    // Every LedaFlow/SYVOLIA model pair gets a list, even an empty one, so later
                    // lookups by the selected pair always find their key.
                    lfSyvoliaCompMap[(lfKey(lfModel.CaseName, lfModel.Uuid), datPath)] = new List<((int, string), (int, string))>();
                }
                foreach (SyvoliaModel syvoliaModel in theCfc.SyvoliaModels)
                {
                    string datPath = syvoliaModel.SyvoliaDatPath;
                    for (int x = 0; x < lfModel.ComponentNames.Count; x++)
                    {
                        for (int y = 0; y < syvoliaModel.ComponentNames.Count; y++)
                        {
                            // Names match ignoring case, and the break keeps only the first SYVOLIA
                            // match for each LedaFlow component. E.g. LedaFlow [C1, co2] against
                            // SYVOLIA [CO2, C1] yields ((1,C1),(2,C1)) and ((2,co2),(1,CO2)).
                            if (String.Equals(lfModel.ComponentNames[x], syvoliaModel.ComponentNames[y], StringComparison.OrdinalIgnoreCase))
                            {
                                lfSyvoliaCompMap[(lfKey(lfModel.CaseName, lfModel.Uuid), datPath)].Add(((x + 1, lfModel.ComponentNames[x]), (y + 1, syvoliaModel.ComponentNames[y])));
                                break;
                            }
                        }
                    }
                }
            }
            setCompMapOnWC();
        }

        /// <summary>
        /// For each coupling, finds the first SYVOLIA model and the first LedaFlow model that list
        /// its wells. If both are found and the coupling carries a saved map, that map replaces the
        /// default for the coupling's model pair. An empty saved map leaves the default in place,
        /// and when several couplings share a model pair, the last one with a saved map wins.
        /// </summary>
        private void setCompMapOnWC()
        {
            foreach (WellCoupling wc in theCfc.WellCouplings)
            {
                int iSyvolia = -1;
                int iLf = -1;
                for (iSyvolia = 0; iSyvolia < theCfc.SyvoliaModels.Count; iSyvolia++)
                {
                    //hopefully the well name only exist in one model...
                    if (theCfc.SyvoliaModels[iSyvolia].WellNames.Contains(wc.SyvoliaWellName))
                    {
                        break;
                    }
                }
                for (iLf = 0; iLf < theCfc.LedaFlowModels.Count; iLf++)
                {
                    //hopefully the well name only exist in one model...
                    if (theCfc.LedaFlowModels[iLf].WellNames.Contains(wc.LedaFlowWellName))
                    {
                        break;
                    }
                }
                // A loop that ends without break leaves its index equal to Count, so this test is
                // false whenever either well name is in no model.
                if ((iSyvolia >= 0 && iSyvolia < theCfc.SyvoliaModels.Count) && (iLf >= 0 && iLf < theCfc.LedaFlowModels.Count))
                {
                    // Component names come from the models found by well name, while the map key
                    // below comes from the coupling's own case, UUID and dat path.
                    List<string> lfCompList = new List<string>(theCfc.LedaFlowModels[iLf].ComponentNames);
                    List<string> syvoliaCompList = new List<string>(theCfc.SyvoliaModels[iSyvolia].ComponentNames);
                    var pair = (lfKey(wc.LedaFlowCaseName, wc.LedaFlowUuid), wc.SyvoliaDatPath);
                    if (wc.pairLFName2GEMName.Count > 0) //use existing map
                    {
                        if (lfSyvoliaCompMap[pair] == null)
                        {
                            lfSyvoliaCompMap[pair] = new List<((int, string), (int, string))>();
                        }
                        else
                        {
                            lfSyvoliaCompMap[pair].Clear();
                        }
                        for (int x = 0; x < wc.pairLFName2GEMName.Count; x++)
                        {
                            int lfIdx = wc.pairLFName2GEMName.Keys[x];
                            int syvoliaIdx = wc.pairLFName2GEMName.Values[x];
                            if (syvoliaIdx >= 0 && syvoliaIdx < syvoliaCompList.Count)
                            {
                                // Saved indices are 0-based, and the +1 turns them into the
                                // 1-based indices the list boxes use. Entries whose SYVOLIA index
                                // falls outside that model's component list are dropped.
                                lfSyvoliaCompMap[pair].Add(((lfIdx + 1, lfCompList[lfIdx]), (syvoliaIdx + 1, syvoliaCompList[syvoliaIdx])));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the dialog's component maps back onto every coupling in the case, auto ones
        /// included, so couplings that share a model pair get the same map. OK calls this after it
        /// has rebuilt the coupling list.
        /// </summary>
        private void getCompMapForWC()
        {
            foreach (WellCoupling wc in theCfc.WellCouplings)
            {
                // A fresh list is made each time, so a coupling's previous map is discarded and
                // stays empty when its pair's list is empty.
                wc.pairLFName2GEMName = new SortedList<int, int>();
                var pair = (lfKey(wc.LedaFlowCaseName, wc.LedaFlowUuid), wc.SyvoliaDatPath);
                foreach (var compPair in lfSyvoliaCompMap[pair])
                {
                    (int lfIdx, _) = compPair.Item1;
                    (int syvoliaIdx, _) = compPair.Item2;
                    // Converts the dialog's 1-based indices back to the 0-based ones the coupling
                    // stores, e.g. pair ((1,"C1"),(2,"C1")) becomes key 0, value 1. If a LedaFlow
                    // index appears twice, only its last SYVOLIA index is kept.
                    wc.pairLFName2GEMName[lfIdx - 1] = syvoliaIdx - 1;
                }
            }
        }

        /// <summary>
        /// In component mode, takes the components already used in the selected model pair's map
        /// out of both side lists, so no component can be paired twice in that map. It runs only
        /// when the mode combo is at index 1; in wells mode, paired wells are already missing from
        /// the free lists.
        /// </summary>
        private void excludePairedComponents()
        {
            if (cboWellComponentMap.SelectedIndex != 1)
            {
                return;
            }
            if (cboLFModels.SelectedIndex > -1 && cboLFModels.SelectedIndex < cboLFModels.Items.Count &&
                cboSyvoliaModels.SelectedIndex > -1 && cboSyvoliaModels.SelectedIndex < cboSyvoliaModels.Items.Count)
            {
                string sLF = (string)cboLFModels.SelectedItem;
                string sSyvolia = (string)cboSyvoliaModels.SelectedItem;
                for (int idx = 0; idx < lfSyvoliaCompMap[(sLF, sSyvolia)].Count; idx++)
                {
                    (int lfIdx, string lfName) = lfSyvoliaCompMap[(sLF, sSyvolia)][idx].Item1;
                    (int syvoliaIdx, string syvoliaName) = lfSyvoliaCompMap[(sLF, sSyvolia)][idx].Item2;
                    // Items are (index, name) tuples and are removed by value equality, so they
                    // must match the tuples that setListBoxLF_WC and setListBoxSyvolia_WC put in.
                    ListBoxLF_WC.Items.Remove((lfIdx, lfName));
                    ListBoxSyvolia_WC.Items.Remove((syvoliaIdx, syvoliaName));
                }
                // Clears the selection when a side list ends up empty, which keeps canAddWCPair
                // false.
                if (ListBoxLF_WC.Items.Count < 1)
                {
                    ListBoxLF_WC.SelectedIndex = -1;
                }
                if (ListBoxSyvolia_WC.Items.Count < 1)
                {
                    ListBoxSyvolia_WC.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Lists the LedaFlow keys in the SortedList's sorted order and selects the first one,
        /// which the list boxes then read.
        /// </summary>
        private void setCboLFModels()
        {
            cboLFModels.Items.Clear();
            foreach (string sKey in lfUuidWells.Keys)
            {
                cboLFModels.Items.Add(sKey);
            }
            if (cboLFModels.Items.Count > 0)
            {
                cboLFModels.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Fills the left list from the selected LedaFlow model: free wells as strings in wells
        /// mode, or every component as an (index, name) tuple in component mode. Removing paired
        /// components is left to excludePairedComponents. It selects the first item so that Add can
        /// be enabled.
        /// </summary>
        private void setListBoxLF_WC()
        {
            ListBoxLF_WC.Items.Clear();
            if (cboLFModels.SelectedIndex > -1 && cboLFModels.SelectedIndex < cboLFModels.Items.Count)
            {
                string sKey = (string)cboLFModels.SelectedItem;
                if (cboWellComponentMap.SelectedIndex == 0) //wells
                {
                    foreach (string sWell in lfUuidWells[sKey])
                    {
                        ListBoxLF_WC.Items.Add(sWell);
                    }
                }
                else
                {
                    // Deconstructs each entry of the SortedList into its 1-based index and its
                    // name.
                    foreach ((int idx, string comp) in lfUuidComps[sKey])
                    {
                        ListBoxLF_WC.Items.Add((idx, comp));
                    }
                }
            }
            if (ListBoxLF_WC.Items.Count > 0)
            {
                ListBoxLF_WC.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Lists the SYVOLIA dat paths in sorted order and selects the first one.
        /// </summary>
        private void setCboSyvoliaModels()
        {
            cboSyvoliaModels.Items.Clear();
            foreach (string sKey in syvoliaDatWells.Keys)
            {
                cboSyvoliaModels.Items.Add(sKey);
            }
            if (cboSyvoliaModels.Items.Count > 0)
            {
                cboSyvoliaModels.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Does for the selected SYVOLIA dat path what setListBoxLF_WC does for the LedaFlow side.
        /// </summary>
        private void setListBoxSyvolia_WC()
        {
            ListBoxSyvolia_WC.Items.Clear();
            if (cboSyvoliaModels.SelectedIndex > -1 && cboSyvoliaModels.SelectedIndex < cboSyvoliaModels.Items.Count)
            {
                if (cboWellComponentMap.SelectedIndex == 0) //wells
                {
                    foreach (string sWell in syvoliaDatWells[(string)cboSyvoliaModels.SelectedItem])
                    {
                        ListBoxSyvolia_WC.Items.Add(sWell);
                    }
                }
                else
                {
                    foreach ((int idx, string comp) in syvoliaDatComps[(string)cboSyvoliaModels.SelectedItem])
                    {
                        ListBoxSyvolia_WC.Items.Add((idx, comp));
                    }
                }
            }
            if (ListBoxSyvolia_WC.Items.Count > 0)
            {
                ListBoxSyvolia_WC.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Fills the pair list. In wells mode it shows every manual pair across all models,
        /// whatever the combos select, in lstWellPairs order. In component mode it shows only the
        /// selected model pair's map, in list order. Remove relies on both orders matching the list
        /// box.
        /// </summary>
        private void setListBoxWCPairs()
        {
            ListBoxWCPairs.Items.Clear();
            if (cboWellComponentMap.SelectedIndex == 0) //wells
            {
                foreach (WellCouplingBase wc in lstWellPairs)
                {
                    ListBoxWCPairs.Items.Add(wc.ToString());
                }
            }
            else
            {
                if (cboLFModels.SelectedIndex > -1 && cboLFModels.SelectedIndex < cboLFModels.Items.Count &&
                    cboSyvoliaModels.SelectedIndex > -1 && cboSyvoliaModels.SelectedIndex < cboSyvoliaModels.Items.Count)
                {
                    var pair = ((string)cboLFModels.SelectedItem, (string)cboSyvoliaModels.SelectedItem);
                    foreach (var comps in lfSyvoliaCompMap[pair])
                    {
                        ListBoxWCPairs.Items.Add(comps);
                    }
                }
            }
            if (ListBoxWCPairs.Items.Count > 0)
            {
                ListBoxWCPairs.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// In wells mode the pair list does not depend on the model selection, so refilling the
        /// left list is enough. In component mode the pairs and exclusions depend on both combos,
        /// so everything is rebuilt.
        /// </summary>
        private void cboLFModels_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (false == bDoEvent) return;
            //only change list boxes concerned if the list is Wells, candc the mapping is Component
            if (cboWellComponentMap.SelectedIndex == 0)
            {
                setListBoxLF_WC();
            }
            else
            {
                changeListBoxes();
            }
            btnAdd.IsEnabled = canAddWCPair();
        }

        /// <summary>
        /// Add needs a selection on both sides, so its state is rechecked on every selection
        /// change.
        /// </summary>
        private void ListBoxLF_WC_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (false == bDoEvent) return;
            btnAdd.IsEnabled = canAddWCPair();
        }

        /// <summary>
        /// Mirror of cboLFModels_SelectionChanged for the SYVOLIA side.
        /// </summary>
        private void cboSyvoliaModels_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (false == bDoEvent) return;
            //only change list boxes concerned if the list is Wells, candc the mapping is Component
            if (cboWellComponentMap.SelectedIndex == 0)
            {
                setListBoxSyvolia_WC();
            }
            else
            {
                changeListBoxes();
            }
            btnAdd.IsEnabled = canAddWCPair();
        }

        /// <summary>
        /// Relabels the three lists for the chosen mode and rebuilds them; any mode index other
        /// than 0 counts as components.
        /// </summary>
        private void setWellOrComponent()
        {
            if (cboWellComponentMap.SelectedIndex == 0)
            {
                LedaFlow_WC.Text = "LedaFlow Wells:";
                SYVOLIA_WC.Text = "SYVOLIA Wells:";
                WC_Pairs.Text = "Well Pairs:";
            }
            else
            {
                LedaFlow_WC.Text = "LedaFlow Components:";
                SYVOLIA_WC.Text = "SYVOLIA Components:";
                WC_Pairs.Text = "Component Pairs:";
            }
            changeListBoxes();
        }

        private void cboWellComponentMap_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (false == bDoEvent) return;
            setWellOrComponent();
        }

        private void ListBoxSyvolia_WC_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (false == bDoEvent) return;
            btnAdd.IsEnabled = canAddWCPair();
        }

        private void ListBoxWCPairs_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (false == bDoEvent) return;
            btnRemove.IsEnabled = canRemoveWCPair();
        }

        /// <summary>
        /// True when both side lists have an item selected; SelectedIndex is -1 when nothing is
        /// selected.
        /// </summary>
        private bool canAddWCPair()
        {
            return ListBoxLF_WC.SelectedIndex >= 0
                && ListBoxLF_WC.SelectedIndex < ListBoxLF_WC.Items.Count
                && ListBoxSyvolia_WC.SelectedIndex >= 0
                && ListBoxSyvolia_WC.SelectedIndex < ListBoxSyvolia_WC.Items.Count;
        }

        /// <summary>
        /// True when an item in the pair list is selected.
        /// </summary>
        private bool canRemoveWCPair()
        {
            return ListBoxWCPairs.SelectedIndex >= 0
                && ListBoxWCPairs.SelectedIndex < ListBoxWCPairs.Items.Count;
        }

        /// <summary>
        /// Pairs the two selected items. In wells mode, a new coupling is appended to both the pair
        /// list and lstWellPairs, which keeps their indices aligned, and both wells leave the free
        /// data and their list boxes. In component mode, the pair is appended to the selected model
        /// pair's map and the lists are rebuilt, which excludes the two components just used.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (false == canAddWCPair()) return;
            string sFullLFUuidKey = (string)cboLFModels.SelectedItem;
            string lLFCase = "";
            string lLFUuid = "";
            // The coupling stores the case and UUID separately, so the combined key is split back
            // into them.
            getCaseUuid(sFullLFUuidKey, out lLFCase, out lLFUuid);

            string sSyvoliaDatPath = (string)cboSyvoliaModels.SelectedItem;
            if (cboWellComponentMap.SelectedIndex == 0) //well
            {
                string sLFWellName = (string)ListBoxLF_WC.SelectedItem;
                string sSyvoliaWellName = (string)ListBoxSyvolia_WC.SelectedItem;
                WellCoupling wc = new WellCoupling
                {
                    LedaFlowCaseName = lLFCase,
                    LedaFlowUuid = lLFUuid,
                    LedaFlowWellName = sLFWellName,
                    SyvoliaDatPath = sSyvoliaDatPath,
                    SyvoliaWellName = sSyvoliaWellName
                };
                ListBoxWCPairs.Items.Add(wc.ToString());
                lstWellPairs.Add(wc);
                // Removing from both the data and the visible list avoids a full rebuild; removing
                // from the data keeps the wells hidden after a later refill.
                lfUuidWells[sFullLFUuidKey].Remove(sLFWellName);
                syvoliaDatWells[sSyvoliaDatPath].Remove(sSyvoliaWellName);
                ListBoxLF_WC.Items.Remove(sLFWellName);
                ListBoxSyvolia_WC.Items.Remove(sSyvoliaWellName);
            }
            else //component
            {
                (int lfIdx, string lfCompName) = ((int, string))ListBoxLF_WC.SelectedItem;
                (int syvoliaIdx, string syvoliaCompName) = ((int, string))ListBoxSyvolia_WC.SelectedItem;
                lfSyvoliaCompMap[(sFullLFUuidKey, sSyvoliaDatPath)].Add(((lfIdx, lfCompName), (syvoliaIdx, syvoliaCompName)));
                changeListBoxes();
            }
            // OK becomes enabled once any pair has been added.
            btnOK.IsEnabled = true;
        }

        /// <summary>
        /// Undoes the pair at the pair list's selected index and frees its two items again.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (false == canRemoveWCPair()) return;
            int lbWCIdx = ListBoxWCPairs.SelectedIndex;
            if (cboWellComponentMap.SelectedIndex == 0)
            {
                // Valid because in wells mode the pair list shows lstWellPairs in the same order;
                // the fields are copied out before the entry is removed.
                WellCouplingBase wc = lstWellPairs[lbWCIdx];
                (string lfCase, string lfUuid, string lfWell, string syvoliaDatPath, string syvoliaWell) = (wc.LedaFlowCaseName, wc.LedaFlowUuid, wc.LedaFlowWellName, wc.SyvoliaDatPath, wc.SyvoliaWellName);
                ListBoxWCPairs.Items.RemoveAt(lbWCIdx);
                lstWellPairs.RemoveAt(lbWCIdx);
                //add the remove wells back to listboxes
                string sLF = lfKey(lfCase, lfUuid);
                // Switching the combos to the pair's own models makes the freed wells visible. Any
                // handlers fired here refill the lists before the wells are added back, so the
                // explicit refills below are still needed.
                cboLFModels.SelectedItem = sLF;
                // Freed wells go to the end of the free lists, not back to their former positions.
                lfUuidWells[sLF].Add(lfWell);
                cboSyvoliaModels.SelectedItem = syvoliaDatPath;
                syvoliaDatWells[syvoliaDatPath].Add(syvoliaWell);
                setListBoxLF_WC();
                setListBoxSyvolia_WC();
            }
            else
            {
                // In component mode the list box shows this map's list in order, so the same index
                // removes the matching entry. The rebuild then returns both components to the side
                // lists.
                string sLFKey = (string)cboLFModels.SelectedItem;
                string sSyvoliaDatPath = (string)cboSyvoliaModels.SelectedItem;
                ListBoxWCPairs.Items.RemoveAt(lbWCIdx);
                lfSyvoliaCompMap[(sLFKey, sSyvoliaDatPath)].RemoveAt(lbWCIdx);
                changeListBoxes();
            }
            btnOK.IsEnabled = true;
        }

        /// <summary>
        /// Replaces the case's couplings: the auto-coupled ones go back first as they were, then
        /// each manual pair as a new coupling with AutoCoupled false. Component maps are attached
        /// last because getCompMapForWC walks the rebuilt list.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            theCfc.WellCouplings.Clear();
            foreach (WellCoupling wc in lstAutoCoupled)
            {
                theCfc.WellCouplings.Add(wc);
            }
            foreach (WellCouplingBase wellPair in lstWellPairs)
            {
                theCfc.WellCouplings.Add(new WellCoupling
                {
                    LedaFlowCaseName = wellPair.LedaFlowCaseName,
                    LedaFlowUuid = wellPair.LedaFlowUuid,
                    LedaFlowWellName = wellPair.LedaFlowWellName,
                    SyvoliaDatPath = wellPair.SyvoliaDatPath,
                    SyvoliaWellName = wellPair.SyvoliaWellName,
                    AutoCoupled = false
                });
            }
            getCompMapForWC();
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
