/*
 * Starts the Mac client in-process, the way its AppDelegate launches, inside a new temporary HOME
 * so each App has its own data folder, and captures everything the text Screen prints. The
 * constructor writes the optional deployment and user settings files. It can also save a trial
 * license through a separately built container. It then installs an AppKit synchronization context
 * and calls DidFinishLaunching. Tests drive the app with Run, poll with Until and resolve services
 * from the delegate's container. Dispose closes the windows and points Screen output back at the
 * console.
 */
using AppKit;
using Autofac;
using Foundation;
using ManicTime.Client.Licensing;
using ManicTime.Mac;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Tests.Mac;

// The Mac client started as MainMenu.xib's AppDelegate starts it, in a HOME of its own; the screen's text is kept.
public sealed class App : IDisposable
{
    private readonly StringWriter _screen = new();

    public App(bool licensed = true, string? deployment = null, string? user = null)
    {
        // HOME is set for the whole process, so DataDir and every later path lookup fall under
        // this new folder.
        Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("mac-").FullName);
        DataDir = Path.Combine(Environment.GetEnvironmentVariable("HOME")!, "Library", "Application Support", "ManicTime");
        Directory.CreateDirectory(Path.Combine(DataDir, "Settings"));
        if (deployment != null)
            File.WriteAllText(Path.Combine(DataDir, "DeploymentSettings.json"), deployment);
        if (user != null)
            File.WriteAllText(Path.Combine(DataDir, "Settings", "settings.json"), user);
        if (licensed)
        {
            // A throwaway container with a no-op exit action saves the trial into the new HOME
            // before the real delegate starts, so launch finds a license.
            var lu = AppDelegate.BuildContainer(() => { }).Resolve<ILU>();
            lu.Save(lu.Create(CreateLicense.Trial));
        }
        Screen.Output = _screen;
        // Code that posts back to the UI thread runs through the AppKit context set here.
        SynchronizationContext.SetSynchronizationContext(new AppKitSynchronizationContext());
        NSApplication.SharedApplication.Delegate = Delegate = new AppDelegate();
        Delegate.DidFinishLaunching(new NSNotification());
    }

    public AppDelegate Delegate { get; }

    public string DataDir { get; }

    public T Get<T>() where T : notnull => Delegate.Container.Resolve<T>();

    public string? Setting(string path) => Get<GlobalAppSettings>().GetSnapshot().Get(path);

    public string Text => _screen.ToString();

    // Runs the commands on the screen; returns what they printed.
    public string Run(params string[] commands)
    {
        // Remembering where the text ends makes Run return only what these commands printed. A
        // failed command's assert message shows that same output.
        var start = Text.Length;
        foreach (var command in commands)
            Assert.True(Screen.Execute(command), command + ": " + Text[start..]);
        return Text[start..];
    }

    public static void Until(Func<bool> condition)
    {
        // Checks up to 100 times, 100 ms apart (about 10 seconds), then fails with "timed out".
        for (var i = 0; !condition(); i++)
        {
            Assert.True(i < 100, "timed out");
            Thread.Sleep(100);
        }
    }

    public void Dispose()
    {
        foreach (var window in NSApplication.SharedApplication.Windows)
            window.Close();
        // Later output no longer goes into this app's writer.
        Screen.Output = Console.Out;
    }
}
