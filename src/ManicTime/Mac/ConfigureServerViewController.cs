/*
 * Backs a popup view whose button opens the configuration wizard. The controller is built with the
 * wizard's window controller and loads the ConfigureServerView nib from the main bundle. It must
 * receive a close callback through Initialize before the button is clicked. The click opens the
 * wizard and then closes the popup.
 */
using System;
using AppKit;
using Foundation;
using ManicTime.Client;
using ManicTime.Client.ConfigurationWizard.Configuration;
using ConfigurationState = ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.Licensing;
using ManicTime.Client.Web;
using ManicTime.Mac.ConfigurationWizard;

namespace ManicTime.Mac
{
    [Register("ConfigureServerViewController")]
    public class ConfigureServerViewController : NSViewController
    {
        private readonly ConfigurationWizardWindowController _configurationWizardWindowController;
        /// <summary>
        /// Must be set through Initialize before OnConfigureServerClick runs, because the handler
        /// invokes it directly.
        /// </summary>
        private Action<NSObject> _closePopupWindow;

        public ConfigureServerViewController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public ConfigureServerViewController(NSCoder coder) : base(coder)
        {
        }
        
        /// <summary>
        /// The only constructor that sets the wizard controller; the runtime constructors leave it
        /// null.
        /// </summary>
        public ConfigureServerViewController(ConfigurationWizardWindowController configurationWizardWindowController) : base("ConfigureServerView", NSBundle.MainBundle)
        {
            _configurationWizardWindowController = configurationWizardWindowController;
        }
        
        public void Initialize(Action<NSObject> closePopupWindow)
        {
            _closePopupWindow = closePopupWindow;
        }

        /// <summary>
        /// Hides the base View to return it typed; the cast requires the nib's root view to be a
        /// ConfigureServerView.
        /// </summary>
        public new ConfigureServerView View => (ConfigureServerView) base.View;

        [Action("OnConfigureServerClick:")]
        private void OnConfigureServerClick(NSObject sender)
        {
            // Opens the wizard as an explicit first-run configuration with an expired license
            // status and passes the clicked control along; the popup is closed only after this
            // call returns.
            _configurationWizardWindowController.ShowWindow(ConfigurationState.ConfigurationMode.FirstRun, ConfigurationState.ConfigurationOpenReason.Explicit, LicenseStatus.Expired, sender);
            _closePopupWindow(sender);
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
