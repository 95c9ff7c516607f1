// Plain stand-in for the robot controller's HMI (smartHMI), for Windows: a process named smartHMI
// with one empty main window, beside which SOLSALOR shows its own window.
using System.Windows.Forms;

namespace smartHMI
{
    public static class Program
    {
        public static void Main()
        {
            Application.Run(new Form { Text = "smartHMI" });
        }
    }
}
