// Plays a user of the MAUI app on the stand-in Mac host: starts the app as its Program does, then
// uses the pages as a person would and prints what they show. The host prints each page shown and
// each alert; the user's answers to its prompts are given below and echoed.
// Usage: dotnet run --project examples/CompactForIA.Example -- FOLDER [HIDE_WORDS]
using CompactForIA.MAUI;
using UIKit;

var folder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
var hideWords = args.Length > 1 ? args[1] : "password";
// Yes to "open its folder?" after Compact, then OK to the licence page's two alerts.
Console.SetIn(new UserInput("y", "", ""));
var screen = new Screen(Console.Out);
Console.SetOut(screen);

UIApplication.Main(args, null, typeof(AppDelegate));
var window = Application.Current!.Windows[0];
var main = ((Shell)window.Page!).CurrentPage;

Console.WriteLine($"> path: {folder}");
main.FindByName<Entry>("txtPath").Text = folder;
// The new path rebuilds the list: the user waits for it before going on.
WaitFor(() => main.FindByName<Button>("btnGetList").IsEnabled);
Console.WriteLine($"> hide words: {hideWords}");
main.FindByName<Editor>("txtHideWords").Text = hideWords;
Console.WriteLine("> Get List");
main.FindByName<Button>("btnGetList").SendClicked();
WaitFor(() => main.FindByName<Button>("btnGetList").IsEnabled);
Console.WriteLine(main.FindByName<Label>("lblStatus").Text);

var list = main.FindByName<CollectionView>("filesList");
var item = ((IEnumerable<FileItem>)list.ItemsSource).OrderBy(i => i.FilePath).LastOrDefault();
if (item != null)
{
    var row = (View)list.ItemTemplate.CreateContent();
    row.BindingContext = item;
    Console.WriteLine($"> untick {item.FilePath}");
    row.GetVisualTreeDescendants().OfType<CheckBox>().Single().IsChecked = false;
}

Console.WriteLine("> Compact to Text File");
main.FindByName<Button>("btnCompact").SendClicked();
WaitFor(() => screen.Shows("Finder: "));
var output = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ConcatenatedFiles.txt");
Console.WriteLine($"--- {output} ---");
Console.WriteLine(File.ReadAllText(output));

Console.WriteLine("> Manage Subscription");
main.FindByName<Button>("btnManageLicense").SendClicked();
var license = window.Navigation.ModalStack.Last();
var message = license.FindByName<Label>("lblActivationMessage");
Console.WriteLine("> Ativar (no key)");
license.FindByName<Button>("btnActivate").SendClicked();
Console.WriteLine(message.Text);
Console.WriteLine("> key ABCDE-12345, Ativar");
license.FindByName<Entry>("txtLicenseKey").Text = "ABCDE-12345";
license.FindByName<Button>("btnActivate").SendClicked();
Console.WriteLine(message.Text);
Console.WriteLine(license.FindByName<Label>("lblLicenseStatus").Text);
Console.WriteLine("> Copiar");
license.FindByName<Button>("btnCopyDeviceId").SendClicked();
Console.WriteLine($"clipboard: {UIPasteboard.General.String}");
Console.WriteLine("> Continuar");
license.FindByName<Button>("btnContinue").SendClicked();

static void WaitFor(Func<bool> condition)
{
    for (var waited = 0; !condition() && waited < 10000; waited += 20)
    {
        Thread.Sleep(20);
    }
}

/// <summary>The user's answers at the host's prompts, echoed as typed.</summary>
sealed class UserInput(params string[] lines) : TextReader
{
    private int _next;

    public override string? ReadLine()
    {
        var line = _next < lines.Length ? lines[_next++] : null;
        Console.WriteLine(line);
        return line;
    }
}

/// <summary>The console as the user sees it: what was shown can be waited for.</summary>
sealed class Screen(TextWriter console) : TextWriter
{
    private readonly System.Text.StringBuilder _shown = new();

    public override System.Text.Encoding Encoding => console.Encoding;

    public override void Write(char value)
    {
        lock (_shown)
        {
            _shown.Append(value);
            console.Write(value);
        }
    }

    public bool Shows(string text)
    {
        lock (_shown)
        {
            return _shown.ToString().Contains(text);
        }
    }
}
