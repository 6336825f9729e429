// WARNING
//
// This file has been generated automatically by Rider IDE
//   to store outlets and actions made in Xcode.
//
// If it is removed, they will no longer be available in Xcode.

using System.CodeDom.Compiler;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.CloudCredentialsView
{
	[Register ("CloudCredentialsView")]
	partial class CloudCredentialsView
	{
	}
}
