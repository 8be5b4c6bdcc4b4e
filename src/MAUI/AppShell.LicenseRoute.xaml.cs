/*
 * Builds the shell and registers LicensePage as a named route.
 */
namespace CompactForIA.MAUI;

public partial class AppShell : Shell
{
	public AppShell()
	{
		InitializeComponent();
		Routing.RegisterRoute(nameof(LicensePage), typeof(LicensePage));
	}
}
