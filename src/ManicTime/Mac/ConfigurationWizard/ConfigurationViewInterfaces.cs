using System;
using AppKit;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

#nullable enable

namespace ManicTime.Mac.ConfigurationWizard {
	public interface IConfigurationViewCommandInvoker {
		void SetInvokeCommands (global::System.Action<bool> setIsRefreshing, ref global::System.EventHandler onTaskCancel, global::System.Action<global::System.Action<global::AppKit.NSButton>> invokeNextCommand, global::System.Action<global::System.Action<global::AppKit.NSButton>> invokeCancelCommand);
		bool OverridesNextCommand { get; }
	}
	public interface IOverrideResponseAction {
		global::ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard.ConfigurationResponseAction? CustomResponseAction { get; }
	}
}
#nullable disable
