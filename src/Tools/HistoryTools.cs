/*
 * Undoes the most recent operation in the active Rhino document and reports the outcome in a short
 * Spanish message.
 */
using Newtonsoft.Json.Linq;
using Rhino;

namespace RhinoAiMCP.Tools;

internal static class HistoryTools
{
    public static Task<string> UndoLastOperation(JObject args)
    {
        return RhinoThread.Run(() =>
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                return "No hay documento activo.";
            }

            bool undone = doc.Undo();
            // The views are redrawn even when Undo returned false.
            doc.Views.Redraw();

            if (!undone)
            {
                return "⚠️ No había nada que revertir.";
            }

            return "✅ Última operación revertida.";
        });
    }
}
