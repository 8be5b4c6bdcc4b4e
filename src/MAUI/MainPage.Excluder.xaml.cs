using CompactForIA;
using Licensing.Services;
using System;
using System.Globalization;
using System.Resources;
using CompactForIA.MAUI.Resources;

namespace CompactForIA.MAUI;

public partial class MainPage : ContentPage
{
        private readonly LicenseService _licenseService;
        private readonly LicenseStatus _licenseStatus;
        private CultureInfo? _currentCulture;

    public MainPage(LicenseService licenseService)
    {
        // Garante que o CultureInfo usa ponto como decimal
        _currentCulture = CultureInfo.InvariantCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = _currentCulture;
        System.Threading.Thread.CurrentThread.CurrentUICulture = _currentCulture;

        InitializeComponent();

        _licenseService = licenseService;
        _licenseStatus = licenseService.GetCurrentLicense();

        // Título na barra de status
        if (_licenseStatus.Type == LicenseType.Invalid)
            lblLicenseStatus.Text = AppResources.LICENSE_NOT_ACTIVATED;
        else if (!_licenseStatus.IsValid)
            lblLicenseStatus.Text = AppResources.LICENSE_EXPIRED;
        else if (_licenseStatus.Type == LicenseType.Trial)
            lblLicenseStatus.Text = AppResources.TRIAL_VERSION;
        else
            lblLicenseStatus.Text = AppResources.RESTRICTED_VERSION_LICENSED;

        // Carrega as configurações do projeto salvas
        LoadProjectSettings();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        var status = _licenseService.GetCurrentLicense();
        
        if (status.Type == LicenseType.Invalid)
            lblLicenseStatus.Text = AppResources.LICENSE_NOT_ACTIVATED;
        else if (!status.IsValid)
            lblLicenseStatus.Text = AppResources.LICENSE_EXPIRED;
        else if (status.Type == LicenseType.Trial)
            lblLicenseStatus.Text = AppResources.TRIAL_VERSION;
        else
            lblLicenseStatus.Text = AppResources.RESTRICTED_VERSION_LICENSED;
    }

    private async void OnManageLicenseClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("licensePage");
    }

    private void LoadProjectSettings()
    {
        // Carrega o caminho
        var savedPath = Preferences.Get("CompactExcluder_LastPath", string.Empty);
        txtPath.Text = savedPath;

        // Carrega as extensões
        var savedExtensions = Preferences.Get("CompactExcluder_Extensions", "o,github,git,gitignore");
        txtExtensions.Text = savedExtensions;

        // Carrega os diretórios excluídos
        var savedExcludeDirectories = Preferences.Get("CompactExcluder_ExcludeDirectories", ".git,.github,.vscode,.zed,.vs,bin,obj");
        txtExcludeDirectories.Text = savedExcludeDirectories;

        // Carrega as preferências de case-sensitive
        var savedCaseSensitive = Preferences.Get("CompactExcluder_CaseSensitive", false);
        chkCaseSensitive.IsChecked = savedCaseSensitive;

        // Carrega as preferências de REGEX
        var savedUseRegex = Preferences.Get("CompactExcluder_UseRegex", false);
        chkUseRegex.IsChecked = savedUseRegex;

        // Carrega as palavras a ocultar
        var savedHideWords = Preferences.Get("CompactExcluder_HideWords", string.Empty);
        txtHideWords.Text = savedHideWords;
    }

    private void SaveProjectSettings()
    {
        // Salva o caminho
        Preferences.Set("CompactExcluder_LastPath", txtPath.Text);

        // Salva as extensões
        Preferences.Set("CompactExcluder_Extensions", txtExtensions.Text);

        // Salva os diretórios excluídos
        Preferences.Set("CompactExcluder_ExcludeDirectories", txtExcludeDirectories.Text);

        // Salva case-sensitive
        Preferences.Set("CompactExcluder_CaseSensitive", chkCaseSensitive.IsChecked);

        // Salva REGEX
        Preferences.Set("CompactExcluder_UseRegex", chkUseRegex.IsChecked);

        // Salva palavras a ocultar
        Preferences.Set("CompactExcluder_HideWords", txtHideWords.Text);
    }

    private async void OnBrowseClicked(object sender, EventArgs e)
    {
        try
        {
#if MACCATALYST
            // Versão macOS: usa UIDocumentPickerViewController
            var tcs = new TaskCompletionSource<string?>();

            if (UIKit.UIApplication.SharedApplication.ConnectedScenes.ToArray()[0] is UIKit.UIWindowScene windowScene &&
                windowScene.Windows.FirstOrDefault()?.RootViewController is UIKit.UIViewController viewController)
            {
                var documentPicker = new UIKit.UIDocumentPickerViewController(new[] { UniformTypeIdentifiers.UTTypes.Folder }, false);
                documentPicker.AllowsMultipleSelection = false;
                documentPicker.DidPickDocumentAtUrls += (s, e) =>
                {
                    if (e.Urls?.Length > 0 && e.Urls[0] is Foundation.NSUrl url)
                    {
                        string? folderPath = url.AbsoluteString;
                        
                        // Remove o prefixo 'file://' se existir
                        if(folderPath.StartsWith("file://"))
                            folderPath = folderPath.Substring(7);
                        
                        // Decodifica caracteres especiais (espaços como %20, etc)
                        folderPath = Uri.UnescapeDataString(folderPath);

                        tcs.SetResult(folderPath);
                    }
                    else
                        tcs.SetResult(null);
                };
                documentPicker.WasCancelled += (s, e) => tcs.SetResult(null);

                viewController.PresentViewController(documentPicker, true, null);

                var selectedPath = await tcs.Task;
                if (!string.IsNullOrWhiteSpace(selectedPath))
                {
                    txtPath.Text = selectedPath;
                    lblStatus.Text = $"Pasta selecionada: {System.IO.Path.GetFileName(selectedPath)}";
                }
            }
#else
            // Versão Windows/Android: usa FolderPicker do CommunityToolkit (se disponível)
            var result = await CommunityToolkit.Maui.Storage.FolderPicker.Default.PickAsync(CancellationToken.None);
            if (result != null && !string.IsNullOrWhiteSpace(result.Folder?.Path))
            {
                txtPath.Text = result.Folder.Path;
                lblStatus.Text = $"Pasta selecionada: {System.IO.Path.GetFileName(result.Folder.Path)}";
            }
#endif
        }
        catch (Exception ex)
        {
            await DisplayAlert("Erro", $"Erro ao abrir seletor de pastas: {ex.Message}", "OK");
        }
    }

    private void OnPathChanged(object sender, TextChangedEventArgs e)
    {
        if (e.NewTextValue != e.OldTextValue)
        {
            SaveProjectSettings();
            btnGetList.IsEnabled = true;
            btnCompact.IsEnabled = false;
        }
    }

    private void OnExtensionsChanged(object sender, TextChangedEventArgs e)
    {
        if (e.NewTextValue != e.OldTextValue)
            SaveProjectSettings();
    }

    private void OnExcludeDirectoriesChanged(object sender, TextChangedEventArgs e)
    {
        if (e.NewTextValue != e.OldTextValue)
            SaveProjectSettings();
    }

    private void OnHideWordsChanged(object sender, TextChangedEventArgs e)
    {
        if (e.NewTextValue != e.OldTextValue)
        {
            SaveProjectSettings();
            btnGetList.IsEnabled = true;
            btnCompact.IsEnabled = false;
        }
    }

    private void OnCaseSensitiveChanged(object sender, CheckedChangedEventArgs e)
    {
        SaveProjectSettings();
        btnGetList.IsEnabled = true;
        btnCompact.IsEnabled = false;
    }

    private void OnUseRegexChanged(object sender, CheckedChangedEventArgs e)
    {
        SaveProjectSettings();
        btnGetList.IsEnabled = true;
        btnCompact.IsEnabled = false;
    }

    private void OnCheckAllChanged(object sender, CheckedChangedEventArgs e)
    {
        if (filesList.ItemsSource is not IEnumerable<FilesList> files)
            return;

        foreach (var file in files)
        {
            file.IsSelected = chkCheckAll.IsChecked;
        }

        SaveProjectSettings();
    }

    private void OnFileCheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // Quando um arquivo individual é alterado, apenas salva as configurações
        SaveProjectSettings();
    }

    private async void OnGetListClicked(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(txtPath.Text))
        {
            await DisplayAlert("Aviso", "Por favor, insira um caminho válido", "OK");
            return;
        }

        if (!Directory.Exists(txtPath.Text))
        {
            await DisplayAlert("Erro", "O diretório informado não existe", "OK");
            return;
        }

        try
        {
            var extensions = txtExtensions.Text.Split(',', StringSplitOptions.TrimEntries)
                .Select(ext => (ext.StartsWith(".") == false) ?
                                    string.Concat(".", ext) :
                                    ext)
                .ToList();

            // Processa diretórios excluídos
            var excludedDirs = txtExcludeDirectories.Text
                .Split(',')
                .Select(d => d.Trim().TrimStart('.'))
                .Where(d => !string.IsNullOrEmpty(d))
                .ToHashSet();

            // Processa palavras a ocultar - remove quebras de linha e trim cada linha
            var hideWords = txtHideWords.Text
                .Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(w => w.Trim())
                .Where(w => !string.IsNullOrWhiteSpace(w))
                .ToList();

            // Valida pattern REGEX
            if (chkUseRegex.IsChecked && hideWords.Count > 0)
            {
                try
                {
                    System.Text.RegularExpressions.Regex.Match("", hideWords[0]);
                }
                catch (System.Text.RegularExpressions.RegexParseException ex)
                {
                    await DisplayAlert("Erro de Pattern REGEX",
                        $"O padrão inserido é inválido: {ex.Message}", "OK");
                    return;
                }
            }

            var filteredFiles = new List<string>();

            // Varre diretório com filtros
            TraverseDirectory(txtPath.Text, extensions, excludedDirs, filteredFiles);

            HashSet<FilesList> items = new();

            foreach (var file in filteredFiles.OrderBy(f => f))
            {
                // Se hideWords tem palavras, filtra
                if (hideWords.Count > 0)
                {
                    string displayText = chkUseRegex.IsChecked
                        ? System.Text.RegularExpressions.Regex.Replace(file, hideWords[0], "")
                        : hideWords.Aggregate(file, (current, word) => current.Replace(word, string.Empty));

                    items.Add(new FilesList
                    {
                        IsSelected = false,
                        Path = displayText,
                        Tooltip = file
                    });
                }
                else
                {
                    items.Add(new FilesList
                    {
                        IsSelected = false,
                        Path = file,
                        Tooltip = file
                    });
                }
            }

            filesList.ItemsSource = items;

            lblStatus.Text = $"Total de arquivos encontrados: {filteredFiles.Count}";
            btnGetList.IsEnabled = false;
            btnCompact.IsEnabled = items.Count > 0 &&
                                   !string.IsNullOrWhiteSpace(txtPath.Text);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Erro", ex.Message, "OK");
        }
    }

    private void TraverseDirectory(string currentPath,
                               List<string> extensionAccepted,
                               HashSet<string> excludedDirectories,
                               List<string> filteredFiles)
    {
        string[] files, subDirectories;
        try
        {
            files = Directory.GetFiles(currentPath);
            subDirectories = Directory.GetDirectories(currentPath);
        }
        catch (UnauthorizedAccessException)
        {
            // Uma pasta sem permissão de leitura é pulada; as demais são listadas
            return;
        }

        // Ignora diretórios ocultos e excluídos, pelo nome da pasta
        var dirName = Path.GetFileName(currentPath);
        if (excludedDirectories.Contains(dirName) ||
            dirName.StartsWith("."))
            return;

        foreach (var file in files)
        {
            try
            {
                var fileExtension = Path.GetExtension(file);

                // Verifica se a extensão está na lista de aceitas
                // Case-sensitive ou case-insensitive dependendo do checkbox
                bool isAccepted;
                if (chkCaseSensitive.IsChecked)
                {
                    isAccepted = extensionAccepted.Exists(ext => ext.Equals(fileExtension, StringComparison.Ordinal));
                }
                else
                {
                    isAccepted = extensionAccepted.Exists(ext => ext.Equals(fileExtension, StringComparison.OrdinalIgnoreCase));
                }

                if (isAccepted)
                    filteredFiles.Add(file);
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro", $"Erro ao processar {file}: {ex.Message}", "OK");
            }
        }

        // Recursivamente varre subdiretórios
        foreach (var subDir in subDirectories)
            TraverseDirectory(subDir, extensionAccepted, excludedDirectories, filteredFiles);
    }

    private async void OnCompactClicked(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(txtPath.Text) || filesList.ItemsSource == null)
        {
            await DisplayAlert("Aviso", "Por favor, faça a varredura de arquivos primeiro", "OK");
            return;
        }

        // Pega apenas os itens marcados
        var itemsChecked = (filesList.ItemsSource as IEnumerable<FilesList>)?
            .Where(item => item.IsSelected)
            .ToList();
        if (itemsChecked == null || itemsChecked.Count == 0)
        {
            await DisplayAlert("Aviso", "Por favor, selecione pelo menos um arquivo para excluir", "OK");
            return;
        }

        var result = await DisplayAlert("Confirmação",
            $"Deseja excluir {itemsChecked.Count} arquivo(s) selecionado(s)?", "Sim", "Não");

        if (!result)
            return;

        try
        {
            btnCompact.IsEnabled = false;
            btnCompact.Text = "Processando...";

            await Task.Run(() =>
            {
                int deletedCount = 0;
                int errorCount = 0;

                foreach (var file in itemsChecked.Where(file => !string.IsNullOrEmpty(file.Tooltip)))
                {
                    try
                    {
                        File.Delete(file.Tooltip!);
                        deletedCount++;
                    }
                    catch { errorCount++; }
                }

                MainThread.BeginInvokeOnMainThread(() =>
                    DisplayAlert("Concluído", $"Arquivos excluídos: {deletedCount}\nErros: {errorCount}", "OK"));
            });

            lblStatus.Text = "Arquivos excluídos com sucesso";
        }
        catch (Exception ex)
        {
            await DisplayAlert("Erro", ex.Message, "OK");
        }
        finally
        {
            btnCompact.IsEnabled = true;
            btnCompact.Text = (string)Resources["Compact"]!;
        }
    }
}
