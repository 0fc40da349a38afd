using System.Runtime.InteropServices;
using Rhino;
using Rhino.Runtime;

namespace RhinoAiMCP.Internal
{
    /// <summary>
    /// Provides access to information about the running Rhino environment
    /// such as version and host operating system.
    /// </summary>
    internal static class RhinoEnvironment
    {
        /// <summary>
        /// Gets the Rhino major version number (e.g. 7 or 8).
        /// </summary>
        public static int MajorVersion => RhinoApp.ExeVersion;

        /// <summary>
        /// Gets the Rhino service release number within the major version.
        /// </summary>
        public static int ServiceRelease => RhinoApp.ExeServiceRelease;

        /// <summary>
        /// Indicates whether the current Rhino instance is Rhino 7.
        /// </summary>
        public static bool IsRhino7 => MajorVersion == 7;

        /// <summary>
        /// Indicates whether the current Rhino instance is Rhino 8 or newer.
        /// </summary>
        public static bool IsRhino8OrNewer => MajorVersion >= 8;

        /// <summary>
        /// Indicates whether Rhino is running on Windows.
        /// </summary>
        public static bool IsWindows => HostUtils.RunningOnWindows;

        /// <summary>
        /// Indicates whether Rhino is running on macOS.
        /// </summary>
        public static bool IsMac => HostUtils.RunningOnOSX;

        /// <summary>
        /// Gets the current host platform.
        /// </summary>
        public static RhinoPlatform Platform
        {
            // Windows is tested before Mac, so if both host flags were ever true the platform
            // would read as Windows.
            get
            {
                if (IsWindows)
                    return RhinoPlatform.Windows;

                if (IsMac)
                    return RhinoPlatform.Mac;

                // Neither host flag is set. PlatformName then yields "Unknown OS", so DisplayName
                // reads like "Rhino 8 for Unknown OS".
                return RhinoPlatform.Unknown;
            }
        }

        /// <summary>
        /// Gets a human readable platform name.
        /// </summary>
        public static string PlatformName => Platform switch
        {
            RhinoPlatform.Windows => "Windows",
            RhinoPlatform.Mac => "Mac",
            _ => "Unknown OS"
        };

        /// <summary>
        /// Gets a version label such as "7" or "8".
        /// </summary>
        public static string VersionLabel => MajorVersion.ToString();

        /// <summary>
        /// Gets a display name combining Rhino version and OS.
        /// Example: "Rhino 8 for Windows".
        /// </summary>
        public static string DisplayName => $"Rhino {MajorVersion} for {PlatformName}";

        /// <summary>
        /// Gets the .NET runtime description.
        /// </summary>
        public static string RuntimeDescription => RuntimeInformation.FrameworkDescription;
    }

    /// <summary>
    /// Supported host platforms.
    /// </summary>
    internal enum RhinoPlatform
    {
        /// <summary>
        /// Windows is declared first and has no explicit value, so it is 0 and is what
        /// default(RhinoPlatform) gives. Reordering the members changes that.
        /// </summary>
        Windows,
        Mac,
        /// <summary>
        /// Fallback for any host that is neither Windows nor Mac.
        /// </summary>
        Unknown
    }
}
