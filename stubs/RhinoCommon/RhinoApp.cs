// Stand-in for Rhino 8's RhinoCommon (the host program, a CAD system that is not rebuilt):
// the application object and the document, with plain bodies that let the plug-in run.
using System;
using Rhino.Commands;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    public static class RhinoApp
    {
        private static readonly object UiThread = new object();

        public static int ExeVersion => 8;
        public static int ExeServiceRelease => 0;

        public static event EventHandler Closing;

        public static void WriteLine(string message) => Console.WriteLine(message);

        /// <summary>Runs the delegate on the caller's thread, one call at a time, as Rhino's UI thread would.</summary>
        public static void InvokeOnUiThread(Delegate method, params object[] args)
        {
            lock (UiThread) method.DynamicInvoke(args);
        }

        /// <summary>Runs the registered command named by the script; false when no command ran.</summary>
        public static bool RunScript(string script, bool echo)
        {
            string name = script.Trim();
            Command command = Command.Find(name);
            if (command == null)
            {
                WriteLine("Unknown command: " + name);
                return false;
            }
            command.Run(RhinoDoc.ActiveDoc, RunMode.Interactive);
            return true;
        }

        internal static void RaiseClosing() => Closing?.Invoke(null, EventArgs.Empty);
    }

    public sealed class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; set; }

        public ObjectTable Objects { get; } = new ObjectTable();
        public LayerTable Layers { get; } = new LayerTable();
        public ViewTable Views { get; } = new ViewTable();

        private RhinoDoc() { }

        /// <summary>Makes a new document, which becomes the active one.</summary>
        public static RhinoDoc Create(string modelTemplateFileName)
        {
            ActiveDoc = new RhinoDoc();
            return ActiveDoc;
        }

        /// <summary>Reverts the most recent addition; false when nothing is left to undo.</summary>
        public bool Undo() => Objects.RemoveLast();
    }
}
