using System.Diagnostics;
using AppKit;
using ManicTime.Client.Licensing;
using Tests.Client;
using Tests.Mac;

namespace Tests.Wizard;

// The wizard's shell and real pages in the Mac client, driven on its text screen, under the stand-in server.
[Collection("ObservableClock")]
public class WizardPageTests(StandInServer server) : IClassFixture<StandInServer>
{
    /// <summary>
    /// Printed when the wizard shell window closes; most scripts wait on it as their last step.
    /// </summary>
    private const string Closed = "== closed window ConfigurationWizardShellView";
    /// <summary>
    /// Shared opening: choose the server option, wait for the credentials page and fill in user
    /// name and password. Callers append the URL and later steps.
    /// </summary>
    private const string Server = "click btnServerOption=>[ServerCredentialsViewController]|type tbUserName user|type tbPassword password|";

    /// <summary>
    /// The triple-dollar raw string keeps the JSON's single and double braces literal, while
    /// {{{...}}} inserts the server URL and device name.
    /// </summary>
    private App Start(bool licensed = false, string device = "Laptop") => new(licensed, user:
        $$$"""{"webClient":{"licenseServiceUrl":"{{{server.Url}}}license/","cloudAuthority":"{{{server.Url}}}cloud"},"server":{"deviceName":"{{{device}}}"}}""");

    // Steps `command=>text it prints`; a command is retried until its target is on the screen and usable.
    private string Walk(App app, string script)
    {
        // Marks where this walk's output begins, so the returned text leaves out anything printed
        // earlier.
        var start = app.Text.Length;
        foreach (var step in script.Replace("URL", server.Url + "server").Split('|'))
        {
            // Only a step that splits into exactly two parts gets an expectation. Any other step
            // is used whole as the command with an empty expectation, which Contains matches at
            // once.
            var (command, expected) = step.Split("=>") is [var c, var e] ? (c, e) : (step, "");
            // The expected text is searched only in output printed after this step starts, so an
            // earlier copy of the same text cannot satisfy it.
            var from = app.Text.Length;
            // A step written as "=>text" runs no command and only waits.
            if (command.Length > 0)
                App.Until(() => Screen.Execute(command));
            App.Until(() => app.Text[from..].Contains(expected));
        }
        return app.Text[start..];
    }

    [Fact]
    public void LocalTrialAfterRefusedKeys()
    {
        using var app = Start();
        // The name and key are rejected and the alert is dismissed with answer 1. Both fields are
        // then cleared with a bare type and rejected again, after which the trial is picked. Once
        // the window closes, the popover shows the About item.
        var text = Walk(app, "click btnLocalOption=>[LocalLicenseViewController]|type tbLicenseName Jane|type tbLicenseKey K-1|" +
            "click btnPositive=>\"Invalid license key or name.\"|answer 1|type tbLicenseName|type tbLicenseKey|" +
            "click btnPositive=>\"Invalid license key or name.\"|answer 1|show=>[LocalLicenseViewController]|click rbTrial|" +
            "click btnPositive=>[FinishConfigurationViewController]|click btnPositive=>" + Closed + "|togglePopover:=>menuAbout");
        // Checks app.Text rather than the walk's text, so output printed before Walk began is
        // included.
        Assert.Contains("lblTitle: NSTextField \"Let's get started\"", app.Text);
        Assert.Contains("menuAbout: NSMenuItem \"About\"\n", text);
        Assert.Equal(LicenseType.Trial, app.Get<ILR>().Get()!.LicenseType);
    }

    [Fact]
    public void ServerCredentialsDevicePublishSettingsAndLicence()
    {
        using var app = Start();
        // The wrong password is refused and the dialog closed. Clicking Tags hides the tag-merge
        // warning and a second click brings it back. btnConfigureConnection returns to the
        // credentials page, where the password has to be typed again. Documents and Screenshots
        // are toggled, and because the server's license is invalid the trial is chosen.
        var text = Walk(app, Server + "type tbServerUrl URL|type tbPassword wrong|click btnPositive=>The server refused your sign-in|" +
            "click Close|type tbPassword password|click btnPositive=>[DeviceSelectionViewController]|" +
            "click btnPositive=>-: NSTextField \"Your tags will be merged with tags from the server\"\n|" +
            "click Tags|show=>from the server\" [hidden]|click Tags|click btnConfigureConnection=>[ServerCredentialsViewController]|" +
            "type tbPassword password|click btnPositive=>[DeviceSelectionViewController]|click btnPositive=>[PublishSettingsViewController]|" +
            "click Documents|click Screenshots|click btnPositive=>License on the server is invalid.|click rbTrial|" +
            "click btnPositive=>[FinishConfigurationViewController]|click btnPositive=>" + Closed + "|togglePopover:=>[SendNowViewController]");
        // After the return to the credentials page, the dump shows the password field empty while
        // URL and user name are kept.
        Assert.Contains("tbServerUrl: NSTextField \"" + server.Url + "server\"\n  tbUserName: NSTextField \"user\"\n  tbPassword: NSSecureTextField \"\"", text);
        // Spaces and newlines are stripped so the JSON array compares regardless of formatting.
        // With Documents toggled off, only Applications and Tags remain.
        Assert.Equal("""["ManicTime/Applications","ManicTime/Tags"]""", app.Setting("server.publishTimelines")!.Replace(" ", "").Replace("\n", ""));
        Assert.Equal("true", app.Setting("server.publishScreenshots"));
    }

    // Prompts of the device page: taking over a chosen device, this device already published, known without data.
    [Theory]
    [InlineData("Laptop", "click btnPositive=>[DeviceSelectionViewController]|click rbPublishAsExistingDevice|click btnPositive=>Are you sure|" +
        "answer 2|show=>[DeviceSelectionViewController]|click btnPositive=>Are you sure|answer 1=>[PublishSettingsViewController]", "env-1")]
    [InlineData("Office Mac", "click btnPositive=>is already published|answer 2|show=>[ServerCredentialsViewController]|" +
        "click btnPositive=>is already published|answer 1=>[PublishSettingsViewController]", "env-1")]
    [InlineData("Home Mac", "click btnPositive=>Server already knows this device|answer 1|show=>[ServerCredentialsViewController]", null)]
    public void DevicePrompts(string device, string script, string? environmentId)
    {
        using var app = Start(device: device);
        Walk(app, Server + "type tbServerUrl URL|" + script);
        // Only cases expecting an environment id finish the wizard with a trial so the settings
        // get saved. "[Finish" matches the finish page's name by its prefix.
        if (environmentId != null)
            Walk(app, "click btnPositive=>[LocalLicenseViewController]|click rbTrial|click btnPositive=>[Finish|click btnPositive=>" + Closed);
        // In the "Home Mac" case the walk returns to the credentials page and never finishes, so
        // no environment id is saved and the expected value is null.
        Assert.Equal(environmentId, app.Setting("server.environmentId"));
    }

    // A server that takes no Tags timeline: the publish page shows the others, with no tag-merge warning.
    [Fact]
    public void PublishSettingsWithoutTags()
    {
        // A second server, separate from the class fixture, whose seed text has the
        // "ManicTime/Tags" entry removed.
        using var noTags = new StandInServer(seed => seed.Replace("\"ManicTime/Tags\", ", ""));
        using var app = Start();
        var text = Walk(app, Server + $"type tbServerUrl {noTags.Url}server|click btnPositive=>[DeviceSelectionViewController]|" +
            "click btnPositive=>[PublishSettingsViewController]");
        // Documents is on by default and Screenshots off. The Tags checkbox and the merge warning
        // do not appear.
        Assert.Contains("-: NSButton \"Documents\" [on]\n  -: NSButton \"Screenshots\"\n", text);
    }

    // Each confirmation of a chosen device asks again, also after the step that took the first answer failed.
    [Fact]
    public void TakeoverAskedAgainAfterFailedStep()
    {
        // Not declared with using, because it is disposed partway through so that the following
        // server call fails.
        var lost = new StandInServer(seed => seed);
        using var app = Start();
        Walk(app, Server + $"type tbServerUrl {lost.Url}server|click btnPositive=>[DeviceSelectionViewController]|" +
            "click rbPublishAsExistingDevice|click btnPositive=>Are you sure");
        lost.Dispose();
        // Answer 1 confirms, but the step fails because the server is gone. Clicking Next must
        // then ask again, and answer 2 declines. The test has no assertion: it passes when each
        // awaited prompt appears.
        Walk(app, "answer 1|click btnPositive=>Are you sure|answer 2");
    }

    // The client's own run: the sign-in page waits for its dialog on a worker while the main loop shows it.
    [Fact]
    public void CloudSignInRefusedRetryThenCancel()
    {
        // The client runs with HOME set to this temporary folder, so its settings file is written
        // below it.
        var home = Directory.CreateTempSubdirectory("mac-").FullName;
        var settings = Directory.CreateDirectory(Path.Combine(home, "Library", "Application Support", "ManicTime", "Settings")).FullName;
        File.WriteAllText(Path.Combine(settings, "settings.json"), $$$"""{"webClient":{"cloudAuthority":"{{{server.Url}}}cloud"}}""");
        var start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "MacClient.dll")])
            { RedirectStandardInput = true, RedirectStandardOutput = true, Environment = { ["HOME"] = home } };
        using var client = Process.Start(start)!;
        // All commands are written at once and standard input is then closed. ReadToEnd blocks
        // until the client closes its output, which the final "== terminated" shows.
        client.StandardInput.Write("click btnCloudOption\nanswer 2\nanswer 1\nanswer 2\nshow\nclick btnNegative\nanswer 1\n");
        client.StandardInput.Close();
        var text = client.StandardOutput.ReadToEnd();
        // (?s) lets . span newlines. The pattern requires this order: answer 2, "Connection
        // failed" alert, answer 1, "License type not selected" alert, show with the web view's
        // access_denied URL (its ? escaped), answer 1, closed, terminated.
        Assert.Matches("""(?s)> answer 2.*== alert "Connection failed".*> answer 1.*== alert "License type not selected".*> show""" +
            """.*cloudWebView: WKWebView "http://localhost:4005/\?error=access_denied.*> answer 1.*""" + Closed + ".*== terminated", text);
    }

    // Opened from the popup, About and the configure-server view in their modes; Cancel, Exit or closing ends it.
    [Theory]
    [InlineData("OnChangeLicense:=>[LocalLicenseViewController]|click btnNegative", "Cancel")]
    [InlineData("click menuAbout=>AboutView|OnChangeLicense:=>[LocalLicenseViewController]|performClose:", "Ok")]
    [InlineData("OnConfigureServer:=>[ConfigurationSourceViewController]|" + Server + "click btnNegative", "Cancel")]
    [InlineData("OnConfigureServerClick:=>[ConfigurationSourceViewController]|click btnNegative", "Exit")]
    public void CancelClosesWizard(string script, string button)
    {
        // Starts licensed, so the trial checked at the end is the existing license that cancelling
        // leaves in place.
        using var app = Start(licensed: true);
        // Every script first opens the popover and ends waiting for the window to close.
        var text = Walk(app, "togglePopover:|" + script + "=>" + Closed);
        // The button label differs by how the wizard was opened: Cancel, Ok or Exit.
        Assert.Contains($"NSButton \"{button}\"", text);
        // Cancelling leaves no server id saved, even after credentials were typed.
        Assert.Null(app.Setting("server.id"));
        Assert.Equal(LicenseType.Trial, app.Get<ILR>().Get()!.LicenseType);
    }
}
