using CompactForIA.MAUI;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CompactForIA.MAUI.Tests;

/// <summary>
/// Starts the app as Program does, on the stand-in Mac host, with HOME in a temporary folder. The
/// console is the host's screen: what it prints is kept in Output, and Answer queues the lines a
/// user would type at its prompts.
/// </summary>
sealed class AppDriver : IDisposable
{
    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _output = new StringWriter();
    private readonly Queue<string> _answers = new Queue<string>();

    public AppDriver()
    {
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        Directory.CreateDirectory(Project);
        Console.SetOut(TextWriter.Synchronized(_output));
        Console.SetIn(new AnswerReader(_answers));
        Start();
    }

    /// <summary>Runs Program.Main, which launches the app through AppDelegate.</summary>
    public void Start()
    {
        typeof(AppDelegate).Assembly.EntryPoint!.Invoke(null, new object[] { Array.Empty<string>() });
        Page = (MainPage)((Shell)Application.Current!.Windows[0].Page!).CurrentPage;
    }

    public string Home { get; } = Path.Combine(Path.GetTempPath(), "cfia-" + Guid.NewGuid().ToString("N"));

    public string Project => Path.Combine(Home, "project");

    public MainPage Page { get; private set; } = null!;

    public string Output => _output.ToString();

    public string Status => Find<Label>("lblStatus").Text;

    public string AppDataDirectory => Path.Combine(Home, ".local", "share", "CompactForIA.MAUI");

    public string OutputFile => Path.Combine(Home, "Documents", "ConcatenatedFiles.txt");

    /// <summary>The project's settings file: NAME_HASH.json, HASH from the lower-cased path.</summary>
    public string SettingsFile => Path.Combine(AppDataDirectory, "CompactForIA", "projects",
        "project_" + Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(Project.ToLowerInvariant())))[..8] + ".json");

    /// <summary>The page pushed over the main page, such as LicensePage.</summary>
    public Page ModalPage => Application.Current!.Windows[0].Navigation.ModalStack.Last();

    public T Find<T>(string name, Page? page = null) where T : Element => (page ?? Page).FindByName<T>(name);

    public void Click(string name, Page? page = null) => Find<Button>(name, page).SendClicked();

    /// <summary>Sets a box's text as a paste would, then waits for the list that this may rebuild.</summary>
    public void Type(string name, string text)
    {
        Find<InputView>(name).Text = text;
        WaitFor(() => Find<Button>("btnGetList").IsEnabled);
    }

    /// <summary>The rows the platform would show, each made from the list's item template.</summary>
    public List<CheckBox> Rows()
    {
        var list = Find<CollectionView>("filesList");
        return ((IEnumerable<FileItem>)list.ItemsSource).Select(item =>
        {
            var row = (View)list.ItemTemplate.CreateContent();
            row.BindingContext = item;
            return row.GetVisualTreeDescendants().OfType<CheckBox>().Single();
        }).ToList();
    }

    public static string PathOf(CheckBox row) => ((FileItem)row.BindingContext).FilePath;

    public string SavedSettings() => File.ReadAllText(SettingsFile);

    public void Answer(params string[] lines)
    {
        foreach (var line in lines) _answers.Enqueue(line);
    }

    /// <summary>Writes a file under the project folder and returns its full path.</summary>
    public string AddFile(string relativePath, string content = "")
    {
        var path = Path.Combine(Project, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }

    /// <summary>The app's handlers are async: waits until what they do can be seen.</summary>
    public static void WaitFor(Func<bool> condition)
    {
        var end = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            Thread.Sleep(20);
        }
    }

    public void Dispose()
    {
        Console.SetOut(_console);
        Directory.Delete(Home, true);
    }

    /// <summary>Standard input: the queued answers, then no more input.</summary>
    private sealed class AnswerReader(Queue<string> answers) : TextReader
    {
        public override string? ReadLine() => answers.TryDequeue(out var line) ? line : null;
    }
}
