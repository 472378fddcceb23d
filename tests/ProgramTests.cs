/*
 * Exercises the procIDStatus program end to end, one process per run, through each switch (/c, /k,
 * /m, /f, /d, /e). Run starts the program in a temp folder, and Write and Output prepare input
 * files there and read back its result file. Each test checks the exit code and, where there is
 * one, the written output.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace procIDStatus.Tests
{
    /// <summary>
    /// Main ends in Environment.Exit, so each test runs the built procIDStatus.dll as its own
    /// process in a fresh working folder and reads its exit code and output file.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// int.MaxValue, used as an id no running process is expected to hold.
        /// </summary>
        private const string NoSuchId = "2147483647";
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own empty folder.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("procIDStatus").FullName;

        private int Run(params string[] args)
        {
            var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "procIDStatus.dll"));
            foreach (string arg in args)
            {
                psi.ArgumentList.Add(arg);
            }
            using Process p = Process.Start(psi);
            // Draining stdout before waiting keeps a full pipe buffer from blocking the child and
            // hanging WaitForExit.
            p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return p.ExitCode;
        }

        private void Write(string relative, string text)
        {
            string path = Path.Combine(dir, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private string Output() => File.ReadAllText(Path.Combine(dir, "out.txt"));

        [Fact]
        public void CheckFindsOnlyTheExactIdOfARunningProcess()
        {
            using Process sleep = Process.Start("sleep", "60");
            try
            {
                // Exit 1 means found and 0 means not found.
                Assert.Equal(1, Run("/c", sleep.Id.ToString()));
                // A zero-padded id such as "01234" is expected not to match, so the id is compared
                // as text rather than parsed.
                Assert.Equal(0, Run("/c", "0" + sleep.Id));
                Assert.Equal(0, Run("/c", NoSuchId));
            }
            finally
            {
                // Kill runs in finally so the sleep process does not outlive a failed assertion.
                sleep.Kill();
            }
        }

        [Fact]
        public void KillEndsTheRunningProcessAndReportsAMissingOne()
        {
            using Process sleep = Process.Start("sleep", "60");
            Assert.Equal(1, Run("/k", sleep.Id.ToString()));
            // Up to five seconds to confirm /k really ended the process.
            Assert.True(sleep.WaitForExit(5000));
            Assert.Equal(0, Run("/k", NoSuchId));
        }

        [Fact]
        public void CopyCopiesTheWholeTree()
        {
            Write("src/top.txt", "top");
            Write("src/a/b/deep.txt", "deep");
            Assert.Equal(1, Run("/m", Path.Combine(dir, "src"), Path.Combine(dir, "dest")));
            Assert.Equal("top", File.ReadAllText(Path.Combine(dir, "dest/top.txt")));
            Assert.Equal("deep", File.ReadAllText(Path.Combine(dir, "dest/a/b/deep.txt")));
        }

        [Fact]
        public void FindWritesTheLastCommandOfTheBtoFiles()
        {
            Write("pkg/first.bto", "x\n@SingleObj cmd.exe /c setup.exe /s\n");
            // Differs from first.bto in case and surrounding spaces.
            Write("pkg/sub/second.bto", "  @SINGLEOBJ Cmd.Exe /C   install.cmd -q  \n");
            // A .txt file, so it is expected to be skipped.
            Write("pkg/sub/deeper/other.txt", "@SingleObj cmd.exe /c other.exe\n");
            Assert.Equal(1, Run("/f", Path.Combine(dir, "pkg"), "out.txt"));
            // Trimmed text after "/C", taken from second.bto.
            Assert.Equal("install.cmd -q", Output());
        }

        [Fact]
        public void DeletePathRebuildsTheFolderFromSwsetup()
        {
            Assert.Equal(1, Run("/d", @"E:\x\SWSETUP\app\run.bat", "out.txt"));
            // The part from SWSETUP on is kept under C:\, minus the file name.
            Assert.Equal(@"C:\SWSETUP\app", Output());
        }

        [Fact]
        public void ParentFolderOfAPathIsWritten()
        {
            Assert.Equal(1, Run("/e", "pkg/setup.exe", "out.txt"));
            Assert.Equal("pkg", Output());
        }

        [Fact]
        public void OneArgumentExitsMinusOne()
        {
            // Exit code -1 reads as 255 because the platform keeps only its low byte.
            Assert.Equal(255, Run("/c"));
        }

        [Fact]
        public void AnExceptionIsLoggedAndExitsZero()
        {
            Assert.Equal(0, Run("/d", "/no/setup/here.bat", "out.txt"));
            Assert.StartsWith("Exception in prodID:", File.ReadAllText(Path.Combine(dir, @"c:\system.sav\logs\procIDerror.txt")));
        }
    }
}
