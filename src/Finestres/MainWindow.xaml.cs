/*
 * Main shell window. The constructor loads the UI configuration, the ODB settings, logging,
 * translation settings, the user list and the execution context, in that order. At the first
 * failure it shuts the application down with code -1. After that it wires the navigator and user
 * events and starts two dispatcher timers. Navigator requests replace the single page held in
 * AppContent, but only after the current page agrees to be left. Overlays such as Login are
 * stacked in overlayContainer, which is visible while it holds any. Input restarts an inactivity
 * timer whose tick calls Usuaris.IniciSessio with an empty string, and a one-second timer
 * refreshes the service state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using ODB;
using ODB_UI.Eines;
using ODB_UI.Overlays;
using DrabetecTools;
using DrabetecTools_UI;
using DrabetecTools_UI.OSK;
using DrabetecTools_UI.Overlays;
using DrabetecTools_UI.Pages;
using DrabetecTools_UI.Tools;
using DrabetecTools.Windows;
using ODB_UI.Pages.Assistent;

namespace ODB_UI.Finestres;

public partial class MainWindow : Window, IOverlayHost
{
    /// <summary>
    /// Both names are relative paths, so they resolve against the working directory.
    /// </summary>
    public const string NOM_CONFIG_ODB = "ODB.xml";
    public const string NOM_CONFIG_USUARIS = "Usuaris.xml";

    private readonly DispatcherTimer timerTimeoutSessio;
    /// <summary>
    /// Inactivity timeout in seconds; 600 means ten minutes without input. It is read once, when
    /// the timer is created in the constructor.
    /// </summary>
    public static int TimeoutSessio = 600;
    private readonly DispatcherTimer timerRefrescarEstatServei;

    public static MainWindow Instancia { get; private set; }

    public ConfiguracioODB ConfigODB { get; private set; }

    public MainWindow()
    {
        try
        {
            if (!ConfiguracioUI.Inicialitzar())
            {
                MessageBox.Show(L10n.T("No s'ha pogut carregar el fitxer de configuració."), "Error Fatal",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown(-1);
                return;
            }

            // If the file can't be read, GetConfiguracio returns a default-constructed
            // ConfiguracioODB, so startup continues with default log and translation settings.
            ConfigODB = GetConfiguracio(NOM_CONFIG_ODB);

            Log.Init(ConfigODB.ConfiguracioLog.Directori, "odb_ui", ConfigODB.ConfiguracioLog.MidaMaxFitxer,
                ConfigODB.ConfiguracioLog.NumMaxFitxers);

            L10n.AfegirNoTrobats = ConfigODB.ConfiguracioL10n.AfegirNoTrobats;
            L10n.IdiomaSeleccionat = ConfigODB.ConfiguracioL10n.IdiomaSeleccionat;

            // If the value read back differs from the one just assigned, the configured language
            // was not kept, so an error is logged.
            if (L10n.IdiomaSeleccionat != ConfigODB.ConfiguracioL10n.IdiomaSeleccionat)
                Log.Write(L10n.T("No s'ha trobat l'idioma actual al fitxer de traducció. Revisar fitxer L10n.csv"),
                    LMType.Error);

            try
            {
                // Every pass either sets sortir or returns, so the loop body runs once.
                var sortir = false;
                while (!sortir)
                {
                    if (Usuaris.Inicialitzar(NOM_CONFIG_USUARIS))
                    {
                        sortir = true;
                    }
                    else
                    {
                        MessageBox.Show(L10n.T("No s'ha pogut carregar la llista d'usuaris."), "Error Fatal",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        Application.Current.Shutdown(-1);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(L10n.T("Error al carregar la llista d'usuaris.") + "\n\n" + ex, "Error Fatal",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown(-1);
                return;
            }

            try
            {
                if (!Context.Inicialitzar())
                {
                    MessageBox.Show(L10n.T("No s'ha pogut inicialitzar el context d'execució."), "Error Fatal",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    Application.Current.Shutdown(-1);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(L10n.T("Error al inicialitzar inicialitzar el context d'execució.") + "\n\n" + ex,
                    "Error Fatal", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown(-1);
                return;
            }

            // Instancia is set only after the user list and the context have loaded. Any earlier
            // failure leaves it null.
            Instancia = this;

            Navigator.Instance.CloseRequest += NavigationOnCloseRequest;
            Navigator.Instance.ContentPageRequest += OnContentPageRequest;
            Navigator.Instance.BeginNavigating += NavigationOnBeginNavigating;

            // The timer fires TimeoutSessioCallback after TimeoutSessio seconds unless one of the
            // preview input handlers restarts it. It exists before InitializeComponent, and those
            // handlers dereference it.
            timerTimeoutSessio =
                new DispatcherTimer(TimeSpan.FromSeconds(TimeoutSessio), DispatcherPriority.ContextIdle,
                    TimeoutSessioCallback, Dispatcher);
            timerTimeoutSessio.Start();

            Usuaris.NivellSeguretatCanviat += OnNivellSeguretatCanviat;

            Usuaris.NecessitaIniciSessio += OnNecessitaIniciSessio;

            DrabetecTools_UI.OSK.Keyboard.OverlayHost = this;

            Application.Current.MainWindow = this;
            InitializeComponent();

            timerRefrescarEstatServei = new DispatcherTimer(TimeSpan.FromMilliseconds(1000),
                DispatcherPriority.ContextIdle, RefrescarServeiCallback, Dispatcher);
            timerRefrescarEstatServei.Start();

            // The admin icon is shown only when the process runs with administrator rights.
            if (DrabetecTools.Windows.Eines.IsAdministrator)
                imgAdmin.Visibility = Visibility.Visible;
            else
                imgAdmin.Visibility = Visibility.Collapsed;
        }
        catch (Exception ex)
        {
            // Any exception not caught by the inner blocks ends up here and shows the
            // execution-context message, whichever step failed.
            MessageBox.Show(L10n.T("Error al inicialitzar inicialitzar el context d'execució.") + "\n\n" + ex,
                "Error Fatal", MessageBoxButton.OK, MessageBoxImage.Error);
            Application.Current.Shutdown(-1);
        }
    }

    /// <summary>
    /// Deserializes a ConfiguracioODB from the XML file at the given path. Any failure, whether a
    /// missing file or invalid XML, is logged, and a new ConfiguracioODB with default values is
    /// returned instead.
    /// </summary>
    public ConfiguracioODB GetConfiguracio(string name)
    {
        var config = new ConfiguracioODB();

        try
        {
            var xs = new XmlSerializer(typeof(ConfiguracioODB));
            using (var reader = new StreamReader(name))
            {
                config = (ConfiguracioODB)xs.Deserialize(reader);
            }
        }
        catch (Exception e)
        {
            Log.Write(L10n.T("Error al carregar la configuració del fitxer {0}: {1}", name, e.Message),
                LMType.Error);
        }

        return config;
    }

    /// <summary>
    /// Calls IniciSessio with an empty string, then opens the start page. If navigation to Inici is
    /// refused, for example because permission is denied, the application shuts down.
    /// </summary>
    private void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        Usuaris.IniciSessio("");

        Navigator.Instance.GoTo(Pagines.Inici, b =>
        {
            if (!b)
                Application.Current.Shutdown();
        });
    }

    /// <summary>
    /// The null checks cover a constructor that failed before it created the timers. Each timer's
    /// handler is detached and the timer stopped.
    /// </summary>
    private void OnWindowClosing(object sender, CancelEventArgs e)
    {
        if (timerRefrescarEstatServei != null)
        {
            timerRefrescarEstatServei.Tick -= RefrescarServeiCallback;
            timerRefrescarEstatServei.Stop();
        }

        if (timerTimeoutSessio != null)
        {
            timerTimeoutSessio.Tick -= TimeoutSessioCallback;
            timerTimeoutSessio.Stop();
        }
    }

    /// <summary>
    /// Setting IsEnabled off and then on restarts the DispatcherTimer interval, so the timeout is
    /// counted from the last key press. The mouse handlers below do the same.
    /// </summary>
    private void Window_OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        timerTimeoutSessio.IsEnabled = false;
        timerTimeoutSessio.IsEnabled = true;
    }

    private void Window_OnPreviewMouseMove(object sender, MouseEventArgs e)
    {
        timerTimeoutSessio.IsEnabled = false;
        timerTimeoutSessio.IsEnabled = true;
    }

    private void Window_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        timerTimeoutSessio.IsEnabled = false;
        timerTimeoutSessio.IsEnabled = true;
    }

    private void btnHome_Click(object sender, RoutedEventArgs e)
    {
        Navigator.Instance.GoToStart();
    }

    private void btnBack_Click(object sender, RoutedEventArgs e)
    {
        Navigator.Instance.GoBack();
    }

    /// <summary>
    /// Saves a PNG of the whole virtual desktop to Captures\yyyyMMdd_HHmmss.png, creating the
    /// folder if needed. With two 1920×1080 monitors side by side the bitmap is 3840×1080. Its
    /// origin can be negative when a monitor lies left of or above the primary one.
    /// </summary>
    private void btnImprPant_Click(object sender, RoutedEventArgs e)
    {
        var nomFitxer = DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png";
        if (!Directory.Exists("Captures")) Directory.CreateDirectory("Captures");
        nomFitxer = Path.Combine("Captures", nomFitxer);

        var displayX = SystemParameters.VirtualScreenLeft;
        var displayY = SystemParameters.VirtualScreenTop;
        var widthX = SystemParameters.VirtualScreenWidth;
        var heightY = SystemParameters.VirtualScreenHeight;
        using (var bmp = new Bitmap((int)widthX, (int)heightY))
        {
            using (Graphics g = Graphics.FromImage(bmp))
            {
                // Opacity is set to 0 for the copy and restored to 1 after the file is saved.
                Opacity = 0;
                g.CopyFromScreen((int)displayX, (int)displayY, 0, 0, bmp.Size);
                bmp.Save(nomFitxer);
                Opacity = 1;
            }
        }

        MessageOverlay.Show(L10n.T("S'ha realitzar la captura de pantalla correctament. La imatge s'ha desat a: ") +
                            "\n" + nomFitxer, L10n.T("Captura de pantalla"), MessageBoxButton.OK,
            MessageBoxImage.Information, r => { });
    }

    private void btnExit_Click(object sender, RoutedEventArgs e)
    {
        Navigator.Instance.Close();
    }

    private void btnOrbs_Click(object sender, RoutedEventArgs e)
    {
        Navigator.Instance.GoTo(Pagines.EstatServei);
    }

    /// <summary>
    /// On click, opens the tooltip of the TextBlock that contains the hyperlink. StaysOpen is
    /// turned off here, and ToolTip_Closed turns it back on.
    /// </summary>
    private void hlEstatServei_Click(object sender, RoutedEventArgs e)
    {
        var tt = (ToolTip)((TextBlock)(sender as Hyperlink).Parent).ToolTip;
        tt.StaysOpen = false;
        tt.IsOpen = true;
    }

    /// <summary>
    /// Restores StaysOpen to true and closes the tooltip.
    /// </summary>
    private void ToolTip_Closed(object sender, RoutedEventArgs e)
    {
        var tt = (ToolTip)sender;
        tt.StaysOpen = true;
        tt.IsOpen = false;
    }

    /// <summary>
    /// The inactivity timer is stopped while Login is shown and restarted when it closes. A null
    /// overlay result is reported as false.
    /// </summary>
    private void OnNecessitaIniciSessio(Action<bool> canContinue)
    {
        timerTimeoutSessio.Stop();

        this.ShowOverlay<Login>((s, r) =>
        {
            timerTimeoutSessio.Start();
            canContinue?.Invoke(r ?? false);
        });
    }

    /// <summary>
    /// Rebuilds the title from the first page in AppContent (if any) and the name of the new
    /// security level.
    /// </summary>
    private void OnNivellSeguretatCanviat(int anterior, int actual)
    {
        Title = "ODB UI - " + (AppContent.Children.Count == 0 ? "" : ((ContentPage)AppContent.Children[0]).Title) + " - [" +
                Usuaris.Nivells[actual].Nom + "]";
    }

    /// <summary>
    /// Work is queued on the dispatcher. The current pages are disposed and removed, then Back is
    /// enabled only if there is history and Home is disabled on the start page. The new page is
    /// added in a separate queued operation that runs after this one.
    /// </summary>
    private void OnContentPageRequest(ContentPage contentPage)
    {
        Dispatcher.BeginInvoke(new Action(() =>
        {
            foreach (ContentPage c in AppContent.Children)
                c.Dispose();

            AppContent.Children.Clear();

            btnBack.IsEnabled = Navigator.Instance.TeAnterior;
            btnHome.IsEnabled = !(contentPage is ODB_UI.Pages.Inici);

            // A negative NivellActual leaves the title unchanged.
            if (Usuaris.NivellActual >= 0)
                Title = "ODB UI - " + contentPage.Title + " - [" +
                        Usuaris.Nivells[Usuaris.NivellActual].Nom + "]";

            Dispatcher.BeginInvoke(new Action(() => { AppContent.Children.Add(contentPage); }));
        }));
    }

    /// <summary>
    /// Gives the page currently shown a chance to veto or delay navigation. With no page, or a
    /// child that is not a ContentPage, navigation continues at once.
    /// </summary>
    private void NavigationOnBeginNavigating(Action<bool> canContinue)
    {
        if (AppContent.Children.Count == 0)
        {
            canContinue?.Invoke(true);
            return;
        }

        var page = AppContent.Children[0] as ContentPage;
        if (page == null)
        {
            canContinue?.Invoke(true);
            return;
        }

        page.OnSwitchingAway(canContinue);
    }

    private void NavigationOnCloseRequest()
    {
        Close();
    }

    #region ShowOverlay

    /// <summary>
    /// Clears keyboard focus and adds the overlay on top of any already shown. The optional action
    /// receives the overlay and its OverlayResult when Closed is raised, and the overlay's own
    /// CloseRequest routes to CloseOverlay.
    /// </summary>
    public T ShowOverlay<T>(T over, Action<T, bool?> action = null) where T : OverlayBase
    {
        System.Windows.Input.Keyboard.ClearFocus();

        if (action != null)
            over.Closed += (source, args) => action.Invoke(over, over.OverlayResult);

        over.CloseRequest += (s, a) => CloseOverlay((T)s);

        overlayContainer.Children.Add(over);
        overlayContainer.Visibility = Visibility.Visible;

        return over;
    }

    public T ShowOverlay<T>(Action<T, bool?> action = null) where T : OverlayBase, new()
    {
        return ShowOverlay(new T(), action);
    }

    /// <summary>
    /// The container is hidden only when its last overlay is removed. OnClosed is called before
    /// Dispose.
    /// </summary>
    public void CloseOverlay(OverlayBase overlayBase)
    {
        overlayContainer.Children.Remove(overlayBase);
        if (overlayContainer.Children.Count == 0)
            overlayContainer.Visibility = Visibility.Hidden;
        overlayBase.OnClosed();
        overlayBase.Dispose();
    }

    /// <summary>
    /// Children are cleared after the loop, since removing them inside the foreach would change the
    /// collection being enumerated.
    /// </summary>
    public void CloseAllOverlays()
    {
        foreach (OverlayBase ob in overlayContainer.Children)
        {
            ob.OnClosed();
            ob.Dispose();
        }

        overlayContainer.Children.Clear();
        overlayContainer.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// OfType also matches subclasses of T.
    /// </summary>
    public bool OverlayOpened<T>()
    {
        return overlayContainer.Children.OfType<T>().Count() > 0;
    }

    #endregion

    #region Timer Servei

    /// <summary>
    /// Does nothing while Context.ServeiODB is null.
    /// </summary>
    private void RefrescarServeiCallback(object sender, EventArgs e)
    {
        if (Context.ServeiODB != null)
            Context.ServeiODB.RefrescarEstat();
    }

    #endregion

    #region Timer Timeout Sessio

    /// <summary>
    /// When the inactivity timeout elapses, IniciSessio is called with an empty string, the same
    /// call made at window load.
    /// </summary>
    private void TimeoutSessioCallback(object sender, EventArgs e)
    {
        Usuaris.IniciSessio("");
    }

    /// <summary>
    /// First calls IniciSessio with an empty string, then shows Login unless one is already open.
    /// The inactivity timer is restarted when that overlay closes.
    /// </summary>
    private void BtnUsuari_Click(object sender, RoutedEventArgs e)
    {
        Usuaris.IniciSessio("");

        if (OverlayOpened<Login>()) return;

        this.ShowOverlay<Login>((s, r) => { timerTimeoutSessio.Start(); });
    }

    #endregion
}
