/*
 * Uninstalls the game from the folder that holds this executable. After an optional Yes/No prompt,
 * Main removes the shortcuts, deletes the per-user uninstall registry key, then hands deletion of
 * the install folder to a hidden cmd script that runs once this process has exited. Passing /S or
 * --silent skips every message box. Exceptions from shortcut removal or scheduling are caught in
 * Main and, unless silent, shown to the user.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Forms = System.Windows.Forms;
using Microsoft.Win32;

namespace BakuganUninstaller
{
    // Local UI-only translation.
    internal static class Loc
    {
        /// <summary>
        /// Set once per process from the UI culture's two-letter code; any culture other than
        /// Spanish gets English.
        /// </summary>
        public static readonly bool IsSpanish =
            System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
                .Equals("es", StringComparison.OrdinalIgnoreCase);

        public static string T(string es, string en)
        {
            return IsSpanish ? es : en;
        }
    }

    static class Program
    {
        const string UninstallKey =
            @"Software\Microsoft\Windows\CurrentVersion\Uninstall\BakuganRecomp";
        const string LinkName = "Bakugan Battle Brawlers.lnk";
        const string MenuFolder = "Bakugan Battle Brawlers";

        [STAThread]
        static void Main(string[] args)
        {
            bool silent = false;
            foreach (string a in args)
            {
                // Matching is exact and case-sensitive, so /s or --SILENT still show prompts.
                if (a == "/S" || a == "--silent") silent = true;
            }

            // The folder holding this executable is taken as the install folder to delete.
            string dir = Path.GetDirectoryName(Application.ExecutablePath);

            if (!silent)
            {
                DialogResult r = Forms.MessageBox.Show(
                    Loc.T(
                        "Se eliminarán los archivos del juego y los accesos directos.\n\n" +
                        "Tus partidas y ajustes en %LOCALAPPDATA%\\BakuganRecomp se conservarán.\n\n" +
                        "¿Desinstalar Bakugan: Battle Brawlers?",
                        "Game files and shortcuts will be removed.\n\n" +
                        "Your save data and settings in %LOCALAPPDATA%\\BakuganRecomp will be preserved.\n\n" +
                        "Uninstall Bakugan: Battle Brawlers?"),
                    Loc.T("Desinstalar Bakugan: Battle Brawlers", "Uninstall Bakugan: Battle Brawlers"),
                    Forms.MessageBoxButtons.YesNo,
                    Forms.MessageBoxIcon.Question);
                // Closing the dialog or choosing No exits before anything is removed.
                if (r != DialogResult.Yes) return;
            }

            try
            {
                RemoveShortcuts();

                // The false argument makes a missing key no error, and the empty catch keeps other
                // registry failures from skipping the folder deletion.
                try { Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false); } catch { }

                // Runs last because the script it starts removes the running executable's own
                // folder.
                ScheduleDelete(dir);

                if (!silent)
                {
                    Forms.MessageBox.Show(
                        Loc.T("Desinstalación iniciada. La carpeta se eliminará en unos segundos.",
                              "Uninstallation started. The folder will be removed in a few seconds."),
                        "Bakugan: Battle Brawlers",
                        Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                if (!silent)
                {
                    Forms.MessageBox.Show(
                        Loc.T("No se pudo completar la desinstalación: ", "Could not complete uninstallation: ") + ex.Message,
                        "Bakugan: Battle Brawlers",
                        Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Error);
                }
            }
        }

        static void RemoveShortcuts()
        {
            string desktop = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), LinkName);
            if (File.Exists(desktop)) File.Delete(desktop);

            string startMenu = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Programs), MenuFolder);
            // The delete is recursive, so it removes the whole Start Menu folder, including
            // anything else placed in it.
            if (Directory.Exists(startMenu)) Directory.Delete(startMenu, true);
        }

        // Deletes the remaining install folder a few seconds later from a temporary script.
        static void ScheduleDelete(string dir)
        {
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return;

            // Trailing backslashes are trimmed so that "C:\" and the root "C:" compare equal
            // below.
            string full = Path.GetFullPath(dir).TrimEnd('\\');

            string root = Path.GetPathRoot(full).TrimEnd('\\');
            string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows).TrimEnd('\\');
            // If this throws, Main's catch reports it after the shortcuts and registry key are
            // already gone.
            if (string.Equals(full, root, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(full, windows, StringComparison.OrdinalIgnoreCase))
                throw new Exception(Loc.T("Ruta de instalación no segura: ", "Unsafe installation path: ") + full);

            // The process id in the file name keeps concurrent runs from sharing one script.
            string script = Path.Combine(Path.GetTempPath(),
                "bakugan-uninstall-" + Process.GetCurrentProcess().Id + ".cmd");
            // The script switches the console to UTF-8 to match the file's encoding, waits about
            // three seconds (four pings, one second apart) so this process can exit, deletes the
            // folder, then deletes itself through %~f0. Percent signs in the path are doubled so
            // cmd does not expand them as variables.
            File.WriteAllText(script,
                "@echo off\r\n" +
                "chcp 65001 >nul\r\n" +
                "ping -n 4 127.0.0.1 >nul\r\n" +
                "rmdir /s /q \"" + full.Replace("%", "%%") + "\"\r\n" +
                "del \"%~f0\"\r\n",
                Encoding.UTF8);

            var psi = new ProcessStartInfo("cmd.exe", "/c \"" + script + "\"");
            // Shell execute is off so that CreateNoWindow takes effect and no console appears.
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            // Not waited on: Main returns and the process exits while the script sleeps.
            Process.Start(psi);
        }
    }
}
