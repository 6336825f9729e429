/*
 * Drives the wizard page where the user picks a configuration source: cloud (Web), local or
 * server. ConfigureAsync asks the ConfigurationService for the page's state, buttons and action,
 * and keeps the returned preferences; when they say Skip, the predetermined source is recorded and
 * no page is shown. ViewWillAppear then sets the labels and button states from those preferences,
 * so ConfigureAsync must run first. A click on an option records the source and, through the
 * callback handed to SetInvokeCommands, clicks the wizard's Next button. ConfirmAsync finally
 * passes the recorded source back to the service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;

namespace ManicTime.Mac.ConfigurationWizard.ConfigurationSourceView
{
	[Register("ConfigurationSourceViewController")]
	public class ConfigurationSourceViewController :
		NSViewController,
		IConfigurationSourceConfigurationView,
		IConfigurationViewCommandInvoker
	{
		/// <summary>
		/// Assigned only by the constructor that takes a service; the handle and coder constructors
		/// leave it unassigned.
		/// </summary>
		readonly ConfigurationService _configurationService;
		/// <summary>
		/// Stays null until a button click or a skipped page sets it; ConfirmAsync reads its Value,
		/// so one of these must happen first.
		/// </summary>
		ConfigurationSource? _configurationSource;
		ConfigurationSourceViewPreferences _preferences;
		/// <summary>
		/// Supplied by SetInvokeCommands; when it is null, a click records the source but nothing
		/// advances the wizard.
		/// </summary>
		Action<Action<NSButton>>? _invokeNextCommand;

		#region Constructors
		// Called when created from unmanaged code
		public ConfigurationSourceViewController(IntPtr handle) : base(handle) => Initialize();

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public ConfigurationSourceViewController(NSCoder coder) : base(coder) => Initialize();

		// Call to load from the XIB/NIB file
		public ConfigurationSourceViewController(ConfigurationService configurationService)
			: base(nameof(ConfigurationSourceView), NSBundle.MainBundle) {
			_configurationService = configurationService;

			Initialize();
		}
		#endregion

		#region Methods
		void Initialize() {
		}
		#endregion

		#region Properties
		public new ConfigurationSourceView View => (ConfigurationSourceView)base.View;
		#endregion

		#region Outlets
		[Outlet]
		NSButton btnCloudOption { get; set; }

		[Outlet]
		NSButton btnLocalOption { get; set; }

		[Outlet]
		NSButton btnServerOption { get; set; }

		[Outlet]
		NSTextField lblDescription { get; set; }

		[Outlet]
		NSTextField lblTitle { get; set; }

		void ReleaseDesignerOutlets() {
			if(lblTitle != null) {
				lblTitle.Dispose();
				lblTitle = null;
			}

			if(lblDescription != null) {
				lblDescription.Dispose();
				lblDescription = null;
			}

			if(btnCloudOption != null) {
				btnCloudOption.Dispose();
				btnCloudOption = null;
			}

			if(btnLocalOption != null) {
				btnLocalOption.Dispose();
				btnLocalOption = null;
			}

			if(btnServerOption != null) {
				btnServerOption.Dispose();
				btnServerOption = null;
			}
		}
		#endregion

		public async Task<ViewConfigurationResult> ConfigureAsync(
			ConfigurationState state,
			CancellationToken cancellationToken) {
			(ConfigurationState configurationState, ConfigurationButtons buttons, ConfigurationResponseAction action) =
				_configurationService.ConfigureConfigurationSourceView(state);

			// Kept in a field because ViewWillAppear reads the context and disable flags from it
			// later.
			_preferences = configurationState.ConfigurationSourceViewPreferences;

			// A skipped page still records a source, so ConfirmAsync has a value to confirm even
			// though the user never saw the buttons.
			if(_preferences.Skip) {
				_configurationSource = _preferences.PredeterminedConfigurationSource;
				return ViewConfigurationResult.Skip;
			}

			return ViewConfigurationResult.LoadWithConfiguration(buttons, action);
		}

		public override void ViewWillAppear() {
			base.ViewWillAppear();

			(string title, string description) = _preferences.Context switch {
				ConfigurationSourceViewPreferences.ConfigurationSourceContext.FirstTime
					=> ("Let's get started", "To start using ManicTime, please choose one of the following options:"),
				ConfigurationSourceViewPreferences.ConfigurationSourceContext.TrialEnded
					=> ("Trial has ended", "To continue using ManicTime, please choose one of the following options:"),
				_ => ("Choose how to use ManicTime", "To continue using ManicTime, please choose one of the following options:")
			};

			// The title comes from the context: FirstTime and TrialEnded each get their own
			// wording, and any other context falls back to a general prompt.
			lblTitle.StringValue = title;
			lblTitle.Font = NSFont.LabelFontOfSize(16);
			lblDescription.StringValue = description;

			// Each disable flag is inverted: for example, DisableServerSourceOption = true leaves
			// the server button enabled = false.
			btnCloudOption.Enabled = !_preferences.DisableCloudSourceOption;
			btnServerOption.Enabled = !_preferences.DisableServerSourceOption;
			btnLocalOption.Enabled = !_preferences.DisableLocalSourceOption;

			// Handlers are attached on every appearance and detached in ViewWillDisappear, so a
			// page shown twice does not fire twice per click.
			btnCloudOption.Activated += BtnCloudOptionOnActivated;
			btnLocalOption.Activated += BtnLocalOptionOnActivated;
			btnServerOption.Activated += BtnServerOptionOnActivated;
		}

		public override void ViewWillDisappear() {
			base.ViewWillDisappear();

			btnCloudOption.Activated -= BtnCloudOptionOnActivated;
			btnLocalOption.Activated -= BtnLocalOptionOnActivated;
			btnServerOption.Activated -= BtnServerOptionOnActivated;
		}

		void BtnCloudOptionOnActivated(object? sender, EventArgs e)
			=> OnSetConfigurationSource(ConfigurationSource.Web);
		void BtnLocalOptionOnActivated(object? sender, EventArgs e)
			=> OnSetConfigurationSource(ConfigurationSource.Local);
		void BtnServerOptionOnActivated(object? sender, EventArgs e)
			=> OnSetConfigurationSource(ConfigurationSource.Server);

		void OnSetConfigurationSource(ConfigurationSource configurationSource) {
			_configurationSource = configurationSource;
			// The callback receives the wizard's Next button. It enables the button before
			// clicking it, so a choice advances the wizard even if Next was disabled.
			_invokeNextCommand?.Invoke(button => {
				button.Enabled = true;
				button.PerformClick(this);
			});
		}

		/// <summary>
		/// Runs synchronously and wraps the service's result in a completed task.
		/// </summary>
		public Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
			=> Task.FromResult(_configurationService.ConfirmConfigurationSourceView(state, _configurationSource!.Value));

		/// <summary>
		/// Only the next-command callback is kept; the refresh, cancel-event and cancel-command
		/// arguments go unused.
		/// </summary>
		public void SetInvokeCommands(
			Action<bool> setIsRefreshing,
			ref EventHandler onTaskCancel,
			Action<Action<NSButton>> invokeNextCommand,
			Action<Action<NSButton>> invokeCancelCommand) => _invokeNextCommand = invokeNextCommand;

		public bool OverridesNextCommand => true;
	}
}
