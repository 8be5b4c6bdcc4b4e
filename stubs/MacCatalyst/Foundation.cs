// Stand-in for Apple's Foundation on the Mac Catalyst host: the members the app and the stand-in
// host call.
namespace Foundation;

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

public class NSUrl
{
    private NSUrl(string path)
    {
        Path = path;
    }

    public string? Path { get; }

    public static NSUrl FromFilename(string path) => new NSUrl(System.IO.Path.GetFullPath(path));

    // Outside the Mac sandbox there is no scope to open or close.
    public bool StartAccessingSecurityScopedResource() => true;

    public void StopAccessingSecurityScopedResource()
    {
    }
}
