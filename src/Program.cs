/*
 * Runs a Main window, built from the command-line arguments, until it closes.
 */
using System;
using System.Windows.Forms;

namespace Styler
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new Main(args));
        }
    }
}
