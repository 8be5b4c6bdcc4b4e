// Stand-in for MAUI's Mac Catalyst application delegate and the platform under it, which need
// macOS. It launches the app as the platform does (a dispatcher, CreateMauiApp, the Application's
// window, its first page made through DI) and uses the console as the screen: each page shown is
// printed (its title and labels), and alerts are printed and answered from standard input.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using UIKit;

namespace Microsoft.Maui;

public abstract class MauiUIApplicationDelegate
{
    protected abstract MauiApp CreateMauiApp();

    public bool FinishedLaunching(UIApplication application)
    {
        // A Mac account always has its Documents folder.
        Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
        DispatcherProvider.SetCurrent(new HostDispatcher());
        var mauiApp = CreateMauiApp();
        var context = new HostMauiContext(mauiApp.Services);
        var window = (Window)mauiApp.Services.GetRequiredService<IApplication>().CreateWindow(new ActivationState(context));
        // The window gets its handler first: alerts are subscribed when its page gets one.
        window.Handler = new HostViewHandler(context);
        window.ModalPushed += (sender, e) => Show(e.Modal, context);
        var shell = (Shell)window.Page!;
        shell.Handler = new HostViewHandler(context);
        Show(((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent(), context);
        return true;
    }

    private static void Show(Page page, IMauiContext context)
    {
        page.Handler = new HostViewHandler(context);
        page.SendAppearing();
        Console.WriteLine($"== {page.Title} ==");
        foreach (var label in page.GetVisualTreeDescendants().OfType<Label>().Where(l => l.IsVisible && !string.IsNullOrEmpty(l.Text)))
        {
            Console.WriteLine(label.Text);
        }
    }

    /// <summary>Runs everything on the calling thread.</summary>
    private sealed class HostDispatcher : IDispatcher, IDispatcherProvider
    {
        public bool IsDispatchRequired => false;

        public bool Dispatch(Action action)
        {
            action();
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => action());
            return true;
        }

        public IDispatcherTimer CreateTimer() => throw new NotSupportedException("The stand-in host has no timers.");

        public IDispatcher? GetForCurrentThread() => this;
    }

    /// <summary>
    /// The app's services, plus the platform's alert: printed with its buttons, answered by a line
    /// from standard input (y or yes: the accept button; anything else or no input: cancel).
    /// </summary>
    private sealed class HostMauiContext(IServiceProvider services) : IMauiContext, IKeyedServiceProvider
    {
        private const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";

        public IServiceProvider Services => this;

        public IMauiHandlersFactory Handlers => services.GetRequiredService<IMauiHandlersFactory>();

        public object? GetService(Type serviceType) => services.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) =>
            serviceType == typeof(Func<Page, AlertArguments, Task<bool>>) && AlertKey.Equals(serviceKey)
                ? new Func<Page, AlertArguments, Task<bool>>(ShowAlert)
                : ((IKeyedServiceProvider)services).GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service for {serviceType}.");

        private static Task<bool> ShowAlert(Page page, AlertArguments alert)
        {
            Console.WriteLine($"[{alert.Title}] {alert.Message}");
            Console.Write(alert.Accept == null ? $"({alert.Cancel}) " : $"({alert.Accept}: y, {alert.Cancel}: n) ");
            var answer = Console.ReadLine()?.Trim().ToLowerInvariant();
            return Task.FromResult(alert.Accept != null && (answer == "y" || answer == "yes"));
        }
    }

    /// <summary>The handler each shown element gets: it carries the MauiContext and draws nothing.</summary>
    private sealed class HostViewHandler(IMauiContext context) : IViewHandler
    {
        public IMauiContext? MauiContext => context;

        public IElement? VirtualView { get; private set; }

        IView? IViewHandler.VirtualView => VirtualView as IView;

        public object? PlatformView => null;

        public object? ContainerView => null;

        public bool HasContainer { get; set; }

        public void SetMauiContext(IMauiContext mauiContext)
        {
        }

        public void SetVirtualView(IElement view) => VirtualView = view;

        public void UpdateValue(string property)
        {
        }

        public void Invoke(string command, object? args)
        {
        }

        public void DisconnectHandler() => VirtualView = null;

        public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;

        public void PlatformArrange(Rect frame)
        {
        }
    }
}
