/*
 * A wizard step that edits the OPC connection list in Context.ConfigODB.ConnexionsOPC and tests
 * whether its entries can be reached. ConnexioOPCActual holds the selected entry and raises
 * PropertyChanged, and it starts as the first entry or null. Connection tests run on a
 * BackgroundWorker behind the wait overlay. Each test opens a connection with the entry's
 * settings, then closes it, and records the outcome in Connectada. Navigation, the validation gate
 * and the security-level subscription work as in the database step.
 */
using ODB;
using SCPLibrary;
using SCPLibrary.Connection;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DrabetecTools;
using DrabetecTools_UI.Overlays;
using DrabetecTools_UI.Pages;
using DrabetecTools_UI.Tools;
using DrabetecTools_UI.Validation;
using ODB_UI.Estructures;
using ODB_UI.Eines;
using ODB_UI.Overlays;

namespace ODB_UI.Pages.Assistent
{
    public partial class Assistent_Maquines: ContentPage, INotifyPropertyChanged
    {
        private ConnexioOPC connexioOPCActual;

        public Assistent_Maquines()
        {
            InitializeComponent();
            // Set through the property so PropertyChanged fires; this is null when the list is
            // empty.
            ConnexioOPCActual = Context.ConfigODB.ConnexionsOPC.FirstOrDefault();
            Usuaris.NivellSeguretatCanviat += UsuarisOnNivellSeguretatCanviat;
        }

        protected override void Dispose(bool disposing)
        {
            Usuaris.NivellSeguretatCanviat -= UsuarisOnNivellSeguretatCanviat;
            base.Dispose(disposing);
        }

        private void UsuarisOnNivellSeguretatCanviat(int anterior, int actual)
        {
            Usuaris.VerificarPermis(PermisODB.Configuracio, r =>
            {
                if (!r)
                {
                    Navigator.Instance.GoToStart();
                }
            });
        }

        private void Anterior_Click(object sender, RoutedEventArgs e)
        {
            Navigator.Instance.GoTo(Pagines.Assistent_BDD);
        }

        private void Seguent_Click(object sender, RoutedEventArgs e)
        {
            if (ValidationHelper.GetValidationErrorSource(this) != null)
            {
                MessageOverlay.Show(L10n.T("Hi ha errors de validació. No es pot continuar amb les dades actuals."),
                    L10n.T("Atenció"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning, _ => { });
                return;
            }
            // Moves on only when the validation check above finds no error source.
            Navigator.Instance.GoTo(Pagines.Assistent_Resum);
        }

        public ConnexioOPC ConnexioOPCActual
        {
            get { return connexioOPCActual; }
            set
            {
                // Skips assigning and notifying when the same entry is set again.
                if (connexioOPCActual == value) return;
                connexioOPCActual = value;
                OnPropertyChanged(nameof(ConnexioOPCActual));
            }
        }

        private void BtnEliminarOPC_Click(object sender, RoutedEventArgs e)
        {
            // The index is taken before removal, because removing the item changes the selection.
            // With three items, removing index 1 leaves Items.Count 2 > 1, so index 1 (the former
            // third item) is selected. Removing index 2 leaves 2, which is not > 2, so the last
            // item, index 1, is selected. Removing the only item selects nothing.
            int index = slvConnexionsOPC.SelectedIndex;
            Context.ConfigODB.ConnexionsOPC.Remove(ConnexioOPCActual);
            if (slvConnexionsOPC.Items.Count>index) slvConnexionsOPC.SelectedIndex = index;
            else if (slvConnexionsOPC.Items.Count>0) slvConnexionsOPC.SelectedIndex = slvConnexionsOPC.Items.Count - 1;
        }

        private void BtnAfegirOPC_Click(object sender, RoutedEventArgs e)
        {
            Context.ConfigODB.ConnexionsOPC.Add(new ConnexioOPC());
            // The new entry is appended, so Last() is the entry just created.
            slvConnexionsOPC.SelectedItem = Context.ConfigODB.ConnexionsOPC.Last();
        }

        private void BtnComprovarConnexio_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the method returns before the wait overlay is shown.
            if (ConnexioOPCActual == null) return;
            // RunWorkerCompleted closes the overlay in every case, because DoWork catches all
            // exceptions itself.
            Wait.ShowThreaded();
            using (BackgroundWorker bw = new BackgroundWorker() { WorkerReportsProgress = false })
            {
                bw.DoWork += (s, ee) =>
                {
                    SCP scp = new SCP();
                    try
                    {
                        ConnectorConfiguration config = new ConnectorConfiguration
                        {
                            Ip = ConnexioOPCActual.DireccioIP,
                            Port = ConnexioOPCActual.Port,
                            NomServei = ConnexioOPCActual.NomServei,
                            ConnectorType = ConnexioOPCActual.Tipus,
                            BrowseOnlyVariables = true,
                            SessionName = "AssistentMaquines:ODB"
                        };
                        // Connectada becomes true only if opening succeeds. An exception from
                        // CloseConnection afterwards still reaches the catch and resets it to
                        // false.
                        scp.OpenConnection(ConnexioOPCActual.ConnectorID, config);
                        ConnexioOPCActual.Connectada = true;
                        scp.CloseConnection(ConnexioOPCActual.ConnectorID);
                    }
                    catch (Exception)
                    {
                        ConnexioOPCActual.Connectada = false;
                    }
                };
                bw.RunWorkerCompleted += (s, ee) =>
                {
                    Wait.CloseThreaded();
                };
                bw.RunWorkerAsync();
            }
        }

        private void BtnComprovarConnexions_Click(object sender, RoutedEventArgs e)
        {
            // No selection is needed here, because the test covers every enabled entry.
            Wait.ShowThreaded();
            using (BackgroundWorker bw = new BackgroundWorker() { WorkerReportsProgress = false })
            {
                bw.DoWork += (s, ee) =>
                {
                    ComprovarConnexionsOPC();
                };
                bw.RunWorkerCompleted += (s, ee) =>
                {
                    Wait.CloseThreaded();
                };
                bw.RunWorkerAsync();
            }
        }

        private void ComprovarConnexionsOPC()
        {
            SCP scp = new SCP();
            // Entries that are not Habilitada are skipped and keep their previous Connectada
            // value. One SCP instance is reused for all entries.
            foreach (ConnexioOPC c in Context.ConfigODB.ConnexionsOPC.Where(c=>c.Habilitada))
            {
                try
                {
                    ConnectorConfiguration config = new ConnectorConfiguration
                    {
                        Ip = c.DireccioIP,
                        Port = c.Port,
                        NomServei = c.NomServei,
                        ConnectorType = c.Tipus,
                        BrowseOnlyVariables = true,
                        SessionName = "AssistentMaquines:ODB"
                    };
                    // Each connection is opened and closed by its ConnectorID before the next is
                    // tried, and a failure on one entry does not stop the loop.
                    scp.OpenConnection(c.ConnectorID, config);
                    c.Connectada = true;
                    scp.CloseConnection(c.ConnectorID);
                }
                catch (Exception)
                {
                    c.Connectada = false;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Uses ?. so raising the event without subscribers does nothing.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
