/*
 * Shows odb.log from the configured log directory in a log viewer set up from
 * Context.ConfigLogViewer, and disposes that viewer together with the page.
 */
using System.Drawing.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ODB_UI.Eines;
using ODB_UI.Estructures;
using ODB_UI.Finestres;
using DrabetecTools;
using DrabetecTools_UI;
using DrabetecTools_UI.Controls;
using DrabetecTools_UI.Pages;

namespace ODB_UI.Pages
{
    /// <summary>
    /// Lògica d'interacció per a VisualitzacioLog.xaml
    /// </summary>
    public partial class VisualitzacioLog : ContentPage
    {
        public VisualitzacioLog()
        {
            InitializeComponent();
            logViewer.CarregarConfiguracio(Context.ConfigLogViewer);
            LoadFile(Path.Combine(MainWindow.Instancia.ConfigODB.ConfiguracioLog.Directori, @"odb.log"));
        }

        protected override void Dispose(bool disposing)
        {
            logViewer.Dispose();
            base.Dispose(disposing);
        }

        private void LoadFile(string filePath)
        {
            // Auto-scroll is turned off before the existence check, so a missing file leaves the
            // viewer without a loaded file, auto-scroll off and the page title unchanged.
            logViewer.AutoScroll = false;
            if (!File.Exists(filePath))
                return;

            string titol = Path.GetFileName(filePath);
            Title = titol;
            logViewer.CarregarFitxer(filePath);
        }
    }
}
