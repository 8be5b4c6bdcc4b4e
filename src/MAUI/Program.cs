/*
 * Starts the UIKit run loop with AppDelegate as the application delegate.
 */
using ObjCRuntime;
using UIKit;

namespace CompactForIA.MAUI;

public class Program
{
	static void Main(string[] args)
	{
		UIApplication.Main(args, null, typeof(AppDelegate));
	}
}
