using Licensing.Services;
using Licensing.Core;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace CompactForIA.MAUI;

/// <summary>
/// Página principal de compactación de archivos para IA
/// </summary>
public partial class MainPage : ContentPage
{
    private List<string> _allFiles = new();
    private List<CheckBox> _fileCheckboxes = new();
    private string _listedPath = string.Empty;
    private readonly LicenseService _licenseService;

    public MainPage(LicenseService licenseService)
    {
        InitializeComponent();
        _licenseService = licenseService;
        LoadProjectSettings();
    }

    /// <summary>
    /// Maneja el evento de aparecer la página
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        
        // Verificar licencia cada vez que aparece la página
        var licenseStatus = _licenseService.GetLicenseStatus();
        if (licenseStatus.Status != ActivationResult.Active)
        {
            // Redirigir a la página de licencia
            Shell.Current.GoToAsync("//license");
        }
    }

    /// <summary>
    /// Maneja el evento click del botón Gestionar Licencia
    /// </summary>
    private void OnManageLicenseClicked(object? sender, EventArgs e)
    {
        // Navegar a la página de gestión de licencia
        Shell.Current.GoToAsync("//license");
    }

    /// <summary>
    /// Carga la configuración del proyecto
    /// </summary>
    private void LoadProjectSettings()
    {
        var settings = ProjectSettingsManager.Load();
        txtPath.Text = settings.Path;
        txtExcludeDirectories.Text = string.Join(",", settings.ExcludeDirectories);
        txtHideWords.Text = string.Join(",", settings.HideWords);
        chkCaseSensitive.IsChecked = settings.CaseSensitive;
        chkUseRegex.IsChecked = settings.UseRegex;
    }

    /// <summary>
    /// Guarda la configuración del proyecto
    /// </summary>
    private void SaveProjectSettings()
    {
        var settings = new ProjectSettings(
            txtPath.Text,
            txtExcludeDirectories.Text,
            txtHideWords.Text,
            chkCaseSensitive.IsChecked,
            chkUseRegex.IsChecked
        );
        ProjectSettingsManager.Save(settings);
    }

    /// <summary>
    /// Maneja el evento click del botón Examinar
    /// </summary>
    private async void OnBrowseClicked(object? sender, EventArgs e)
    {
        var folderPath = await PickFolderAsync();
        if (!string.IsNullOrEmpty(folderPath))
        {
            txtPath.Text = folderPath;
        }
    }

    /// <summary>
    /// Maneja el evento TextChanged del campo de ruta
    /// </summary>
    private void OnPathChanged(object? sender, TextChangedEventArgs e)
    {
        SaveProjectSettings();
    }

    /// <summary>
    /// Maneja el evento TextChanged del campo de extensiones
    /// </summary>
    private void OnExtensionsChanged(object? sender, TextChangedEventArgs e)
    {
        SaveProjectSettings();
    }

    /// <summary>
    /// Maneja el evento TextChanged del campo de exclusiones de directorios
    /// </summary>
    private void OnExcludeDirectoriesChanged(object? sender, TextChangedEventArgs e)
    {
        SaveProjectSettings();
    }

    /// <summary>
    /// Maneja el evento TextChanged del campo de palabras a ocultar
    /// </summary>
    private void OnHideWordsChanged(object? sender, TextChangedEventArgs e)
    {
        SaveProjectSettings();
    }

    /// <summary>
    /// Maneja el evento CheckedChanged del checkbox de sensibilidad a mayúsculas/minúsculas
    /// </summary>
    private void OnCaseSensitiveChanged(object? sender, CheckedChangedEventArgs e)
    {
        SaveProjectSettings();
    }

    /// <summary>
    /// Maneja el evento CheckedChanged del checkbox de expresiones regulares
    /// </summary>
    private void OnUseRegexChanged(object? sender, CheckedChangedEventArgs e)
    {
        SaveProjectSettings();
    }

    /// <summary>
    /// Maneja el evento CheckedChanged del checkbox Marcar Todos
    /// </summary>
    private void OnCheckAllChanged(object? sender, CheckedChangedEventArgs e)
    {
        bool isChecked = chkCheckAll.IsChecked;
        foreach (var checkbox in _fileCheckboxes)
        {
            checkbox.IsChecked = isChecked;
        }
        // Deshabilitar todos los checkboxes individuales cuando "Marcar Todos" esté marcado
        foreach (var checkbox in _fileCheckboxes)
        {
            checkbox.IsEnabled = !isChecked;
        }
    }

    /// <summary>
    /// Maneja el evento CheckedChanged de los checkboxes individuales
    /// </summary>
    private void OnFileCheckedChanged(object? sender, CheckedChangedEventArgs e)
    {
        // Verificar si todos están marcados para actualizar el checkbox de Marcar Todo
        if (_fileCheckboxes.Any())
        {
            bool allChecked = _fileCheckboxes.All(cb => cb.IsChecked);
            // Deshabilitar el checkbox "Marcar Todos" si todos están marcados, salvo cuando él
            // mismo los marcó: así queda activo para desmarcarlos
            chkCheckAll.IsEnabled = !allChecked || chkCheckAll.IsChecked;
        }
    }

    /// <summary>
    /// Maneja el evento click del botón Obtener Lista
    /// </summary>
    private void OnGetListClicked(object? sender, EventArgs e)
    {
        // Validar entradas
        if (string.IsNullOrWhiteSpace(txtPath.Text))
        {
            lblStatus.Text = "❌ Por favor seleccione una ruta válida";
            return;
        }

        if (string.IsNullOrWhiteSpace(txtExtensions.Text))
        {
            lblStatus.Text = "❌ Por favor ingrese al menos una extensión";
            return;
        }

        if (!Directory.Exists(txtPath.Text))
        {
            lblStatus.Text = "❌ La ruta especificada no existe";
            return;
        }

        try
        {
            // Limpiar lista anterior
            _allFiles.Clear();
            _fileCheckboxes.Clear();
            filesList.Children.Clear();
            _listedPath = txtPath.Text;

            // Obtener extensiones válidas
            var validExtensions = txtExtensions.Text.Split(',')
                .Select(x => x.Trim().ToLower())
                .Where(x => x.StartsWith(".") && x.Length > 1)
                .ToList();

            if (validExtensions.Count == 0)
            {
                lblStatus.Text = "❌ Extensiones inválidas. Deben comenzar con punto.";
                return;
            }

            // Obtener directorios a excluir
            var excludedDirectories = txtExcludeDirectories.Text.Split(',')
                .Select(x => x.Trim())
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // Buscar archivos recursivamente
            TraverseDirectory(txtPath.Text, validExtensions, excludedDirectories, _allFiles);

            lblStatus.Text = $"✅ Se encontraron {_allFiles.Count} archivos";

            // Mostrar en lista scrolleable
            foreach (var file in _allFiles)
            {
                var checkbox = new CheckBox();
                checkbox.IsChecked = false;
                checkbox.IsVisible = true;
                checkbox.CheckedChanged += OnFileCheckedChanged;

                var label = new Label
                {
                    Text = file.Substring(txtPath.Text.Length),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalOptions = LayoutOptions.Fill
                };

                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { checkbox, label }
                };

                _fileCheckboxes.Add(checkbox);
                filesList.Children.Add(stackLayout);
            }

            // Forzar actualización de la vista
            filesList.IsVisible = false;
            filesList.IsVisible = true;

            btnCompact.IsEnabled = _allFiles.Count > 0;
        }
        catch (Exception ex)
        {
            lblStatus.Text = $"❌ Error: {ex.Message}";
        }
    }

    /// <summary>
    /// Recorre recursivamente directorios y filtra archivos por extensiones y directorios excluidos
    /// </summary>
    private void TraverseDirectory(string currentPath, List<string> extensionAccepted,
                                   HashSet<string> excludedDirectories, List<string> filteredFiles)
    {
        try
        {
            // Procesar archivos
            foreach (var file in Directory.GetFiles(currentPath))
            {
                var ext = Path.GetExtension(file).ToLower();
                if (extensionAccepted.Contains(ext))
                {
                    filteredFiles.Add(file);
                }
            }

            // Procesar directorios, excluyendo los marcados para exclusión
            foreach (var directory in Directory.GetDirectories(currentPath))
            {
                var dirName = Path.GetFileName(directory);
                if (excludedDirectories.Contains(dirName))
                {
                    continue; // Saltar directorios excluidos
                }
                TraverseDirectory(directory, extensionAccepted, excludedDirectories, filteredFiles);
            }
        }
        catch (UnauthorizedAccessException)
        {
            // Ignorar errores de acceso no autorizado
        }
        catch (IOException)
        {
            // Ignorar errores de I/O
        }
    }

    /// <summary>
    /// Maneja el evento click del botón Compactar
    /// </summary>
    private void OnCompactClicked(object? sender, EventArgs e)
    {
        // Obtener archivos seleccionados
        List<string> archivosSeleccionados;

        if (chkCheckAll.IsChecked)
        {
            archivosSeleccionados = _allFiles;
        }
        else
        {
            archivosSeleccionados = new List<string>();
            foreach (var checkbox in _fileCheckboxes)
            {
                if (checkbox.IsChecked)
                {
                    // Reconstruir ruta completa
                    int index = _fileCheckboxes.IndexOf(checkbox);
                    if (index >= 0 && index < _allFiles.Count)
                    {
                        archivosSeleccionados.Add(_allFiles[index]);
                    }
                }
            }
        }

        if (archivosSeleccionados.Count == 0)
        {
            lblStatus.Text = "❌ No hay archivos seleccionados";
            return;
        }

        try
        {
            var sb = new StringBuilder();
            var regexMode = chkUseRegex.IsChecked;
            var caseSensitive = chkCaseSensitive.IsChecked;

            // Preparar expresiones regulares y palabras a ocultar
            var wordsToExclude = txtHideWords.Text.Split(',')
                .Select(x => x.Trim())
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToList();

            Regex? removedWords = null;
            HashSet<string>? removedWordsSet = null;
            
            if (wordsToExclude.Any())
            {
                if (regexMode)
                {
                    // Modo regex: combinar todas las palabras en un solo Regex
                    var pattern = string.Join("|", wordsToExclude);
                    var options = caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
                    removedWords = new Regex($"({pattern})", options);
                }
                else
                {
                    // Modo texto exacto: usar HashSet para comparación O(1)
                    var comparer = caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
                    removedWordsSet = new HashSet<string>(wordsToExclude, comparer);
                }
            }
            
            // Almacenar para cada archivo su path virtual e identificador los elimina imágenes
            Dictionary<string, Dictionary<string, string>> imagenesDict = new Dictionary<string, Dictionary<string, string>>();

            foreach (var inputPath in archivosSeleccionados)
            {
                // Ruta logica compactado (archivos virtuales que se mandaran a IA)
                var virtualPath = inputPath.Substring(_listedPath.Length)
                                           .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                sb.AppendLine($"File Path: =============================={Environment.NewLine}[{virtualPath}]");

                // Procesar archivo
                string processedText;

                if (PdfReaderHelper.EsPDF(inputPath))
                {
                    var pdfText = PdfReaderHelper.ObtenerTextoPDF(inputPath);
                    processedText = ApplyTransformations(pdfText, removedWords, removedWordsSet, caseSensitive);

                    // Si tiene imagenes estaran resaltadas en la excepcion
                    processedText = AddImageLabels(processedText, virtualPath, imagenesDict);
                }
                else if (DocxReaderHelper.EsDOCX(inputPath))
                {
                    var docxText = DocxReaderHelper.ObtenerTextoDOCX(inputPath);
                    processedText = ApplyTransformations(docxText, removedWords, removedWordsSet, caseSensitive);

                    // Si tiene imagenes estaran resaltadas en la excepcion
                    processedText = AddImageLabels(processedText, virtualPath, imagenesDict);
                }
                else if (RtfReaderHelper.EsRTF(inputPath))
                {
                    var rtfText = RtfReaderHelper.ObtenerTextoRTF(inputPath);
                    processedText = ApplyTransformations(rtfText, removedWords, removedWordsSet, caseSensitive);

                    // Si tiene imagenes estaran resaltadas en la excepcion
                    processedText = AddImageLabels(processedText, virtualPath, imagenesDict);
                }
                else
                {
                    // Texto
                    processedText = ApplyTransformations(File.ReadAllText(inputPath), removedWords, removedWordsSet, caseSensitive);
                }

                // Agregar resultados de documento
                sb.AppendLine(processedText);
                sb.AppendLine($"{Environment.NewLine}============================== [{virtualPath}] :File Path{Environment.NewLine}{Environment.NewLine}");
            }

            if (imagenesDict.Count > 0)
            {
                // Agregar todas las descripciones
                sb.AppendLine(Environment.NewLine);
                sb.AppendLine("##########################################");
                sb.AppendLine("##########################################");
                sb.AppendLine("## IMAGES DESCRIPTIONS");

                foreach (var kvp in imagenesDict)
                {
                    sb.AppendLine($"============ File Path: [{kvp.Key}]");
                    foreach (var placeholder in kvp.Value)
                    {
                        sb.AppendLine($"<[{placeholder.Key}] Image Placeholder> {placeholder.Value}");
                    }
                    sb.AppendLine($"============ File Path: [{kvp.Key}]");
                    sb.AppendLine();
                    sb.AppendLine();
                }
            }

            // Guardar resultado
#if ANDROID
            var result = Task.Run(() => ShareTextFileHelper.CompartirTextoComoArchivo(sb.ToString())).GetAwaiter().GetResult();
#else            
            var result = SaveResultFileHelper.SaveHybridAsync(sb.ToString(), "result.txt").GetAwaiter().GetResult();
#endif
            if (result)
            {
                lblStatus.Text = "✅ Compactación exitosa! Archivo compactado creado";
            }
            else
            {
                lblStatus.Text = "❌ Compactación cancelada por el usuario";
            }
        }
        catch (Exception ex)
        {
            lblStatus.Text = $"❌ Error al compactar: {ex.Message}";
        }
    }

    /// <summary>
    /// Aplica las transformaciones (exclusiones) al texto usando regex o comparación exacta
    /// </summary>
    private static string ApplyTransformations(string text, Regex? removedWords, HashSet<string>? removedWordsSet, bool caseSensitive)
    {
        if (removedWords != null)
        {
            // Modo regex: un solo pase
            return removedWords.Replace(text, "");
        }
        
        if (removedWordsSet != null)
        {
            // Modo texto exacto: procesar línea por línea con HashSet; una línea que es solo una
            // palabra se salta, y en las demás se quita cada aparición
            var lines = text.Split('\n');
            var result = new StringBuilder();
            
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                
                if (removedWordsSet.Contains(line.Trim()))
                {
                    continue; // Saltar línea
                }

                foreach (var word in removedWordsSet)
                {
                    line = line.Replace(word, "", caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
                }
                
                result.Append(line);
                
                if (i < lines.Length - 1)
                {
                    result.Append('\n');
                }
            }
            
            return result.ToString();
        }
        
        // Sin exclusiones
        return text;
    }

    /// <summary>
    /// Agrega etiquetas de imagen al texto y guarda las imagenes en la lista
    /// </summary>
    private static string AddImageLabels(string text, string virtualPath, Dictionary<string, Dictionary<string, string>> imagenesDict)
    {
        Dictionary<string, string>? placeholders = null;

        imagenesDict.TryGetValue(virtualPath, out placeholders);
        if (placeholders != null)
        {
            foreach (var kvp in placeholders)
            {
                try
                {
                    text = text.Replace(kvp.Key, "__INSERTED_PLACEHOLDE__");
                    text = text.Replace("__INSERTED_PLACEHOLDE__", "<" + kvp.Key + " Image Placeholder>\n");
                }
                catch { }
            }
        }

        return text;
    }

    /// <summary>
    /// Selecciona una carpeta usando el picker de carpetas nativo
    /// </summary>
    private async Task<string?> PickFolderAsync()
    {
        try
        {
#if WINDOWS
            // Usar el picker nativo de carpetas de Windows
            var folderPicker = new Windows.Storage.Pickers.FolderPicker();

            // Obtener HWND de la ventana actual
            var mauiWindow = Microsoft.Maui.Controls.Application.Current?.Windows?.FirstOrDefault();
            if (mauiWindow?.Handler?.PlatformView != null)
            {
                var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(mauiWindow.Handler.PlatformView);

                // "Stamp" the picker object with the handle of your app window
                WinRT.Interop.InitializeWithWindow.Initialize(folderPicker, hwnd);

                // Configurar el picker
                folderPicker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.Desktop;
                folderPicker.FileTypeFilter.Add("*"); // Mostrar todas las carpetas

                // Mostrar el diálogo de selección de carpeta
                var folder = await folderPicker.PickSingleFolderAsync();
                return folder?.Path;
            }

            return null;
#elif IOS || MACCATALYST
            return await IOSFilePickerHelper.SeleccionarCarpetaAsync();
#else
            // En Android por ejemplo
            return null;
#endif
        }
        catch (Exception ex)
        {
            lblStatus.Text = $"❌ Error al seleccionar carpeta: {ex.Message}";
            return null;
        }
    }
}
