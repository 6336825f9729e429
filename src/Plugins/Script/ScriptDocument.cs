/*
 * Serves document lookups from scripts. The constructor loads scripts from the assembly folder
 * into the static ScriptDocumentProvider, and GetDocument answers from that shared state.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Script {
  [DocumentRetreiver (DocumentCacheOption = DocumentCacheOption.Folder, CallOrder = 2)]
  public class ScriptDocument : IDocumentRetreiver {
    public ScriptDocument (string assemblyDir) {
      ScriptDocumentProvider.LoadScripts (assemblyDir);
    }

    public DocumentInfo GetDocument (ApplicationInfo application) {
      return ScriptDocumentProvider.GetDocument (application);
    }
  }

  /// <summary>
  /// Pairs a retrieved document with a flag marking it private. Both values are fixed at
  /// construction.
  /// </summary>
  public class DocumentData {
    public DocumentInfo DocumentInfo { get; }

    public bool IsPrivate { get; }

    public DocumentData(DocumentInfo documentInfo, bool isPrivate) {
      DocumentInfo = documentInfo;
      IsPrivate = isPrivate;
    }
  }
}
