/*
 * Reports an application as Private when ScriptDocumentProvider flags its process name, otherwise
 * Normal, so the result is never null.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Script {
  public class ScriptStatusProvider : IApplicationStatusProvider {
    public ApplicationStatus? GetApplicationStatus (ActiveProcess process, nint windowHandle) {
      return ScriptDocumentProvider.IsPrivate (process.ProcessName) ? ApplicationStatus.Private : ApplicationStatus.Normal;
    }
  }
}
