/*
 * Builds and shows a modal Eto dialog that collects a license key. The dialog returns true only
 * after LicenseHandler has validated the key with the server and stored it. Activate trims the key
 * and disables the inputs while the asynchronous check runs. On success it closes with true; on
 * failure it shows LicenseHandler.LastError in the status label and clears the box. Cancel closes
 * with false. The buy link opens the purchase page through the shell and reports launch failures
 * in the same status label.
 */
using System;
using System.Diagnostics;
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;

namespace RhinoAiMCP
{
    /// <summary>
    /// Modal dialog that asks for a License Key, validates it with the license
    /// server and stores it on success.
    /// </summary>
    public static class LicenseDialog
    {
        /// <summary>
        /// Blocks until the dialog closes and returns the value given to Close. True means a key
        /// was validated and saved during this prompt.
        /// </summary>
        public static bool ShowPrompt()
        {
            var dialog = new Dialog<bool>
            {
                Title = "RhinoAiMCP V2 – License Required",
                Resizable = true,
                Padding = new Padding(16),
            };

            var message = new Label
            {
                Text =
                    "RhinoAiMCP V2 is a licensed upgrade (one-time payment, no subscription).\n\n" +
                    "What's new in V2:\n" +
                    "• Optimized performance\n" +
                    "• Skills for 3D modeling\n" +
                    "• Skills for 2D drawing\n" +
                    "• Native Grasshopper components\n\n" +
                    "Enter your license key below to activate it, or purchase one on our website.\n\n" +
                    "Prefer to stay free? RhinoAiMCP V1 for Rhino 8 (Windows) is still available in Rhino's Package Manager.",
                Wrap = WrapMode.Word,
            };

            // The long message sits in a Scrollable so it stays readable when the client size is
            // capped on small screens.
            var messageScroll = new Scrollable { Content = message };

            var licenseBox = new TextBox { PlaceholderText = "Enter license key…" };

            // Shared error area for empty input, rejected keys, server failures and browser-launch
            // failures. Each new activation attempt clears it.
            var statusLabel = new Label
            {
                Text = string.Empty,
                TextColor = Colors.Firebrick,
                Wrap = WrapMode.Word,
            };

            var buyLink = new LinkButton
            {
                Text = "Buy a lifetime license",
                ToolTip = LicenseHandler.BuyUrl,
            };
            buyLink.Click += (s, e) =>
            {
                try
                {
                    // UseShellExecute hands the URL to the system's default handler instead of
                    // treating it as an executable path.
                    Process.Start(new ProcessStartInfo(LicenseHandler.BuyUrl) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    statusLabel.Text = "Could not open browser: " + ex.Message;
                }
            };

            var okButton = new Button { Text = "Activate" };
            var cancelButton = new Button { Text = "Cancel" };

            // Toggles the inputs together during validation. While a request is pending, a second
            // Activate click cannot start another request and Cancel cannot close the dialog.
            void SetBusy(bool busy)
            {
                okButton.Enabled = !busy;
                cancelButton.Enabled = !busy;
                licenseBox.Enabled = !busy;
                okButton.Text = busy ? "Validating…" : "Activate";
            }

            okButton.Click += async (s, e) =>
            {
                // Null text is treated like empty. The handler trims the key again before sending
                // it.
                string key = licenseBox.Text?.Trim();
                if (string.IsNullOrWhiteSpace(key))
                {
                    statusLabel.Text = "Please enter a license key.";
                    licenseBox.Focus();
                    return;
                }

                statusLabel.Text = string.Empty;
                SetBusy(true);
                try
                {
                    // On a true result the key is already stored, so closing with true lets the
                    // caller proceed straight away.
                    bool valid = await LicenseHandler.ValidateAndSaveLicenseAsync(key);

                    if (valid)
                    {
                        dialog.Close(true);
                    }
                    else
                    {
                        // The handler sets LastError on its failing paths; the fallback text
                        // covers a null message.
                        statusLabel.Text = LicenseHandler.LastError ?? "Invalid license key.";
                        // Clearing the box after a rejection makes the user type a fresh key
                        // rather than resubmit the rejected one.
                        licenseBox.Text = string.Empty;
                        licenseBox.Focus();
                    }
                }
                catch (Exception ex)
                {
                    // Covers any exception that escapes the awaited call, so an unhandled error
                    // does not leave the dialog in its busy state.
                    statusLabel.Text = "License check failed: " + ex.Message;
                }
                finally
                {
                    // Runs on success, rejection and exception alike, so the controls are always
                    // re-enabled for a retry.
                    SetBusy(false);
                }
            };

            cancelButton.Click += (s, e) => dialog.Close(false);

            // In Eto, Enter triggers the default button and Escape triggers the abort button.
            dialog.DefaultButton = okButton;
            dialog.AbortButton = cancelButton;

            // The first cell is an empty panel that scales horizontally, which pushes the two
            // buttons to the right edge.
            var buttonRow = new TableLayout
            {
                Spacing = new Size(8, 0),
                Rows = { new TableRow(
                    new TableCell(new Panel(), true),
                    new TableCell(okButton),
                    new TableCell(cancelButton)
                )},
            };

            var layout = new DynamicLayout
            {
                Padding = new Padding(0),
                Spacing = new Size(0, 10),
            };
            // Only the message scroller scales in both directions, so spare height goes to it
            // while the other rows keep their natural height.
            layout.Add(messageScroll, true, true);
            layout.Add(licenseBox, true);
            layout.Add(statusLabel, true);
            layout.Add(buyLink);
            layout.Add(buttonRow, true);
            dialog.Content = layout;

            // The size is capped at 540 by 440 but kept 80 pixels inside the primary screen's
            // working area. For example, a working area 728 high gives min(440, 648) = 440, while
            // one 500 high gives min(440, 420) = 420.
            var screen = Screen.PrimaryScreen;
            const int width =  540;
            const int height = 440;
            int clientWidth  = (int)Math.Min(width,  screen.WorkingArea.Width  - 80);
            int clientHeight = (int)Math.Min(height, screen.WorkingArea.Height - 80);
            dialog.ClientSize = new Size(clientWidth, clientHeight);
            dialog.ClientSize = new Size(clientWidth, clientHeight);

            // The modal dialog is parented to Rhino's main window.
            return dialog.ShowModal(RhinoEtoApp.MainWindow);
        }
    }
}
