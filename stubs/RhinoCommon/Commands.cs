// Stand-in for Rhino 8's RhinoCommon (the host program): commands and plug-in loading.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Commands
{
    public enum Result { Success, Cancel, Nothing, Failure }

    public enum RunMode { Interactive, Scripted }

    public abstract class Command
    {
        private static readonly List<Command> Registered = new List<Command>();

        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        /// <summary>The names of the registered commands.</summary>
        public static string[] GetCommandNames(bool english, bool loaded)
            => Registered.Select(command => command.EnglishName).ToArray();

        internal static void Register(Command command) => Registered.Add(command);

        internal static Command Find(string name)
            => Registered.FirstOrDefault(command => string.Equals(command.EnglishName, name, StringComparison.OrdinalIgnoreCase));

        internal Result Run(RhinoDoc doc, RunMode mode) => RunCommand(doc, mode);
    }
}

namespace Rhino.PlugIns
{
    using Rhino.Commands;

    public abstract class PlugIn
    {
        /// <summary>As Rhino does on load: registers one instance of each command in the plug-in's assembly.</summary>
        protected PlugIn()
        {
            foreach (Type type in GetType().Assembly.GetTypes()
                .Where(type => type.IsSubclassOf(typeof(Command)) && !type.IsAbstract))
            {
                Command.Register((Command)Activator.CreateInstance(type));
            }
        }
    }
}
