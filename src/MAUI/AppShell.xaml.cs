using Microsoft.Maui.Controls;

namespace CompactForIA.MAUI;

/// <summary>
/// Shell de navegación de la aplicación
/// </summary>
public partial class AppShell : Shell
{
    /// <summary>
    /// Navigation shell; its routes come from the XAML, and MainPage navigates to "//license".
    /// </summary>
    public AppShell()
    {
        InitializeComponent();
    }
}
