/*
 * Registers the Objective-C AppDelegate, which hands app construction to MauiProgram.
 */
using Foundation;

namespace CompactForIA.MAUI;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
	protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
