/*
 * An extension that maps a LicenseError to the message shown to the user. Only CannotActivate and
 * TemporaryLicenseExpired have text; any other value throws ArgumentOutOfRangeException.
 */
using ManicTime.Client.Licensing;
using System;

namespace ManicTime.Mac.ConfigurationWizard.LocalLicenseView;

public static class LocalLicenseViewHelper
{
	public static string GetLicenseErrorText(this LicenseError licenseError)
	{
		if (licenseError == LicenseError.CannotActivate)
		{
			return "Invalid license key or name.";
		}
		if (licenseError == LicenseError.TemporaryLicenseExpired)
		{
			return "Your license for free professional version upgrades has expired. Please renew your license.";
		}
		throw new ArgumentOutOfRangeException("licenseError", licenseError, null);
	}
}
