// Stand-in for CommunityToolkit.Maui, which no registry here serves: the app calls only the builder
// step UseMauiCommunityToolkit(), and none of the toolkit's views or services.
namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
