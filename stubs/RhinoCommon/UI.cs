// Stand-in for Rhino 8's RhinoCommon (the host program): the Eto platform Rhino hosts. Rhino runs Eto
// on WPF or Cocoa, neither of which runs here, so this is a plain headless platform: every handler
// keeps the values set on it and gives them back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Eto.Drawing;
using Eto.Forms;

namespace Rhino.UI
{
    public static class RhinoEtoApp
    {
        public static Window MainWindow { get; set; }
    }

    public class HeadlessPlatform : Eto.Platform
    {
        /// <summary>Acts as the user when a dialog is shown modally; with none, the dialog closes at once.</summary>
        public static Action<Dialog> ShowingModal { get; set; }

        public HeadlessPlatform()
        {
            foreach (Type handlerType in typeof(Eto.Platform).Assembly.GetTypes()
                .Where(type => type.IsInterface && !type.IsGenericType && type.Name.EndsWith("Handler")))
            {
                Add(handlerType, () => DispatchProxy.Create(handlerType, typeof(HeadlessHandler)));
            }
        }

        public override string ID => "Headless";
    }

    public class HeadlessHandler : DispatchProxy
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name.StartsWith("set_") && args.Length == 1)
            {
                _values[method.Name.Substring(4)] = args[0];
                return null;
            }
            if (method.Name.StartsWith("get_") && args.Length == 0)
            {
                string name = method.Name.Substring(4);
                if (!_values.TryGetValue(name, out object value))
                    value = _values[name] = InitialValue(name, method.ReturnType);
                return value;
            }
            if (method.Name == "ShowModal" && _values.TryGetValue("Widget", out object widget))
                HeadlessPlatform.ShowingModal?.Invoke((Dialog)widget);
            return DefaultOf(method.ReturnType);
        }

        private static object InitialValue(string name, Type type)
        {
            if (name == "Enabled" || name == "Visible") return true;
            if (type == typeof(Screen)) return new Screen();
            if (type == typeof(RectangleF)) return new RectangleF(0, 0, 1920, 1080);
            return DefaultOf(type);
        }

        private static object DefaultOf(Type type)
            => type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}
