/*
 * Checks how the plug-in starts when no licence key can be accepted, through its command, the
 * licence dialog, the licence handler's own checks and a separate example host process. No dialog
 * appears on screen. AsTheUser sets a one-shot HeadlessPlatform.ShowingModal callback that clicks
 * and types in the dialog, and the test then asserts on what it captured. Because RhinoSession
 * points HOME at a temporary folder, no stored licence is found.
 */
using System.Diagnostics;
using Eto.Forms;
using Rhino;
using Rhino.UI;
using Xunit;

namespace RhinoAiMCP.Tests;

/// <summary>The plug-in's start in "Rhino": its command, the licence check and the licence dialog. Every key is refused here.</summary>
[Collection("Rhino")]
public class StartTests
{
    /// <summary>
    /// Single throws unless exactly one button carries that text.
    /// </summary>
    private static Button ButtonNamed(Dialog dialog, string text) => dialog.Children.OfType<Button>().Single(button => button.Text == text);

    /// <summary>Runs the dialog's user for the next modal dialog, and for that one only.</summary>
    private static void AsTheUser(Action<Dialog> user)
        => HeadlessPlatform.ShowingModal = dialog => { HeadlessPlatform.ShowingModal = null; user(dialog); };

    [Fact]
    public void CommandWithoutLicenceShowsTheDialogAndStartsNoServer()
    {
        string shownTitle = null;
        // Cancelling the dialog the command opens lets the command go on to its refusal message.
        AsTheUser(dialog => { shownTitle = dialog.Title; ButtonNamed(dialog, "Cancel").PerformClick(); });
        var output = new StringWriter();
        TextWriter console = Console.Out;
        // Output is captured to read the plug-in's messages, and restored in finally so a failing
        // assertion doesn't leave later tests writing into this buffer.
        Console.SetOut(output);
        try { Assert.True(RhinoApp.RunScript("RhinoAiMCP", false)); }
        finally { Console.SetOut(console); }

        Assert.Equal("RhinoAiMCP V2 – License Required", shownTitle);
        Assert.Contains("🔑 Checking RhinoAiMCP V2 license...", output.ToString());
        Assert.Contains("❌ RhinoAiMCP V2 requires a valid lifetime license. Server not started.", output.ToString());
        Assert.False(LicenseHandler.IsValidatedThisSession);
    }

    [Fact]
    public void LicenceDialogAsksForAKeyAndShowsItsRefusal()
    {
        string emptyStatus = null, refusedStatus = null, boxAfterRefusal = null;
        AsTheUser(dialog =>
        {
            TextBox box = dialog.Children.OfType<TextBox>().Single();
            Label status = dialog.Children.OfType<Label>().Last();
            Button activate = ButtonNamed(dialog, "Activate");

            // With the box still empty, Activate is refused with a prompt for a key.
            activate.PerformClick();
            emptyStatus = status.Text;

            box.Text = "RAIMCP-0000-0000";
            activate.PerformClick();
            // Validating a typed key completes later, so the test waits up to 30 seconds for
            // Activate to be enabled again and a status to appear before reading it.
            Assert.True(SpinWait.SpinUntil(() => activate.Enabled && status.Text != "", TimeSpan.FromSeconds(30)));
            refusedStatus = status.Text;
            // The box is read after the refusal and is expected to have been cleared.
            boxAfterRefusal = box.Text;

            ButtonNamed(dialog, "Cancel").PerformClick();
        });

        // Cancelling makes ShowPrompt return false, and the status shown on refusal must be the
        // handler's LastError.
        Assert.False(LicenseDialog.ShowPrompt());
        Assert.Equal("Please enter a license key.", emptyStatus);
        Assert.NotNull(LicenseHandler.LastError);
        Assert.Equal(LicenseHandler.LastError, refusedStatus);
        Assert.Equal("", boxAfterRefusal);
        Assert.False(LicenseHandler.IsValidatedThisSession);
    }

    [Fact]
    public async Task LicenceHandlerRefusesAnEmptyKeyAndAMissingStoredKey()
    {
        // A whitespace-only key is rejected as empty; with the temporary HOME nothing is stored,
        // so the stored-licence check fails as well.
        Assert.False(await LicenseHandler.ValidateAndSaveLicenseAsync("   "));
        Assert.Equal("License key is empty.", LicenseHandler.LastError);

        Assert.Null(LicenseHandler.GetStoredLicense());
        Assert.False(await LicenseHandler.ValidateStoredLicenseAsync());
        Assert.Equal("No license found.", LicenseHandler.LastError);
    }

    [Fact]
    public void ExampleHostReportsAnUnknownCommandAndGoesOn()
    {
        // The host inherits this run's HOME, a temporary folder.
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using Process host = Process.Start(start);
        // Input: a misspelt command, the plug-in command, Exit, then the command again; closing
        // stdin ends the input.
        host.StandardInput.Write("RhinoAIMPC\nRhinoAiMCP\nExit\nRhinoAiMCP\n");
        host.StandardInput.Close();
        string output = host.StandardOutput.ReadToEnd();
        // The host must exit within a minute, with code 0, after reporting the unknown command and
        // going on.
        Assert.True(host.WaitForExit(60_000));

        Assert.Equal(0, host.ExitCode);
        Assert.Contains("Unknown command: RhinoAIMPC", output);
        // Exactly one refusal means only the command before Exit ran.
        Assert.Equal(1, output.Split("Server not started.").Length - 1);
    }
}
