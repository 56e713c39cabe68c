/*
 * Starts the lannobex main window with visual styles on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;

namespace lannobex
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Form1());
        }
    }
}
