/*
 * Builds and runs the summary step of a setup wizard. It turns the configured OPC machine
 * connections into an ordered list of AccioAssistent actions, shows that list, and runs the
 * actions one after another on a background thread when the user clicks execute. The actions drop
 * or create the machines database, register the factory and link a fixed platform user in the
 * Usuaris database, and find or create a line. Then, for each machine, they insert the machine and
 * its submachines into configuration tables, create its data tables and apply default templates,
 * and at the end they save the configuration. The per-machine actions share the fields idLinia,
 * tipusSubmaquines and llistaNomSubmaquines, so they depend on the queued order: ObtenirIdLinia
 * before any AfegirMaquinaBDD, and each machine's AfegirMaquinaBDD before its CrearTaulesMaquina
 * and CarregarConfiguracioPerDefecte. The public action methods catch their exceptions and return
 * them as a ResultatAccio with state Error instead of throwing.
 */
using ODB;
using ODB_UI.CreadorTaulesBDD;
using ODB_UI.Eines;
using ODB_UI.Estructures;
using ODB_UI.Overlays;
using DrabetecTools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace ODB_UI.Pages.Assistent
{
    public partial class Assistent_Resum : DrabetecTools_UI.Pages.ContentPage
    {
        // Accions ObservableCollection
        public ObservableCollection<AccioAssistent> Accions { get; } = new ObservableCollection<AccioAssistent>();

        // Indicar si es crea o elimina la bdd
        private bool crearBDD = true;
        /// <summary>
        /// Set only when the user answers Yes in the constructor. With crearBDD still true, the
        /// list then gets a drop action followed by a create action. Answering No sets crearBDD
        /// false instead, so the existing database is kept and no create action is queued.
        /// </summary>
        private bool eliminarBDD;

        // Identificador de la línia
        private int idLinia = -1;

        // Llista amb els tipus de cada submàquina
        private List<string> tipusSubmaquines = new List<string>();

        // Llista amb el nom de cada submàquina
        private List<string> llistaNomSubmaquines = new List<string>();

        // Llista amb el nom de cada robot fill
        private List<string> llistaNomRobotsFills = new List<string>();

        // Constructor
        public Assistent_Resum()
        {
            // The constructor checks synchronously, on the UI thread, whether the database already
            // exists. If ComprovarBDD throws, for example when the server can't be reached, the
            // page is never built.
            InitializeComponent();

            // Verificar si existeix una bdd
            if (ComprovarBDD())
            {
                // Preguntar a l'usuari si es vol eliminar
                Overlays.MessageOverlay.Show(L10n.T("Ja existeix una base de dades amb el nom '{0}'. Desitja eliminar-la?", Context.ConfigODB.ConfiguracioBDD.Nom),
                    L10n.T("Atenció"),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    r =>
                    {
                        // Yes queues a drop and a recreate. Any other answer keeps the database
                        // and queues no creation. Either way the later actions target the same
                        // database name.
                        if (r == MessageBoxResult.Yes) eliminarBDD = true;
                        else crearBDD = false;
                        // The list is built only from the overlay callback, so Accions stays empty
                        // until the user has answered the question.
                        InicialitzarAccions();
                    });
            }
            else
            {
                // No database with that name exists: crearBDD stays true and eliminarBDD stays
                // false, so only the creation step is queued.
                InicialitzarAccions();
            }

            // Esdeveniments dels usuaris
            DrabetecTools_UI.Tools.Usuaris.NivellSeguretatCanviat += UsuarisOnNivellSeguretatCanviat;
        }

        // Metode per alliberar recursos
        protected override void Dispose(bool disposing)
        {
            // Unsubscribes from the static security event, so a later level change no longer runs
            // this page's permission check or keeps the page reachable through the event.
            DrabetecTools_UI.Tools.Usuaris.NivellSeguretatCanviat -= UsuarisOnNivellSeguretatCanviat;

            base.Dispose(disposing);
        }

        // Canvi d'usuari. Comprovar permisos
        private void UsuarisOnNivellSeguretatCanviat(int anterior, int actual)
        {
            // On any change of security level, the configuration permission is checked again. When
            // the callback reports false, the wizard is left for the start page. The previous and
            // current levels are not used.
            DrabetecTools_UI.Tools.Usuaris.VerificarPermis(PermisODB.Configuracio, r =>
            {
                if (!r) Navigator.Instance.GoToStart();
            });
        }

        // Inicialitzar la llista d'accions
        private void InicialitzarAccions()
        {
            // The wait overlay stays open until RunWorkerCompleted closes it, which covers the
            // whole time the list is being built.
            Wait.ShowThreaded(null, false);

            // This worker only builds the actions; it does not run them. DoWork creates each
            // AccioAssistent with a delegate and hands it over through ReportProgress.
            // ProgressChanged then adds it to Accions on the thread that started the worker, which
            // is the thread that owns the bound ObservableCollection.
            using (BackgroundWorker bgworker = new BackgroundWorker { WorkerReportsProgress = true })
            {
                bgworker.DoWork += (s, e) =>
                {
                    // The percentages act as command codes rather than real progress. 0 clears
                    // Accions, so building the list again does not duplicate entries. 16 clears
                    // the bindings and the tables to optimise. Any report that carries an
                    // AccioAssistent appends it, whatever its number.
                    bgworker.ReportProgress(0);

                    // Verificar si s'ha d'eliminar la bdd
                    if (eliminarBDD) bgworker.ReportProgress(4, new AccioAssistent(L10n.T("Eliminar base de dades {0}", Context.ConfigODB.ConfiguracioBDD.Nom), EliminarBDD));

                    // Verificar si s'ha de crear la bdd
                    if (crearBDD) bgworker.ReportProgress(5, new AccioAssistent(L10n.T("Crear base de dades {0}", Context.ConfigODB.ConfiguracioBDD.Nom), CrearBDD));

                    // Afegir la fàbrica a la bdd d'usuaris
                    bgworker.ReportProgress(10, new AccioAssistent(L10n.T("Afegir fàbrica a la base de dades d'usuaris"), AfegirFabricaUsuaris));

                    // Obtenir l'id de la línia
                    bgworker.ReportProgress(15, new AccioAssistent(L10n.T("Obtenir identificador de la línia on s'afegiran les màqunies"), ObtenirIdLinia));

                    // Netejar les llistes
                    bgworker.ReportProgress(16);

                    // Recorrer les màquines de la configuració
                    foreach (ConnexioOPC maquina in Context.ConfigODB.ConnexionsOPC)
                    {
                        // Afegir la màquina a la taula de màquines de la bbdd
                        bgworker.ReportProgress(20, new AccioAssistent(L10n.T("Afegir màquina {0} a la taula de màquines de la base de dades", maquina.ConnectorID), () => { return AfegirMaquinaBDD(maquina); }));

                        // Crear les taules de la màquina a la bdd
                        bgworker.ReportProgress(25, new AccioAssistent(L10n.T("Crear les taules de la màquina {0} a la base de dades", maquina.ConnectorID), () => { return CrearTaulesMaquina(maquina); }));

                        // Carregar la configuració per defecte de la màquina
                        bgworker.ReportProgress(30, new AccioAssistent(L10n.T("Carregar la configuració per defecte de la màquina {0}", maquina.ConnectorID), () => { return CarregarConfiguracioPerDefecte(maquina); }));
                    }

                    // Desar la configuració
                    bgworker.ReportProgress(50, new AccioAssistent(L10n.T("Desar la configuració"), DesarConfiguracio));

                    // This report carries no action, so it adds nothing to the list and only marks
                    // the end of the sequence.
                    bgworker.ReportProgress(100);
                    // The result is not read. The completion handler only closes the overlay.
                    e.Result = null;
                };
                // Runs on the UI thread. Actions are appended in the order DoWork reports them,
                // and that is the order in which Executar_Click later runs them, so the
                // dependencies between actions rely on it.
                bgworker.ProgressChanged += (s, e) =>
                {
                    switch (e.ProgressPercentage)
                    {
                        // Code 0 is reported first, before any action, so the list starts empty
                        // each time it is built.
                        case 0:
                            Accions.Clear();
                            break;
                        // Code 16 is reported once, after the line action and before the machine
                        // loop. It empties BindingsOPC and TaulesOptimitzar in the live
                        // configuration while the list is being built, not when the actions run,
                        // so this happens even if Executar is never clicked.
                        case 16:
                            Context.ConfigODB.BindingsOPC.Clear();
                            Context.ConfigODB.Optimitzador.TaulesOptimitzar.Clear();
                            break;
                    }
                    // Reports without a user state (0, 16 and 100) fall through here without
                    // adding anything.
                    if (e.UserState is AccioAssistent accio)
                    {
                        Accions.Add(accio);
                    }
                };
                bgworker.RunWorkerCompleted += (s, e) =>
                {
                    // Closing the overlay is the only completion work; the list is already filled
                    // at this point.
                    Wait.CloseThreaded();
                };
                // Returns at once, so the constructor finishes before the list is complete.
                bgworker.RunWorkerAsync();
            }
        }

        // Comprovar si existeix una base de dades amb el mateix nom a la connexió actual
        private bool ComprovarBDD()
        {
            // master.dbo.sysdatabases has one row per database on the server. The name is sent as
            // a parameter, so it needs no quoting.
            string query = "SELECT COUNT(*) FROM master.dbo.sysdatabases WHERE name=@database";
            // Uses the server-level connection string, the same one used later to drop or create
            // the database.
            using (SqlConnection connection = new SqlConnection(Context.ConfigODB.ConfiguracioBDD.ServConnectionString))
            using (SqlCommand cmd = new SqlCommand(query, connection))
            {
                cmd.Parameters.Add("@database", SqlDbType.NVarChar).Value = Context.ConfigODB.ConfiguracioBDD.Nom;

                connection.Open();
                // A count of 1 means the database exists and the user is asked. A count of 0 means
                // it will be created without asking.
                return Convert.ToInt32(cmd.ExecuteScalar()) == 1;
            }
        }

        // Anterior
        private void Anterior_Click(object sender, RoutedEventArgs e)
        {
            // Going back only navigates to the machines page. Nothing has been executed yet, and
            // the configuration lists cleared by code 16 stay cleared.
            Navigator.Instance.GoTo(Pagines.Assistent_Maquines);
        }

        // Executar
        private void Executar_Click(object sender, RoutedEventArgs re)
        {
            // Shown with a progress display that ProgressChanged updates and RunWorkerCompleted
            // closes.
            Wait.ShowThreaded(L10n.T("Executant accions..."), true);

            using (BackgroundWorker bgworker = new BackgroundWorker { WorkerReportsProgress = true })
            {
                bgworker.DoWork += (s, e) =>
                {
                    // Integer division spreads 100 units over the actions. With 7 actions each
                    // step adds 14, reaching 98 after the loop, and the explicit report of 100
                    // closes the gap. With 3 actions the steps are 33, 66 and 99.
                    int unitatsPerAccio = 100 / Accions.Count;
                    int progres = 0;

                    bgworker.ReportProgress(progres);
                    // The actions run one after another on the worker thread, each blocking until
                    // its database work is done. Accions is only read here.
                    foreach (AccioAssistent accio in Accions)
                    {
                        // The delegates read and write the page fields shared between actions
                        // (idLinia and the two submachine lists), which is why they must run
                        // strictly in list order.
                        accio.Executar();

                        progres += unitatsPerAccio;
                        bgworker.ReportProgress(progres);
                    }

                    bgworker.ReportProgress(100);
                    // The short pause keeps the overlay visible at 100 before RunWorkerCompleted
                    // closes it.
                    Thread.Sleep(500);
                    e.Result = null;
                };
                bgworker.ProgressChanged += (s, e) =>
                {
                    // Runs on the UI thread and forwards the running total to the overlay.
                    Wait.SetProgressThreaded(e.ProgressPercentage);
                };
                bgworker.RunWorkerCompleted += (s, e) =>
                {
                    Wait.CloseThreaded();

                    // Hiding Executar stops the same list from being run a second time from this
                    // page. Finalitzar then takes the user back to the start.
                    btnExecutar.Visibility = Visibility.Collapsed;
                    btnFinalitzar.Visibility = Visibility.Visible;
                };
                bgworker.RunWorkerAsync();
            }
        }

        // Finalitzar
        private void Finalitzar_Click(object sender, RoutedEventArgs re)
        {
            Navigator.Instance.GoToStart();
        }
        #region Accions

        // Crear la base de dades
        private ResultatAccio CrearBDD()
        {
            try
            {
                // Creates the machines database under the configured name through the server
                // connection string. Any exception becomes an Error result that carries its
                // message.
                ControladorObjectesPersistents.CrearDBMaquines(Context.ConfigODB.ConfiguracioBDD.ServConnectionString, Context.ConfigODB.ConfiguracioBDD.Nom);
            }
            catch (Exception ex)
            {
                return new ResultatAccio(EstatAccioAssistent.Error, L10n.T("No s'ha pogut crear o configurar la base de dades"), ex.Message);
            }
            return new ResultatAccio(EstatAccioAssistent.Feta, L10n.T("La base de dades s'ha creat i configurat correctament"));
        }

        // Eliminar la base de dades
        private ResultatAccio EliminarBDD()
        {
            try
            {
                // The name goes inside square brackets, so each closing bracket is doubled. For
                // example, a]b becomes [a]]b], and a null name becomes an empty pair of brackets.
                string nomBDD = (Context.ConfigODB.ConfiguracioBDD.Nom ?? "").Replace("]", "]]");
                // SINGLE_USER WITH ROLLBACK IMMEDIATE rolls back and disconnects every other
                // session on the database, because DROP DATABASE fails while other connections are
                // using it. Both statements are sent as one batch on a server connection.
                string query = "ALTER DATABASE [" + nomBDD + "] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;\r\n" +
                                $"DROP DATABASE [{nomBDD}]";
                using (SqlConnection connection = new SqlConnection(Context.ConfigODB.ConfiguracioBDD.ServConnectionString))
                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    connection.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                return new ResultatAccio(EstatAccioAssistent.Error, L10n.T("No s'ha pogut eliminar la base de dades"), ex.Message);
            }
            return new ResultatAccio(EstatAccioAssistent.Feta, L10n.T("La base de dades s'ha eliminat correctament"));
        }

        // Afegir la fàbrica a la base de dades d'usuaris
        private ResultatAccio AfegirFabricaUsuaris()
        {
            // Appends Database=Usuaris to the server connection string, so all of the following
            // statements work on the Usuaris database of the same server.
            string connectionString = Context.ConfigODB.ConfiguracioBDD.ServConnectionString +
                   ";Database=Usuaris;";

            // Obtenir l'identificador de l'usuari de la plataforma
            string userId = null;
            try
            {
                // The platform user is looked up by a fixed email written in the code, not taken
                // from the configuration.
                string query = "SELECT Id FROM dbo.AspNetUsers WHERE Email=@email";
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@email", "iot@maker.example");

                    connection.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        // Only the first row is read. When no user matches, userId stays null and
                        // the check below ends the action.
                        if (dr.Read())
                        {
                            // GetString expects the Id column to be text; any other column type
                            // throws and is reported by the catch below.
                            userId = dr.GetString(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new ResultatAccio(EstatAccioAssistent.Error, L10n.T("Error obtenint l'identificador d'usuari"), ex.Message);
            }
            // Stops before anything in Usuaris is changed, so a missing user leaves the factories
            // and links untouched.
            if (string.IsNullOrEmpty(userId))
            {
                return new ResultatAccio(EstatAccioAssistent.Error, L10n.T("No s'ha pogut obtenir l'identificador d'usuari"));
            }

            // Eliminar el la realació amb les fàbriques
            try
            {
                // Links to every factory with this name are removed before the factory rows
                // themselves, so no UsuarisFabriques row is left pointing at a deleted factory.
                // Failures of this and the next delete are ignored, and the insert is tried
                // anyway.
                string query = "DELETE FROM dbo.UsuarisFabriques WHERE FabricaId IN\r\n" +
                               "(SELECT f.Id FROM dbo.Fabriques f WHERE f.Nom = @nom)";
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@nom", Context.ConfigODB.ConfiguracioBDD.Nom);

                    connection.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                // Do nothing
            }

            // Eliminar la fàbrica
            try
            {
                // Removes every factory row with this name, so running the wizard again replaces
                // the factory instead of adding a duplicate.
                string query = "DELETE FROM dbo.Fabriques WHERE Nom=@nom";
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@nom", Context.ConfigODB.ConfiguracioBDD.Nom);

                    connection.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                // Do nothing
            }

            // Afegir la fàbrica
            int fabricaId = -1;
            try
            {
                // Builds a connection string to the machines database from the configured address,
                // port, name, user and password, and stores it in the factory row. Nom is used
                // both as the factory name and as the Initial Catalog.
                string connexioBd = $"Data Source={Context.ConfigODB.ConfiguracioBDD.DireccioIP},{Context.ConfigODB.ConfiguracioBDD.Port};" +
                                    $"Initial Catalog={Context.ConfigODB.ConfiguracioBDD.Nom};User ID={Context.ConfigODB.ConfiguracioBDD.Usuari};"+
                                    $"Password={Context.ConfigODB.ConfiguracioBDD.Contrasenya};";

                // OUTPUT INSERTED.Id returns the new identity in the same statement, so
                // ExecuteScalar reads the factory id without a second query.
                string query = "INSERT INTO dbo.Fabriques(Nom,Pais,Continent,X,Y,Multilinia,ConnexioBd)\r\n" +
                               "OUTPUT INSERTED.Id\r\n" +
                               "VALUES (@nom,@pais,@continent,@x,@y,@multilinia,@connexioBd)";
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@nom", Context.ConfigODB.ConfiguracioBDD.Nom);
                    cmd.Parameters.AddWithValue("@pais", Context.ConfigODB.ConfiguracioBDD.Pais);
                    cmd.Parameters.AddWithValue("@continent", Context.ConfigODB.ConfiguracioBDD.Continent);
                    // Fixed values: X and Y are set to 80 and Multilinia to 0 for every factory
                    // this wizard creates.
                    cmd.Parameters.AddWithValue("@x", 80);
                    cmd.Parameters.AddWithValue("@y", 80);
                    cmd.Parameters.AddWithValue("@multilinia", 0);
                    cmd.Parameters.AddWithValue("@connexioBd", connexioBd);

                    connection.Open();
                    fabricaId = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                return new ResultatAccio(EstatAccioAssistent.Error, L10n.T("Error a l'afegir la fàbrica a la taula Fabriques"), ex.Message);
            }
            if (fabricaId < 0)
            {
                return new ResultatAccio(EstatAccioAssistent.Error, L10n.T("No s'ha pogut afegir la fàbrica a la taula Fabriques"));
            }

            // Eliminar la relació amb la fàbrica
            try
            {
                // Deletes every link of this user, not only the links to this factory. After the
                // action succeeds, the user is linked to exactly the one factory inserted above.
                string query = "DELETE FROM dbo.UsuarisFabriques WHERE UserId=@userId";
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@userId", userId);

                    connection.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                // Do nothing
            }

            // Crear la relació amb la fàbrica
            try
            {
                // Each statement in this method uses its own connection and there is no
                // transaction. If this insert fails, the factory row already added and the deleted
                // links stay as they are, and an Error is returned.
                string query = "INSERT INTO dbo.UsuarisFabriques(FabricaId,UserId)\r\n" +
                               "VALUES (@fabricaId,@userId)";
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@fabricaId", fabricaId);
                    cmd.Parameters.AddWithValue("@userId", userId);

                    connection.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                return new ResultatAccio(EstatAccioAssistent.Error, L10n.T("Error a l'afegir la relació entre l'usuari i la fàbrica"), ex.Message);
            }

            return new ResultatAccio(EstatAccioAssistent.Feta, L10n.T("La fàbrica s'ha afegit a la taula d'usuaris correctament"));
        }

        // Obtenir l'identificador de la línia on s'afegiran les màquines
        private ResultatAccio ObtenirIdLinia()
        {
            // Uses the configured machines-database connection string, unlike the earlier steps,
            // which use the server connection string.
            string connectionString = Context.ConfigODB.ConfiguracioBDD.ConnectionString;
            int id = -1;
            try
            {
                // The line with the lowest Id is taken. Any failure here is ignored and leaves id
                // at -1, which leads to the insert below.
                string query = "SELECT Id FROM dbo.CFG_Linies ORDER BY Id ASC";
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    connection.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        // Only the first row counts, so when several lines exist, every machine
                        // goes onto the lowest one.
                        if (dr.Read())
                        {
                            id = dr.GetInt32(0);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
            if (id < 0)
            {
                try
                {
                    // When no line is found, one named Principal is created. Its IpAxxon is the
                    // configured address with ":80" appended, so an address a.b.c.d is stored as
                    // a.b.c.d:80.
                    string query = "INSERT INTO dbo.CFG_Linies(Nom,IpAxxon)\r\n" +
                                   "OUTPUT INSERTED.Id\r\n" +
                                   "VALUES (@nom,@ipAxxon)";
                    using (SqlConnection connection = new SqlConnection(connectionString))
                    using (SqlCommand cmd = new SqlCommand(query, connection))
                    {
                        cmd.Parameters.AddWithValue("@nom", "Principal");
                        cmd.Parameters.AddWithValue("@ipAxxon", Context.ConfigODB.ConfiguracioBDD.DireccioIP + ":80");

                        connection.Open();
                        id = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
                catch (Exception ex)
                {
                    return new ResultatAccio(EstatAccioAssistent.Error, L10n.T("Error a l'afegir una línia nova a la taula CFG_Linies"), ex.Message);
                }
            }

            // Stored for AfegirMaquinaBDD, which writes it into the Linia column of every machine.
            // If this action has not run, the field keeps -1.
            idLinia = id;
            return new ResultatAccio(EstatAccioAssistent.Feta, L10n.T("Identificador de línia obtingut correctament"));
        }

        // Mètode per retornar la descripció de la màquina
        private string retorna_descripcio(int tipus_maquina, string idioma, string sufix)
        {
            // Maps a numeric type ID and a language code to a label followed by a space and the
            // suffix. For example, (7, "es", "2") gives "Cerradora 2". An empty suffix leaves a
            // trailing space, so (5, "ca", "") gives "Robot ". An unlisted ID, the IDs 1003 and
            // 1004, or a language other than ca, es or en give an empty string.
            string descripcio = "";
            // The same three-language text is produced by AfegirMaquinaBDD, afegirSubmaquinesMXP,
            // afegirSubmaquinesBDD and afegirRobotFills for the Ca, Es and En columns.
            switch (tipus_maquina)
            {
                case 1:
                    if (idioma == "ca")
                    {
                        descripcio += $"Paletitzador {sufix}";
                    }
                    else if (idioma == "es")
                    {
                        descripcio += $"Paletizador {sufix}";
                    }
                    else if (idioma == "en")
                    {
                        descripcio += $"Paletizer {sufix}";
                    }
                    break;
                case 6:
                    if (idioma == "ca")
                    {
                        descripcio += $"Formadora {sufix}";
                    }
                    else if (idioma == "es")
                    {
                        descripcio += $"Formadora {sufix}";
                    }
                    else if (idioma == "en")
                    {
                        descripcio += $"Forming Machine {sufix}";
                    }
                    break;
                case 7:
                    if (idioma == "ca")
                    {
                        descripcio += $"Tancadora {sufix}";
                    }
                    else if (idioma == "es")
                    {
                        descripcio += $"Cerradora {sufix}";
                    }
                    else if (idioma == "en")
                    {
                        descripcio += $"Closing Machine {sufix}";
                    }
                    break;
                case 8:
                    if (idioma == "ca")
                    {
                        descripcio += $"Bases {sufix}";
                    }
                    else if (idioma == "es")
                    {
                        descripcio += $"Bases {sufix}";
                    }
                    else if (idioma == "en")
                    {
                        descripcio += $"Bases {sufix}";
                    }
                    break;
                case 9:
                    if (idioma == "ca")
                    {
                        descripcio += $"Tapador {sufix}";
                    }
                    else if (idioma == "es")
                    {
                        descripcio += $"Tapadora {sufix}";
                    }
                    else if (idioma == "en")
                    {
                        descripcio += $"Cover Machine {sufix}";
                    }
                    break;
                // Types 1001, 8 and 5 use the same label in all three languages; only the suffix
                // varies.
                case 1001:
                    if (idioma == "ca")
                    {
                        descripcio += $"P&P {sufix}";
                    }
                    else if (idioma == "es")
                    {
                        descripcio += $"P&P {sufix}";
                    }
                    else if (idioma == "en")
                    {
                        descripcio += $"P&P {sufix}";
                    }
                    break;
                case 1002:
                    if (idioma == "ca")
                    {
                        descripcio += $"Linia {sufix}";
                    }
                    else if (idioma == "es")
                    {
                        descripcio += $"Linea {sufix}";
                    }
                    else if (idioma == "en")
                    {
                        descripcio += $"Line {sufix}";
                    }
                    break;
                case 2:
                    if (idioma == "ca")
                    {
                        descripcio += $"Apilador {sufix}";
                    }
                    else if (idioma == "es")
                    {
                        descripcio += $"Apilador {sufix}";
                    }
                    else if (idioma == "en")
                    {
                        descripcio += $"Stacker {sufix}";
                    }
                    break;
                case 3:
                    if (idioma == "ca")
                    {
                        descripcio += $"Entrada {sufix}";
                    }
                    else if (idioma == "es")
                    {
                        descripcio += $"Entrada {sufix}";
                    }
                    else if (idioma == "en")
                    {
                        descripcio += $"Input {sufix}";
                    }
                    break;
                case 4:
                    if (idioma == "ca")
                    {
                        descripcio += $"Sortida {sufix}";
                    }
                    else if (idioma == "es")
                    {
                        descripcio += $"Salida {sufix}";
                    }
                    else if (idioma == "en")
                    {
                        descripcio += $"Output {sufix}";
                    }
                    break;
                case 5:
                    if (idioma == "ca")
                    {
                        descripcio += $"Robot {sufix}";
                    }
                    else if (idioma == "es")
                    {
                        descripcio += $"Robot {sufix}";
                    }
                    else if (idioma == "en")
                    {
                        descripcio += $"Robot {sufix}";
                    }
                    break;
                case 1005:
                    if (idioma == "ca")
                    {
                        descripcio += $"Girador {sufix}";
                    }
                    else if (idioma == "es")
                    {
                        descripcio += $"Girador {sufix}";
                    }
                    else if (idioma == "en")
                    {
                        descripcio += $"Box Turner {sufix}";
                    }
                    break;
                case 1010:
                    if (idioma == "ca")
                    {
                        descripcio += $"Via {sufix}";
                    }
                    else if (idioma == "es")
                    {
                        descripcio += $"Via {sufix}";
                    }
                    else if (idioma == "en")
                    {
                        descripcio += $"Track {sufix}";
                    }
                    break;
                // Types 1003 and 1004 are matched but produce no text, so their description
                // columns get an empty string.
                case 1003:
                    break;
                case 1004:
                    break;
            }
            return descripcio;
        }

        // Si l'usuari ha executat abans l'asistent i s'han desat les màquines, es borren per tornar a posar les que estan conectades actualment
        private void eliminarSubmaquinesExistents(ODB.ConnexioOPC maquina)
        {
            // Finds the machine's current CFG_Maquines row by ConnectorID and deletes its
            // submachines. This must run before AfegirMaquinaBDD deletes the machine row, because
            // after that the old id can no longer be found by name. Any failure is ignored.
            string connectionString = Context.ConfigODB.ConfiguracioBDD.ConnectionString;

            try
            {
                string query = "SELECT id FROM dbo.CFG_Maquines WHERE Nom=@nom4";
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@nom4", maquina.ConnectorID);

                    connection.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        // Only the first machine with this name is used. If there is none, nothing
                        // is deleted.
                        if (dr.Read())
                        {
                            int maquinaId = dr.GetInt32(0);

                            try
                            {
                                // MaquinaMXP catches the MXP submachines, which are stored with
                                // MaquinaPare 0. MaquinaPare catches robot children, the MXP robot
                                // entry and the Via rows. Together they remove every submachine
                                // this page inserts for the machine.
                                query = "DELETE FROM dbo.CFG_SubMaquines WHERE MaquinaPare=@maquinaPare OR MaquinaMXP=@maquinaPare";
                                // A second connection is opened because the reader on the first
                                // connection is still open, and a connection with an open reader
                                // cannot run another command unless multiple active result sets
                                // are enabled.
                                using (SqlConnection connection1 = new SqlConnection(connectionString))
                                using (SqlCommand cmd1 = new SqlCommand(query, connection1))
                                {
                                    cmd1.Parameters.AddWithValue("@maquinaPare", maquinaId);

                                    connection1.Open();
                                    cmd1.ExecuteNonQuery();
                                }
                            }
                            catch (Exception)
                            {
                                // Do nothing
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        // Afegir les protegides del MXP
        private void afegirSubmaquinesMXP(ODB.ConnexioOPC maquina, string connectionString)
        {
            // Stays 0 when the machine name is not found. Because this runs right after the
            // machine insert, the name is expected to exist. Exceptions here are not caught
            // locally and reach AfegirMaquinaBDD's catch.
            int idMaquina = 0;

            string queryIdMaquina = "SELECT id FROM dbo.CFG_Maquines WHERE Nom=@nom";
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(queryIdMaquina, connection))
            {
                cmd.Parameters.AddWithValue("@nom", maquina.ConnectorID);

                connection.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        idMaquina = dr.GetInt32(0);
                    }
                }
            }

            //recorrem les submaquines
            foreach (KeyValuePair<string, bool> pair in maquina.Submaquines)
            {


                string key = pair.Key;     //NomPlc
                string nomSubmaquina = pair.Key;
                string nomGeneric;
                // The first four characters of the key are dropped. For example, "MXP_Entrada2"
                // gives nomGeneric "Entrada2". A key shorter than four characters throws.
                nomGeneric = nomSubmaquina.Substring(4, nomSubmaquina.Length - 4); //tipus genèric de màquina

                nomSubmaquina = maquina.ConnectorID + "_" + nomGeneric; //actualitzem el nom que volem afegir a la base de dades
                // Disabled entries are skipped completely: no list entry, no track and no row.
                if (pair.Value == true)
                {
                    // Afegir la submàquina a les llistes
                    tipusSubmaquines.Add(pair.Key);
                    // Both lists get an entry for each enabled submachine, at the same position:
                    // the raw key such as "MXP_Entrada2", and the prefixed name such as
                    // "M1_Entrada2" for ConnectorID "M1". CrearTaulesMaquina and
                    // CarregarConfiguracioPerDefecte read them later for this same machine.
                    llistaNomSubmaquines.Add(nomSubmaquina);


                    // Removing the digits 1 to 4 turns the key into a type key for
                    // Context.TipusMaquines. For example, "MXP_Entrada2" becomes "MXP_Entrada".
                    // Other digits are kept.
                    key = key.Replace("4", "");
                    key = key.Replace("3", "");
                    key = key.Replace("2", "");
                    key = key.Replace("1", "");

                    string sufix = "";
                    int IdMaquinaPare = 0;
                    // The suffix is the last character of the original key, for example "2". For
                    // the robot entry it is cleared, and the robot is the only MXP submachine that
                    // gets the machine as its MaquinaPare.
                    sufix = pair.Key[pair.Key.Length - 1].ToString();             //últim digit
                    if (key == "MXP_Robot")
                    {
                        sufix = "";
                        IdMaquinaPare = idMaquina;
                    }

                    int idMaqVia = 0;

                    string nomVia = "";
                    bool teVia = false;

                    // An input and an output with the same number share one track. For example,
                    // Entrada2 and Sortida2 both map to Via2. Numbers above 4 and non-track
                    // entries leave teVia false.
                    if (nomGeneric == "Entrada1" || nomGeneric == "Sortida1")
                    {
                        nomVia = "Via1";
                        // Returns the id of a Via row with this name under this machine, or 0 when
                        // there is none or the query fails.
                        idMaqVia = (existeixVia(nomVia, idMaquina));
                        teVia = true;
                    }
                    else if (nomGeneric == "Entrada2" || nomGeneric == "Sortida2")
                    {
                        nomVia = "Via2";
                        idMaqVia = (existeixVia(nomVia, idMaquina));
                        teVia = true;
                    }
                    else if (nomGeneric == "Entrada3" || nomGeneric == "Sortida3")
                    {
                        nomVia = "Via3";
                        idMaqVia = (existeixVia(nomVia, idMaquina));
                        teVia = true;
                    }
                    else if (nomGeneric == "Entrada4" || nomGeneric == "Sortida4")
                    {
                        nomVia = "Via4";
                        idMaqVia = (existeixVia(nomVia, idMaquina));
                        teVia = true;
                    }

                    // The first input or output of a track creates the track's data table
                    // (ConnectorID_ViaN) and a Via submachine row, then reads that row's id. The
                    // second entry of the pair finds the row and reuses it. For example, Entrada1
                    // creates M1_Via1, and Sortida1 links to the same id.
                    if ((idMaqVia == 0) && (teVia))
                    {
                        // taules de la via
                        afegirTaulesVia(nomVia, maquina.ConnectorID);

                        //afegim la seva submàquina si existeix
                        afegirSubmaquinesBDD(nomVia, idMaquina, "Via", "", sufix);

                        // The id read back from the new Via row is stored as MaquinaVia of the
                        // submachine being inserted.
                        idMaqVia = (existeixVia(nomVia, idMaquina));
                    }

                    // Stackers and turners take no track of their own. nomVia is still empty
                    // here, so this lookup searches for an empty name.
                    if ((nomGeneric.Contains("Apilador")) || (nomGeneric.Contains("Girador")))
                    {
                        idMaqVia = existeixVia(nomVia, idMaquina);
                    }

                    string cameres = "";
                    try
                    {
                        // The camera names are keyed by the raw key. A missing key throws
                        // KeyNotFoundException, and the catch turns that into an empty string.
                        cameres = maquina.CameresSubmaquines[pair.Key];
                    }
                    catch (Exception)
                    {
                        cameres = "";
                    }

                    // Afegir la submàquina a la bbdd

                    string query = "INSERT INTO dbo.CFG_SubMaquines(MaquinaPare,Nom,Tipus,Ca,Es,En,Cameres,MaquinaVia,MaquinaMXP)\r\n" +
                                   "OUTPUT INSERTED.Id\r\n" +
                                   "VALUES (@maquinaPare,@nom2,@tipus,@ca,@es,@en,@cameres,@MaquinaVia,@MaquinaMXP)";
                    // Each submachine is inserted on its own connection. The returned Id is
                    // discarded, because later lookups go by name.
                    using (SqlConnection connection = new SqlConnection(connectionString))
                    using (SqlCommand cmd = new SqlCommand(query, connection))
                    {
                        cmd.Parameters.AddWithValue("@nom2", nomGeneric); //nom sense nom de la màquina, descripció
                        cmd.Parameters.AddWithValue("@maquinaPare", IdMaquinaPare);
                        // The type key must exist in Context.TipusMaquines. Otherwise the indexer
                        // throws, the loop stops, and submachines already inserted for this
                        // machine stay in the table.
                        cmd.Parameters.AddWithValue("@tipus", Context.TipusMaquines[key].ID);
                        cmd.Parameters.AddWithValue("@cameres", cameres);
                        cmd.Parameters.AddWithValue("@ca", retorna_descripcio(Context.TipusMaquines[key].ID, "ca", sufix));
                        cmd.Parameters.AddWithValue("@es", retorna_descripcio(Context.TipusMaquines[key].ID, "es", sufix));
                        cmd.Parameters.AddWithValue("@en", retorna_descripcio(Context.TipusMaquines[key].ID, "en", sufix));
                        // For a track entry this is the track's id. For a stacker or turner it is
                        // the result of the lookup just above. For other entries it is 0.
                        cmd.Parameters.AddWithValue("@MaquinaVia", idMaqVia);
                        cmd.Parameters.AddWithValue("@MaquinaMXP", idMaquina);

                        connection.Open();
                        cmd.ExecuteScalar();
                    }
                }
            }
        }

        // Retorna l'id de la com a submàquina si ja s'ha afegit la via amb la mateixa màquina que estem recorrent
        private int existeixVia(string nom, int maquinaPare)
        {
            // Both the name and the parent must match. No row and a failed query both return 0, so
            // callers treat either as "no track yet".
            try
            {
                string connectionString = Context.ConfigODB.ConfiguracioBDD.ConnectionString;

                string query = "SELECT id FROM dbo.CFG_SubMaquines WHERE Nom=@nom and MaquinaPare = @MaquinaPare";
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@nom", nom);
                    cmd.Parameters.AddWithValue("@MaquinaPare", maquinaPare);

                    connection.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            return dr.GetInt32(0);
                        }
                    }
                }

                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        // Afegir les submàquines a la bbdd
        private void afegirSubmaquinesBDD(string nomSubmaquina, int maquinaPare, string tipus, string cameres, string sufix)
        {
            // Its only caller here is the track creation in afegirSubmaquinesMXP. The parent id is
            // written both as MaquinaPare and as MaquinaMXP, and MaquinaVia is 0. Exceptions
            // propagate to the caller.
            string connectionString = Context.ConfigODB.ConfiguracioBDD.ConnectionString;

            string query = "INSERT INTO dbo.CFG_SubMaquines(MaquinaPare,Nom,Tipus,Ca,Es,En,Cameres,MaquinaVia,MaquinaMXP)\r\n" +
                            "OUTPUT INSERTED.Id\r\n" +
                            "VALUES (@maquinaPare,@nom2,@tipus,@ca,@es,@en,@cameres,@MaquinaVia,@MaquinaMXP)";
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(query, connection))
            {
                cmd.Parameters.AddWithValue("@nom2", nomSubmaquina); //nom sense nom de la màquina, descripció
                cmd.Parameters.AddWithValue("@maquinaPare", maquinaPare);
                cmd.Parameters.AddWithValue("@tipus", Context.TipusMaquines[tipus].ID);
                cmd.Parameters.AddWithValue("@cameres", cameres);
                cmd.Parameters.AddWithValue("@ca", retorna_descripcio(Context.TipusMaquines[tipus].ID, "ca", sufix));
                cmd.Parameters.AddWithValue("@es", retorna_descripcio(Context.TipusMaquines[tipus].ID, "es", sufix));
                cmd.Parameters.AddWithValue("@en", retorna_descripcio(Context.TipusMaquines[tipus].ID, "en", sufix));
                cmd.Parameters.AddWithValue("@MaquinaVia", 0);
                cmd.Parameters.AddWithValue("@MaquinaMXP", maquinaPare);
                connection.Open();
                cmd.ExecuteScalar();
            }
            return;
        }

        // Afegir les taules de la submàquina via al qual pertany la màquina que s'està recorrent actualment.
        private void afegirTaulesVia(string nomVia, string nomMaquina)
        {
            // Creates the data table for a track, named from the machine and the track (for
            // example M1_Via1), with the time, state, info, product and box-count columns used by
            // the track's records.
            using (SqlConnection connection = new SqlConnection(Context.ConfigODB.ConfiguracioBDD.ConnectionString))
            {
                try
                {
                    connection.Open();
                    // The name goes inside square brackets, so each closing bracket is doubled, as
                    // in EliminarBDD.
                    string nomTaula = (nomMaquina + "_" + nomVia).Replace("]", "]]");
                    using (SqlCommand cmd = new SqlCommand("CREATE TABLE [" + nomTaula + "](" +
                                                           "Inici datetime, " +
                                                           "Duracio time(7), " +
                                                           "Final datetime, " +
                                                           "EstatId tinyint, " +
                                                           "InfoId smallint, " +
                                                           "ProducteId smallint, " +
                                                           "CaixesTotals int" +
                                                           ");", connection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a table already present from an earlier run, is shown
                    // in a message box and is not passed back. The caller then goes on to insert
                    // the Via row.
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }

        // Afegir la linia i el path del robot
        private void afegirRobotFills(ODB.ConnexioOPC maquina, string connectionString)
        {
            // Works like afegirSubmaquinesMXP for the children of a robot, but the keys are used
            // unchanged as the name and the type key, there is no track handling, and the robot is
            // always the parent.
            int idMaquina = 0;

            string queryIdMaquina = "SELECT id FROM dbo.CFG_Maquines WHERE Nom=@nom";
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(queryIdMaquina, connection))
            {
                cmd.Parameters.AddWithValue("@nom", maquina.ConnectorID);

                connection.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        idMaquina = dr.GetInt32(0);
                    }
                }
            }

            // Recorrem el diccionari de robots de la màquina seleccionada
            foreach (KeyValuePair<string, bool> pair in maquina.RobotsFills)
            {
                // Keys are not trimmed or stripped of digits here, so each child key must be a
                // type key of Context.TipusMaquines as it stands.
                string key = pair.Key;

                string nomGeneric = pair.Key; //tipus genèric de màquina

                //guardem la key completa
                string nomSubmaquina = maquina.ConnectorID + "_" + nomGeneric;


                // Comprovem que l'element que estem recorrent estigui activat abans d'afegir la màquina
                if (pair.Value == true)
                {

                    // Afegir la submàquina a les llistes
                    tipusSubmaquines.Add(pair.Key);
                    // The lists are filled exactly as for MXP submachines, so CrearTaulesMaquina
                    // and the template step see the robot's enabled children.
                    llistaNomSubmaquines.Add(nomSubmaquina);


                    string sufix = "";

                    // The last character of the key becomes the description suffix. A key ending
                    // in "2" gives, for example, "Robot 2" when its type ID is 5.
                    sufix = key[key.Length - 1].ToString();             //últim digit


                    //Agafar els noms de les càmeres de la màquina
                    string cameres = "";
                    try
                    {
                        // Camera names come from CameresRobotsFills under the same key. A missing
                        // key gives an empty string.
                        cameres = maquina.CameresRobotsFills[pair.Key];
                    }
                    catch (Exception)
                    {
                        cameres = "";
                    }

                    // Afegir la submàquina a la bbdd

                    string query = "INSERT INTO dbo.CFG_SubMaquines(MaquinaPare,Nom,Tipus,Ca,Es,En,Cameres)\r\n" +
                                   "OUTPUT INSERTED.Id\r\n" +
                                   "VALUES (@maquinaPare,@nom2,@tipus,@ca,@es,@en,@cameres)";
                    // This insert leaves MaquinaVia and MaquinaMXP out, so those columns get
                    // whatever the table supplies for omitted columns.
                    using (SqlConnection connection = new SqlConnection(connectionString))
                    using (SqlCommand cmd = new SqlCommand(query, connection))
                    {
                        cmd.Parameters.AddWithValue("@nom2", nomGeneric); //nom sense nom de la màquina, descripció
                        cmd.Parameters.AddWithValue("@maquinaPare", idMaquina);
                        cmd.Parameters.AddWithValue("@tipus", Context.TipusMaquines[key].ID);
                        cmd.Parameters.AddWithValue("@cameres", cameres);
                        cmd.Parameters.AddWithValue("@ca", retorna_descripcio(Context.TipusMaquines[key].ID, "ca", sufix));
                        cmd.Parameters.AddWithValue("@es", retorna_descripcio(Context.TipusMaquines[key].ID, "es", sufix));
                        cmd.Parameters.AddWithValue("@en", retorna_descripcio(Context.TipusMaquines[key].ID, "en", sufix));
                        connection.Open();
                        cmd.ExecuteScalar();
                    }
                }
            }
        }

        // Afegir la màquina a la base de dades
        private ResultatAccio AfegirMaquinaBDD(ConnexioOPC maquina)
        {
            // Netejar les llistes
            tipusSubmaquines.Clear();
            // The lists are cleared at the start of each machine's first action, so for the two
            // following actions they hold only this machine's submachines.
            llistaNomSubmaquines.Clear();

            // All statements for the machine and its submachines use the machines database.
            string connectionString = Context.ConfigODB.ConfiguracioBDD.ConnectionString;

            // Eliminar les submaquines (de la màquina seleccionada) per si dona error afegir-les
            eliminarSubmaquinesExistents(maquina);

            // Eliminar la màquina
            try
            {
                // Every machine row with this ConnectorID is removed before the new insert. A
                // failure is ignored, and the insert is tried anyway.
                string query = "DELETE FROM dbo.CFG_Maquines WHERE Nom=@nom";
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@nom", maquina.ConnectorID);

                    connection.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                // Do nothing
            }

            // Afegir la nova màquina
            int IdMaquina = -1;
            try
            {
                // Comprovar si s'afegeixen submàquines o no
                bool conjunt = false;

                // conjunt becomes true as soon as one MXP submachine or one robot child is
                // enabled. For any other type it stays false.
                if (maquina.TipusMaquina == "MXP")
                {
                    foreach (KeyValuePair<string, bool> pair in maquina.Submaquines)
                    {
                        if (pair.Value == true)
                        {
                            conjunt = true;
                            break;
                        }
                    }
                }
                else if (maquina.TipusMaquina == "Robot")
                {
                    foreach (KeyValuePair<string, bool> pair in maquina.RobotsFills)
                    {
                        if (pair.Value == true)
                        {
                            conjunt = true;
                            break;
                        }
                    }
                }

                // Insertar màquina
                string query = "INSERT INTO dbo.CFG_Maquines(Nom,Linia,Tipus,Conjunt,Magatzems,Cameres,Ca,Es,En)\r\n" +
                               "OUTPUT INSERTED.Id\r\n" +
                               "VALUES (@nom,@linia,@tipus,@conjunt,@magatzems,@cameres,@ca,@es,@en)";
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand(query, connection))
                {
                    cmd.Parameters.AddWithValue("@nom", maquina.ConnectorID);
                    // The line id found or created by ObtenirIdLinia, or -1 if that action has not
                    // run.
                    cmd.Parameters.AddWithValue("@linia", idLinia);
                    // An unknown TipusMaquina makes the indexer throw, and the catch below reports
                    // an Error.
                    cmd.Parameters.AddWithValue("@tipus", Context.TipusMaquines[maquina.TipusMaquina].ID);
                    cmd.Parameters.AddWithValue("@conjunt", conjunt);
                    cmd.Parameters.AddWithValue("@magatzems", maquina.Almacen);
                    cmd.Parameters.AddWithValue("@cameres", maquina.Camares);
                    // The machine's descriptions use its own Sufix, for example "Paletizer 1" in
                    // English when the type ID is 1.
                    cmd.Parameters.AddWithValue("@ca", retorna_descripcio(Context.TipusMaquines[maquina.TipusMaquina].ID, "ca", maquina.Sufix));
                    cmd.Parameters.AddWithValue("@es", retorna_descripcio(Context.TipusMaquines[maquina.TipusMaquina].ID, "es", maquina.Sufix));
                    cmd.Parameters.AddWithValue("@en", retorna_descripcio(Context.TipusMaquines[maquina.TipusMaquina].ID, "en", maquina.Sufix));

                    connection.Open();
                    // The new identity comes back through OUTPUT INSERTED.Id.
                    IdMaquina = Convert.ToInt32(cmd.ExecuteScalar());
                }

                //Comprovar que exites alguna submàquina per inserirla a la bbdd
                if (maquina.TipusMaquina == "MXP")
                {
                    // Submachines are added after the machine row exists, because
                    // afegirSubmaquinesMXP looks up the machine id by name. It is called even when
                    // conjunt is false; in that case its loop skips every entry.
                    afegirSubmaquinesMXP(maquina, connectionString);
                }

                if (maquina.TipusMaquina == "Robot")
                {
                    if (conjunt)
                    {
                        // Robot children are added only when at least one of them is enabled.
                        // Otherwise the two lists stay empty for this robot.
                        afegirRobotFills(maquina, connectionString);
                    }
                }
            }
            catch (Exception ex)
            {
                return new ResultatAccio(EstatAccioAssistent.Error, L10n.T("Error a l'afegir la màquina a la taula CFG_Maquines"), ex.Message);
            }
            if (IdMaquina < 0)
            {
                return new ResultatAccio(EstatAccioAssistent.Error, L10n.T("No s'ha pogut afegir la màquina a la taula CFG_Maquines"));
            }

            return new ResultatAccio(EstatAccioAssistent.Feta, L10n.T("La màquina s'ha afegit a la base de dades correctament"));
        }

        // Crear les taules de la màquina a la base de dades
        private ResultatAccio CrearTaulesMaquina(ConnexioOPC maquina)
        {
            try
            {
                // Recomputed here for robots only. For MXP machines the flag passed on stays
                // false, and the submachines reach CrearMaquines through the two lists instead.
                bool conjunt = false;
                if (maquina.TipusMaquina == "Robot")
                {
                    foreach (KeyValuePair<string, bool> pair in maquina.RobotsFills)
                    {
                        if (pair.Value == true)
                        {
                            conjunt = true;
                        }
                    }
                }
                // Receives the two lists filled by this machine's AfegirMaquinaBDD, so this action
                // has to run after it. The zero values and the null are passed on unchanged.
                ControladorObjectesPersistents.CrearMaquines(Context.ConfigODB.ConfiguracioBDD.ConnectionString, maquina.ConnectorID, maquina.TipusMaquina, 0, 0, null, tipusSubmaquines, llistaNomSubmaquines, conjunt);
            }
            catch (Exception ex)
            {
                return new ResultatAccio(EstatAccioAssistent.Error, L10n.T("Error al crear les taules de la màquina"), ex.Message);
            }
            return new ResultatAccio(EstatAccioAssistent.Feta, L10n.T("Les taules de la màquina s'han afegit correctament"));
        }

        // Carregar la configuració per defecte de la màquina
        private ResultatAccio CarregarConfiguracioPerDefecte(ConnexioOPC maquina)
        {
            try
            {
                // A robot without enabled children sets this to false in the block below, which
                // skips the generic template for that robot.
                bool aplicarPlantillaGenerica = true;
                if (maquina.TipusMaquina == "MXP" || maquina.TipusMaquina == "Robot")
                {
                    // A robot with no enabled children uses the "Robot_1" template for itself and
                    // skips the generic template below (aplicarPlantillaGenerica false). A missing
                    // "Robot_1" entry leaves submaquina null and throws.
                    if (maquina.TipusMaquina == "Robot" && tipusSubmaquines.Count < 1)
                    {
                        Context.PlantillesMaquina.TryGetValue("Robot_1", out PlantillaMaquina submaquina);
                        submaquina.ObtenirConfiguracioODB(maquina.ConnectorID, maquina.ConnectorID, Context.ConfigODB);
                        aplicarPlantillaGenerica = false;
                    }

                    // Each submachine gets the template stored under its raw key, for example
                    // "MXP_Entrada2". A missing template leaves submaquina null, and the call
                    // below throws, which the catch reports as an Error.
                    for (int i = 0; i < tipusSubmaquines.Count; i++)
                    {
                        Context.PlantillesMaquina.TryGetValue(tipusSubmaquines[i], out PlantillaMaquina submaquina);

                        // Builds the name passed as the second argument of ObtenirConfiguracioODB.
                        // For ConnectorID "M1" and the key "MXP_Entrada2", aux[1] is "Entrada2"
                        // and the last character is '2', so the name is "M1_Via2_Entrada2". The
                        // key "MXP_Robot1" gives "M1_M1_Robot1". A key with no underscore makes
                        // aux[1] throw.
                        string[] aux = tipusSubmaquines[i].Split('_');
                        char lastElement = tipusSubmaquines[i].Last();

                        string plcName = "";
                        if (!tipusSubmaquines[i].Contains("Robot")) plcName = maquina.ConnectorID + "_Via" + lastElement.ToString() + "_" + aux[1];
                        else plcName = maquina.ConnectorID + "_" + maquina.ConnectorID + "_" + aux[1];

                        submaquina.ObtenirConfiguracioODB(maquina.ConnectorID, plcName, Context.ConfigODB);
                    }
                }

                // The machine type must have a template even for MXP, whose own template is never
                // applied. A robot with enabled children gets both its children's templates and
                // its own.
                if (Context.PlantillesMaquina.TryGetValue(maquina.TipusMaquina, out PlantillaMaquina plantilla))
                {
                    if (aplicarPlantillaGenerica == true && maquina.TipusMaquina != "MXP")
                    {
                        plantilla.ObtenirConfiguracioODB(maquina.ConnectorID, maquina.ConnectorID, Context.ConfigODB);
                    }
                }
                else
                {
                    return new ResultatAccio(EstatAccioAssistent.Error, L10n.T("No s'ha trobat la configuració per defecte pel tipus de màquina {0}", maquina.TipusMaquina));
                }
            }
            catch (Exception ex)
            {
                return new ResultatAccio(EstatAccioAssistent.Error, L10n.T("Error al carregar la configuració per defecte de la màquina"), ex.Message);
            }
            return new ResultatAccio(EstatAccioAssistent.Feta, L10n.T("La configuració per defecte de la màquina s'ha carregat correctament"));
        }

        // Desar la configuració
        private ResultatAccio DesarConfiguracio()
        {
            try
            {
                // Queued last, so it saves Context.ConfigODB after every per-machine action has
                // run, including the templates applied by CarregarConfiguracioPerDefecte.
                Context.DesarConfigODB();
            }
            catch (Exception ex)
            {
                return new ResultatAccio(EstatAccioAssistent.Error, L10n.T("Error desar la configuració"), ex.Message);
            }
            return new ResultatAccio(EstatAccioAssistent.Feta, L10n.T("La configuració s'ha desat correctament"));
        }
        #endregion
    }
}
