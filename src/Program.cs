/*
 * Starts the program by running the KKMOnlinerMain form's message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace LorreTra
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new KKMOnlinerMain());
        }
    }
}
