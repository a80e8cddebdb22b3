/*
 * Backs the start page. Its menu items navigate to the log, configuration, PLC configuration
 * loading and database assistant pages, and the version text opens an about box after repeated
 * clicks. The page listens for security level changes and sends the user to the start page when
 * Configuracio permission is lost. It also raises PropertyChanged for ConfiguracioAvançada so
 * bindings re-read it, and Dispose removes that listener.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using ODB_UI.Eines;
using ODB_UI.Estructures;
using ODB_UI.Overlays;
using DrabetecTools;
using DrabetecTools_UI;
using DrabetecTools_UI.Controls;
using DrabetecTools_UI.Pages;
using DrabetecTools_UI.Tools;
using Tools = DrabetecTools_UI.Tools;

namespace ODB_UI.Pages
{
    /// <summary>
    /// Lògica d'interacció per a Inici.xaml
    /// </summary>
    public partial class Inici : ContentPage, INotifyPropertyChanged
    {
        public Inici()
        {
            InitializeComponent();
            Tools.Usuaris.NivellSeguretatCanviat += UsuarisOnNivellSeguretatCanviat;
        }

        protected override void Dispose(bool disposing)
        {
            Tools.Usuaris.NivellSeguretatCanviat -= UsuarisOnNivellSeguretatCanviat;
            base.Dispose(disposing);
        }

        private void UsuarisOnNivellSeguretatCanviat(int anterior, int actual)
        {
            Tools.Usuaris.VerificarPermis(PermisODB.Configuracio, r =>
            {
                if(!r)
                    Navigator.Instance.GoToStart();

                // Raised in every case, even after navigating away, because ConfiguracioAvançada
                // is recomputed on each read and bindings refresh only on this event.
                OnPropertyChanged("ConfiguracioAvançada");
            });
        }

        /// <summary>
        /// No backing field, so the permission is checked again on every read.
        /// </summary>
        public bool ConfiguracioAvançada => Tools.Usuaris.TePermis(PermisODB.ConfiguracioAvançada);
        public string Versio => EinesGenerals.GetAssemblyNameVersionShort(GetType().Assembly);

        private int clicksVersio;

        private void tbVersio_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The counter is not reset between pauses, so clicks add up over time. The sixth click
            // makes 6 > 5, shows the version, build and revision overlay and resets the counter to
            // 0, so the next overlay needs six more clicks.
            clicksVersio += 1;
            if (clicksVersio > 5)
            {
                clicksVersio = 0;
                MessageOverlay.Show(
                    L10n.T("Versió: ") + EinesGenerals.GetAssemblyNameVersion(GetType().Assembly) + "\n\n" +
                    L10n.T("Build: ") + EinesGenerals.GetAssemblyBuild(GetType().Assembly) + "\n\n" +
                    L10n.T("Revisió: ") + EinesGenerals.GetRepositoryRevision(GetType().Assembly),
                    L10n.T("Quant al ") + EinesGenerals.GetAssemblyName(GetType().Assembly),
                    MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Left, true, result => { });
            }
        }

        private void liLog_Click(object sender, RoutedEventArgs e)
        {
            Navigator.Instance.GoTo(Pagines.Log);
        }

        private void liConfiguracio_Click(object sender, RoutedEventArgs e)
        {
            Navigator.Instance.GoTo(Pagines.Configuracio);
        }

        private void liCarregarConfigPlc_Click(object sender, RoutedEventArgs e)
        {
            Navigator.Instance.GoTo(Pagines.CarregarConfigPlc);
        }

        private void liAssistent_Click(object sender, RoutedEventArgs e)
        {
            Navigator.Instance.GoTo(Pagines.Assistent_BDD);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
