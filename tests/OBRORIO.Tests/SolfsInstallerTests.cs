using System.Diagnostics;
using Xunit;

namespace OBRORIO.Tests
{
    /// <summary>Runs the built installer as a process, as its Main ends with Environment.Exit.</summary>
    public class SolfsInstallerTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("obrorio-solfs").FullName;
        /// <summary>
        /// A fresh program name for each test keeps one run's install from being seen by another.
        /// </summary>
        private readonly string _program = "App" + Guid.NewGuid().ToString("N");

        public void Dispose() => Directory.Delete(_dir, true);

        private int Run(params string[] args)
        {
            // Chooses the configuration from this test's own output path, so the installer comes
            // from the matching build. Only a "/Release/" path selects Release.
            var config = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(ApiServer.Root, "Solfs_Installer/bin", config, "net10.0/Solfs_Installer.dll"));
            foreach (var a in args) start.ArgumentList.Add(a);
            // Keeps the installer's registry under this test's folder, which Dispose deletes.
            start.Environment["SOLFS_REGISTRY"] = Path.Combine(_dir, "registry");
            using var process = Process.Start(start);
            // Output is read to the end before waiting. With redirected output, waiting first can
            // deadlock once the pipe buffer fills.
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }

        private string InstallDir(bool withCab)
        {
            var dir = Directory.CreateDirectory(Path.Combine(_dir, withCab ? "with-cab" : "no-cab")).FullName;
            if (withCab) File.WriteAllText(Path.Combine(dir, "solfs.cab"), "cab");
            return dir;
        }

        [Fact]
        public void InstallThenUninstallSucceeds()
        {
            var dir = InstallDir(true);
            Assert.Equal(100, Run("install", _program, dir));
            Assert.Equal(110, Run("uninstall", _program, dir));
        }

        [Fact]
        public void InstallWithoutTheCabFails()
        {
            Assert.Equal(102, Run("install", _program, InstallDir(false)));
        }

        [Fact]
        public void UninstallWithNothingInstalledFails()
        {
            // The folder has the cab, but nothing was ever installed under this fresh program
            // name.
            Assert.Equal(108, Run("uninstall", _program, InstallDir(true)));
        }

        [Fact]
        public void AWrongNumberOfArgumentsIsRefused()
        {
            // The install folder argument is left out.
            Assert.Equal(119, Run("install", _program));
        }
    }
}
