using System.Resources;
using CompactForIA.MAUI.Services;
using CompactForIA.MAUI.Resources;

namespace CompactForIA.MAUI;

public partial class AppShell : Shell
{
    /// <summary>
    /// Culture is applied before InitializeComponent so the x:Static resource title in the XAML
    /// resolves in the chosen language.
    /// </summary>
    public AppShell()
    {
        // Inicializa o serviço de localização antes de carregar o XAML
        LocalizationService.Instance.ApplyCulture(LocalizationService.Instance.GetPreferredCulture());
        
        InitializeComponent();

        // Registra as rotas
        Routing.RegisterRoute("licensePage", typeof(LicensePage));
    }
}
