using System;
using System.Windows.Forms;

namespace BatteryPlan
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The component creates a visible tray icon. It is kept alive while the message loop
            // runs.
            Component1 comp = new Component1();
            // There is no main form. The loop ends only through Application.Exit from the quit
            // item.
            Application.Run();
            // Disposing the component removes the tray icon when the loop has ended.
            comp.Dispose();
        }
    }
}
