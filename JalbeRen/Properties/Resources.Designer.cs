namespace JalbeRen.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("JalbeRen.Properties.Resources", typeof(Resources).Assembly));

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static global::System.Drawing.Bitmap JalbeRen => (global::System.Drawing.Bitmap)ResourceManager.GetObject("JalbeRen", Culture);

        internal static byte[] display => (byte[])ResourceManager.GetObject("display", Culture);

        internal static byte[] elewacja => (byte[])ResourceManager.GetObject("elewacja", Culture);

        internal static byte[] displaysnapshot => (byte[])ResourceManager.GetObject("displaysnapshot", Culture);

        internal static byte[] displayhole => (byte[])ResourceManager.GetObject("displayhole", Culture);

        internal static byte[] R4Display => (byte[])ResourceManager.GetObject("R4Display", Culture);

        internal static byte[] R4Elevation => (byte[])ResourceManager.GetObject("R4Elevation", Culture);

        internal static byte[] R4DisplaySnapshoot => (byte[])ResourceManager.GetObject("R4DisplaySnapshoot", Culture);

        internal static byte[] R4ElevationSnapshot => (byte[])ResourceManager.GetObject("R4ElevationSnapshot", Culture);

        internal static byte[] R8Display => (byte[])ResourceManager.GetObject("R8Display", Culture);

        internal static byte[] R8Elevation => (byte[])ResourceManager.GetObject("R8Elevation", Culture);

        internal static byte[] R8DisplaySnapshoot => (byte[])ResourceManager.GetObject("R8DisplaySnapshoot", Culture);

        internal static byte[] R8ElevationSnapshot => (byte[])ResourceManager.GetObject("R8ElevationSnapshot", Culture);

        internal static string NewSettingsAccepted => ResourceManager.GetString("NewSettingsAccepted", Culture);

        internal static string FactorySettings => ResourceManager.GetString("FactorySettings", Culture);

        internal static string ErrorFactorySettings => ResourceManager.GetString("ErrorFactorySettings", Culture);

        internal static string IncorrectPassword => ResourceManager.GetString("IncorrectPassword", Culture);

        internal static string ConnectedTo => ResourceManager.GetString("ConnectedTo", Culture);

        internal static string NotConnectedTo => ResourceManager.GetString("NotConnectedTo", Culture);

        internal static string Searching => ResourceManager.GetString("Searching", Culture);

        internal static string Found => ResourceManager.GetString("Found", Culture);

        internal static string PortAnswered => ResourceManager.GetString("PortAnswered", Culture);

        internal static string NoPortAnswered => ResourceManager.GetString("NoPortAnswered", Culture);
    }
}
