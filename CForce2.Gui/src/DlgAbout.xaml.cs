using System;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Products;
using MahApps.Metro.Controls;
using SYVOLIA.CmostPlus.Basics;

namespace CForce2.Gui
{
    /// <summary>
    /// Interaction logic for DlgAbout.xaml
    /// </summary>
    public partial class DlgAbout : MahApps.Metro.Controls.MetroWindow
    {
       public DlgAbout()
        {
            InitializeComponent();

            this.Title = "About CO2LINK";

            string sBuild = App.AssemblyName.Version.Build.ToString(
                System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            string sRevision = App.AssemblyName.Version.Revision.ToString(
                System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

	        appName.Content = Constants.ProductNameWithVersion;
            // Major 2023, minor 5, build 12 and revision 0 give "2023.05.12.0".
            vNumber.Content = String.Format("{0:0000}.{1:00}.{2}.{3}", App.iMajor, App.iMinor, sBuild, sRevision);
            dBuild.Content = Constants.ProductBuildTime;
	        copyrightInfo.Content = "Copyright © 2025 Sample Simulation Inc. \nAll rights reserved.";
            }

        private void btnOkClicked( object sender, RoutedEventArgs e )
        {
            // Setting DialogResult closes the window when it was opened with ShowDialog.
            DialogResult = true;
        }
    }
}
