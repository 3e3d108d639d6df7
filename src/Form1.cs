/*
 * A hidden launcher form. On load it starts the initializer program if that file exists. It starts
 * the desk tool and the updater only when no top-level window with their titles is found. A timer
 * then checks every three seconds for the desk tool's window. When that window appears, it
 * receives the text "start" through WM_COPYDATA, and this application exits.
 */
namespace K3ServiceToolControler
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    public class Form1 : Form
    {
        private const string FORM_NAME = "Kingdee Service For You";
        private const string LIVE_UPDATE_NAME = "K3ServiceLiveUpdate";
        /// <summary>
        /// Decimal value of the Win32 WM_COPYDATA message (0x4A).
        /// </summary>
        public const int WM_COPYDATA = 74;
        private IContainer components = null;
        private System.Threading.Timer timer;

        [DllImport("User32.dll", EntryPoint="FindWindow")]
        private static extern int FindWindow(string lpClassName, string lpWindowName);
        private static readonly string exePath = AppDomain.CurrentDomain.BaseDirectory;
        [DllImport("User32.dll", EntryPoint="SendMessage")]
        private static extern int SendMessage(int hWnd, int Msg, int wParam, ref CopyDataStruct lParam);

        public Form1()
        {
            this.InitializeComponent();
        }

        protected void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                if (File.Exists(exePath + @"\K3ServiceInitial.exe"))
                {
                    Process.Start(exePath + @"\K3ServiceInitial.exe");
                }
                // With a null class name, the window is matched by its title alone. A result of 0
                // means none was found, so a desk tool that is already running is not started
                // twice.
                int wHandle = FindWindow(null, FORM_NAME);
                if (wHandle == 0 && File.Exists(exePath + @"\Kingdee.DeskTool.exe"))
                {
                    Process.Start(exePath + @"\Kingdee.DeskTool.exe");
                }
                int iLiveUpdate = FindWindow(null, LIVE_UPDATE_NAME);
                if (iLiveUpdate == 0 && File.Exists(exePath + @"\K3ServiceUpdater.exe"))
                {
                    Process.Start(exePath + @"\K3ServiceUpdater.exe");
                }
            }
            catch (Exception exc)
            {
                // Startup failures are only logged; the timer below still starts.
                CommonFunc.Log(exc);
            }
            // Fires at once, then every 3000 ms on a thread-pool thread. The field keeps
            // the timer from being collected while the form waits.
            this.timer = new System.Threading.Timer(new TimerCallback(this.timer_Elapsed), null, 0, 3000);
        }
        
        private void timer_Elapsed(object obj)
        {
            // Skips ticks while the form has no window handle.
            if (this.IsHandleCreated)
            {
                Thread.Sleep(10);
                int hWnd = FindWindow(null, FORM_NAME);
                if (hWnd != 0)
                {
                    // Message id 0 travels in dwData. The Win32 SendMessage call blocks until the
                    // target window has handled the message, so Exit below runs only after
                    // delivery.
                    SendMessage(hWnd, 0, "start");
                    System.Windows.Forms.Application.Exit();
                }
            }
        }
        
        public static void SendMessage(int toWindowHandler, int msgID, string strMsg)
        {
            // A null string or a zero window handle sends nothing.
            if (strMsg != null)
            {
                if (toWindowHandler != 0)
                {
                    CopyDataStruct structure;
                    structure.dwData = (IntPtr)msgID;
                    structure.lpData = strMsg;
                    // Byte length in the system default encoding, plus one for a terminating null.
                    // For "start" this is 5 + 1 = 6.
                    structure.cbData = Encoding.Default.GetBytes(strMsg).Length + 1;
                    SendMessage(toWindowHandler, WM_COPYDATA, 0, ref structure);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Sets up a 16x3 fully transparent tool window with no taskbar entry. It exists only to
        /// run the message loop and the Load handler.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            base.SuspendLayout();
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(16, 3);
            base.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.Name = "Form1";
            base.Opacity = 0.0;
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            this.Text = "Form1";
            base.Load += new EventHandler(this.Form1_Load);
            base.ResumeLayout(false);
        }
    }
}
