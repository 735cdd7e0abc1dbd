using System;
using System.Windows.Forms;
using Augusta;
using NorlaZa;
using System.Resources;

namespace TaldeToAugustaKBSpeed
{
  static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
      Application.EnableVisualStyles();
      // Must run before any window is created, otherwise it throws InvalidOperationException.
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new AugustaSpeedMain());
    }

  }
}
