/*
 * Runs the built tool as a separate `dotnet` process and checks its console output and the
 * `machine.config` files it edits. Tests that edit files first make a copy of the bundled stubs
 * folder tree with `CopyStubs`, so each test works on its own temporary copy. `Run` then starts
 * the tool with that copy as its working directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Xunit;

namespace SetProfileEnvironment
{
    public class ProgramTests
    {
        /// <summary>
        /// Only standard output is captured and returned; standard input is redirected but nothing
        /// is ever written to it.
        /// </summary>
        static string Run(string folder, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SetProfileEnvironment.dll"));
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(start))
            {
                // Reading all output before `WaitForExit` matters: waiting first could deadlock if
                // the child filled the output pipe buffer.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Each call creates a fresh temp directory that is never deleted, so tests cannot see each
        /// other's edits.
        /// </summary>
        static string CopyStubs()
        {
            var source = Path.Combine(AppContext.BaseDirectory, "stubs");
            var folder = Directory.CreateTempSubdirectory().FullName;
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(folder, Path.GetRelativePath(source, file));
                // `File.Copy` does not create missing folders, so each target's parent is created
                // first.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return folder;
        }

        [Fact]
        public void NoArgumentPrintsUsage()
        {
            // `Trim` removes the trailing newline from the captured output.
            Assert.Equal("No arguments provided: Please specify the Environment", Run(Path.GetTempPath()).Trim());
        }

        [Fact]
        public void SetsEnvironmentInEveryMachineConfig()
        {
            var folder = CopyStubs();
            var config64 = Path.Combine(folder, "Microsoft.Net", "Framework64", "v4.0.30319", "Config");
            var original = File.ReadAllText(Path.Combine(config64, "machine.config.default"));
            Run(folder, "Production");
            foreach (var framework in new[] { "Framework", "Framework64" })
            {
                var doc = new XmlDocument();
                doc.Load(Path.Combine(folder, "Microsoft.Net", framework, "v4.0.30319", "Config", "machine.config"));
                // `appSettings` must come directly after `configSections`, not just somewhere in
                // the document.
                Assert.Equal("appSettings", doc.SelectSingleNode("/configuration/configSections").NextSibling.Name);
                Assert.Equal("Production", doc.SelectSingleNode("/configuration/appSettings/add[@key='Environment']/@value").Value);
            }
            // The `machine.config.default` file must stay byte-for-byte unchanged.
            Assert.Equal(original, File.ReadAllText(Path.Combine(config64, "machine.config.default")));
        }

        [Fact]
        public void ReportsMissingConfigSections()
        {
            var folder = CopyStubs();
            // Only the 32-bit `Framework` file is replaced by a bare root element, so that copy
            // has no `configSections`.
            File.WriteAllText(Path.Combine(folder, "Microsoft.Net", "Framework", "v4.0.30319", "Config", "machine.config"), "<configuration />");
            var output = Run(folder, "Production");
            Assert.Contains("Unable to find configSections", output);
            Assert.Contains("Note: You may need to run as Administrator", output);
        }
    }
}
