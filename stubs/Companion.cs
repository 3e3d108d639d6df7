// Stand-in for the three programs that Form1 starts (see the README), built as
// K3ServiceInitial.exe, Kingdee.DeskTool.exe and K3ServiceUpdater.exe. It says that it
// started; as the main tool or the updater it opens a window with that program's title.
namespace K3ServiceToolControler
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;

    static class Companion
    {
        static void Main()
        {
            string name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            Console.WriteLine(name + " started");
            if (name == "Kingdee.DeskTool")
            {
                Application.Run(new Form { Text = "Kingdee Service For You" });
            }
            else if (name == "K3ServiceUpdater")
            {
                Application.Run(new Form { Text = "K3ServiceLiveUpdate" });
            }
        }
    }
}
