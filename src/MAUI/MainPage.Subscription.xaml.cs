using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Licensing.Services;
#if MACCATALYST
using Foundation;
using UIKit;
using UniformTypeIdentifiers;
#endif

namespace CompactForIA.MAUI;

public partial class MainPage : ContentPage
{
    private readonly SubscriptionManager _subscriptionManager;
    private readonly ObservableCollection<FileItem> filteredFiles = [];
    
    public MainPage(SubscriptionManager subscriptionManager)
    {
        InitializeComponent();
        LoadProjectSettings();

        _subscriptionManager = subscriptionManager;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (_subscriptionManager.IsLoggedIn)
        {
            var state = _subscriptionManager.State;
            if (state != null && state.IsActive)
                lblLicenseStatus.Text = $"Connecté - Premium ({_subscriptionManager.Email})";
            else
                lblLicenseStatus.Text = "Mode gratuit (25 fichiers max)";
        }
        else
        {
            lblLicenseStatus.Text = "Mode gratuit (25 fichiers max)";
        }
    }

    private async void OnManageLicenseClicked(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync(nameof(LicensePage));
    }

    private void LoadProjectSettings()
    {
        string settingsFile = Path.Combine(AppPaths.AppConfigPath, "project.json");

        if (File.Exists(settingsFile))
        {
            string json = File.ReadAllText(settingsFile);
            ProjectSettings? settings = null;
            try
            {
                settings = JsonSerializer.Deserialize<ProjectSettings>(json);
            }
            catch (JsonException ex)
            {
                Console.WriteLine("Erreur lors du chargement : " + ex.Message);
            }

            if (settings != null)
            {
                txtPath.Text = settings.Path ?? "";
                txtExtensions.Text = settings.Extensions ?? ".txt,.md,.cs,.go,.js,.ts,.c,.cpp";
                txtExcludeDirectories.Text = settings.ExcludedDirectories ?? "/.git,/bin,/obj,/vendor";
                txtHideWords.Text = settings.HideWords ?? "";
                chkUseRegex.IsChecked = settings.UseRegex;
                chkCaseSensitive.IsChecked = settings.CaseSensitive;
                chkCheckAll.IsChecked = settings.CheckAll;
            }
        }
        else
        {
            txtExtensions.Text = ".txt,.md,.cs,.go,.js,.ts,.c,.cpp";
            txtExcludeDirectories.Text = "/.git,/bin,/obj,/vendor";
        }

        filesList.ItemsSource = filteredFiles;
    }

    private void SaveProjectSettings()
    {
        try
        {
            var settings = new ProjectSettings
            {
                Path = txtPath.Text ?? string.Empty,
                Extensions = txtExtensions.Text ?? string.Empty,
                ExcludedDirectories = txtExcludeDirectories.Text ?? string.Empty,
                HideWords = txtHideWords.Text ?? string.Empty,
                UseRegex = chkUseRegex.IsChecked,
                CaseSensitive = chkCaseSensitive.IsChecked,
                CheckAll = chkCheckAll.IsChecked,
                LastSaved = DateTime.Now
            };

            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
            };

            string json = JsonSerializer.Serialize(settings, options);
            string settingsFile = Path.Combine(AppPaths.AppConfigPath, "project.json");

            File.WriteAllText(settingsFile, json);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Erreur lors de l'enregistrement : " + ex.Message);
        }
    }

    private async void OnPathChanged(object? sender, TextChangedEventArgs e)
    {
        await Task.Delay(500);
        
        if (txtPath.Text == e.NewTextValue)
            SaveProjectSettings();
    }

    private async void OnExtensionsChanged(object? sender, TextChangedEventArgs e)
    {
        await Task.Delay(500);
        
        if (txtExtensions.Text == e.NewTextValue)
            SaveProjectSettings();
    }

    private async void OnExcludeDirectoriesChanged(object? sender, TextChangedEventArgs e)
    {
        await Task.Delay(500);
        
        if (txtExcludeDirectories.Text == e.NewTextValue)
            SaveProjectSettings();
    }

    private async void OnHideWordsChanged(object? sender, TextChangedEventArgs e)
    {
        await Task.Delay(500);
        
        if (txtHideWords.Text == e.NewTextValue)
            SaveProjectSettings();
    }

    private async void OnCaseSensitiveChanged(object? sender, CheckedChangedEventArgs e)
    {
        await Task.Delay(500);        
        SaveProjectSettings();
    }

    private async void OnUseRegexChanged(object? sender, CheckedChangedEventArgs e)
    {
        await Task.Delay(500);        
        SaveProjectSettings();
    }

    private async void OnCheckAllChanged(object? sender, CheckedChangedEventArgs e)
    {
        await Task.Delay(500);        
        SaveProjectSettings();
    }

    private async void OnFileCheckedChanged(object? sender, CheckedChangedEventArgs e)
    {
        await Task.Delay(500);        
        SaveProjectSettings();
    }

    private async void OnGetListClicked(object? sender, EventArgs e)
    {
        filteredFiles.Clear();

        string path = txtPath.Text;
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
        {
            lblStatus.Text = "Chemin du projet invalide";
            return;
        }

        var extensions = txtExtensions.Text.Split(',', StringSplitOptions.RemoveEmptyEntries)
                                           .Select(x => x.Trim())
                                           .ToList();

        var excludedDirs = txtExcludeDirectories.Text.Split(',', StringSplitOptions.RemoveEmptyEntries)
                                                     .Select(x => x.Trim().Trim('/'))
                                                     .ToList();

        var extensionHash = new HashSet<string>(extensions);
        var excludedHash = new HashSet<string>(excludedDirs);

        btnGetList.IsEnabled = false;
        lblStatus.Text = "Chargement des fichiers...";

        var foundFiles = new List<string>();
        await Task.Run(() => TraverseDirectory(path, extensionHash, excludedHash, foundFiles));

        btnGetList.IsEnabled = true;
        lblStatus.Text = $"{filteredFiles.Count} fichiers chargés";
    }

    private void TraverseDirectory(string currentPath,
        HashSet<string> extensionAccepted, HashSet<string> excludedDirectories,
        List<string> filteredFiles)
    {
        IEnumerable<string> subDirs;
        IEnumerable<string> files;

        try
        {
            subDirs = Directory.EnumerateDirectories(currentPath);
        }
        catch { subDirs = []; }

        try
        {
            files = Directory.EnumerateFiles(currentPath);
        }
        catch { files = []; }

        foreach (var file in files)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();

            if (!extensionAccepted.Contains(ext)) continue;

            filteredFiles.Add(file);

            Dispatcher.Dispatch(() =>
            {
                this.filteredFiles.Add(new FileItem { 
                    FileName = Path.GetFileName(file), 
                    FullPath = file, 
                    IsChecked = chkCheckAll.IsChecked 
                });
            });
        }

        foreach (var dir in subDirs)
        {
            if (excludedDirectories.Contains(new DirectoryInfo(dir).Name))
                continue;

            TraverseDirectory(dir, extensionAccepted, excludedDirectories, filteredFiles);
        }
    }

    private async void OnCompactClicked(object? sender, EventArgs e)
    {
        int processed = 0;
        int replaceCounter = 0;

        var itemsToProcess = filteredFiles.Where(x => x.IsChecked).ToList();
        int totalCount = itemsToProcess.Count;

        if (totalCount == 0)
        {
            lblStatus.Text = "Aucun fichier sélectionné";
            return;
        }

        // Vérifier la limite gratuit avant de lancer
        int limit = _subscriptionManager.FileCompactionLimit;
        if (limit > 0 && totalCount > limit)
        {
            var redirect = await DisplayAlert(
                "Limite atteinte",
                _subscriptionManager.GetLimitStatusText(),
                "Gérer mon abonnement", "OK");

            if (redirect)
                await Shell.Current.GoToAsync(nameof(LicensePage));
            return;
        }

        btnCompact.IsEnabled = false;

        bool useRegex = chkUseRegex.IsChecked;
        bool caseSensitive = chkCaseSensitive.IsChecked;
        
        RegexOptions regexOptions = RegexOptions.None;
        
        if (!caseSensitive)
            regexOptions |= RegexOptions.IgnoreCase;
        
        var words = (txtHideWords.Text ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(x => x.Trim())
            .Distinct()
            .ToList();

        await Task.Run(async () =>
        {
            try
            {
                foreach(var word in words)
                    Debug.WriteLine($"Mot à masquer: {word} (Regex: {useRegex}, Sensible casse: {caseSensitive})");

                // Phase 1: traitement rapide (pas de changement d'UI fréquent)
                var processedItems = new List<FileItem>();
                foreach (var item in itemsToProcess)
                {
                    if (!string.IsNullOrEmpty(item.Content))
                        continue;

                    var lines = File.ReadLines(item.FullPath);
                    // Utilisation d'un StringBuilder pour une construction plus rapide
                    var sb = new System.Text.StringBuilder();
                    
                    foreach (var line in lines)
                    {
                        string modLine = line.TrimStart();

                        if (modLine.StartsWith("using "))
                            continue;

                        if (words.Count > 0)
                        {
                            if (useRegex)
                            {
                                foreach (var word in words)
                                {
                                    if (string.IsNullOrWhiteSpace(word))
                                        continue;

                                    try
                                    {
                                        var regex = new Regex(word, regexOptions);
                                        modLine = regex.Replace(modLine, m => { replaceCounter++; return string.Empty; });
                                    }
                                    catch (ArgumentException ex)
                                    {
                                        // Une expression régulière invalide arrête tout avant l'écriture
                                        throw new InvalidOperationException($"Expression régulière invalide : {word}", ex);
                                    }
                                }
                            }
                            else
                            {
                                // Remplacement littéral
                                foreach (var word in words)
                                {
                                    if (string.IsNullOrWhiteSpace(word))
                                        continue;

                                    var comp = caseSensitive
                                        ? StringComparison.Ordinal
                                        : StringComparison.OrdinalIgnoreCase;

                                    int index;
                                    while ((index = modLine.IndexOf(word, comp)) >= 0)
                                    {
                                        modLine = modLine.Remove(index, word.Length);
                                        replaceCounter++;
                                    }
                                }
                            }
                        }

                        if (sb.Length > 0)
                            sb.Append('\n');
                        sb.Append(modLine);
                    }

                    item.Content = sb.ToString();
                    processedItems.Add(item);
                    
                    processed++;
                    
                    // Mise à jour moins fréquente de l'UI (tous les 50 fichiers ou phase terminée)
                    if (processed % 50 == 0 || processed == totalCount)
                    {
                        await Dispatcher.DispatchAsync(() =>
                        {
                            lblStatus.Text = $"{processed}/{totalCount} fichiers préparés...";
                        });
                    }
                }

                // Phase 2: écriture sur disque
                int written = 0;
                int totalToWrite = processedItems.Count;
                
                foreach (var item in processedItems)
                {
                    await Dispatcher.DispatchAsync(() =>
                    {
                        lblStatus.Text = $"Écriture {written}/{totalToWrite}...";
                    });
                    
                    // Écriture asynchrone pour ne pas bloquer
                    await File.WriteAllTextAsync(item.FullPath, item.Content);
                    
                    item.Content = "";
                    written++;
                }

                _subscriptionManager.RecordCompaction(totalCount);

                await Dispatcher.DispatchAsync(() =>
                {
                    lblStatus.Text = $"{written} fichiers traités, {replaceCounter} mots masqués";
                    Toast.Make($"{totalCount} fichiers sont traités et optimisés.", ToastDuration.Long).Show();
                });
            }
            catch (Exception ex)
            {
                // Un fichier illisible ou supprimé est signalé au lieu de faire planter l'application
                await Dispatcher.DispatchAsync(() => lblStatus.Text = $"Erreur : {ex.Message}");
            }
            finally
            {
                await Dispatcher.DispatchAsync(() => btnCompact.IsEnabled = true);
            }
        });
    }
}

#if MACCATALYST
public partial class MainPage : ContentPage
{
    private NSUrl? lastSelectedFolder;

    private void OnBrowseClicked(object? sender, EventArgs e)
    {
        try
        {
            UIKit.UIApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                var urlPicker = new UIDocumentPickerViewController(new[] { UTTypes.Folder });
                urlPicker.AllowsMultipleSelection = false;
                urlPicker.DidPickDocumentAtUrls += (s, e) =>
                {
                    var wasSecurityScopedResourceAccessed = false;
                    var previousFolder = lastSelectedFolder;

                    lastSelectedFolder = e.Urls.FirstOrDefault();
                    if (lastSelectedFolder is null)
                        return;
                    
                    try
                    {
                        wasSecurityScopedResourceAccessed = lastSelectedFolder.StartAccessingSecurityScopedResource();
                        txtPath.Text = lastSelectedFolder.Path;

                        string? folderPath = lastSelectedFolder.Path;
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            txtPath.Text = folderPath;
                            SaveProjectSettings();
                        });
                    }
                    catch (Exception exception)
                    {
                        Debug.WriteLine(exception.Message);
                    }
                    finally
                    {
                        // L'accès reste ouvert pour la lecture du dossier choisi ; celui du
                        // dossier précédent est libéré
                        if (wasSecurityScopedResourceAccessed)
                            previousFolder?.StopAccessingSecurityScopedResource();
                    }
                };

                urlPicker.WasCancelled += (s, e) =>
                {
                    Debug.WriteLine("Sélection du dossier annulée");
                };

                UIKit.UIWindow? keyWindow = UIKit.UIApplication.SharedApplication.KeyWindow;
                if (keyWindow is not null && keyWindow.RootViewController is not null)
                    keyWindow.RootViewController.PresentViewController(urlPicker, true, null);
            });
        }
        catch (Exception ex)
        {
            Toast.Make($"Impossible to read file content to export.", ToastDuration.Long).Show();
            Debug.WriteLine(ex);
        }
    }
}
#endif
