using System;
using AppKit;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

#nullable enable

namespace ManicTime.Mac.ConfigurationWizard {
	public interface IConfigurationViewCommandInvoker {
		/// <summary>
		/// onTaskCancel is passed by ref so the page can subscribe to the shell's cancel event
		/// itself.
		/// </summary>
		void SetInvokeCommands (Action<bool> setIsRefreshing, ref EventHandler onTaskCancel, Action<Action<NSButton>> invokeNextCommand, Action<Action<NSButton>> invokeCancelCommand);
		bool OverridesNextCommand { get; }
	}
	public interface IOverrideResponseAction {
		ConfigurationResponseAction? CustomResponseAction { get; }
	}
}
#nullable disable
