using System;
using System.Windows.Forms;

namespace HTSHelper
{
    /// <summary>
    /// With arguments the program is the console tool; without any it opens the main window.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
                new CommandLine(args).Run();
            else
                Application.Run(new MainForm());
        }
    }
}
