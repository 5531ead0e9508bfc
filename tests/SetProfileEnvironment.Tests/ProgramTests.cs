using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SetProfileEnvironment
{
    public class ProgramTests
    {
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
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void NoArgumentPrintsUsage()
        {
            Assert.Equal("No arguments provided: Please specify the Environment", Run(Path.GetTempPath()).Trim());
        }
    }
}
