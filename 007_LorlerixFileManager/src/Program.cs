using System;
using System.Windows.Forms;

namespace Lorlerix.FileManager
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
