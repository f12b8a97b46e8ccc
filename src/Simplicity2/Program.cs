/*
 * Entry point: runs the main window on a single-threaded apartment thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace Simplicity2
{
    public class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
