/*
 * At startup, checks the license through SYVOLIASecure and shuts the application down if the check
 * fails. The check passes the product name and a version string built from the executing
 * assembly's major and minor numbers. Only after it succeeds does the code register the control
 * library's license and force the invariant culture onto the current thread, future threads and
 * the default language of every WPF element.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Globalization;
using ActiproSoftware.Products;
using SYVOLIA.Secure;

namespace CForce2.Gui
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        
        /// <summary>
        /// Static initializers run in textual order, so Assembly must stay above AssemblyName, and
        /// both must stay above the version fields that read from it.
        /// </summary>
        public static Assembly Assembly = Assembly.GetExecutingAssembly();
        public static AssemblyName AssemblyName = Assembly.GetName();
        public static int iMajor = AssemblyName.Version.Major;
        public static int iMinor = AssemblyName.Version.Minor;
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Shutdown does not end this method, so the return is what keeps the library license
            // and culture setup from running after a failed check.
            if(!getProductLicense())
            {
                this.Shutdown();
                return;
            }

            ActiproLicenseManager.RegisterLicense(
                @"Sample Simulation Inc.",
                @"YOUR-ACTIPRO-LICENSE-KEY"
            );

            // Number formatting then uses '.' as the decimal separator whatever the operating
            // system's regional settings are.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;

            // WPF bindings format values by the element's Language rather than by CurrentCulture,
            // so the default language is overridden here as well.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(
                    XmlLanguage.GetLanguage(System.Globalization.CultureInfo.InvariantCulture.Name)));
        }

        static SYVOLIASecure MySecurity = null;
        static SYVOLIASecure.ReturnCode SecureReturnCode = SYVOLIASecure.ReturnCode.SYSTEMFAILURE;


        private bool getProductLicense()
        {
            string ApplicationName = "";

            string DialogString = SYVOLIASecure.PRODUCT_CFORCE + " License/Security";

            string DialogHeader = "Acquiring license ... ...\n";

            // Starting at SYSTEMFAILURE means any path that never reaches the assignment from the
            // library still counts as a failure.
            SecureReturnCode = SYVOLIASecure.ReturnCode.SYSTEMFAILURE;

            try
            {
                ApplicationName = SYVOLIASecure.PRODUCT_CFORCE;
                // Major 2023 and minor 5 give "2023.05".
                string ApplicationVersion =  string.Format("{0:0000}.{1:00}", iMajor, iMinor);

                DialogHeader = DialogHeader + ApplicationName + ": " + ApplicationVersion + "\n\n";

                MySecurity = new SYVOLIASecure(ApplicationName, ApplicationVersion);

                if (MySecurity == null)
                    SecureReturnCode = SYVOLIASecure.ReturnCode.NOTINITIALIZED;
                else
                    SecureReturnCode = MySecurity.LastReturnCode;

                DialogHeader = DialogHeader + "SecureReturnCode: " + SecureReturnCode.ToString();

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("OS Exception: " + ex.Message, DialogString);
                SecureReturnCode = SYVOLIASecure.ReturnCode.SYSTEMFAILURE;
            }


            // Any code other than SUCCESS, warnings included, shows the accumulated header and
            // returns false, which makes OnStartup shut down.
            if (SecureReturnCode != SYVOLIASecure.ReturnCode.SUCCESS)
            {
                DialogHeader = DialogHeader + "\n\nProgram is terminating ...";
                System.Windows.MessageBox.Show(DialogHeader, DialogString);
                return false;
            }

            return true;
        }
    }
}
