// Stand-in for System.Windows.Forms.MessageBox, for the game only: the game runs on .NET 10
// with MonoGame, where WinForms is not available on Linux. The dialog's caption and text go to
// standard error instead.
using System;

namespace System.Windows.Forms
{
    public enum MessageBoxButtons
    {
        OK
    }

    public static class MessageBox
    {
        public static void Show(string text, string caption, MessageBoxButtons buttons)
        {
            Console.Error.WriteLine(caption + " " + text);
        }
    }
}
