/*
 * Runs a macOS setup wizard page that shows the current local license and lets the user choose a
 * trial or professional license and enter a name and key. ConfigureAsync must run first: it gets
 * the page's preferences from the configuration service and either marks the page skipped, keeping
 * a predetermined license, or stores the preferences for ViewWillAppear to read. ViewWillAppear
 * lays out the controls from those preferences, attaches button handlers that ViewWillDisappear
 * removes, and records the selected license type. ConfirmAsync then reads the type and trimmed
 * text, builds a CreateLicense and passes it to the service, cancelling the step with a message
 * box when the service reports a license error.
 */
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.LocalLicenseView;
using ManicTime.Client.Licensing;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using System.ComponentModel;

namespace ManicTime.Mac.ConfigurationWizard.LocalLicenseView
{
	[Foundation.Register("LocalLicenseViewController")]
	public class LocalLicenseViewController : AppKit.NSViewController, ILocalLicenseConfigurationView
	{
		private readonly ConfigurationService _configurationService;
		private readonly ILU _lu;

		/// <summary>
		/// Set only on the skip path of ConfigureAsync; when non-null, ConfirmAsync uses it instead
		/// of anything typed into the view.
		/// </summary>
		private CreateLicense? _predeterminedLicense;
		/// <summary>
		/// Assigned by ConfigureAsync on the non-skip path and read without a null check in
		/// ViewWillAppear, so ConfigureAsync has to run before the view appears.
		/// </summary>
		private LocalLicenseViewPreferences _preferences = null!;
		/// <summary>
		/// Holds the last type passed to OnLicenseTypeSelected; GetLicenseFromView reads it when
		/// the page is confirmed.
		/// </summary>
		private LicenseType _selectedLicenseType;

		#region Constructors
		// Called when created from unmanaged code
		public LocalLicenseViewController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Foundation.Export("initWithCoder:")]
		public LocalLicenseViewController(Foundation.NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Call to load from the XIB/NIB file
		public LocalLicenseViewController(
			ConfigurationService configurationService,
			ILU lu) : base("LocalLicenseView", Foundation.NSBundle.MainBundle)
		{
			_configurationService = configurationService;
			_lu = lu;
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
		}
		#endregion

		//strongly typed view accessor
		public new LocalLicenseView View
		{
			// The cast throws InvalidCastException if the loaded view is not a LocalLicenseView.
			get
			{
				return (LocalLicenseView)base.View;
			}
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();

			// Starts in a read-only state: the status banner and key field are hidden and the name
			// cannot be edited. The banner is shown again below when a message applies, and
			// OnEnterNewProfessionalLicense reverses the other changes.
			labelStatus.Hidden = true;

			tbLicenseName.Editable = false;
			labelLicenseKey.Hidden = tbLicenseKey.Hidden = true;
			btnEnterLicense.Hidden = false;
			// Handlers are attached each time the view appears and removed in ViewWillDisappear,
			// so every appearance has exactly one subscription.
			btnEnterLicense.Activated += BtnEnterLicenseOnActivated;
			var action = new ObjCRuntime.Selector("licenseType");
			rbTrial.Action = action;
			rbProfessional.Action = action;
			rbTrial.Activated += LicenseTypeActivated;
			rbProfessional.Activated += LicenseTypeActivated;
			// Tab moves between the name and key fields in both directions.
			tbLicenseName.NextKeyView = tbLicenseKey;
			tbLicenseKey.NextKeyView = tbLicenseName;

			var license = _preferences.License;
			// With no stored license, a trial license from _lu.Create fills the controls. The
			// radio selection further down still defaults to Professional in that case.
			var defaultLicense = license ?? _lu.Create(CreateLicense.Trial);

			// Set status text message
			string? statusMessage = null;
			// Message values without a case leave statusMessage null, so the banner stays hidden.
			switch (_preferences.Message)
			{
				case LocalLicenseViewPreferences.LocalLicenseMessage.LicenseIsSetInDeploymentFile:
					statusMessage = "License is set in deployment file and can't be changed here.";
					break;
				case LocalLicenseViewPreferences.LocalLicenseMessage.LicenseOnServerCantBeChanged:
					statusMessage = "License is set on server and can't be changed here.";
					break;
				case LocalLicenseViewPreferences.LocalLicenseMessage.LicenseOnServerIsNotConfigured:
					statusMessage = "License on the server is not configured.";
					break;
				case LocalLicenseViewPreferences.LocalLicenseMessage.LicenseOnServerIsInvalid:
					statusMessage = "License on the server is invalid.";
					break;
				case LocalLicenseViewPreferences.LocalLicenseMessage.TrialWillExpireSoon:
					statusMessage = "Your trial license will soon expire!";
					break;
				case LocalLicenseViewPreferences.LocalLicenseMessage.ProfessionalLicenseHasExpired:
					statusMessage = "Your license for professional version upgrades has expired. " +
									"Please renew your license. " +
									"License is set on the server, you can change it on the server under " +
									"Administration, License.";
					break;
			}
			// Show message
			if (!string.IsNullOrEmpty(statusMessage))
			{
				labelStatus.DrawsBackground = true;
				labelStatus.BackgroundColor = AppKit.NSColor.Orange;
				labelStatus.TextColor = AppKit.NSColor.White;
				labelStatus.Hidden = false;
				labelStatus.StringValue = statusMessage;

				// Shifts the box's Y origin by the banner's height and keeps its size, making room
				// for the banner.
				viewBox.Frame = new CoreGraphics.CGRect(
					viewBox.Frame.X,
					viewBox.Frame.Y - labelStatus.Frame.Height,
					viewBox.Frame.Width,
					viewBox.Frame.Height);
			}

			// Set trial or professional license
			switch (defaultLicense.LicenseType)
			{
				case LicenseType.Trial:
					// Only the trial title shows a count, e.g. "Trial (Days left: 5)". A
					// professional license fills the name and key fields instead.
					rbTrial.StringValue = $"Trial (Days left: {defaultLicense.TrialDaysLeft})";
					break;
				case LicenseType.Professional:
					tbLicenseName.StringValue = defaultLicense.Name;
					tbLicenseKey.StringValue = defaultLicense.LicenseKey;
					break;
			}
			btnEnterLicense.Enabled = tbLicenseKey.Enabled = rbProfessional.Enabled = _preferences.CanChangeLicense;
			// Trial can be selected only while days remain, so an expired trial with 0 days left
			// cannot be chosen again.
			rbTrial.Enabled = _preferences.CanChangeLicense && defaultLicense.TrialDaysLeft > 0;

			var selectedType = license?.LicenseType ?? LicenseType.Professional;
			var enterNewLicense = false;
			string? name = null;
			switch (selectedType)
			{
				case LicenseType.Trial:
					// A trial with days left stays on Trial. At 0 days the page falls back to
					// Professional with empty entry fields.
					if (defaultLicense.TrialDaysLeft > 0)
					{
						rbTrial.PerformClick(this);
						enterNewLicense = true;
					}
					else
					{
						rbProfessional.PerformClick(this);
						enterNewLicense = true;
						selectedType = LicenseType.Professional;
					}

					break;
				case LicenseType.Professional:
					name = _preferences.License?.Name;
					rbProfessional.PerformClick(this);
					// The entry fields open for a professional license only when the stored one is
					// invalid and the license may be changed. The stored name is then prefilled,
					// and focus moves to the key field.
					enterNewLicense = !_preferences.IsLicenseValid && _preferences.CanChangeLicense;
					break;
				default:
					rbProfessional.PerformClick(this);
					enterNewLicense = true;
					selectedType = LicenseType.Professional;
					break;
			}

			if (enterNewLicense)
			{
				OnEnterNewProfessionalLicense(name);
			}
			// Sets the enabled state and _selectedLicenseType from selectedType, whatever the
			// simulated clicks above did. For Trial it disables the fields that
			// OnEnterNewProfessionalLicense just opened.
			OnLicenseTypeSelected(selectedType);
		}

		private void LicenseTypeActivated(object? a, EventArgs b)
		{
			// Only a sender with the identifier "rb_trial" selects Trial. Any other sender,
			// including a null one, selects Professional.
			switch ((a as AppKit.NSButton)?.Identifier)
			{
				case "rb_trial":
					OnLicenseTypeSelected(LicenseType.Trial);
					break;
				default:
					OnLicenseTypeSelected(LicenseType.Professional);
					break;
			}
		}

		private void BtnEnterLicenseOnActivated(object? a, EventArgs b)
		{
			OnEnterNewProfessionalLicense(_preferences.License?.Name);
		}

		private void OnEnterNewProfessionalLicense(string? name = null)
		{
			tbLicenseName.Editable = true;
			labelLicenseKey.Hidden = tbLicenseKey.Hidden = false;
			btnEnterLicense.Hidden = true;
			// A null name gives an empty name field. The key is always cleared, so the user has to
			// type it again.
			tbLicenseName.StringValue = name ?? string.Empty;
			tbLicenseKey.StringValue = string.Empty;

			// Focus goes to the key field only when a name was prefilled.
			if (name != null)
			{
				tbLicenseKey.BecomeFirstResponder();
			}
		}

		private void OnLicenseTypeSelected(LicenseType selectedType)
		{
			switch (selectedType)
			{
				case LicenseType.Trial:
					tbLicenseName.Enabled = tbLicenseKey.Enabled = btnEnterLicense.Enabled = false;
					break;
				case LicenseType.Professional:
				// The enum value after Professional gets the same enabled state as Professional.
				case LicenseType.Professional + 1:
					tbLicenseName.Enabled = tbLicenseKey.Enabled = btnEnterLicense.Enabled = _preferences.CanChangeLicense;
					break;
			}

			_selectedLicenseType = selectedType;
		}

		public override void ViewWillDisappear()
		{
			// Detaches the handlers attached in ViewWillAppear before the base class runs.
			rbTrial.Activated -= LicenseTypeActivated;
			rbProfessional.Activated -= LicenseTypeActivated;
			btnEnterLicense.Activated -= BtnEnterLicenseOnActivated;
			base.ViewWillDisappear();
		}

		public Task<ViewConfigurationResult> ConfigureAsync(
			ConfigurationState state,
			CancellationToken cancellationToken)
		{
			var (newState, buttons, responseAction) =
				_configurationService.ConfigureLocalLicenseView(state);

			// On skip, only the predetermined license is kept. _preferences is not assigned, so
			// the view is never set up from this state.
			if (newState.LocalLicenseViewPreferences.Skip)
			{
				_predeterminedLicense = newState.LocalLicenseViewPreferences.PredeterminedLicense;
				return Task.FromResult(ViewConfigurationResult.Skip);
			}
			else
			{
				_preferences = newState.LocalLicenseViewPreferences;
				return Task.FromResult(ViewConfigurationResult.LoadWithConfiguration(buttons, responseAction));
			}
		}

		[Foundation.Outlet]
		private AppKit.NSButton? btnEnterLicense { get; set; }

		[Foundation.Outlet]
		private AppKit.NSTextField? labelLicenseKey { get; set; }

		[Foundation.Outlet]
		private AppKit.NSTextField? labelLicenseName { get; set; }

		[Foundation.Outlet]
		private AppKit.NSTextField? labelStatus { get; set; }

		[Foundation.Outlet]
		private AppKit.NSMatrix? mtxLicenseType { get; set; }

		[Foundation.Outlet]
		private AppKit.NSButton? rbProfessional { get; set; }

		[Foundation.Outlet]
		private AppKit.NSButton? rbTrial { get; set; }

		[Foundation.Outlet]
		private AppKit.NSTextField? tbLicenseKey { get; set; }

		[Foundation.Outlet]
		private AppKit.NSTextField? tbLicenseName { get; set; }

		[Foundation.Outlet]
		private AppKit.NSBox? viewBox { get; set; }

		/// <summary>
		/// Disposes each outlet that is set and clears it, so a second call does nothing.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (btnEnterLicense != null)
			{
				btnEnterLicense.Dispose();
				btnEnterLicense = null;
			}

			if (labelLicenseKey != null)
			{
				labelLicenseKey.Dispose();
				labelLicenseKey = null;
			}

			if (labelLicenseName != null)
			{
				labelLicenseName.Dispose();
				labelLicenseName = null;
			}

			if (labelStatus != null)
			{
				labelStatus.Dispose();
				labelStatus = null;
			}

			if (mtxLicenseType != null)
			{
				mtxLicenseType.Dispose();
				mtxLicenseType = null;
			}

			if (rbProfessional != null)
			{
				rbProfessional.Dispose();
				rbProfessional = null;
			}

			if (rbTrial != null)
			{
				rbTrial.Dispose();
				rbTrial = null;
			}

			if (tbLicenseKey != null)
			{
				tbLicenseKey.Dispose();
				tbLicenseKey = null;
			}

			if (tbLicenseName != null)
			{
				tbLicenseName.Dispose();
				tbLicenseName = null;
			}

			if (viewBox != null)
			{
				viewBox.Dispose();
				viewBox = null;
			}
		}

		public Task<ConfigurationState> ConfirmAsync(
			ConfigurationState state,
			CancellationToken cancellationToken)
		{
			var (licenseType, name, key) = GetLicenseFromView();
			// A predetermined license from the skip path takes priority over the view's contents.
			var license = _predeterminedLicense != null
				? GetCreateLicense(_predeterminedLicense.Type, _predeterminedLicense.Name, _predeterminedLicense.Key)
				: GetCreateLicense(licenseType, name, key);

			if (license == null)
			{
				// A missing license cancels the step instead of returning a state.
				throw new TaskCanceledException(null, null, cancellationToken);
			}

			var (confirmedState, licenseError) = _configurationService
				.ConfirmLocalLicenseView(state, license);

			if (licenseError != null)
			{
				// The message box is shown through InvokeOnMainThread because this method may run
				// off the UI thread. The exception that follows stops confirmation, so the caller
				// gets no new state.
				InvokeOnMainThread(
					() =>
					{
						WindowHelper.ShowMessageBox(
							"Invalid license",
							LocalLicenseViewHelper.GetLicenseErrorText(licenseError.Value));
					});
				throw new TaskCanceledException(null, null, cancellationToken);
			}

			return Task.FromResult(confirmedState);
		}

		private (LicenseType licenseType, string? name, string? key) GetLicenseFromView()
		{
			var licenseType = _selectedLicenseType;
			string? licenseName = null;
			string? licenseKey = null;
			// The controls are read on the main thread. InvokeOnMainThread waits for the delegate,
			// so the locals are set before the tuple is returned. The type comes from the field
			// and needs no UI access.
			InvokeOnMainThread(
				() =>
				{
					licenseName = tbLicenseName?.StringValue?.Trim();
					licenseKey = tbLicenseKey?.StringValue?.Trim();
				});
			return (licenseType, licenseName, licenseKey);
		}

		/// <summary>
		/// Trial ignores the name and key. Professional passes both through unchanged, possibly
		/// empty or null, with null as the fourth argument. Any other value, including the one
		/// after Professional, throws ArgumentOutOfRangeException.
		/// </summary>
		private CreateLicense GetCreateLicense(LicenseType licenseType, string? name, string? key)
		{
			switch (licenseType)
			{
				case LicenseType.Trial:
					return CreateLicense.Trial;
				case LicenseType.Professional:
					return new CreateLicense(licenseType, name, key, null);
				default:
					throw new ArgumentOutOfRangeException(nameof(licenseType), licenseType, null);
			}
		}
	}
}
