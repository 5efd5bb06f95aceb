using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;

internal static class Installer
{
    private static int Main()
    {
        string log = Path.Combine(Path.GetTempPath(), "axevpn-install.log");
        try
        {
            string target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AxeVPN");
            string envRel = Path.Combine("data", "flutter_assets", ".env");
            string envDst = Path.Combine(target, envRel);
            // Read before extraction because the archive's copy of this file would overwrite it;
            // null means there was no earlier install, so nothing is restored.
            byte[] keptEnv = File.Exists(envDst) ? File.ReadAllBytes(envDst) : null;
            foreach (Process p in Process.GetProcessesByName("axe_vpn"))
            {
                // Kill failures and timeouts are ignored; a copy still holding files open makes
                // extraction throw and log INSTALL_FAIL.
                try { p.Kill(); p.WaitForExit(5000); } catch { }
            }
            Directory.CreateDirectory(target);
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("portable.zip"))
            using (ZipArchive zip = new ZipArchive(s, ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry e in zip.Entries)
                {
                    string dst = Path.Combine(target, e.FullName.Replace('/', Path.DirectorySeparatorChar));
                    // An empty Name marks a directory entry, whose FullName ends in '/'.
                    if (string.IsNullOrEmpty(e.Name))
                    {
                        Directory.CreateDirectory(dst);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(dst));
                        // File.Create truncates, so every reinstall replaces all bundled files.
                        using (Stream src = e.Open()) using (var fs = File.Create(dst)) src.CopyTo(fs);
                    }
                }
            }
            // Written back after extraction so the user's existing settings win over the bundled
            // file.
            if (keptEnv != null) File.WriteAllBytes(envDst, keptEnv);
            string exe = Path.Combine(target, "axe_vpn.exe");
            Shortcut(exe, target);
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = exe;
            psi.UseShellExecute = true;
            Process.Start(psi);
            File.WriteAllText(log, "INSTALL_OK " + target + " " + DateTime.Now.ToString("s") + "\n");
            return 0;
        }
        catch (Exception ex)
        {
            File.WriteAllText(log, "INSTALL_FAIL " + ex.ToString() + "\n");
            return 1;
        }
    }

    private static void Shortcut(string exe, string workDir)
    {
        // Any shortcut failure is swallowed so it never fails the install.
        try
        {
            string lnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Axe VPN.lnk");
            Type shellType = Type.GetTypeFromProgID("WScript.Shell");
            object shell = Activator.CreateInstance(shellType);
            object sc = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { lnk });
            Type s = sc.GetType();
            s.InvokeMember("TargetPath", BindingFlags.SetProperty, null, sc, new object[] { exe });
            s.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, sc, new object[] { workDir });
            // ",0" takes the first icon stored in the exe.
            s.InvokeMember("IconLocation", BindingFlags.SetProperty, null, sc, new object[] { exe + ",0" });
            s.InvokeMember("Description", BindingFlags.SetProperty, null, sc, new object[] { "Axe VPN" });
            s.InvokeMember("Save", BindingFlags.InvokeMethod, null, sc, null);
        }
        catch { }
    }
}
