// Stand-in for the MAUI Essentials members the app calls that have no implementation on plain
// net10.0 (they are Mac Catalyst's there). Declared in the app's own compilation, they are used in
// place of the imported ones (warning CS0436).
using UIKit;

namespace Microsoft.Maui.Storage
{
    public static class FileSystem
    {
        /// <summary>The app's own folder under the user's local application data.</summary>
        public static string AppDataDirectory => Directory.CreateDirectory(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            typeof(FileSystem).Assembly.GetName().Name!)).FullName;
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public sealed class AppInfo
    {
        public static AppInfo Current { get; } = new AppInfo();

        public Version Version => typeof(AppInfo).Assembly.GetName().Version!;
    }

    public static class Launcher
    {
        public static Task<bool> OpenAsync(Uri uri)
        {
            Console.WriteLine($"Launcher: {uri}");
            return Task.FromResult(true);
        }
    }

    public static class Platform
    {
        private static readonly UIViewController RootViewController = new UIViewController();

        public static UIViewController? GetCurrentUIViewController() => RootViewController;
    }
}

namespace Microsoft.Maui.ApplicationModel.DataTransfer
{
    public static class Clipboard
    {
        public static Task SetTextAsync(string? text)
        {
            UIPasteboard.General.String = text;
            return Task.CompletedTask;
        }
    }
}
