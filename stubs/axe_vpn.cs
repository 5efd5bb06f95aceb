// Stands in for the real app, a separate desktop build that is not part of this source. It does
// only what the launchers rely on: it reads its settings file at start, as the app does, logs one
// line in the temp folder and exits.
using System;
using System.IO;

internal static class App
{
    private static int Main()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        string[] settings = File.ReadAllLines(Path.Combine(dir, "data", "flutter_assets", ".env"));
        string log = Path.Combine(Path.GetTempPath(), "axevpn-app.log");
        File.AppendAllText(log, "APP_STARTED " + dir + " " + string.Join(" ", settings) + "\n");
        return 0;
    }
}
