/*
 * Lets the user pick a folder, lists the files under it whose extension is in a
 * semicolon-separated list while skipping folders by name, and joins the text of the checked files
 * into one UTF-8 text file in the personal documents folder. Per-folder settings (extensions,
 * excluded folders, hide words, case and regex options, and each file's checked state) live in a
 * JSON file named from the folder path. A new path first loads those settings and then scans, and
 * a change to the extension or exclusion list saves and scans again. Compact turns PDF, RTF and
 * DOCX files into plain text, decodes other files as text, removes hide-word matches and writes a
 * header line and body for each file. The page also shows the license or trial state and opens the
 * license page.
 */
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Net;
using UglyToad.PdfPig;
using Licensing.Services;
using System.Text.Json;
using Microsoft.Maui.Storage;
using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using UIKit;
using Foundation;
using UniformTypeIdentifiers;

namespace CompactForIA.MAUI;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Bound to the file list in the constructor, so adding or clearing items updates the view;
    /// only OnGetListClicked fills it, and Compact reads its checked items.
    /// </summary>
    private ObservableCollection<FileItem> _fileItems = new ObservableCollection<FileItem>();
    /// <summary>
    /// Holds the current folder's saved options plus the Files map from full file path to checked
    /// state, which survives between scans and sessions through the JSON file.
    /// </summary>
    private ProjectSettings _projectSettings = new ProjectSettings();
    /// <summary>
    /// True while LoadProjectSettings writes saved values into the controls, so the change handlers
    /// neither save a half-loaded state nor start scans.
    /// </summary>
    private bool _isLoading = false;
    /// <summary>
    /// Set while one checkbox handler changes other checkboxes in code, so the handlers those
    /// changes raise return at once instead of saving again or undoing the change.
    /// </summary>
    private bool _isUpdatingCheckboxes = false;
    private readonly SubscriptionManager _subscriptionManager;
    /// <summary>
    /// The folder URL whose security-scoped access is currently open; it is released when a newer
    /// pick replaces it.
    /// </summary>
    private NSUrl? _pickedFolderUrl;
    /// <summary>
    /// Scan generation counter: each scan takes the next value and adds its results only if no
    /// newer scan has started.
    /// </summary>
    private int _scanCount;

    public MainPage(SubscriptionManager subscriptionManager)
    {
        InitializeComponent();
        // Only the major and minor parts of the app version are shown; for version 2.3.1 the title
        // ends in "v2.3".
        Title = $"Compact for IA v{Microsoft.Maui.ApplicationModel.AppInfo.Current.Version.Major}.{Microsoft.Maui.ApplicationModel.AppInfo.Current.Version.Minor}";
        filesList.ItemsSource = _fileItems;
        _projectSettings = new ProjectSettings();
        _subscriptionManager = subscriptionManager;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Defaults are written only into empty fields, so text already there from the user or from
        // loaded settings is kept when the page appears again. Setting Text raises the change
        // handlers, but with no path chosen SaveProjectSettings returns without writing.
        if (string.IsNullOrEmpty(txtExtensions.Text))
        {
            txtExtensions.Text = ".cs;.vb;.razor;.asp;.aspx;.ts;.tsx;.js;.jsx;.py;.java;.php;.rb;.go;.rs;.cpp;.c;.h;.hpp;.swift;.kt;.m;.mm;.css;.scss;.sass;.less;.html;.htm;.xml;.xaml;.svg;.json;.yaml;.yml;.toml;.ini;.env;.properties;.config;.csv;.tsv;.md;.txt;.log;.rst;.adoc;.sh;.bash;.ps1;.bat;.cmd;.sql;.ipynb;.pdf;.rtf;.docx";
        }
        if (string.IsNullOrEmpty(txtExcludeDirectories.Text))
        {
            txtExcludeDirectories.Text = "bin;obj;git;Properties;config;tinymce;bootstrap";
        }
        // The license label is refreshed on every appearance, so a change made on the license page
        // shows once this page is visible again.
        await UpdateLicenseStatusAsync();
    }

    private async Task UpdateLicenseStatusAsync()
    {
        try
        {
            var licenseService = _subscriptionManager.LicenseService;
            // This result is not read; the label depends only on the Pro check and the trial days
            // below.
            await licenseService.IsLicenseValidAsync();
            // Pro is checked first, so a Pro license shows as active whatever the trial count.
            // With 5 trial days left the label is orange, with 10 it is gray, and with 0 or no
            // value it reads Trial Expired in red.
            var isPro = await licenseService.HasProLicenseAsync();
            var trialDays = await licenseService.GetTrialDaysRemainingAsync();
            
            if (isPro)
            {
                // Green: Licensed (has valid license)
                lblLicenseStatus.Text = "Subscription Active";
                lblLicenseStatus.TextColor = Colors.Green;
            }
            else if (trialDays.HasValue && trialDays.Value > 0)
            {
                lblLicenseStatus.Text = $"Free Trial - {trialDays.Value} days remaining";
                lblLicenseStatus.TextColor = trialDays.Value <= 7 ? Colors.Orange : Colors.Gray;
            }
            else
            {
                // Red: Unlicensed (no license, trial expired)
                lblLicenseStatus.Text = "Trial Expired";
                lblLicenseStatus.TextColor = Colors.Red;
            }
        }
        catch (Exception)
        {
            // If error, show unknown status
            lblLicenseStatus.Text = $"License status unknown";
            lblLicenseStatus.TextColor = Colors.Gray;
        }
    }

    /// <summary>
    /// The license page comes from the service provider of this page's handler, so it is a DI-built
    /// instance; before a handler is attached the lookup throws InvalidOperationException.
    /// </summary>
    private async void OnManageLicenseClicked(object sender, EventArgs e)
    {
        // Get LicensePage through DI
        var licensePage = this.Handler?.MauiContext?.Services.GetRequiredService<LicensePage>()
            ?? throw new InvalidOperationException("MauiContext is not available yet");
        await Navigation.PushModalAsync(licensePage);
    }

    // ========== Project Identification and Persistence ==========

    private string GetProjectSettingsPath()
    {
        if (string.IsNullOrEmpty(txtPath.Text))
        {
            return string.Empty;
        }
        var projectName = Path.GetFileName(txtPath.Text);
        string hash;
        using (var sha256 = SHA256.Create())
        {
            var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(txtPath.Text.ToLowerInvariant()));
            hash = BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant().Substring(0, 8);
        }
        var settingsFileName = $"{projectName}_{hash}.json";
        var settingsDir = Path.Combine(FileSystem.AppDataDirectory, "CompactForIA", "projects");
        return Path.Combine(settingsDir, settingsFileName);
    }

    private void LoadProjectSettings()
    {
        var settingsPath = GetProjectSettingsPath();
        if (string.IsNullOrEmpty(settingsPath))
        {
            return;
        }

        // A corrupt JSON file starts fresh settings, as a missing one does.
        if (File.Exists(settingsPath))
        {
            var json = File.ReadAllText(settingsPath);
            try
            {
                // A file holding JSON null deserializes to null and starts fresh settings too;
                // settings read from the file keep their saved Files map, which later gives each
                // listed file its checked state.
                _projectSettings = JsonSerializer.Deserialize<ProjectSettings>(json) ?? new ProjectSettings();
            }
            catch (JsonException)
            {
                _projectSettings = new ProjectSettings { ProjectPath = txtPath.Text };
            }
        }
        else
        {
            _projectSettings = new ProjectSettings { ProjectPath = txtPath.Text };
        }

        _isLoading = true;
        try
        {
            // The extension and exclusion lists are replaced only when saved values are non-empty,
            // so the defaults or current text stay otherwise; hide words and both checkboxes are
            // always replaced.
            if (!string.IsNullOrEmpty(_projectSettings.AcceptedExtensions))
            {
                txtExtensions.Text = _projectSettings.AcceptedExtensions;
            }

            if (!string.IsNullOrEmpty(_projectSettings.ExcludedDirs))
            {
                txtExcludeDirectories.Text = _projectSettings.ExcludedDirs;
            }

            txtHideWords.Text = _projectSettings.HideWords;
            chkCaseSensitive.IsChecked = _projectSettings.CaseSensitive;
            chkUseRegex.IsChecked = _projectSettings.UseRegex;
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Copies every control into the settings object and rewrites the whole JSON file, so the Files
    /// map, including entries pruned by the last scan, is written at the same time.
    /// </summary>
    private void SaveProjectSettings()
    {
        var settingsPath = GetProjectSettingsPath();
        if (string.IsNullOrEmpty(settingsPath))
        {
            return;
        }

        _projectSettings.ProjectPath = txtPath.Text;
        _projectSettings.AcceptedExtensions = txtExtensions.Text;
        _projectSettings.ExcludedDirs = txtExcludeDirectories.Text;
        _projectSettings.HideWords = txtHideWords.Text;
        _projectSettings.CaseSensitive = chkCaseSensitive.IsChecked;
        _projectSettings.UseRegex = chkUseRegex.IsChecked;

        // Creating the projects folder on each save is harmless when it already exists and covers
        // the first save for any folder.
        Directory.CreateDirectory(Path.GetDirectoryName(settingsPath)!);
        var json = JsonSerializer.Serialize(_projectSettings, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(settingsPath, json);
    }

    // ========== Event Handlers ==========

    private async void OnBrowseClicked(object sender, EventArgs e)
    {
        try
        {
            // A cancel or an empty pick leaves the path as it was; setting a new path raises
            // OnPathChanged, which loads that folder's settings and scans it.
            string? folderPath = await PickFolderMacAsync();
            if (!string.IsNullOrEmpty(folderPath))
            {
                txtPath.Text = folderPath;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Failed to select folder: {ex.Message}", "OK");
        }
    }

#nullable enable
    /// <summary>
    /// Bridges the document picker's callback events to an awaitable task through a
    /// TaskCompletionSource. TrySetResult lets only the first outcome count, so a pick, a cancel or
    /// an exception each ends the wait once.
    /// </summary>
    private async Task<string?> PickFolderMacAsync()
    {
        var viewController = Microsoft.Maui.ApplicationModel.Platform.GetCurrentUIViewController();
        if (viewController == null)
        {
            await DisplayAlert("Error", "Cannot get current view controller", "OK");
            return null;
        }

        var tcs = new TaskCompletionSource<string?>();
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                // With no folder type available the picker is not shown and the caller gets null,
                // as on a cancel.
                UTType folderType = UTType.CreateFromIdentifier("public.folder");
                if (folderType == null)
                {
                    tcs.TrySetResult(null);
                    return;
                }

                var picker = new UIDocumentPickerViewController(new UTType[] { folderType })
                {
                    AllowsMultipleSelection = false
                };

                picker.DidPickDocumentAtUrls += (s, e) =>
                {
                    if (e.Urls != null && e.Urls.Length > 0)
                    {
                        // Multiple selection is off, so only the first URL is used.
                        var url = e.Urls[0];
                        // Security-scoped access is kept for the later scan and reads of the folder,
                        // and released when another folder is picked.
                        var started = url.StartAccessingSecurityScopedResource();
                        // When access cannot be started the path is still returned, but the
                        // previously stored URL stays open and stored.
                        if (started)
                        {
                            try
                            {
                                tcs.TrySetResult(url.Path);
                            }
                            finally
                            {
                                // The old folder's access is stopped only after the new one has
                                // been granted, so the two never overlap with neither open.
                                _pickedFolderUrl?.StopAccessingSecurityScopedResource();
                                _pickedFolderUrl = url;
                            }
                        }
                        else
                        {
                            tcs.TrySetResult(url.Path);
                        }
                    }
                    else
                    {
                        tcs.TrySetResult(null);
                    }
                };

                picker.WasCancelled += (s, e) =>
                {
                    tcs.TrySetResult(null);
                };

                // The completion callback does nothing; the result comes only from the pick or
                // cancel events above.
                viewController.PresentViewController(picker, true, () =>
                {
                });
            }
            catch (Exception ex)
            {
                // Errors while building or showing the picker are rethrown at the await below and
                // shown by OnBrowseClicked.
                tcs.TrySetException(ex);
            }
        });

        return await tcs.Task;
    }
#nullable restore

    private void OnPathChanged(object? sender, TextChangedEventArgs e)
    {
        // The guard drops path changes that happen while settings are loading, and paths that are
        // not an existing folder, such as one still being typed: Get List reports those.
        if (_isLoading || !Directory.Exists(txtPath.Text)) return;
        // Settings are loaded before the scan so the saved extension and exclusion lists filter
        // the listing and the saved checked states apply to it.
        LoadProjectSettings();
		// Auto-get list when path changes
		OnGetListClicked(sender, e);
	}

    private void OnExtensionsChanged(object? sender, TextChangedEventArgs e)
    {
        if (_isLoading) return;
        // Saving returns early when no path is set; each keystroke in this field saves and starts
        // a fresh scan, and _scanCount keeps only the last one's results.
        SaveProjectSettings();
        if (!string.IsNullOrEmpty(txtPath.Text) && Directory.Exists(txtPath.Text))
        {
            OnGetListClicked(sender, e);
        }
    }

    private void OnExcludeDirectoriesChanged(object? sender, TextChangedEventArgs e)
    {
        if (_isLoading) return;
        // Same save-and-rescan as for extensions, because the excluded folders change which files
        // are found.
        SaveProjectSettings();
        if (!string.IsNullOrEmpty(txtPath.Text) && Directory.Exists(txtPath.Text))
        {
            OnGetListClicked(sender, e);
        }
    }

    private void OnHideWordsChanged(object? sender, TextChangedEventArgs e)
    {
        if (_isLoading) return;
        // Hide words only affect Compact, not the listing, so this change is saved without a
        // rescan.
        SaveProjectSettings();
    }

    private void OnCaseSensitiveChanged(object? sender, CheckedChangedEventArgs e)
    {
        if (_isLoading) return;
        // Case sensitivity is read when Compact builds its patterns, so only a save is needed.
        SaveProjectSettings();
    }

    private void OnUseRegexChanged(object? sender, CheckedChangedEventArgs e)
    {
        if (_isLoading) return;
        // The regex option is read when Compact builds its patterns, so only a save is needed.
        SaveProjectSettings();
    }

    private void OnCheckAllChanged(object? sender, CheckedChangedEventArgs e)
    {
        if (_isUpdatingCheckboxes) return;
        _isUpdatingCheckboxes = true;
        try
        {
            bool isChecked = e.Value;
            // Every listed file takes the new state and is recorded in the Files map, then one
            // save writes them all rather than one save per file.
            foreach (var file in _fileItems)
            {
                file.IsChecked = isChecked;
                _projectSettings.Files[file.FilePath] = isChecked;
            }
            SaveProjectSettings();
        }
        finally
        {
            _isUpdatingCheckboxes = false;
        }
    }

    private void OnFileCheckedChanged(object? sender, CheckedChangedEventArgs e)
    {
        if (_isUpdatingCheckboxes) return;
        
        // Get the FileItem that triggered this event from the sender's BindingContext  
        if (sender is CheckBox checkBox && checkBox.BindingContext is FileItem fileItem)
        {
            // A single file's state is recorded and saved, then Check All is set to whether every
            // file is checked. With the flag set, that change does not reach OnCheckAllChanged, so
            // unchecking one of ten files clears Check All without unchecking the other nine.
            _projectSettings.Files[fileItem.FilePath] = fileItem.IsChecked;
            SaveProjectSettings();
            _isUpdatingCheckboxes = true;
            try
            {
                // All returns true on an empty list, so Check All shows checked when no files are
                // listed.
                chkCheckAll.IsChecked = _fileItems.All(f => f.IsChecked);
            }
            finally
            {
                _isUpdatingCheckboxes = false;
            }
        }
    }

    private async void OnGetListClicked(object? sender, EventArgs e)
    {
        // The path is trimmed before the checks and the scan, so spaces around a pasted path are
        // ignored here.
        string directory = txtPath.Text?.Trim() ?? string.Empty;

        if (string.IsNullOrEmpty(directory))
        {
            await DisplayAlert("Error", "Please select a directory first", "OK");
            return;
        }

        if (!Directory.Exists(directory))
        {
            await DisplayAlert("Error", "This folder does not exist!", "OK");
            return;
        }

        // Normalize accepted extensions
        var extensionAccepted = new HashSet<string>(
            (txtExtensions.Text ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
            .Select(ext => ext.StartsWith(".") ? ext.ToLowerInvariant() : "." + ext.ToLowerInvariant())
        );

        // Normalize excluded directories
        var excludedDirectories = new HashSet<string>(
            (txtExcludeDirectories.Text ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(d => d.ToLowerInvariant())
        );

        btnGetList.IsEnabled = false;
        btnGetList.Text = "Scanning...";
        // The list is cleared before the scan. If the scan fails, the list stays empty and Compact
        // reports that there are no files. Only the latest scan fills it, so scans that overlap
        // don't add their files twice.
        var scan = ++_scanCount;
        _fileItems.Clear();

        try
        {
            var filteredFiles = await TraverseDirectoryAsync(directory, extensionAccepted, excludedDirectories);
            // A scan overtaken by a newer one drops its results here.
            if (scan != _scanCount) return;
            
            foreach (var file in filteredFiles)
            {
                // Files with no saved state start checked, so files new since the last visit are
                // included by default.
                var isChecked = _projectSettings.Files.TryGetValue(file, out var savedChecked) ? savedChecked : true;
                _fileItems.Add(new FileItem { FilePath = file, IsChecked = isChecked });
            }
            
            // Clean up parameter file dictionary - remove entries for files that no longer exist
            var existingFilePaths = new HashSet<string>(filteredFiles);
            // Keys are copied into a list first because the dictionary cannot be changed while it
            // is being enumerated; the pruned map is written by the next save.
            var keysToRemove = _projectSettings.Files.Keys.Where(path => !existingFilePaths.Contains(path)).ToList();
            foreach (var keyToRemove in keysToRemove)
            {
                _projectSettings.Files.Remove(keyToRemove);
            }
            
            // The count covers every matching file, checked or not.
            lblStatus.Text = $"found: {filteredFiles.Count} files";
        }
        catch (UnauthorizedAccessException uaEx)
        {
            // One unreadable folder anywhere ends the whole scan with this message and no partial
            // list.
            await DisplayAlert("Error", $"Access denied to some directories: {uaEx.Message}", "OK");
            return;
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Error during directory traversal: {ex.Message}", "OK");
            return;
        }
        finally
        {
            btnGetList.IsEnabled = true;
            btnGetList.Text = "Get List";
        }
    }



    /// <summary>
    /// Walks depth-first, adding a folder's matching files before going into its subfolders, so the
    /// list groups files by folder. Exclusion is by exact lowercased name at any depth, the root
    /// included: a root named "bin" yields nothing, and "git" excludes a folder named git but not
    /// ".git".
    /// </summary>
    private void TraverseDirectory(string currentPath,
                                   HashSet<string> extensionAccepted,
                                   HashSet<string> excludedDirectories,
                                   List<string> filteredFiles)
    {
        // Skip directories that are in the excludedDirectories list.
        string dirName = Path.GetFileName(currentPath);
        if (dirName != null && excludedDirectories.Contains(dirName.ToLowerInvariant()))
        {
            return;
        }

        // Process files in the current directory.
        foreach (var file in Directory.EnumerateFiles(currentPath))
        {
            // Only the last extension counts, so "app.min.js" matches ".js"; a file with no
            // extension gives an empty string and is skipped.
            var ext = Path.GetExtension(file).ToLowerInvariant();
            if (extensionAccepted.Contains(ext))
            {
                filteredFiles.Add(file);
            }
        }

        // Recursively process subdirectories.
        foreach (var subDir in Directory.EnumerateDirectories(currentPath))
        {
            TraverseDirectory(subDir, extensionAccepted, excludedDirectories, filteredFiles);
        }
    }

    private Task<List<string>> TraverseDirectoryAsync(string rootPath, HashSet<string> extensionAccepted, HashSet<string> excludedDirectories)
    {
        // The walk runs on a thread-pool thread so the page stays responsive, and it fills a list
        // that only this task touches.
        return Task.Run(() =>
        {
            var filteredFiles = new List<string>();
            TraverseDirectory(rootPath, extensionAccepted, excludedDirectories, filteredFiles);
            return filteredFiles;
        });
    }

    private async void OnCompactClicked(object? sender, EventArgs e)
    {
        // An empty list means no scan has filled it, or the last scan failed or found nothing.
        if (_fileItems.Count == 0)
        {
            await DisplayAlert("Error", "No files to compact. Please click 'Get List' first.", "OK");
            return;
        }

        try
        {
            var documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The output always goes to the same file name and is overwritten on each run; if no
            // file is checked it is still created, empty.
            string outputFile = Path.Combine(documentsFolder, "ConcatenatedFiles.txt");

            // Get checked files
            var checkedFiles = _fileItems.Where(f => f.IsChecked).Select(f => f.FilePath).ToList();

            // Get filtering settings
            var hideWordsText = txtHideWords.Text ?? "";
            var useRegex = chkUseRegex.IsChecked;
            var caseSensitive = chkCaseSensitive.IsChecked;

            // Parse hide words into list (one per line)
            var hideWordsList = hideWordsText
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(w => !string.IsNullOrWhiteSpace(w))
                .Select(w => w.Trim())
                .ToList();

            // Compile regex patterns for performance
            var compiledPatterns = new List<Regex>();
            foreach (var pattern in hideWordsList)
            {
                try
                {
                    // With Use Regex off, each line is escaped and matched as literal text. A
                    // pattern that fails to compile stops Compact before anything is written.
                    var regexOptions = RegexOptions.Compiled | (caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
                    var regexPattern = useRegex ? pattern : Regex.Escape(pattern);
                    compiledPatterns.Add(new Regex(regexPattern, regexOptions));
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", $"Invalid hide word pattern \"{pattern}\": {ex.Message}", "OK");
                    return;
                }
            }

            // Define HTML tag regex pattern
            var htmlTagRegex = new Regex("<.*?>", RegexOptions.Compiled);

            // Perform concatenation on a background thread
            await Task.Run(() =>
            {
                // Opening the writer with append set to false replaces any earlier output.
                var encodingWithoutBOM = new UTF8Encoding(false); // 'false' creates the correct (non-BOM) encoding
                using (var writer = new StreamWriter(outputFile, false, encodingWithoutBOM))
                {
                    foreach (var file in checkedFiles)
                    {
                        try
                        {
                            // The header is written before the read. If reading fails, the catch
                            // below writes the error in place of the body.
                            writer.WriteLine($"// File: {file}");
                            string content;
                            var extension = Path.GetExtension(file).ToLowerInvariant();

                            if (extension == ".pdf")
                            {
                                try
                                {
                                    var sb = new StringBuilder();
                                    using (var pdf = PdfDocument.Open(file))
                                    {
                                        foreach (var page in pdf.GetPages())
                                        {
                                            var words = page.GetWords();
                                            if (words != null && words.Any())
                                            {
                                                double? lastTop = null;
                                                // The tolerance is in PDF points. A word whose Top
                                                // is more than 5 below its line's first word's
                                                // starts a new line. For example, 700.0 to 698.5
                                                // stays on the same line, while 700 to 688 breaks.
                                                double threshold = 5;

                                                // PDF y grows upward, so sorting by descending Top
                                                // reads from the top of the page down. Each word
                                                // takes its line's Top, so Left then orders a
                                                // line's words from left to right.
                                                var lineTops = new Dictionary<UglyToad.PdfPig.Content.Word, double>();
                                                foreach (var word in words.OrderByDescending(w => w.BoundingBox.Top))
                                                {
                                                    // Words are grouped by distance from the first word
                                                    // of the current line, not from the previous word,
                                                    // so a slow downward drift still breaks into a new
                                                    // line once it passes 5 points.
                                                    if (lastTop == null || lastTop.Value - word.BoundingBox.Top > threshold)
                                                    {
                                                        lastTop = word.BoundingBox.Top;
                                                    }
                                                    lineTops[word] = lastTop.Value;
                                                }
                                                var sortedWords = lineTops.Keys.OrderByDescending(w => lineTops[w])
                                                                       .ThenBy(w => w.BoundingBox.Left)
                                                                       .ToList();

                                                lastTop = null;
                                                foreach (var word in sortedWords)
                                                {
                                                    // A new line begins whenever the line Top changes,
                                                    // and each word is followed by a space.
                                                    if (lastTop != null && lineTops[word] != lastTop.Value)
                                                    {
                                                        sb.AppendLine();
                                                    }
                                                    sb.Append(word.Text);
                                                    sb.Append(" ");
                                                    lastTop = lineTops[word];
                                                }
                                                // Two line breaks after each page leave a blank line
                                                // between pages; pages without words add nothing.
                                                sb.AppendLine();
                                                sb.AppendLine();
                                            }
                                        }
                                    }
                                    content = sb.ToString();
                                }
                                catch (Exception ex)
                                {
                                    content = $"[Error reading PDF: {ex.Message}]";
                                }
                            }
                            else if (extension == ".rtf")
                            {
                                try
                                {
                                    string rtfText = File.ReadAllText(file);
                                    // Convert RTF to HTML first
                                    string htmlContent = RtfPipe.Rtf.ToHtml(rtfText);
                                    
                                    // Remove HTML tags using regex (reusing compiled regex)
                                    string textWithoutTags = htmlTagRegex.Replace(htmlContent, string.Empty);
                                    
                                    // Decode HTML entities to get clean text
                                    content = WebUtility.HtmlDecode(textWithoutTags);
                                }
                                catch (Exception ex)
                                {
                                    content = $"[Error reading RTF: {ex.Message}]";
                                }
                            }
                            else if (extension == ".docx")
                            {
                                try
                                {
                                    // Extract text from DOCX using DocumentFormat.OpenXml
                                    var sb = new StringBuilder();
                                    using (var wordprocessingDocument = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(file, false))
                                    {
                                        var body = wordprocessingDocument.MainDocumentPart?.Document?.Body;
                                        if (body != null)
                                        {
                                            // Extract text from all paragraphs
                                            foreach (var paragraph in body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>())
                                            {
                                                // A paragraph's text pieces are joined with no
                                                // separator, and each paragraph becomes one line;
                                                // paragraphs inside tables are included because
                                                // Descendants searches the whole body.
                                                var text = string.Join("", paragraph.Descendants<DocumentFormat.OpenXml.Wordprocessing.Text>()
                                                    .Select(t => t.Text));
                                                
                                                if (!string.IsNullOrWhiteSpace(text))
                                                {
                                                    sb.AppendLine(text);
                                                }
                                            }

                                        }
                                    }

                                    content = sb.ToString();
                                }
                                catch (Exception ex)
                                {
                                    content = $"[Error reading DOCX: {ex.Message}]";
                                }
                            }
                            else
                            {
                                try
                                {
                                    // This decoder throws on bytes that aren't UTF-8, so a file in
                                    // a legacy encoding is read again as Latin-1 (Encoding.Default
                                    // is UTF-8 here too).
                                    content = File.ReadAllText(file, new UTF8Encoding(false, true));
                                }
                                catch (DecoderFallbackException)
                                {
                                    // Latin-1 maps every byte to a character, so this second read
                                    // cannot fail on decoding.
                                    content = File.ReadAllText(file, Encoding.Latin1);
                                }
                            }

                            // Apply filtering
                            foreach (var regex in compiledPatterns)
                            {
                                // Patterns run in the order of their lines over the body only,
                                // including the error text of a failed PDF, RTF or DOCX read; the
                                // header line is never filtered.
                                content = regex.Replace(content, "");
                            }

                            writer.WriteLine(content);
                            // The blank line after each body separates it from the next file's
                            // header.
                            writer.WriteLine();
                        }
                        catch (Exception ex)
                        {
                            // Errors not handled by the reads above, such as a text file that
                            // cannot be opened, land here; the header is already written, so the
                            // message sits in place of the body.
                            writer.WriteLine($"[Error reading file: {ex.Message}]");
                            writer.WriteLine();
                        }
                    }
                }
            });

            // This point is reached even when some files failed inside the loop: their errors are
            // written in the file in place of their text.
            var openFolder = await DisplayAlert("File Created",
                $"The text file was generated at:\n{outputFile}\n\nDo you want to open its folder?",
                "Yes", "No");

            if (openFolder)
            {
                try
                {
                    await OpenFileLocationAsync(outputFile);
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", $"Cannot open file location: {ex.Message}", "OK");
                }
            }
        }
        catch (Exception ex)
        {
            // Reached when the output file cannot be created or written, or on other errors
            // outside the per-file handling; any text already written stays in the file.
            await DisplayAlert("Error", $"Error during file writing: {ex.Message}", "OK");
        }
    }

    /// <summary>
    /// Opens the folder holding the output file on the main thread, and wraps any failure in an
    /// InvalidOperationException whose message OnCompactClicked shows.
    /// </summary>
    private async Task OpenFileLocationAsync(string filePath)
    {
        try
        {
            // Open the containing folder in Finder.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var folderPath = Path.GetDirectoryName(filePath);
                // A path with no folder part opens nothing and returns without error.
                if (!string.IsNullOrEmpty(folderPath))
                {
                    var url = NSUrl.FromFilename(folderPath);
                    await UIApplication.SharedApplication.OpenUrlAsync(url, new UIApplicationOpenUrlOptions());
                }
            });
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Failed to open file location: " + ex.Message, ex);
        }
    }
}
