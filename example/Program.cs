// Plays the host's part, as Rhino would: starts "Rhino", loads the plug-in, then runs each command
// name typed at its command line until the input ends or the line "Exit".
using System;
using Rhino;
using Rhino.Runtime.InProcess;
using RhinoAiMCP;

using (new RhinoCore())
{
    new RhinoAiMCPPlugin();
    string line;
    while ((line = Console.ReadLine()) != null && line.Trim() != "Exit")
    {
        if (!string.IsNullOrWhiteSpace(line))
            RhinoApp.RunScript(line, true);
    }
}
