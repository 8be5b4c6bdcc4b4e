namespace CompactForIA.MAUI;

/// <summary>
/// The application: its window shows AppShell.
/// </summary>
public class App : Application
{
    protected override Window CreateWindow(IActivationState? activationState) => new Window(new AppShell());
}
