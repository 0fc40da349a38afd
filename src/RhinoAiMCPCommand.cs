using System;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using Eto.Drawing;
using System.Net.Sockets;

namespace RhinoAiMCP
{
    public class RhinoAiMCPCommand : Command
    {
        /// <summary>
        /// One server instance is shared by every run of the command, so running the command again
        /// calls Start on the same object.
        /// </summary>
        private static MCPServer _mcpServer = new MCPServer();
        /// <summary>
        /// Keeps the Closing handler from being added more than once when the command is run
        /// repeatedly.
        /// </summary>
        private static bool _closingHooked;

        public static RhinoAiMCPCommand Instance { get; private set; }
        public RhinoAiMCPCommand() { Instance = this; }
        public override string EnglishName => "RhinoAiMCP";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                // V2 runs only with a validated lifetime license.
                if (!EnsureLicensed())
                {
                    RhinoApp.WriteLine("❌ RhinoAiMCP V2 requires a valid lifetime license. Server not started.");
                    return Result.Cancel;
                }

                _mcpServer.Start();

                // Subscribe to Rhino shutdown only after the server has started,
                // so a blocked startup never leaves a live handler reaching back
                // into plugin state that was never initialized.
                if (!_closingHooked)
                {
                    RhinoApp.Closing += OnRhinoClosing;
                    _closingHooked = true;
                }

                return Result.Success;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"❌ Failed to start MCP plugin components: {ex.Message}");
                return Result.Failure;
            }
        }

        /// <summary>
        /// Returns true if this process holds a valid license. Validates the
        /// stored key or shows the license dialog.
        /// </summary>
        private static bool EnsureLicensed()
        {
            // A license already validated in this process skips both the stored-key check and the
            // dialog.
            if (LicenseHandler.IsValidatedThisSession) return true;

            RhinoApp.WriteLine("🔑 Checking RhinoAiMCP V2 license...");

            // Runs the async validation on a pool thread and blocks until it finishes, so the wait
            // does not depend on continuations posted back to the calling thread.
            bool valid = System.Threading.Tasks.Task.Run(
                LicenseHandler.ValidateStoredLicenseAsync).GetAwaiter().GetResult();

            if (valid)
            {
                RhinoApp.WriteLine("✅ License valid.");
                return true;
            }

            // The error is shown only when a stored key existed; with no key, the dialog alone
            // explains the situation.
            if (!string.IsNullOrEmpty(LicenseHandler.GetStoredLicense())
                && LicenseHandler.LastError != null)
            {
                RhinoApp.WriteLine("⚠️ " + LicenseHandler.LastError);
            }

            // The dialog's result decides whether the server starts.
            return LicenseDialog.ShowPrompt();
        }

        private void OnRhinoClosing(object sender, EventArgs e)
        {
            // Stop failures are logged and not rethrown, so Rhino's shutdown continues.
            try { _mcpServer.Stop(); }
            catch (Exception ex) { RhinoApp.WriteLine($"⚠️ Error during shutdown: {ex.Message}"); }
        }
    }
}
