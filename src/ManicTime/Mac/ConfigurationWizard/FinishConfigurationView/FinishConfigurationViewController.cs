/*
 * Controls the final wizard page. It loads FinishConfigurationView from the main bundle and asks
 * ConfigurationService to prepare the step. Depending on the result, it skips the page, shows it
 * with the returned buttons and response action, or reports a license error and cancels.
 * ConfirmAsync passes the state through unchanged. ConfigureAsync uses the service, which only the
 * constructor taking ConfigurationService sets.
 */
using AppKit;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ManicTime.Mac.ConfigurationWizard.LocalLicenseView;
using ObjCRuntime;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Mac.ConfigurationWizard.FinishConfigurationView;

[Register("FinishConfigurationViewController")]
public class FinishConfigurationViewController : NSViewController, IFinishConfigurationView, IConfigurationView
{
	private readonly ConfigurationService _configurationService;

	public new FinishConfigurationView View => (FinishConfigurationView)base.View;

	public FinishConfigurationViewController(nint handle) : base(handle)
	{
		Initialize();
	}

	[Export("initWithCoder:")]
	public FinishConfigurationViewController(NSCoder coder) : base(coder)
	{
		Initialize();
	}

	public FinishConfigurationViewController(ConfigurationService configurationService) : base("FinishConfigurationView", NSBundle.MainBundle)
	{
		_configurationService = configurationService;
		Initialize();
	}

	void Initialize()
	{
	}

	public override void ViewWillAppear()
	{
		base.ViewWillAppear();
		labelConfigurationResult.StringValue = "ManicTime configuration has successfully completed";
	}

	public async Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
	{
		// ConfigureAwait(false) lets the continuation run off the UI thread, so the message box
		// below is sent through InvokeOnMainThread.
		var (localState, buttons, responseAction) = await _configurationService.ConfigureFinishConfigurationViewAsync(state, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		if (localState.FinishViewPreferences.LicenseError.HasValue)
		{
			string errorMessage = LocalLicenseViewHelper.GetLicenseErrorText(localState.FinishViewPreferences.LicenseError.Value);
			InvokeOnMainThread(delegate
			{
				WindowHelper.ShowMessageBox("Invalid license", errorMessage);
			});
			// The license failure reaches the wizard as a cancellation tied to the caller's token,
			// after the message box has been requested on the main thread.
			throw new TaskCanceledException(errorMessage, null, cancellationToken);
		}
		// A Skip flag from the service's preferences wins; otherwise the page loads with the
		// service's buttons and response action.
		return localState.FinishViewPreferences.Skip ? ViewConfigurationResult.Skip : ViewConfigurationResult.LoadWithConfiguration(buttons, responseAction);
	}

	/// <summary>
	/// This page edits nothing, so the incoming state is returned as is.
	/// </summary>
	public Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
	{
		return Task.FromResult(state);
	}

	[Outlet]
	private NSTextField labelConfigurationResult { get; set; }

	/// <summary>
	/// Disposes the outlet's native wrapper and clears the reference; a null outlet is left
	/// untouched.
	/// </summary>
	private void ReleaseDesignerOutlets()
	{
		if (labelConfigurationResult != null)
		{
			labelConfigurationResult.Dispose();
			labelConfigurationResult = null;
		}
	}
}
