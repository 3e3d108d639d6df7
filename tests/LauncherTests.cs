namespace K3ServiceToolControler.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// What the launcher does, run through the built exe and the stand-ins beside it on the X
    /// display. One class, so the tests that share the display run one after another.
    /// </summary>
    public class LauncherTests
    {
        /// <summary>
        /// The expected trace of the start message: 74 is WM_COPYDATA, and cbData 6 is the five
        /// bytes of start plus a terminating null.
        /// </summary>
        private const string COPYDATA_START = "Msg=74 wParam=0 dwData=0 cbData=6 lpData=start";

        [DllImport("libc")]
        private static extern int dup(int fd);
        [DllImport("libc")]
        private static extern int dup2(int oldfd, int newfd);

        /// <summary>
        /// Copies each file beside the test assembly, except the names in leftOut, into a fresh
        /// random folder, so each test keeps its own run.out, log and processes.
        /// </summary>
        private static string Install(params string[] leftOut)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                if (Array.IndexOf(leftOut, Path.GetFileName(file)) < 0)
                {
                    File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
                }
            }
            return dir;
        }

        private static Process Start(string dir)
        {
            // exec replaces the shell with mono, so the returned Process is the launcher itself,
            // and the redirect writes run.out in the working folder.
            ProcessStartInfo info = new ProcessStartInfo("sh", "-c \"exec mono " + Path.Combine(dir, "K3ServiceToolControler.exe") + " > run.out\"");
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        private static string Run(string dir)
        {
            using (Process launcher = Start(dir))
            {
                Assert.True(launcher.WaitForExit(30000), "the launcher did not quit");
            }
            // Children inherit the redirected output and may still be writing after the launcher
            // quits, so wait before reading.
            Thread.Sleep(1000);
            return File.ReadAllText(Path.Combine(dir, "run.out"));
        }

        private static void End(string dir)
        {
            // Kills each process whose command line holds this folder, including companion windows
            // left open.
            Process.Start("pkill", "-f " + dir).WaitForExit();
        }

        private static string CaptureStandardOutput(Action action)
        {
            string file = Path.GetTempFileName();
            int saved = dup(1);
            using (FileStream stream = File.OpenWrite(file))
            {
                // Points descriptor 1 at the temp file so the action's output lands there; saved
                // restores the real descriptor afterwards.
                dup2((int)stream.SafeFileHandle.DangerousGetHandle(), 1);
                action();
                dup2(saved, 1);
            }
            return File.ReadAllText(file);
        }

        [Fact]
        public void StartsCompanionsThenHandsStartToMainToolAndQuits()
        {
            string dir = Install();
            try
            {
                string output = Run(dir);
                Assert.Contains("K3ServiceInitial started", output);
                Assert.Contains("Kingdee.DeskTool started", output);
                Assert.Contains("K3ServiceUpdater started", output);
                Assert.Contains(COPYDATA_START, output);
            }
            finally
            {
                End(dir);
            }
        }

        [Fact]
        public void SkipsMissingFilesAndCompanionsWhoseWindowIsOpen()
        {
            string dir = Install("K3ServiceInitial.exe");
            try
            {
                // The first run starts the two companions present, and their windows stay open.
                // The second run must start nothing and still hand over start.
                Run(dir);
                string output = Run(dir);
                Assert.DoesNotContain("started", output);
                Assert.Contains(COPYDATA_START, output);
            }
            finally
            {
                End(dir);
            }
        }

        [Fact]
        public void SendMessageHandsIdTextAndByteCount()
        {
            // cbData counts the UTF-8 bytes plus a terminating null: h, é as two bytes, l, l and o
            // make 6, plus 1 gives 7.
            Assert.Equal("SendMessage hWnd=1234 Msg=74 wParam=0 dwData=7 cbData=7 lpData=h\u00e9llo\n",
                CaptureStandardOutput(() => Form1.SendMessage(1234, 7, "h\u00e9llo")));
        }

        [Fact]
        public void SendMessageSkipsNullTextAndZeroHandle()
        {
            Assert.Equal(string.Empty, CaptureStandardOutput(() =>
            {
                Form1.SendMessage(1234, 7, null);
                Form1.SendMessage(0, 7, "start");
            }));
        }

        [Fact]
        public void LogsStartupFailureInNewLogFolder()
        {
            string dir = Install();
            File.Delete(Path.Combine(dir, "K3ServiceInitial.exe"));
            File.WriteAllText(Path.Combine(dir, "K3ServiceInitial.exe"), "not a program");
            string log = Path.Combine(dir, "SysLoger", DateTime.Now.ToString("yyyyMMdd") + ".log");
            try
            {
                Start(dir);
                // Polls up to 300 times at 100 ms, about 30 seconds, for the launcher to write the
                // day's log.
                for (int i = 0; i < 300 && !File.Exists(log); i++)
                {
                    Thread.Sleep(100);
                }
                // Expects a single line: an optional byte order mark, the launcher's name, then
                // four fields separated by space-comma-space.
                Assert.Matches("^\uFEFF?K3ServiceToolControler:.+ , .+ , .+ , .+\r?\n$", File.ReadAllText(log));
            }
            finally
            {
                End(dir);
            }
        }
    }
}
