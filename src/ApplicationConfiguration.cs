namespace CompactForIA
{
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            // This must run before any window is created.
            Application.SetCompatibleTextRenderingDefault(false);
            // SetHighDpiMode exists only in newer .NET; .NET Framework 4.8 and Mono have no such member.
        }
    }
}
