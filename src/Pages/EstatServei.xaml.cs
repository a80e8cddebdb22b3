/*
 * Hosts the page that installs, uninstalls, starts, stops and restarts the service behind
 * Context.ServeiODB. A DispatcherTimer asks that service to refresh its status about once a second
 * for as long as the page lives. Each button shows the Wait overlay and starts one action, passing
 * AccioFinalitzada as its completion callback. That callback closes the overlay, refreshes the
 * status and reports the result. The page also listens for security level changes and returns to
 * the start page when Configuracio permission is lost; Dispose stops the timer and removes that
 * listener.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using ODB;
using ODB_UI.Eines;
using ODB_UI.Estructures;
using System.Windows.Controls;
using ODB_UI.Finestres;
using ODB_UI.Overlays;
using DrabetecTools;
using DrabetecTools_UI;
using DrabetecTools_UI.Controls;
using DrabetecTools_UI.Pages;
using DrabetecTools_UI.Tools;
using Tools = DrabetecTools_UI.Tools;
using DrabetecTools.Servei;

namespace ODB_UI.Pages
{
    /// <summary>
    /// Lògica d'interacció per a EstatServei.xaml
    /// </summary>
    public partial class EstatServei : ContentPage
    {
        /// <summary>
        /// Timeout passed unchanged to every service action started from this page.
        /// </summary>
        private const int TIMEOUT = 60000;
        private readonly DispatcherTimer timerRefrescarEstatServei;

        public EstatServei()
        {
            InitializeComponent();

            timerRefrescarEstatServei = new DispatcherTimer();
            timerRefrescarEstatServei.Tick += RefrescarEstatServei_Tick;
            // With a one-second interval, RefrescarEstat runs about once per second on the
            // dispatcher of the thread that builds the page.
            timerRefrescarEstatServei.Interval = TimeSpan.FromMilliseconds(1000);
            timerRefrescarEstatServei.Start();

            Tools.Usuaris.NivellSeguretatCanviat += UsuarisOnNivellSeguretatCanviat;

            // The status controls are enabled only when the process runs as administrator.
            // Otherwise they stay as the markup declares them, and a warning overlay with an empty
            // callback explains why.
            if(DrabetecTools.Windows.Eines.IsAdministrator)
            {
                gEstatServei.IsEnabled = true;
            }
            else
            {
                MessageOverlay.Show(L10n.T("Per modificar el servei heu d'executar l'aplicació com a administrador."), L10n.T("Atenció"),
                    MessageBoxButton.OK, MessageBoxImage.Warning, r => { });
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Stopping the timer ends the periodic refresh, because a running DispatcherTimer
            // keeps ticking after the page leaves the screen.
            timerRefrescarEstatServei?.Stop();

            // Matches the subscription in the constructor, so a disposed page no longer reacts to
            // security level changes by navigating.
            Tools.Usuaris.NivellSeguretatCanviat -= UsuarisOnNivellSeguretatCanviat;

            base.Dispose(disposing);
        }

        private void RefrescarEstatServei_Tick(object sender, EventArgs e)
        {
            Context.ServeiODB.RefrescarEstat();
        }

        /// <summary>
        /// Any change of level, in either direction, triggers a fresh check of Configuracio
        /// permission, and a negative answer sends the user back to the start page.
        /// </summary>
        private void UsuarisOnNivellSeguretatCanviat(int anterior, int actual)
        {
            Tools.Usuaris.VerificarPermis(PermisODB.Configuracio, r =>
            {
                if (!r)
                    Navigator.Instance.GoToStart();
            });
        }

        private void BtnInstalar_Click(object sender, RoutedEventArgs e)
        {
            // All five button handlers follow the same pattern. The Wait overlay stays up until
            // AccioFinalitzada calls Wait.CloseThreaded, so if an action never invokes the
            // callback, this page never closes the overlay.
            Wait.ShowThreaded(null, false);
            Context.ServeiODB.Instalar(AccioFinalitzada, TIMEOUT);
        }

        private void BtnDesintalar_Click(object sender, RoutedEventArgs e)
        {
            Wait.ShowThreaded(null, false);
            Context.ServeiODB.Desinstalar(AccioFinalitzada, TIMEOUT);
        }

        private void BtnIniciar_Click(object sender, RoutedEventArgs e)
        {
            Wait.ShowThreaded(null, false);
            Context.ServeiODB.Iniciar(AccioFinalitzada, TIMEOUT);
        }

        private void BtnAturar_Click(object sender, RoutedEventArgs e)
        {
            Wait.ShowThreaded(null, false);
            Context.ServeiODB.Aturar(AccioFinalitzada, TIMEOUT);
        }

        private void BtnReiniciar_Click(object sender, RoutedEventArgs e)
        {
            Wait.ShowThreaded(null, false);
            Context.ServeiODB.Reiniciar(AccioFinalitzada, TIMEOUT);
        }

        /// <summary>
        /// Completion callback shared by all five actions. codiEstatServei says which action ended
        /// and whether it succeeded, and ex carries the failure and may be null. Whatever the code,
        /// the overlay is closed and the status refreshed first; any exception raised inside is
        /// caught and discarded.
        /// </summary>
        private void AccioFinalitzada(EstatServeiCodi codiEstatServei, Exception ex)
        {
            try
            {
                Wait.CloseThreaded();
                Context.ServeiODB.RefrescarEstat();

                // Install and uninstall report success both in the log and with an information
                // overlay, while start, stop and restart successes are only logged. All five error
                // codes log ex?.Message at Error level and show an error overlay. Any other code
                // gets only the close and refresh above.
                switch (codiEstatServei)
                {
                    case EstatServeiCodi.InstalarOk:
                        Log.Write(L10n.T("Servei instal·lat correctament"), LMType.Message);
                        // BeginInvoke queues the overlay on the page's dispatcher thread, so it is
                        // shown there whichever thread invokes the callback, and the callback
                        // returns without waiting for it.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MessageOverlay.Show(L10n.T("Servei instal·lat correctament"), L10n.T("Informació"),
                                MessageBoxButton.OK, MessageBoxImage.Information, r => { });
                        }));
                        break;
                    case EstatServeiCodi.InstalarError:
                        // ex?.Message yields null when the error code arrives without an
                        // exception.
                        Log.Write(L10n.T("Error instal·lant el servei"), ex?.Message, LMType.Message, LMLevel.Error);
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MessageOverlay.Show(L10n.T("Error instal·lant el servei"), L10n.T("Error"),
                                MessageBoxButton.OK, MessageBoxImage.Error, r => { });
                        }));
                        break;
                    case EstatServeiCodi.DesinstalarOk:
                        Log.Write(L10n.T("Servei desinstal·lat correctament"), LMType.Message);
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MessageOverlay.Show(L10n.T("Servei desinstal·lat correctament"), L10n.T("Informació"),
                                MessageBoxButton.OK, MessageBoxImage.Information, r => { });
                        }));
                        break;
                    case EstatServeiCodi.DesinstalarError:
                        Log.Write(L10n.T("Error desinstal·lant el servei"), ex?.Message, LMType.Message, LMLevel.Error);
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MessageOverlay.Show(L10n.T("Error desinstal·lant el servei"), L10n.T("Error"),
                            MessageBoxButton.OK, MessageBoxImage.Error, r => { });
                        }));
                        break;
                    case EstatServeiCodi.IniciarOk:
                        Log.Write(L10n.T("Servei iniciat correctament"), LMType.Message);
                        break;
                    case EstatServeiCodi.IniciarError:
                        Log.Write(L10n.T("Error iniciant el servei"), ex?.Message, LMType.Message, LMLevel.Error);
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MessageOverlay.Show(L10n.T("Error iniciant el servei"), L10n.T("Error"),
                                MessageBoxButton.OK, MessageBoxImage.Error, r => { });
                        }));
                        break;
                    case EstatServeiCodi.AturarOk:
                        Log.Write(L10n.T("Servei aturat correctament"), LMType.Message);
                        break;
                    case EstatServeiCodi.AturarError:
                        Log.Write(L10n.T("Error aturant el servei"), ex?.Message, LMType.Message, LMLevel.Error);
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MessageOverlay.Show(L10n.T("Error aturant el servei"), L10n.T("Error"),
                                MessageBoxButton.OK, MessageBoxImage.Error, r => { });
                        }));
                        break;
                    case EstatServeiCodi.ReiniciarOk:
                        Log.Write(L10n.T("Servei reiniciat correctament"), LMType.Message);
                        break;
                    case EstatServeiCodi.ReiniciarError:
                        Log.Write(L10n.T("Error reiniciant el servei"), ex?.Message, LMType.Message, LMLevel.Error);
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MessageOverlay.Show(L10n.T("Error reiniciant el servei"), L10n.T("Error"),
                                MessageBoxButton.OK, MessageBoxImage.Error, r => { });
                        }));
                        break;
                }
            }
            catch {}
        }
    }
}
