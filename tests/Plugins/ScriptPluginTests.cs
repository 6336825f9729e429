/*
 * Tests the script plug-in, which runs an executable shell script named after a process from the
 * Scripts folder and reads the lines it prints. The first line gives the document name, the second
 * its path or URL, and a third line "private" marks the application Private. A missing script, a
 * nonzero exit or empty output gives no document and Normal status. ScriptStatusProvider takes no
 * folder and sees the scripts of the ScriptDocument created just before it. Each test uses its own
 * temporary directory, which Dispose deletes.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Script;

namespace Tests.Plugins;

// The plug-in keeps its scripts in a static provider, so all its tests are in this one class.
public class ScriptPluginTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private void WriteScript(string process, string body)
    {
        // The Scripts folder is created on the first call and reused on later ones.
        var path = Path.Combine(Directory.CreateDirectory(Path.Combine(_dir, "Scripts")).FullName, process + ".sh");
        File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
        // The user read, write and execute bits let the script run directly through its /bin/sh
        // line.
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }

    [Fact]
    public void ScriptGivesTheDocumentAndCanMarkItsApplicationPrivate()
    {
        WriteScript("Editor", "printf 'notes.txt\\n/home/me/notes.txt\\n'");
        WriteScript("Chat", "printf 'Chats\\nmessages://\\nprivate\\n'");
        var retriever = new ScriptDocument(_dir);
        var status = new ScriptStatusProvider();

        var document = retriever.GetDocument(new ApplicationInfo("Editor"));

        Assert.Equal(("notes.txt", "/home/me/notes.txt"), (document.Name, document.PathOrUrl));
        Assert.Equal(ApplicationStatus.Normal, status.GetApplicationStatus(new ActiveProcess("Editor"), 0));
        Assert.Equal(ApplicationStatus.Private, status.GetApplicationStatus(new ActiveProcess("Chat"), 0));
    }

    [Theory]
    [InlineData("Browser")] // no script for this process
    [InlineData("Editor")] // its script fails
    [InlineData("Viewer")] // its script prints nothing
    public void NoDocumentAndNormalWithoutAWorkingScript(string process)
    {
        // Editor prints valid lines but exits with 3, so its output is not used. Viewer exits 0
        // but prints nothing.
        WriteScript("Editor", "printf 'notes.txt\\n/home/me/notes.txt\\nprivate\\n'; exit 3");
        WriteScript("Viewer", "true");
        var retriever = new ScriptDocument(_dir);

        Assert.Null(retriever.GetDocument(new ApplicationInfo(process)));
        Assert.Equal(ApplicationStatus.Normal, new ScriptStatusProvider().GetApplicationStatus(new ActiveProcess(process), 0));
    }
}
