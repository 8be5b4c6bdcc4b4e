// Stand-in for Apple's UIKit, UniformTypeIdentifiers and ObjCRuntime on the Mac Catalyst host. The
// console is the screen: UIApplication.Main launches the app once and returns, the folder picker
// reads a folder from standard input, and opening a URL prints what Finder would open.
using Foundation;

namespace ObjCRuntime
{
}

namespace UniformTypeIdentifiers
{
    public class UTType
    {
        private UTType(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; }

        public static UTType? CreateFromIdentifier(string identifier) => new UTType(identifier);
    }
}

namespace UIKit
{
    public class UIApplication
    {
        public static UIApplication SharedApplication { get; } = new UIApplication();

        /// <summary>Creates the application delegate and launches the app through it.</summary>
        public static void Main(string[] args, string? principalClassName, Type delegateClass)
        {
            var appDelegate = (Microsoft.Maui.MauiUIApplicationDelegate)Activator.CreateInstance(delegateClass)!;
            appDelegate.FinishedLaunching(SharedApplication);
        }

        public Task<bool> OpenUrlAsync(NSUrl url, UIApplicationOpenUrlOptions options)
        {
            Console.WriteLine($"Finder: {url.Path}");
            return Task.FromResult(true);
        }
    }

    public class UIApplicationOpenUrlOptions
    {
    }

    public class UIViewController
    {
        public void PresentViewController(UIViewController viewControllerToPresent, bool animated, Action? completionHandler)
        {
            completionHandler?.Invoke();
            (viewControllerToPresent as UIDocumentPickerViewController)?.Pick();
        }
    }

    public class UIDocumentPickedAtUrlsEventArgs(NSUrl[] urls) : EventArgs
    {
        public NSUrl[] Urls { get; } = urls;
    }

    public class UIDocumentPickerViewController(UniformTypeIdentifiers.UTType[] contentTypes) : UIViewController
    {
        public bool AllowsMultipleSelection { get; set; }

        public event EventHandler<UIDocumentPickedAtUrlsEventArgs>? DidPickDocumentAtUrls;

        public event EventHandler? WasCancelled;

        /// <summary>Reads the chosen folder from standard input; an empty line or none cancels.</summary>
        internal void Pick()
        {
            Console.Write($"Choose {string.Join(", ", contentTypes.Select(t => t.Identifier))} (empty line: cancel): ");
            var path = Console.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(path))
            {
                WasCancelled?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                DidPickDocumentAtUrls?.Invoke(this, new UIDocumentPickedAtUrlsEventArgs(new[] { NSUrl.FromFilename(path) }));
            }
        }
    }

    public class UIPasteboard
    {
        public static UIPasteboard General { get; } = new UIPasteboard();

        public string? String { get; set; }
    }
}
