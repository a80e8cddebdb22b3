/*
 * A configuration page for the data service's settings. It binds the loaded configuration to a
 * grid and lets the user edit several things: OPC connections, the OPC nodes that feed database
 * columns, the nodes that write back to other nodes, the heartbeat node names for each connection,
 * the table-to-table column mapping of the optimizer, and the creation of databases and machine
 * tables. Each list is filled on a BackgroundWorker: the worker thread opens connections or runs
 * SQL, and it passes each item to the UI thread through ReportProgress with a small integer code
 * that a switch turns into collection changes. Loading the bindings fills connexionsOk,
 * VariablesOPC and VariablesBDD, and saving rebuilds Context.ConfigODB.BindingsOPC from exactly
 * that state, so what is saved depends on which loads have run. Filtered ListCollectionViews over
 * the collections are rebuilt after each load and refreshed whenever a filter text box or selector
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using DrabetecTools;
using DrabetecTools_UI.Tools;
using ODB;
using ODB_UI.Estructures;
using ODB_UI.Eines;
using ODB_UI.Overlays;
using Newtonsoft.Json;
using SCPLibrary;
using SCPLibrary.Connection;
using System.Runtime.CompilerServices;
using ODB_UI.CreadorTaulesBDD;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.TextFormatting;
using System.Windows.Controls;

namespace ODB_UI.Pages
{
    /// <summary>
    /// Lógica de interacción para Configuracio.xaml
    /// </summary>
    public partial class Configuracio : DrabetecTools_UI.Pages.ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Node IDs for the PC heartbeat picker. CarregarVariablesHB adds every browsed node to
        /// both heartbeat lists. They are plain Lists, which raise no change notifications, so the
        /// views over them are only built once loading has finished.
        /// </summary>
        public List<string> VariablesOPC_HB_PC { get; } = new List<string>();
        public List<string> VariablesOPC_HB_PLC { get; } = new List<string>();
        /// <summary>
        /// One entry per node browsed on each reachable enabled connection, plus one Offline entry
        /// for each saved binding that could not be matched to a browsed node. Both
        /// VariablesOPCView and VariablesOPCEscriureView are filtered views over this same
        /// collection.
        /// </summary>
        public ObservableCollection<VariableOPCConfig> VariablesOPC { get; } = new ObservableCollection<VariableOPCConfig>();
        /// <summary>
        /// One entry per database column that has no default value. An entry's VariableOPC property
        /// holds the OPC variable it is linked to, or null when it is not linked.
        /// </summary>
        public ObservableCollection<VariableBDDConfig> VariablesBDD { get; set; } = new ObservableCollection<VariableBDDConfig>();
        public ObservableCollection<string> TaulesBDD { get; } = new ObservableCollection<string>();
        public ObservableCollection<ColumnaBDD> ColumnesBDD { get; } = new ObservableCollection<ColumnaBDD>();
        /// <summary>
        /// Built in step with ColumnesBDD: each column added there also gets a wrapper here, and
        /// this wrapper is what the original-table view of the optimizer lists.
        /// </summary>
        public ObservableCollection<VariableOptimitzarBDD> VariablesOptimitzarBDD { get; } = new ObservableCollection<VariableOptimitzarBDD>();
        public VariablesCreadorTaulesBDD VariablesCreadorTaulesBDD { get; set; } = new VariablesCreadorTaulesBDD();
        private ConnexioOPC connexioOPCActual;
        private ConnexioOPC connexioOPCActual_HB;
        private ListCollectionView variablesOPCView_HB_PC;
        private ListCollectionView variablesOPCView_HB_PLC;
        private VariableOPCConfig variableOPCActual;
        private VariableOPCConfig variableOPCTriggerActual;
        private List<ConnexioOPC> connexionsHabilitades;
        private ConnexioOPC connexioOPCFiltreBindings;
        private ListCollectionView variablesOPCView;
        private ListCollectionView variablesBDDView;
        private ListCollectionView variablesOPCEscriureView;
        /// <summary>
        /// The connections that opened during the last bindings load. On save, every saved binding
        /// for these connectors is dropped and rebuilt from VariablesOPC. Bindings for connectors
        /// missing from this list are kept as they were, unless an Offline entry replaces them.
        /// </summary>
        private readonly List<ConnexioOPC> connexionsOk = new List<ConnexioOPC>();
        private Optimitzador taulaOptActual;
        private VariableOptimitzarBDD variableOptimitzarActual;
        private ListCollectionView taulesBDDOriginalView;
        private ListCollectionView taulesBDDDefinitivaView;

        /// <summary>
        /// Loads the configuration straight away, so the grid is bound before the page is shown.
        /// </summary>
        public Configuracio()
        {
            InitializeComponent();
            // The handler is attached through the type, which makes the event static; Dispose
            // detaches it again, so the page is not held alive by the event after it is closed.
            Usuaris.NivellSeguretatCanviat += UsuarisOnNivellSeguretatCanviat;
            CarregarConfigODB();
        }

        protected override void Dispose(bool disposing)
        {
            Usuaris.NivellSeguretatCanviat -= UsuarisOnNivellSeguretatCanviat;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs whenever the security level changes. If the new level no longer grants the
        /// configuration permission, the page navigates to the start page. The
        /// advanced-configuration flag is re-raised in both cases, so controls bound to it update.
        /// </summary>
        private void UsuarisOnNivellSeguretatCanviat(int anterior, int actual)
        {
            Usuaris.VerificarPermis(PermisODB.Configuracio, r =>
            {
                if (!r)
                {
                    Navigator.Instance.GoToStart();
                }
                OnPropertyChanged("ConfiguracioAvançada");
            });
        }

        /// <summary>
        /// This value is worked out from the current user's permissions on every read and has no
        /// backing field, so each place that can change it must raise PropertyChanged by name.
        /// </summary>
        public bool ConfiguracioAvançada
        {
            get => Usuaris.TePermis(PermisODB.ConfiguracioAvançada);
        }


        private void OpcionsAvançades_Click(object sender, RoutedEventArgs e)
        {
            // The result r is ignored: whatever happens, the flag is re-read through the
            // notification, and it reflects what the permission check left in place.
            Usuaris.VerificarPermis(PermisODB.ConfiguracioAvançada, r =>
            {
                OnPropertyChanged("ConfiguracioAvançada");
            });
        }

        private void CarregarConfigODB()
        {
            // The DataContext is cleared first, so that if loading fails the grid stays unbound. A
            // null DataContext is how callers tell that this load failed.
            gConfigODB.DataContext = null;
            try
            {
                Context.CarregarConfigODB();
            }
            catch (Exception ex)
            {
                // The error shows the full exception text, left-aligned, and the page goes back
                // once the user dismisses the message.
                MessageOverlay.Show(DrabetecTools.L10n.T("Error al carregar la configuració del ODB:") + "\n" + ex,
                    DrabetecTools.L10n.T("Error"), MessageBoxButton.OK, MessageBoxImage.Hand, TextAlignment.Left, true, r =>
                    {
                        Navigator.Instance.GoBack();
                    });
                return;
            }
            // The grid is bound only after a load succeeds, and it is bound to the object held by
            // Context.
            gConfigODB.DataContext = Context.ConfigODB;
        }

        #region Events d'interficie

        /// <summary>
        /// Reloads the stored configuration after the user confirms. The bindings and heartbeat
        /// lists are reloaded here only when their grids are visible, because hidden grids reload
        /// through their IsVisibleChanged handlers when they next appear.
        /// </summary>
        private void BtnResaurar_Click(object sender, RoutedEventArgs e)
        {
            MessageOverlay.Show(DrabetecTools.L10n.T("Desitja restaurar la configuració?"), DrabetecTools.L10n.T("Atenció"),
                MessageBoxButton.YesNo, MessageBoxImage.Question, r =>
                {
                    if (r == MessageBoxResult.Yes)
                    {
                        try
                        {
                            CarregarConfigODB();
                            // CarregarConfigODB ja ha mostrat l'error i deixa el DataContext buit.
                            if (gConfigODB.DataContext == null) return;
                            // A visible grid gets no IsVisibleChanged event, so its lists have to
                            // be rebuilt here from the newly loaded configuration.
                            if (gBindings.IsVisible)
                            {
                                CarregarBindings();
                            }

                            if (gBindings_HB.IsVisible)
                            {
                                CarregarVariablesHB();
                            }
                        }
                        catch (Exception ex)
                        {
                            // This only catches exceptions thrown synchronously here. The loads
                            // started above run on workers and report their own errors to the log.
                            MessageOverlay.Show(DrabetecTools.L10n.T("Error al carregar la configuració: {0}", ex.Message),
                                DrabetecTools.L10n.T("Error"), MessageBoxButton.OK, MessageBoxImage.Exclamation, a =>
                                {
                                });
                            return;
                        }
                        MessageOverlay.Show(DrabetecTools.L10n.T("S'ha restaurat la configuració correctament."),
                            DrabetecTools.L10n.T("Informació"),
                            MessageBoxButton.OK, MessageBoxImage.Asterisk, a => { });
                    }
                });
        }

        /// <summary>
        /// Rebuilds BindingsOPC from the page state, then writes the configuration. For example,
        /// say connector A opened with node N1 active and node N2 inactive, and connector B was
        /// offline with a saved binding on node M1. All of A's bindings are removed. N1 gets a new
        /// binding. M1, being Offline and active, is removed and added again with its current
        /// links. N2 ends up with no binding. If the bindings tab was never opened, both
        /// connexionsOk and VariablesOPC are empty and the bindings stay unchanged.
        /// </summary>
        private void BtnDesar_Click(object sender, RoutedEventArgs e)
        {
            MessageOverlay.Show(DrabetecTools.L10n.T("Desitja desar la configuració?"), DrabetecTools.L10n.T("Atenció"),
                MessageBoxButton.YesNo, MessageBoxImage.Question, r =>
                {
                    if (r == MessageBoxResult.Yes)
                    {
                        try
                        {
                            // Eliminem els bindings dels connectors que s'han carregat correctament
                            foreach (ConnexioOPC connexioOPC in connexionsOk)
                            {
                                // The whole connector is cleared because a node that is inactive
                                // on a reachable connector must lose any binding it had before.
                                Context.ConfigODB.BindingsOPC.RemoveAll(v => v.VariableOPC.ConnectorID == connexioOPC.ConnectorID);
                            }

                            // Eliminem les que ja hi són activades
                            // al final es posen les últimes de la llista VariablesOPC
                            foreach (VariableOPCConfig varOPC in VariablesOPC.Where(v => v.Activada || v.Offline))
                            {
                                // Esborrem del ODB els bindings que hi pugui haver
                                Context.ConfigODB.BindingsOPC.RemoveAll(b => b.VariableOPC.NodeID == varOPC.NodeID && b.VariableOPC.ConnectorID == varOPC.ConnectorID);
                                // An Offline entry that has been deactivated gets to this point
                                // with its old binding already removed and nothing added back, so
                                // deactivating it deletes the binding.
                                if (varOPC.Activada)
                                {
                                    // The links to database columns are the VariablesBDD entries
                                    // whose VariableOPC is this very instance. The comparison is
                                    // by reference, not by node ID.
                                    BindingOPC bind = new BindingOPC(varOPC.NodeID, varOPC.ConnectorID, varOPC.FrequenciaLlegir);


                                    foreach (VariableBDDConfig varBDD in VariablesBDD.Where(v => v.VariableOPC == varOPC))
                                    {
                                        bind.VariablesBDD.Add(new VariableBDDXML(varBDD.Nom, varBDD.Taula));
                                    }

                                    // The write-back IDs are copied one by one from the entry's
                                    // current IDsVariablesEscriure into the new binding.
                                    foreach (string idVarEscriure in varOPC.IDsVariablesEscriure)
                                    {
                                        bind.VariablesEscriureBDD.Add(idVarEscriure);
                                    }

                                    Context.ConfigODB.BindingsOPC.Add(bind);
                                }
                            }

                            // An exception from the rebuild above or from writing stops the method
                            // with an error message, and no success message is shown.
                            Context.DesarConfigODB();
                        }
                        catch (Exception ex)
                        {
                            MessageOverlay.Show(DrabetecTools.L10n.T("Error al desar la configuració: {0}", ex.Message),
                                DrabetecTools.L10n.T("Error"), MessageBoxButton.OK, MessageBoxImage.Exclamation, a => { });
                            return;
                        }

                        // When the service is running, the success message tells the user that the
                        // service has to be restarted before the saved changes take effect.
                        if (Context.ServeiODB.Estat == DrabetecTools.Servei.EstatServei.EnExecucio)
                        {
                            MessageOverlay.Show(
                                DrabetecTools.L10n.T("La configuració s'ha desat correctament. S'ha de reiniciar el servei per aplicar els canvis."),
                                DrabetecTools.L10n.T("Configuració desada"),
                                MessageBoxButton.OK, MessageBoxImage.Asterisk, TextAlignment.Left, true, a => { });
                        }
                        else
                        {
                            MessageOverlay.Show(DrabetecTools.L10n.T("La configuració s'ha desat correctament."), DrabetecTools.L10n.T("Configuració desada"),
                                MessageBoxButton.OK, MessageBoxImage.Asterisk, TextAlignment.Left, true, a => { });
                        }
                    }
                });
        }

        /// <summary>
        /// Each tab header keeps its index as text in Tag. A click selects that index on the parent
        /// TabControl, so Tag must hold integer text, or int.Parse throws.
        /// </summary>
        private void UnfocusedTabControl_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var tabItem = sender as System.Windows.Controls.TabItem;
            if (tabItem == null)
                return;

            var tabControl = tabItem.Parent as System.Windows.Controls.TabControl;
            if (tabControl == null)
                return;

            tabControl.SelectedIndex = int.Parse(tabItem.Tag.ToString());
        }

        private void LviVarOPC_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Selects the clicked item's content in its SortableListView straight away, while the
            // mouse button is still down.
            var lvi = sender as System.Windows.Controls.ListViewItem;
            (ItemsControl.ItemsControlFromItemContainer(lvi) as DrabetecTools_UI.Controls.SortableListView).SelectedItem = lvi.Content;
        }

        /// <summary>
        /// Links or unlinks the clicked database column and the current OPC variable. IsSelected is
        /// read during the preview, so it is the state from before the click. If the column is not
        /// selected, it is linked to the current variable, which replaces any earlier link. If it
        /// is selected and linked to the current variable, the link is cleared. A selected column
        /// linked to some other variable is left alone.
        /// </summary>
        private void LviVarBDD_PreviewSelection(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var lvi = sender as System.Windows.Controls.ListViewItem;
            VariableBDDConfig variableBDDConfig = lvi.Content as VariableBDDConfig;
            if (!lvi.IsSelected)
            {
                if (VariableOPCActual != null)
                {
                    variableBDDConfig.VariableOPC = VariableOPCActual;
                }
            }
            else
            {
                if (variableBDDConfig.VariableOPC == VariableOPCActual)
                {
                    variableBDDConfig.VariableOPC = null;
                }
            }
            // The current variable is activated after either a link or an unlink, so that BtnDesar
            // writes a binding for it.
            if (VariableOPCActual != null && !VariableOPCActual.Activada)
            {
                VariableOPCActual.Activada = true;
            }

            // Marking the event handled stops the ListView from changing its own selection on this
            // click.
            e.Handled = true;
        }

        private void GBindings_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (gBindings.IsVisible)
            {
                CarregarBindings();
            }
        }

        #region Triggers
        /// <summary>
        /// Edits which variable lists the current variable's ID in its IDsVariablesEscriure. With
        /// multi-trigger off, clicking an unselected item first removes that ID from every
        /// variable, then adds it to the clicked one. For example, if B and C both list A's ID and
        /// A is current, clicking D leaves the ID only in D. With multi-trigger on, the ID is
        /// simply added as well.
        /// </summary>
        private void LviVarTrigger_PreviewSelection(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var lvi = sender as System.Windows.Controls.ListViewItem;
            VariableOPCConfig variableOPCConfig = lvi.Content as VariableOPCConfig;
            if (VariableOPCActual != null)
            {
                if (!lvi.IsSelected)
                {
                    if (tbMultiTrigger.IsChecked == false)
                    {
                        // eliminem tots els bindings de variables que escriuen en aquesta
                        VariablesOPC.Where(v => v.IDsVariablesEscriure.Contains( VariableOPCActual.IDVariable))
                        .ToList().ForEach(v => {
                            v.IDsVariablesEscriure.Remove(VariableOPCActual.IDVariable);
                        });
                    }

                    // No duplicate check is made here. Skipping Add when the ID is already present
                    // relies on the clicked item being shown as selected in that case.
                    variableOPCConfig.IDsVariablesEscriure.Add(VariableOPCActual.IDVariable);
                   
                }
                else
                {
                    if (variableOPCConfig.IDsVariablesEscriure.Contains(VariableOPCActual.IDVariable))
                    {
                        variableOPCConfig.IDsVariablesEscriure.Remove(VariableOPCActual.IDVariable);
                    }
                }
            }

            // The reference has not changed, so the property setter would do nothing; raising the
            // event directly makes bindings that depend on the current variable's write list
            // update.
            OnPropertyChanged(nameof(VariableOPCActual));

            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// The connection selected in the connections list. The test button acts on this
        /// connection, and so does the delete button.
        /// </summary>
        public ConnexioOPC ConnexioOPCActual
        {
            get => connexioOPCActual;
            set
            {
                if (connexioOPCActual == value)
                    return;
                connexioOPCActual = value;
                OnPropertyChanged(nameof(ConnexioOPCActual));
            }
        }

        /// <summary>
        /// Keeps the same position selected after removing. For example, if three items are listed
        /// and index 2 is removed, Count becomes 2, which is not greater than 2, so the last item,
        /// index 1, is selected.
        /// </summary>
        private void BtnEliminarOPC_Click(object sender, RoutedEventArgs e)
        {
            int IndexSeleccionat = slvConnexionsOPC.SelectedIndex;
            Context.ConfigODB.ConnexionsOPC.Remove(ConnexioOPCActual);
            if (slvConnexionsOPC.Items.Count > IndexSeleccionat)
                slvConnexionsOPC.SelectedIndex = IndexSeleccionat;
            else if (slvConnexionsOPC.Items.Count > 0)
                slvConnexionsOPC.SelectedIndex = slvConnexionsOPC.Items.Count - 1;
        }

        private void BtnAfegirOPC_Click(object sender, RoutedEventArgs e)
        {
            // The new connection is created with its default values and selected at once, so the
            // user can edit it.
            Context.ConfigODB.ConnexionsOPC.Add(new ConnexioOPC());
            slvConnexionsOPC.SelectedItem = Context.ConfigODB.ConnexionsOPC.Last();
        }

        /// <summary>
        /// Tests one connection by opening it and closing it again on a worker thread. Connectada
        /// records the outcome, and the wait overlay stays up until the worker finishes. Nothing is
        /// shown to the user except the change in the flag.
        /// </summary>
        private void BtnComprovarConnexio_Click(object sender, RoutedEventArgs e)
        {
            if (ConnexioOPCActual == null)
                return;

            Wait.ShowThreaded(null, false);

            using (BackgroundWorker bgworker = new BackgroundWorker() { WorkerReportsProgress = false })
            {
                bgworker.DoWork += (s, ee) =>
                {
                    var scp = new SCPLibrary.SCP();
                    try
                    {
                        // The connection is opened in browse-only mode, under the session name
                        // that every load on this page uses.
                        var config = new ConnectorConfiguration()
                        {
                            Ip = ConnexioOPCActual.DireccioIP,
                            Port = ConnexioOPCActual.Port,
                            NomServei = ConnexioOPCActual.NomServei,
                            ConnectorType = ConnexioOPCActual.Tipus,
                            BrowseOnlyVariables = true,
                            SessionName = "Configuracio:ODB"
                        };
                        scp.OpenConnection(ConnexioOPCActual.ConnectorID, config);
                        ConnexioOPCActual.Connectada = true;
                        scp.CloseConnection(ConnexioOPCActual.ConnectorID);
                    }
                    catch (Exception ex)
                    {
                        ConnexioOPCActual.Connectada = false;
                    }
                };

                bgworker.RunWorkerCompleted += (s, ee) =>
                {
                    Wait.CloseThreaded();
                };

                bgworker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// When the heartbeat grid appears, every enabled connection is tested first. If no
        /// heartbeat connection has been chosen yet, the first configured one is assigned, and its
        /// setter loads the nodes. Otherwise the nodes are reloaded explicitly, because assigning
        /// the same connection again would not trigger the setter.
        /// </summary>
        private void GBindingsHB_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (gBindings_HB.IsVisible)
            {
                Wait.ShowThreaded(null, false);

                using (BackgroundWorker bgworker = new BackgroundWorker() { WorkerReportsProgress = false })
                {
                    bgworker.DoWork += (s, ee) =>
                    {
                        ComprovarConnexionsOPC();
                    };

                    bgworker.RunWorkerCompleted += (s, ee) =>
                    {
                        if (ConnexioOPCActual_HB == null)
                        {
                            ConnexioOPCActual_HB = Context.ConfigODB.ConnexionsOPC.FirstOrDefault();
                        }
                        else
                        {
                            CarregarVariablesHB();
                        }
                        Wait.CloseThreaded();
                    };

                    bgworker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Runs the same test as on opening the heartbeat grid, but without reloading any lists.
        /// </summary>
        private void BtnComprovarConnexions_Click(object sender, RoutedEventArgs e)
        {
            Wait.ShowThreaded(null, false);

            using (BackgroundWorker bgworker = new BackgroundWorker() { WorkerReportsProgress = false })
            {
                bgworker.DoWork += (s, ee) =>
                {
                    ComprovarConnexionsOPC();
                };

                bgworker.RunWorkerCompleted += (s, ee) =>
                {
                    Wait.CloseThreaded();
                };

                bgworker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Mètode per comprovar totes les connexions del ODB
        /// </summary>
        private void ComprovarConnexionsOPC()
        {
            var scp = new SCPLibrary.SCP();

            foreach (var connexioOPC in Context.ConfigODB.ConnexionsOPC.Where(c => c.Habilitada))
            {
                try
                {
                    var config = new ConnectorConfiguration()
                    {
                        Ip = connexioOPC.DireccioIP,
                        Port = connexioOPC.Port,
                        NomServei = connexioOPC.NomServei,
                        ConnectorType = connexioOPC.Tipus,
                        BrowseOnlyVariables = true,
                        SessionName = "Configuracio:ODB"
                    };
                    scp.OpenConnection(connexioOPC.ConnectorID, config);
                    connexioOPC.Connectada = true;
                    scp.CloseConnection(connexioOPC.ConnectorID);
                }
                catch (Exception ex)
                {
                    connexioOPC.Connectada = false;
                }
            }
        }

        /// <summary>
        /// The connection whose heartbeat node names are being edited. Assigning a different
        /// connection reloads the node lists; assigning the same one does nothing.
        /// </summary>
        public ConnexioOPC ConnexioOPCActual_HB
        {
            get => connexioOPCActual_HB;
            set
            {
                if (connexioOPCActual_HB == value)
                    return;
                connexioOPCActual_HB = value;
                OnPropertyChanged(nameof(ConnexioOPCActual_HB));
                CarregarVariablesHB();
            }
        }



        /// <summary>
        /// Fills both heartbeat pickers with the nodes of the chosen connection. Progress codes: 0
        /// clears the lists, 1 adds one node to both lists and enables the pickers, 3 builds the
        /// filtered views, and 51 logs a warning. Because the pickers are disabled first and only
        /// enabled by code 1, a disabled connection, a failed connection or one with no nodes
        /// leaves them disabled, with empty views.
        /// </summary>
        private void CarregarVariablesHB()
        {
            gHeatbeatPC.IsEnabled = false;
            gHeatbeatPLC.IsEnabled = false;
            if (connexioOPCActual_HB == null)
            {
                return;
            }

            // The heartbeat names are captured before the lists are rebuilt. When loading
            // completes, any change made to them during the rebuild is undone.
            string heartbeatPC = connexioOPCActual_HB.NomVarHeartbeatPC;
            string heartbeatPLC = connexioOPCActual_HB.NomVarHeartbeatPLC;

            Wait.ShowThreaded(null, false);

            using (BackgroundWorker bgworker = new BackgroundWorker() { WorkerReportsProgress = true })
            {
                bgworker.DoWork += (s, e) =>
                {
                    bgworker.ReportProgress(0);

                    var scp = new SCPLibrary.SCP();

                    ConnexioOPC connexioOPC = ConnexioOPCActual_HB;
                    if (connexioOPC != null && connexioOPC.Habilitada)
                    {
                        try
                        {
                            var config = new ConnectorConfiguration()
                            {
                                Ip = connexioOPC.DireccioIP,
                                Port = connexioOPC.Port,
                                NomServei = connexioOPC.NomServei,
                                ConnectorType = connexioOPC.Tipus,
                                BrowseOnlyVariables = true,
                                SessionName = "Configuracio:ODB"
                            };
                            scp.OpenConnection(connexioOPC.ConnectorID, config);
                            connexioOPC.Connectada = true;

                            // Each node goes to the UI thread one at a time, because the lists are
                            // only touched in ProgressChanged.
                            foreach (string node in scp.BrowseNodeIdList(connexioOPC.ConnectorID, false))
                            {
                                bgworker.ReportProgress(1, node);
                            }

                            scp.CloseConnection(connexioOPC.ConnectorID);
                        }
                        catch (Exception ex)
                        {
                            bgworker.ReportProgress(51, DrabetecTools.L10n.T("Error al obtenir les variables de la connexió OPC UA {0}. {1}", connexioOPC.ConnectorID, ex.Message));
                            connexioOPC.Connectada = false;
                        }
                    }

                    // finalitzem
                    bgworker.ReportProgress(3);

                    e.Result = null;
                };

                bgworker.ProgressChanged += (s, e) =>
                {
                    switch (e.ProgressPercentage)
                    {
                        case 0:
                            VariablesOPC_HB_PC.Clear();
                            VariablesOPC_HB_PLC.Clear();
                            break;
                        case 1:
                            gHeatbeatPC.IsEnabled = true;
                            gHeatbeatPLC.IsEnabled = true;

                            VariablesOPC_HB_PC.Add((string)e.UserState);
                            VariablesOPC_HB_PLC.Add((string)e.UserState);

                            break;
                        case 3:
                            // New views are created because the Lists raise no notifications;
                            // assigning them through the properties makes the pickers rebind.
                            VariablesOPCView_HB_PC = new ListCollectionView(VariablesOPC_HB_PC) { Filter = FilterOPC_HB_PC };
                            VariablesOPCView_HB_PLC = new ListCollectionView(VariablesOPC_HB_PLC) { Filter = FilterOPC_HB_PLC };
                            break;
                        case 51:
                            Log.Write((string)e.UserState, LMType.Warning, LMLevel.Normal);
                            break;
                    }
                };

                bgworker.RunWorkerCompleted += (s, e) =>
                {
                    if (connexioOPCActual_HB.NomVarHeartbeatPC != heartbeatPC)
                    {
                        connexioOPCActual_HB.NomVarHeartbeatPC = heartbeatPC;
                    }
                    if (connexioOPCActual_HB.NomVarHeartbeatPLC != heartbeatPLC)
                    {
                        connexioOPCActual_HB.NomVarHeartbeatPLC = heartbeatPLC;
                    }

                    Wait.CloseThreaded();
                };

                bgworker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Toggles selection: clicking the item that is already selected deselects it, and clicking
        /// any other item selects it. The event is marked handled so the ListView does not reselect
        /// the item afterwards.
        /// </summary>
        private void ListViewSelectUnselect_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var lvi = sender as System.Windows.Controls.ListViewItem;
            var SLV = (ItemsControl.ItemsControlFromItemContainer(lvi) as DrabetecTools_UI.Controls.SortableListView);

            if (SLV.SelectedItem != null && SLV.SelectedItem.Equals(lvi.Content))
            {
                SLV.SelectedItem = null;
            }
            else
            {
                SLV.SelectedItem = lvi.Content;
            }

            e.Handled = true;
        }


        /// <summary>
        /// Keeps a node when the filter text is empty or appears anywhere in the node ID, ignoring
        /// case through ToUpper on both sides. An item that is not a string is always hidden.
        /// </summary>
        private bool FilterOPC_HB_PC(object o)
        {
            var v = o as string;
            if (v == null)
            {
                return false;
            }
            return (String.IsNullOrEmpty(tbFiltreNodeID_HB_PC.Text) || v.ToUpper().Contains(tbFiltreNodeID_HB_PC.Text.ToUpper()));
        }

        private bool FilterOPC_HB_PLC(object o)
        {
            var v = o as string;
            if (v == null)
            {
                return false;
            }
            return (String.IsNullOrEmpty(tbFiltreNodeID_HB_PLC.Text) || v.ToUpper().Contains(tbFiltreNodeID_HB_PLC.Text.ToUpper()));
        }


        /// <summary>
        /// The filter function reads the text box each time it runs, so a refresh is all that is
        /// needed to apply new text.
        /// </summary>
        private void OnFiltreOPCTextChanged_HB_PC(object sender, TextChangedEventArgs e)
        {
            VariablesOPCView_HB_PC?.Refresh();
        }

        private void OnFiltreOPCTextChanged_HB_PLC(object sender, TextChangedEventArgs e)
        {
            VariablesOPCView_HB_PLC?.Refresh();
        }

        /// <summary>
        /// Raising PropertyChanged when the view is replaced is what makes the picker switch to the
        /// newly built view.
        /// </summary>
        public ListCollectionView VariablesOPCView_HB_PC
        {
            get { return variablesOPCView_HB_PC; }
            set
            {
                if (Equals(variablesOPCView_HB_PC, value))
                    return;
                variablesOPCView_HB_PC = value;
                OnPropertyChanged(nameof(VariablesOPCView_HB_PC));
            }
        }
        public ListCollectionView VariablesOPCView_HB_PLC
        {
            get { return variablesOPCView_HB_PLC; }
            set
            {
                if (Equals(variablesOPCView_HB_PLC, value))
                    return;
                variablesOPCView_HB_PLC = value;
                OnPropertyChanged(nameof(VariablesOPCView_HB_PLC));
            }
        }

        /// <summary>
        /// Builds the bindings editor state. Progress codes: 0 clears VariablesOPC, 1 adds an OPC
        /// variable, 2 clears VariablesBDD, 3 adds a database column, 4 restores the saved links
        /// between columns and variables, and 51 logs a warning. The steps arrive in that order, so
        /// the links are only resolved once both collections are complete.
        /// </summary>
        private void CarregarBindings()
        {
            Wait.ShowThreaded(null, false);

            using (BackgroundWorker bgworker = new BackgroundWorker() { WorkerReportsProgress = true })
            {
                bgworker.DoWork += (s, e) =>
                {
                    // This runs on the worker thread, before any connection is tried, so a
                    // connector that is now unreachable is no longer treated as loaded when the
                    // configuration is saved.
                    connexionsOk.Clear();

                    bgworker.ReportProgress(0);

                    var scp = new SCPLibrary.SCP();

                    // A new default ConnexioOPC is placed first in the list. The filters apply no
                    // connector restriction when the chosen connection's ConnectorID is null or
                    // empty.
                    List<ConnexioOPC> connexionsHabilitades = new List <ConnexioOPC>() { new ConnexioOPC() };

                    // A working copy of the saved bindings. Each binding matched to a browsed node
                    // is removed from it, so whatever is left afterwards could not be matched, for
                    // example because its connector failed to open.
                    List<BindingOPC> bindingsRestants = Context.ConfigODB.BindingsOPC.ToList();

                    foreach (ConnexioOPC connexioOPC in Context.ConfigODB.ConnexionsOPC.Where(c => c.Habilitada))
                    {
                        try
                        {
                            // The connection is added before the connection attempt, so enabled
                            // connections that cannot be reached can still be chosen in the
                            // filter.
                            connexionsHabilitades.Add(connexioOPC);

                            var config = new ConnectorConfiguration()
                            {
                                Ip = connexioOPC.DireccioIP,
                                Port = connexioOPC.Port,
                                NomServei = connexioOPC.NomServei,
                                ConnectorType = connexioOPC.Tipus,
                                BrowseOnlyVariables = true,
                                SessionName = "Configuracio:ODB"
                            };
                            scp.OpenConnection(connexioOPC.ConnectorID, config);
                            connexioOPC.Connectada = true;
                            connexionsOk.Add(connexioOPC);

                            foreach (string node in scp.BrowseNodeIdList(connexioOPC.ConnectorID, false))
                            {
                                // A saved binding is matched by both the node ID and the connector
                                // ID, because the same node ID can exist on more than one
                                // connector.
                                var bindOPC = bindingsRestants.FirstOrDefault(b => b.VariableOPC.NodeID == node && b.VariableOPC.ConnectorID == connexioOPC.ConnectorID);
                                // A matched binding gives an active entry that keeps the saved
                                // frequency and write-back list. An unmatched node gives an
                                // inactive entry with a read frequency of 100 and a write-back
                                // list that holds only the node's own ID from ObtenirID.
                                if (bindOPC != null && bindOPC.VariableOPC != null)
                                {
                                    // Existeix la variable OPC a la BDD
                                    bgworker.ReportProgress(1, new VariableOPCConfig(true, node, connexioOPC.ConnectorID, bindOPC.VariableOPC.FrequenciaLlegir, bindOPC.VariablesEscriureBDD));
                                    // Eliminem la variable OPC dels bindings
                                    bindingsRestants.Remove(bindOPC);
                                }
                                else
                                {
                                    // Creem la variable OPC amb els valors per defecte
                                    bgworker.ReportProgress(1, new VariableOPCConfig(false, node, connexioOPC.ConnectorID, 100, bindOPC == null ? new ObservableCollection<string>() { ODB.VariableOPC.ObtenirID(connexioOPC.ConnectorID, node) } : bindOPC.VariablesEscriureBDD));
                                }
                            }

                            scp.CloseConnection(connexioOPC.ConnectorID);
                        }
                        catch (Exception ex)
                        {
                            bgworker.ReportProgress(51, DrabetecTools.L10n.T("Error al obtenir les variables de la connexió OPC UA {0}. {1}", connexioOPC.ConnectorID, ex.Message));
                            connexioOPC.Connectada = false;
                        }
                    }

                    // En cas de bindings amb connectors desconnectats
                    foreach (BindingOPC binding in bindingsRestants)
                    {
                        // Saved bindings that were not matched are shown as active and Offline
                        // entries, with their frequency and write-back list kept, so that saving
                        // writes them back instead of losing them.
                        VariableOPCConfig varOPC = new VariableOPCConfig(true, binding.VariableOPC.NodeID, binding.VariableOPC.ConnectorID, binding.VariableOPC.FrequenciaLlegir, binding.VariablesEscriureBDD);
                        varOPC.Offline = true;
                        bgworker.ReportProgress(1, varOPC);
                    }

                    // This replaces the filter list with a new instance, so PropertyChanged is
                    // always raised.
                    ConnexionsHabilitades = connexionsHabilitades;

                    // Obtenim les variables de la BDD
                    bgworker.ReportProgress(2);

                    try
                    {
                        // Lists every column the connection can see. Only columns whose
                        // COLUMN_DEFAULT is NULL are offered, named "schema.table". For example, a
                        // column Valor in dbo.Mesures with no default becomes the entry ("Valor",
                        // "dbo.Mesures"). If the query fails, the failure is logged and
                        // VariablesBDD stays empty, because code 2 has already cleared it.
                        using (SqlConnection sqlConnection = new SqlConnection(Context.ConfigODB.ConfiguracioBDD.ConnectionString))
                        {
                            using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
                            {
                                sqlCommand.CommandText = "SELECT TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, COLUMN_DEFAULT FROM INFORMATION_SCHEMA.columns";

                                sqlConnection.Open();

                                using (var sqlDataReader = sqlCommand.ExecuteReader())
                                {
                                    while (sqlDataReader.Read())
                                    {
                                        if (sqlDataReader.IsDBNull(3))
                                        {
                                            bgworker.ReportProgress(3, new VariableBDDConfig(sqlDataReader.GetString(2), (sqlDataReader.GetString(0) + "." + sqlDataReader.GetString(1))));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        bgworker.ReportProgress(51, DrabetecTools.L10n.T("Error al obtenir les variables de la base de dades. {0}", ex.Message));
                    }

                    // Finalitzem
                    bgworker.ReportProgress(4);

                    e.Result = null;
                };

                bgworker.ProgressChanged += (s, e) =>
                {
                    switch (e.ProgressPercentage)
                    {
                        case 0:
                            VariablesOPC.Clear();
                            break;
                        case 1:
                            VariablesOPC.Add((VariableOPCConfig)e.UserState);
                            break;
                        case 2:
                            VariablesBDD.Clear();
                            break;
                        case 3:
                            VariablesBDD.Add((VariableBDDConfig)e.UserState);
                            break;
                        // Runs on the UI thread once both collections are filled. For each saved
                        // binding, the matching OPC entry is found by node and connector, and each
                        // saved column that still exists (same name and "schema.table") is pointed
                        // at it. Columns that no longer exist are skipped without a message.
                        // Offline entries are in VariablesOPC too, so their links come back as
                        // well.
                        case 4:
                            // Busquem bindings per a escriure
                            foreach (BindingOPC binding in Context.ConfigODB.BindingsOPC)
                            {
                                // Obtenim les variables OPC
                                VariableOPCConfig varOPC = VariablesOPC.FirstOrDefault(v => v.NodeID == binding.VariableOPC.NodeID && v.ConnectorID == binding.VariableOPC.ConnectorID);
                                if (varOPC != null)
                                {
                                    // Busquem les variables de la BDD
                                    foreach (VariableBDDXML varBDD in binding.VariablesBDD)
                                    {
                                        var varBDDConfig = VariablesBDD.FirstOrDefault(v => v.Nom == varBDD.Nom && v.Taula == varBDD.Taula);
                                        if (varBDDConfig != null)
                                        {
                                            varBDDConfig.VariableOPC = varOPC;
                                        }
                                    }
                                }
                            }
                            break;
                        case 51:
                            Log.Write((string)e.UserState, LMType.Warning, LMLevel.Normal);
                            break;
                    }
                };

                // The views are built after all progress events have been handled. Both OPC views
                // wrap the same VariablesOPC collection, and each has its own filter.
                bgworker.RunWorkerCompleted += (s, e) =>
                {
                    VariablesOPCView = new ListCollectionView(VariablesOPC) { Filter = FilterOPC };
                    VariablesBDDView = new ListCollectionView(VariablesBDD) { Filter = FilterBDD };
                    VariablesOPCEscriureView = new ListCollectionView(VariablesOPC) { Filter = FilterOPCEscriure };
                    Wait.CloseThreaded();
                };

                bgworker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// The OPC variable being edited. After the change is announced, the database list and the
        /// write list are scrolled to their selected item, so the entries that match the new
        /// variable are visible.
        /// </summary>
        public VariableOPCConfig VariableOPCActual
        {
            get => variableOPCActual;
            set
            {
                if (variableOPCActual == value)
                    return;
                variableOPCActual = value;
                OnPropertyChanged(nameof(VariableOPCActual));
                slvVariablesBDD.ScrollIntoView(slvVariablesBDD.SelectedItem);
                slvVariablesOPCEscriure.ScrollIntoView(slvVariablesOPCEscriure.SelectedItem);
            }
        }

        public VariableOPCConfig VariableOPCTriggerActual
        {
            get => variableOPCTriggerActual;
            set
            {
                if (variableOPCTriggerActual == value)
                    return;
                variableOPCTriggerActual = value;
                OnPropertyChanged(nameof(VariableOPCTriggerActual));
            }
        }

        /// <summary>
        /// The setter compares references, so a list built by a new load always raises a
        /// notification.
        /// </summary>
        public List<ConnexioOPC> ConnexionsHabilitades
        {
            get => connexionsHabilitades;
            set
            {
                if (Equals(value, connexionsHabilitades)) return;
                connexionsHabilitades = value;
                OnPropertyChanged(nameof(ConnexionsHabilitades));
            }
        }

        /// <summary>
        /// The connector filter shared by both OPC views. The setter does not refresh the views;
        /// the SelectionChanged handlers refresh each view.
        /// </summary>
        public ConnexioOPC ConnexioOPCFiltreBindings
        {
            get => connexioOPCFiltreBindings;
            set
            {
                if (connexioOPCFiltreBindings == value)
                    return;
                connexioOPCFiltreBindings = value;
                OnPropertyChanged(nameof(ConnexioOPCFiltreBindings));
            }
        }

        /// <summary>
        /// Applies the node text and the connector filter together when both are set, either one on
        /// its own, or neither. Node IDs match by a case-insensitive substring; connectors must
        /// match exactly, ignoring case. For example, with the text "temp" and the connector
        /// "PLC1", the node "Line.TEMP_01" on connector "plc1" is shown.
        /// </summary>
        private bool FilterOPC(object o)
        {
            var v = o as VariableOPCConfig;
            if (v == null)
            {
                return false;
            }
            else if (!String.IsNullOrEmpty(tbFiltreNodeID.Text) && ConnexioOPCFiltreBindings != null && !string.IsNullOrEmpty(ConnexioOPCFiltreBindings.ConnectorID))
            {
                return (v.NodeID.ToUpper().Contains(tbFiltreNodeID.Text.ToUpper()) && v.ConnectorID.ToUpper().Equals(ConnexioOPCFiltreBindings.ConnectorID.ToUpper()));
            }
            else if (!String.IsNullOrEmpty(tbFiltreNodeID.Text))
            {
                return v.NodeID.ToUpper().Contains(tbFiltreNodeID.Text.ToUpper());
            }
            else if (ConnexioOPCFiltreBindings != null && !string.IsNullOrEmpty(ConnexioOPCFiltreBindings.ConnectorID))
            {
                return v.ConnectorID.ToUpper().Equals(ConnexioOPCFiltreBindings.ConnectorID.ToUpper());
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Works like the OPC filter, but with two substring filters, one on the column name and
        /// one on the "schema.table" text, and both ignore case.
        /// </summary>
        private bool FilterBDD(object o)
        {
            var v = o as VariableBDDConfig;
            if (v == null)
            {
                return false;
            }
            else if (!String.IsNullOrEmpty(tbFiltreNomBDD.Text) && !String.IsNullOrEmpty(tbFiltreTaulaBDD.Text))
            {
                return (v.Nom.ToUpper().Contains(tbFiltreNomBDD.Text.ToUpper()) &&
                v.Taula.ToUpper().Contains(tbFiltreTaulaBDD.Text.ToUpper()));
            }
            else if (!String.IsNullOrEmpty(tbFiltreNomBDD.Text))
            {
                return v.Nom.ToUpper().Contains(tbFiltreNomBDD.Text.ToUpper());
            }
            else if (!String.IsNullOrEmpty(tbFiltreTaulaBDD.Text))
            {
                return v.Taula.ToUpper().Contains(tbFiltreTaulaBDD.Text.ToUpper());
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Uses the same rules as FilterOPC, but with the write list's own text box. The connector
        /// selection is shared with the main OPC view.
        /// </summary>
        private bool FilterOPCEscriure(object o)
        {
            var v = o as VariableOPCConfig;
            if (v == null)
            {
                return false;
            }
            else if (!String.IsNullOrEmpty(tbFiltreNodeIDEscriure.Text) && ConnexioOPCFiltreBindings != null && !string.IsNullOrEmpty(ConnexioOPCFiltreBindings.ConnectorID))
            {
                return (v.NodeID.ToUpper().Contains(tbFiltreNodeIDEscriure.Text.ToUpper()) && v.ConnectorID.ToUpper().Equals(ConnexioOPCFiltreBindings.ConnectorID.ToUpper()));
            }
            else if (!String.IsNullOrEmpty(tbFiltreNodeIDEscriure.Text))
            {
                return v.NodeID.ToUpper().Contains(tbFiltreNodeIDEscriure.Text.ToUpper());
            }
            else if (ConnexioOPCFiltreBindings != null && !string.IsNullOrEmpty(ConnexioOPCFiltreBindings.ConnectorID))
            {
                return v.ConnectorID.ToUpper().Equals(ConnexioOPCFiltreBindings.ConnectorID.ToUpper());
            }
            else
            {
                return true;
            }
        }

        private void OnFiltreOPCTextChanged(object sender, TextChangedEventArgs e)
        {
            VariablesOPCView?.Refresh();
        }

        /// <summary>
        /// A change of connector affects both OPC views, but this handler refreshes only the main
        /// one; the write view has its own SelectionChanged handler.
        /// </summary>
        private void OnFiltreOPCSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VariablesOPCView?.Refresh();
        }

        private void OnFiltreBDDTextChanged(object sender, TextChangedEventArgs e)
        {
            VariablesBDDView?.Refresh();
        }

        private void OnFiltreOPCEscriureTextChanged(object sender, TextChangedEventArgs e)
        {
            VariablesOPCEscriureView?.Refresh();
        }

        private void OnFiltreOPCEscriureSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VariablesOPCEscriureView?.Refresh();
        }

        public ListCollectionView VariablesOPCView
        {
            get { return variablesOPCView; }
            set
            {
                if (Equals(variablesOPCView, value))
                    return;
                variablesOPCView = value;
                OnPropertyChanged(nameof(VariablesOPCView));
            }
        }

        public ListCollectionView VariablesBDDView
        {
            get { return variablesBDDView; }
            set
            {
                if (Equals(value, variablesBDDView))
                    return;
                variablesBDDView = value;
                OnPropertyChanged(nameof(VariablesBDDView));
            }
        }

        public ListCollectionView VariablesOPCEscriureView
        {
            get { return variablesOPCEscriureView; }
            set
            {
                if (Equals(variablesOPCEscriureView, value))
                    return;
                variablesOPCEscriureView = value;
                OnPropertyChanged(nameof(VariablesOPCEscriureView));
            }
        }

        /// <summary>
        /// These are auto-properties that raise no notification, so CarregarTaulesBDD raises
        /// PropertyChanged for them by name after assigning them.
        /// </summary>
        public ListCollectionView ColumnesOriginalView { get; set; }
        public ListCollectionView ColumnesDefinitivaView { get; set; }

        /// <summary>
        /// Shows the variables whose column belongs to the selected entry's original table,
        /// comparing the names case-insensitively. The column table names come from TABLE_NAME with
        /// no schema, so the configured name must not include a schema either. When no entry or no
        /// table is selected, nothing is shown.
        /// </summary>
        private bool FiltreTaulaOriginal(object o)
        {
            var v = o as VariableOptimitzarBDD;
            if (v == null || TaulaOptActual == null || string.IsNullOrEmpty(TaulaOptActual.Cfg.TaulaOriginal))
            {
                return false;
            }
            return (v.Columna.Taula.ToUpper() == TaulaOptActual.Cfg.TaulaOriginal.ToUpper());
        }
        /// <summary>
        /// Does the same for the destination table, reading the ColumnaBDD list instead of the
        /// wrappers.
        /// </summary>
        private bool FiltreTaulaDefinitiva(object o)
        {
            var v = o as ColumnaBDD;
            if (v == null || TaulaOptActual == null || string.IsNullOrEmpty(TaulaOptActual.Cfg.TaulaDefinitiva))
            {
                return false;
            }
            return (v.Taula.ToUpper() == TaulaOptActual.Cfg.TaulaDefinitiva.ToUpper());
        }

        private void Optimitzador_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The tables and columns are read again each time the optimizer becomes visible. When
            // it is hidden, the current entry is cleared, so the column views show nothing.
            if (tabControlOptimitzador.IsVisible)
            {
                CarregarTaulesBDD();
            }
            else
            {
                TaulaOptActual = null;
            }
        }

        private void TaulaOptOriginal_Changed(object sender, SelectionChangedEventArgs e)
        {
            // The filters read the current entry's table names, so choosing a different table only
            // requires a refresh.
            ColumnesOriginalView?.Refresh();
        }

        private void TaulaOptDefinitiva_Changed(object sender, SelectionChangedEventArgs e)
        {
            ColumnesDefinitivaView?.Refresh();
        }

        /// <summary>
        /// Reads the tables and columns on a worker thread, using two separate connections, so a
        /// failure in one query does not stop the other. Progress codes: 0 clears the current entry
        /// and TaulesBDD, 1 collects a name into a local list, 2 sorts and publishes the names and
        /// then clears the columns, 3 adds a column together with its wrapper, 4 selects the first
        /// optimizer entry, and 51 logs a warning.
        /// </summary>
        private void CarregarTaulesBDD()
        {
            Wait.ShowThreaded(null, false);

            using (BackgroundWorker bgworker = new BackgroundWorker() { WorkerReportsProgress = true })
            {
                // Table names collect here and not in TaulesBDD, so the names can be sorted once
                // and published together by code 2.
                List<string> taulesBDD = new List<string>();

                bgworker.DoWork += (s, e) =>
                {
                    // Obtenim la llista de taules
                    bgworker.ReportProgress(0);
                    try
                    {
                        using (SqlConnection sqlConnection = new SqlConnection(Context.ConfigODB.ConfiguracioBDD.ConnectionString))
                        {
                            using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
                            {
                                // Only base tables are listed, not views, and their names have no
                                // schema.
                                sqlCommand.CommandText = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE'";

                                sqlConnection.Open();

                                using (var sqlDataReader = sqlCommand.ExecuteReader())
                                {
                                    while (sqlDataReader.Read())
                                    {
                                        if (!sqlDataReader.IsDBNull(0))
                                        {
                                            bgworker.ReportProgress(1, sqlDataReader.GetString(0));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        bgworker.ReportProgress(51, DrabetecTools.L10n.T("Error al obtenir les taules de la base de dades. {0}", ex.Message));
                    }

                    // Obtenim la llista de columnes
                    bgworker.ReportProgress(2);
                    try
                    {
                        using (SqlConnection sqlConnection = new SqlConnection(Context.ConfigODB.ConfiguracioBDD.ConnectionString))
                        {
                            using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
                            {
                                // INFORMATION_SCHEMA.COLUMNS also covers views, so the column
                                // lists can include view columns even though the table lists do
                                // not.
                                sqlCommand.CommandText = "SELECT COLUMN_NAME, TABLE_NAME, DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS";

                                sqlConnection.Open();

                                using (var sqlDataReader = sqlCommand.ExecuteReader())
                                {
                                    while (sqlDataReader.Read())
                                    {
                                        if (!sqlDataReader.IsDBNull(0))
                                        {
                                            bgworker.ReportProgress(3, new ColumnaBDD(sqlDataReader.GetString(0), sqlDataReader.GetString(1), sqlDataReader.GetString(2)));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        bgworker.ReportProgress(51, DrabetecTools.L10n.T("Error al obtenir les columnes de les taules de la base de dades. {0}", ex.Message));
                    }

                    // Finalitzem
                    bgworker.ReportProgress(4);

                    e.Result = null;
                };

                bgworker.ProgressChanged += (s, e) =>
                {
                    switch (e.ProgressPercentage)
                    {
                        case 0:
                            // The current entry is cleared first, so the column filters show
                            // nothing while the lists are being rebuilt.
                            TaulaOptActual = null;
                            TaulesBDD.Clear();
                            break;
                        case 1:
                            taulesBDD.Add((string)e.UserState);
                            break;
                        case 2:
                            // The sort is a default OrderBy on strings. Code 2 is also sent when
                            // the table query has failed, in which case an empty list is
                            // published.
                            taulesBDD = taulesBDD.OrderBy(t => t).ToList();
                            foreach (string taula in taulesBDD)
                            {
                                TaulesBDD.Add(taula);
                            }
                            ColumnesBDD.Clear();
                            VariablesOptimitzarBDD.Clear();
                            break;
                        case 3:
                            var columna = (ColumnaBDD)e.UserState;
                            ColumnesBDD.Add(columna);
                            // Each wrapper is given this page as well as the column.
                            VariablesOptimitzarBDD.Add(new VariableOptimitzarBDD(columna, this));
                            break;
                        case 4:
                            // The setter refreshes the column views that already exist. New views
                            // are also created when loading completes, so the selection is applied
                            // in either case.
                            TaulaOptActual = Context.ConfigODB.Optimitzador.TaulesOptimitzar.FirstOrDefault();
                            break;
                        case 51:
                            Log.Write((string)e.UserState, LMType.Warning, LMLevel.Normal);
                            break;
                    }
                };

                // Three views wrap TaulesBDD, each with its own text filter: original table,
                // destination table and current tables. The first two views wrap the optimizer
                // collections.
                bgworker.RunWorkerCompleted += (s, e) =>
                {
                    ColumnesOriginalView = new ListCollectionView(VariablesOptimitzarBDD) { Filter = FiltreTaulaOriginal };
                    OnPropertyChanged("ColumnesOriginalView");
                    ColumnesDefinitivaView = new ListCollectionView(ColumnesBDD) { Filter = FiltreTaulaDefinitiva };
                    OnPropertyChanged("ColumnesDefinitivaView");
                    TaulesBDDOriginalView = new ListCollectionView(TaulesBDD) { Filter = FiltreTaulesOriginal };
                    OnPropertyChanged("TaulesBDDOriginalView");
                    TaulesBDDDefinitivaView = new ListCollectionView(TaulesBDD) { Filter = FiltreTaulesDefinitiva };
                    OnPropertyChanged("TaulesBDDDefinitivaView");
                    TaulesBDDActualsView = new ListCollectionView(TaulesBDD) { Filter = FiltreTaulesActuals };
                    OnPropertyChanged("TaulesBDDActualsView");
                    Wait.CloseThreaded();
                };

                bgworker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// The entry selected in the optimizer. Both column filters read its table names, so
        /// changing it refreshes both views.
        /// </summary>
        public Optimitzador TaulaOptActual
        {
            get => taulaOptActual;
            set
            {
                if (taulaOptActual == value)
                    return;
                taulaOptActual = value;
                OnPropertyChanged("TaulaOptActual");
                ColumnesOriginalView?.Refresh();
                ColumnesDefinitivaView?.Refresh();
            }
        }

        private void BtnAfegirTaulaOpt_Click(object sender, RoutedEventArgs e)
        {
            // Adds a new default entry and selects it straight away, so the user can fill it in.
            Context.ConfigODB.Optimitzador.TaulesOptimitzar.Add(new Optimitzador());
            slvTaulesOptimitzar.SelectedItem = Context.ConfigODB.Optimitzador.TaulesOptimitzar.Last();
        }

        private void BtnEliminarTaulaOpt_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same rule for reselecting after removal as BtnEliminarOPC_Click.
            int IndexSeleccionat = slvTaulesOptimitzar.SelectedIndex;
            Context.ConfigODB.Optimitzador.TaulesOptimitzar.Remove(TaulaOptActual);
            if (slvTaulesOptimitzar.Items.Count > IndexSeleccionat)
                slvTaulesOptimitzar.SelectedIndex = IndexSeleccionat;
            else if (slvTaulesOptimitzar.Items.Count > 0)
                slvTaulesOptimitzar.SelectedIndex = slvTaulesOptimitzar.Items.Count - 1;
        }

        public VariableOptimitzarBDD VariableOptimitzarActual
        {
            get => variableOptimitzarActual;
            set
            {
                if (variableOptimitzarActual == value)
                    return;
                variableOptimitzarActual = value;
                OnPropertyChanged(nameof(VariableOptimitzarActual));
            }
        }

        /// <summary>
        /// Maps the current optimizer variable to the clicked destination column. If the column is
        /// not yet selected, the variable is activated and its NomDefinitiva is set to the column's
        /// name. If it is selected and is the variable's current mapping, the mapping is cleared
        /// and the variable is deactivated. The change notification makes the list show the new
        /// mapping.
        /// </summary>
        private void LviVarBDDOpt_PreviewSelection(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var lvi = sender as System.Windows.Controls.ListViewItem;
            ColumnaBDD columnaBDD = lvi.Content as ColumnaBDD;
            if (!lvi.IsSelected)
            {
                if (VariableOptimitzarActual != null)
                {
                    if (!VariableOptimitzarActual.Activada)
                    {
                        VariableOptimitzarActual.Activada = true;
                    }
                    VariableOptimitzarActual.Variable.NomDefinitiva = columnaBDD.Nom;
                }
            }
            else
            {
                if (String.Equals(VariableOptimitzarActual.Variable.NomDefinitiva, columnaBDD.Nom))
                {
                    VariableOptimitzarActual.Variable.NomDefinitiva = null;
                    VariableOptimitzarActual.Activada = false;
                }
            }
            OnPropertyChanged("VariableOptimitzarActual");
            e.Handled = true;
        }

        /// <summary>
        /// Clicking the checkbox of an inactive variable activates it only when the destination
        /// table, as currently filtered, has a column with the same name, and maps the variable to
        /// that column. For example, an original column "Temp" is mapped when the destination table
        /// has "Temp". When there is no match, the click is swallowed and the variable stays
        /// inactive. A click on an active variable is passed on unchanged.
        /// </summary>
        private void VariableActivada_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!VariableOptimitzarActual.Activada)
            {
                ColumnaBDD columnaDefinitiva = ColumnesDefinitivaView.Cast<ColumnaBDD>().FirstOrDefault(c => c.Nom == VariableOptimitzarActual.Columna.Nom);
                if (columnaDefinitiva != null)
                {
                    VariableOptimitzarActual.Activada = true;
                    VariableOptimitzarActual.Variable.NomDefinitiva = columnaDefinitiva.Nom;
                    OnPropertyChanged("VariableOptimitzarActual");
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Makes the clicked row the current variable during the preview, so the checkbox handlers
        /// that follow act on that row.
        /// </summary>
        private void VariableActivada_PreviewSelection(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var lvi = sender as ListViewItem;
            VariableOptimitzarActual = lvi.Content as VariableOptimitzarBDD;
        }

        /// <summary>
        /// Follows the same rules as the activation checkbox, and also marks the variable as a
        /// trigger when a column with the same name is found.
        /// </summary>
        private void VariableTrigger_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!VariableOptimitzarActual.Activada)
            {
                ColumnaBDD columnaDefinitiva = ColumnesDefinitivaView.Cast<ColumnaBDD>().FirstOrDefault(c => c.Nom == VariableOptimitzarActual.Columna.Nom);
                if (columnaDefinitiva != null)
                {
                    VariableOptimitzarActual.Activada = true;
                    VariableOptimitzarActual.Trigger = true;
                    VariableOptimitzarActual.Variable.NomDefinitiva = columnaDefinitiva.Nom;
                    OnPropertyChanged("VariableOptimitzarActual");
                }
                e.Handled = true;
            }
        }


        /// <summary>
        /// Uses the same case-insensitive substring rule as the heartbeat filters, each with its
        /// own text box.
        /// </summary>
        private bool FiltreTaulesOriginal(object o)
        {
            var v = o as string;
            if (v == null)
            {
                return false;
            }
            return (String.IsNullOrEmpty(tbFiltreTaulaOriginal.Text) || v.ToUpper().Contains(tbFiltreTaulaOriginal.Text.ToUpper()));
        }
        private bool FiltreTaulesDefinitiva(object o)
        {
            var v = o as string;
            if (v == null)
            {
                return false;
            }
            return (String.IsNullOrEmpty(tbFiltreTaulaDefinitiva.Text) || v.ToUpper().Contains(tbFiltreTaulaDefinitiva.Text.ToUpper()));
        }

        public ListCollectionView TaulesBDDOriginalView
        {
            get { return taulesBDDOriginalView; }
            set
            {
                if (Equals(taulesBDDOriginalView, value))
                    return;
                taulesBDDOriginalView = value;
                OnPropertyChanged(nameof(TaulesBDDOriginalView));
            }
        }
        public ListCollectionView TaulesBDDDefinitivaView
        {
            get { return taulesBDDDefinitivaView; }
            set
            {
                if (Equals(value, taulesBDDDefinitivaView))
                    return;
                taulesBDDDefinitivaView = value;
                OnPropertyChanged(nameof(TaulesBDDDefinitivaView));
            }
        }

        private void OnFiltreTaulaOriginalTextChanged(object sender, TextChangedEventArgs e)
        {
            TaulesBDDOriginalView?.Refresh();
        }

        private void OnFiltreTaulaDefinitivaTextChanged(object sender, TextChangedEventArgs e)
        {
            TaulesBDDDefinitivaView?.Refresh();
        }

        private ListCollectionView _taulesBDDActualsView;

        public ListCollectionView TaulesBDDActualsView
        {
            get => _taulesBDDActualsView;
            set
            {
                if (Equals(value, _taulesBDDActualsView))
                    return;
                _taulesBDDActualsView = value;
                OnPropertyChanged("TaulesBDDActualsView");
            }
        }

        // Canvi del tipus de màquina escollida
        private void SelectedMachineTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo box is expected to hold plain strings; any other item type stores null as
            // the machine name.
            string selectedItem = (sender as ComboBox).SelectedItem as string;
            VariablesCreadorTaulesBDD.NomMaquina = selectedItem;

        }

        private void OnFiltreTaulaActualTextChanged(object sender, TextChangedEventArgs e)
        {
            TaulesBDDActualsView?.Refresh();
        }

        private bool FiltreTaulesActuals(object o)
        {
            var v = o as string;
            if (v == null)
            {
                return false;
            }
            return (String.IsNullOrEmpty(tbFiltreTaulaActual.Text) || v.ToUpper().Contains(tbFiltreTaulaActual.Text.ToUpper()));
        }

        //Chequequejem que el textField de índex inicial i final només continguin caràcters numèrics
        private void CheckNumeric(object sender, TextChangedEventArgs e)
        {
            // Any text that is not an integer, including empty text, shows a message and resets
            // the box to "1". Setting Text raises this handler again, but "1" parses, so the reset
            // happens only once.
            DrabetecTools_UI.Controls.TouchBox txtBox = sender as DrabetecTools_UI.Controls.TouchBox;

            if (!int.TryParse(txtBox.Text, out _))
            {
                MessageOverlay.Show(DrabetecTools.L10n.T("Introdueix un valor numèric"), (a => { }));
                txtBox.Text = "1";
            }
        }

        private void BtnCrearTaules_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Creates machine tables in the configured database using the creator's machine
                // name, type, index range and prefix, with two empty lists and false as the
                // remaining arguments.
                ControladorObjectesPersistents.CrearMaquines(Context.ConfigODB.ConfiguracioBDD.ConnectionString,
                    VariablesCreadorTaulesBDD.NomMaquina, VariablesCreadorTaulesBDD.TipusMaquina, VariablesCreadorTaulesBDD.IdxInicial, VariablesCreadorTaulesBDD.IdxFinal, 
                    VariablesCreadorTaulesBDD.PreIdx, new List<string>(), new List<string>(), false);
                // The tables are reloaded so the new ones appear. The reload runs in the
                // background, so the success message below is shown before the lists are
                // refreshed.
                CarregarTaulesBDD();
                MessageOverlay.Show(DrabetecTools.L10n.T("S'han creat les taules de tipus: {0}", VariablesCreadorTaulesBDD.TipusMaquina), (a =>
                {
                    return;
                }));
            }
            catch (Exception ex)
            {
                MessageOverlay.Show(DrabetecTools.L10n.T("Error creant les taules a la BDD: {0}", ex.Message), (a =>
                {
                    return;
                }));

            }
        }

        /// <summary>
        /// When the creator tab is selected, the available machines are loaded and the table lists
        /// are refreshed. Exceptions thrown here are written only to the console.
        /// </summary>
        private void OnTabSelected_CreadorTaules(object sender, RoutedEventArgs e)
        {
            if (tabCreadorTaules.IsSelected)
            {
                try
                {
                    //Carreguem la màquina i les taules
                    VariablesCreadorTaulesBDD.LlistaMaquines = ControladorObjectesPersistents.LlistaMaquinesDisp;
                    CarregarTaulesBDD();
                }
                catch(Exception ex)
                {
                    Console.WriteLine(DrabetecTools.L10n.T("{0}", ex.Message));
                }
                
            }
        }

        /// <summary>
        /// Unchecking the multi-machine option resets the range to a single machine, index 1 to 1,
        /// with no prefix.
        /// </summary>
        private void chkMultiMaquines_Changed(object sender, RoutedEventArgs e)
        {
            if (chk_MultiMaquines.IsChecked == false)
            {
                VariablesCreadorTaulesBDD.IdxInicial = 1;
                VariablesCreadorTaulesBDD.IdxFinal = 1;
                VariablesCreadorTaulesBDD.PreIdx = "";
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass the property names as strings in several places, so renaming a property
        /// means updating those strings too.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Configuració BDD

        private void BtnCrearDB_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Creates the database through the server-level connection string, not the
                // database one, using the configured database name. The outcome is shown either as
                // a success message or as the bare exception message.
                ControladorObjectesPersistents.CrearDBMaquines(Context.ConfigODB.ConfiguracioBDD.ServConnectionString, Context.ConfigODB.ConfiguracioBDD.Nom);
                MessageOverlay.Show(DrabetecTools.L10n.T("La base de dades s'ha creat i configurat correctament"), (r =>
                {
                    return;
                }));
            }
            catch (Exception ex)
            {
                MessageOverlay.Show(DrabetecTools.L10n.T("{0}", ex.Message), (r =>
                {
                    return;
                }));
            }

        }

        #endregion

        #region Tab Avançat
        /// <summary>
        /// When the advanced tab is hidden while it is selected, for example after the permission
        /// level drops, the parent TabControl switches to the first tab whose Visibility is
        /// Visible, or to no tab if none is visible.
        /// </summary>
        private void TabItemAvançat_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var curTabItem = (TabItem)sender;
            if (!curTabItem.IsVisible && curTabItem.IsSelected)
            {
                var curTabControl = (TabControl)(curTabItem.Parent);
                curTabControl.SelectedItem = curTabControl.Items.Cast<TabItem>().FirstOrDefault(i => i.Visibility == Visibility.Visible);
            }
        }
        #endregion

    }
}
