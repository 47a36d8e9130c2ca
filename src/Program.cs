using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace DravaVia.Launcher
{
    internal static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // One launcher at a time.
            using (var mutex = new Mutex(false, "DravaViaLauncher"))
            {
                // The 5 second wait lets a launcher that just restarted itself get the mutex once
                // the previous process has exited and released it.
                if (!mutex.WaitOne(TimeSpan.FromSeconds(5)))
                {
                    MessageBox.Show("O launcher do DravaVia já está aberto.",
                        "DravaVia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                CleanupAfterSelfUpdate();
                ServicePointManager.DefaultConnectionLimit = 8;

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                UI.Theme.Load();
                Application.Run(new UI.MainForm());

                // Released only after the form closes, so the restarted launcher waits here until
                // this process is done.
                mutex.ReleaseMutex();
            }
        }

        // After a self-update the previous exe is left behind as "<exe>.old" because it was
        // locked while running. Remove it on the next start, once it has exited.
        private static void CleanupAfterSelfUpdate()
        {
            var stale = Application.ExecutablePath + ".old";
            // Up to 10 tries, 300 ms apart (about 3 s), while the old process may still hold the
            // file. A file that stays locked is retried on the next start.
            for (var i = 0; i < 10 && File.Exists(stale); i++)
            {
                try { File.Delete(stale); }
                catch { Thread.Sleep(300); }
            }
        }
    }
}
