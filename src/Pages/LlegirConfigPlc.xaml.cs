using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using DrabetecTools.Windows;
using DrabetecTools_UI.Pages;
using DrabetecTools;

namespace ODB_UI.Pages
{
    /// <summary>
    /// Lógica de interacción para LlegirConfigPlc.xaml
    /// </summary>
    public partial class LlegirConfigPlc : ContentPage, INotifyPropertyChanged
    {
        #region Camps

        /// <summary>
        /// Empty by default, so the CSV button stays disabled until an ID is typed.
        /// </summary>
        private string idDades = "";
        /// <summary>
        /// Default group marker; cells containing it mark a group-header row in the CSV.
        /// </summary>
        private string indicadorGrup = "%%%%";
        private string nomMaquina = "";
        private string tipusDades = "";

        #endregion

        #region Propietats

        /// <summary>
        /// Each row holds ID, then one text per language, then one group per language: length 1 + 2
        /// × languages.
        /// </summary>
        private List<string[]> LiniesEscriure { get; set; }

        private List<string> Idiomes { get; set; }

        private string[] Capçalera { get; set; }

        /// <summary>
        /// Changing this also re-evaluates BtnCsvActiu, so the button enables as soon as both
        /// fields are filled.
        /// </summary>
        public string IdDades
        {
            get { return idDades; }
            set
            {
                if (idDades != value)
                {
                    idDades = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(BtnCsvActiu));
                }
            }
        }

        public string IndicadorGrup
        {
            get { return indicadorGrup; }
            set
            {
                if (indicadorGrup != value)
                {
                    indicadorGrup = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(BtnCsvActiu));
                }
            }
        }

        /// <summary>
        /// Both IdDades and IndicadorGrup must be non-empty before a CSV can be loaded.
        /// </summary>
        public bool BtnCsvActiu { get { return !string.IsNullOrEmpty(IdDades) && !string.IsNullOrEmpty(IndicadorGrup); } }


        public string NomMaquina
        {
            get { return nomMaquina; }
            set
            {
                if (nomMaquina != value)
                {
                    nomMaquina = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(BtnBDDActiu));
                }
            }
        }

        public string TipusDades
        {
            get { return tipusDades; }
            set
            {
                if (tipusDades != value)
                {
                    tipusDades = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(BtnBDDActiu));
                }
            }
        }

        /// <summary>
        /// Both fields form the table name, so both must be non-empty before saving.
        /// </summary>
        public bool BtnBDDActiu { get { return !string.IsNullOrEmpty(NomMaquina) && !string.IsNullOrEmpty(TipusDades); } }

        #endregion


        #region Constructors

        public LlegirConfigPlc()
        {
            InitializeComponent();
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Manejador de propiedades

        /// <summary>
        /// CallerMemberName fills in the setter's property name automatically.
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion


        #region Listeners d'events

        /// <summary>
        /// Mètode que permet seleccionar un fitxer en format .csv per llegir i parsejar la informació.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CarregarFitxer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    DefaultExt = ".csv",
                    Filter = "CSV Files (*.csv)|*.csv",
                };

                // Executar OpenFileDialog.
                bool? resultat = openFileDialog.ShowDialog();

                // Si és true, processar el fitxer.
                if (resultat == true)
                {
                    // Llegir el fitxer csv.
                    List<string[]> lines = File.ReadLines(openFileDialog.FileName).Select(p => p.Split(';')).ToList();

                    // Obtenir els idiomes de la capçalera del fitxer CSV.
                    List<string> idiomes = lines.First().Skip(1).Select(s => s.Split('[', ']')[1]).ToList();

                    // Obtenir el nombre d'idiomes.
                    int nombreIdiomes = idiomes.Count;

                    // Crear la regex per buscar línies amb IDs.
                    string stringRegexId = $"Source\\[.*?\\]..*?\\[{Regex.Escape(IdDades)}\\].ID\\[.*?:(\\d+)\\]";
                    Regex regexId = new Regex(stringRegexId);

                    // Obtenir únicament les línies que no son la capçalera i tenen algun ID.
                    IEnumerable<string[]> liniesFiltrades = lines.Where(l => regexId.Match(l[0]).Success && l.Count(i => !string.IsNullOrEmpty(i)) > 1);

                    // Instanciar la llista de les línies a escriure.
                    List<string[]> liniesEscriure = new List<string[]>();

                    // Inicialitzar l'array de grups.
                    string[] arrGrups = new string[1 + nombreIdiomes];

                    // Recórrer les línies per obtenir la informació.
                    foreach (string[] linia in liniesFiltrades)
                    {
                        // Si la línia és dels grups, guardar la informació apart.
                        if (linia[1].Contains(IndicadorGrup))
                        {
                            // A group row replaces the current groups for every following row
                            // until the next group row.
                            arrGrups = linia.Select(g =>
                            {
                                // Modificar el grup per que només te la inicial en majúscules.
                                string grup = g.Replace(IndicadorGrup, "").Trim().ToLower();

                                // Example: " %%%%ALARMES GENERALS " becomes "Alarmes generals".
                                if (!string.IsNullOrEmpty(grup))
                                    return grup.First().ToString().ToUpper() + grup.Substring(1);

                                return "";
                            }
                            ).ToArray();
                        }
                        // En cas contrari és una línia normal.
                        else
                        {
                            // Crear l'array de la línia amb el tamany que correspon.
                            string[] arrLinia = new string[1 + nombreIdiomes * 2];

                            // Afegir l'id (No té idioma).
                            arrLinia[0] = regexId.Match(linia[0]).Groups[1].Value;

                            // Afegir els idiomes.
                            for (int i = 1; i < linia.Length && i <= nombreIdiomes; i++)
                            {
                                // Obtenir el text.
                                string text = linia[i];

                                // Tractament text. Tots els caràcters de canvi de línia son eliminats.
                                text = text.Replace("\\n", String.Empty);
                                // Removes {...} placeholders completely, braces included.
                                text = Regex.Replace(text, @"\{([^\}]+)\}", ""); // eliminar
                                // Collapses runs of spaces left behind by the removals; tabs are
                                // kept.
                                text = Regex.Replace(text, @"[ ]{2,}", " "); //Treure multiples espais en blanc

                                // Donar valor a l'idioma.
                                arrLinia[i] = text;

                                // Donar el valor del grup segons l'idioma seleccionat.
                                arrLinia[i + nombreIdiomes] = arrGrups.ElementAtOrDefault(i);
                            }

                            // Guardar a la llista que es guardarà a la BDD.
                            liniesEscriure.Add(arrLinia);
                        }
                    }

                    // Es desa només quan tot el fitxer s'ha llegit, així un error conserva la càrrega anterior.
                    Idiomes = idiomes;
                    LiniesEscriure = liniesEscriure;

                    // Construir la capçalera a partir de la llista d'idiomes.
                    Capçalera = new string[1 + nombreIdiomes * 2];
                    Capçalera[0] = "ID";

                    // Column order must match the row layout built above, because inserts bind by
                    // index.
                    for (int i = 0; i < nombreIdiomes; i++)
                    {
                        // Obtenir l'idioma.
                        string idioma = Idiomes[i];

                        // Afegir el nom de capçalera per l'idioma.
                        Capçalera[1 + i] = idioma;
                        Capçalera[1 + i + nombreIdiomes] = $"grup_{idioma}";
                    }




                    // Definir la vista de les dades per la llista..
                    GridView liniesGridView = new GridView();

                    // Each column binds to the row array by index, e.g. "[3]".
                    for (int iCapçalera = 0; iCapçalera < Capçalera.Length; iCapçalera++)
                    {
                        // Afegir la columna.
                        liniesGridView.Columns.Add(new GridViewColumn() { Header = Capçalera[iCapçalera], DisplayMemberBinding = new Binding($"[{iCapçalera}]") });
                    }

                    // Afegir la nova vista.
                    lvInfos.View = liniesGridView;

                    // Omplir la llista amb les dades.
                    lvInfos.ItemsSource = LiniesEscriure;

                    // Shown only after a successful parse; any exception above leaves the earlier
                    // loaded data as it was.
                    Overlays.MessageOverlay.Show(L10n.T("El fitxer s'ha carregat correctament."), L10n.T("Informació"),
                    MessageBoxButton.OK, MessageBoxImage.Information,
                    (r) =>
                    {

                    });
                }
            }
            catch (Exception ex)
            {
                Overlays.MessageOverlay.Show(L10n.T("Hi ha haut un error al intentar carregar les dades del fitxer CSV:") + Environment.NewLine + Environment.NewLine + ex?.ToString(), L10n.T("Error al carregar el fitxer"),
                     MessageBoxButton.OK, MessageBoxImage.Error,
                     (r) =>
                     {

                     });
            }
        }

        /// <summary>
        /// Mètode que desa les dades en una taula SQL.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DesarDadesBDD_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both are null only until the first CSV load succeeds.
                if (Idiomes == null || Capçalera == null)
                {
                    Overlays.MessageOverlay.Show(L10n.T("No s'ha pogut desar des dades a la BDD perquè els idiomes o la capçalera son incorrectes."), L10n.T("Error al desar a la BDD"),
                     MessageBoxButton.OK, MessageBoxImage.Warning,
                     (r) =>
                     {

                     });

                    // No hi ha dades de cap fitxer CSV.
                    return;
                }

                // Can be zero when no CSV row matched IdDades.
                if (LiniesEscriure.Count <= 0)
                {
                    Overlays.MessageOverlay.Show(L10n.T("No s'ha pogut desar des dades a la BDD perquè no hi ha cap línia per desar."), L10n.T("Error al desar a la BDD"),
                     MessageBoxButton.OK, MessageBoxImage.Warning,
                     (r) =>
                     {

                     });

                    // No hi ha cap línia per desar.
                    return;
                }


                // Taula.
                string taula = $"[dbo].{Delimitar($"Info_{NomMaquina}_{TipusDades}")}";

                // Eliminar la taula si ja existeix.
                using (SqlConnection conn = new SqlConnection(Context.ConfigODB.ConfiguracioBDD.ConnectionString))
                {
                    using (SqlCommand sqlCommand = new SqlCommand())
                    {
                        conn.Open();
                        sqlCommand.Connection = conn;
                        // Drops any existing table, so earlier data is always lost before the new
                        // data is written.
                        sqlCommand.CommandText = $"IF OBJECT_ID(@taula, 'U') IS NOT NULL DROP TABLE {taula};";
                        sqlCommand.Parameters.AddWithValue("@taula", taula);
                        sqlCommand.ExecuteNonQuery();
                    }
                }
                // Si no existeix no passa res.



                //Crear la taula.
                StringBuilder sqlCreateTable = new StringBuilder();
                sqlCreateTable.Append($"CREATE TABLE {taula}(");
                // The ID is the primary key; two CSV rows with the same ID make an insert fail
                // partway through.
                sqlCreateTable.Append("[ID] [INT] NOT NULL PRIMARY KEY");

                // Afegir els idiomes.
                foreach (string idioma in Idiomes)
                {
                    // Texts longer than 255 characters make the insert fail.
                    sqlCreateTable.Append($",{Delimitar(idioma)} [VARCHAR](255) NULL");
                }

                // Afegir els grups.
                foreach (string idioma in Idiomes)
                {
                    // Group names longer than 50 characters make the insert fail.
                    sqlCreateTable.Append($",{Delimitar($"grup_{idioma}")} [VARCHAR](50) NULL");
                }

                sqlCreateTable.Append(");");

                // Crear la taula.
                using (SqlConnection conn = new SqlConnection(Context.ConfigODB.ConfiguracioBDD.ConnectionString))
                {
                    using (SqlCommand sqlCommand = new SqlCommand())
                    {
                        conn.Open();
                        sqlCommand.Connection = conn;
                        sqlCommand.CommandText = sqlCreateTable.ToString();
                        sqlCommand.ExecuteNonQuery();
                    }
                }

                // Montar el INSERT INTO amb totes les columnes.
                string sqlColumnes = string.Join(",", Capçalera.Select(p => Delimitar(p)));

                // Montar els paràmetres dels valors.
                string sqlValors = string.Join(",", Capçalera.Select((p, i) => $"@p{i}"));

                // Montar el insert.
                string sqlInsert = $"INSERT INTO {taula} ({sqlColumnes}) VALUES ({sqlValors})";

                // Rows are inserted one by one outside a transaction, so a failure leaves the rows
                // before it in the new table.
                using (SqlConnection conn = new SqlConnection(Context.ConfigODB.ConfiguracioBDD.ConnectionString))
                {
                    conn.Open();

                    // Nombre de línies inserides.
                    int liniesInserides = 0;

                    foreach (string[] linia in LiniesEscriure)
                    {
                        using (SqlCommand sqlCommand = new SqlCommand(sqlInsert, conn))
                        {
                            // Afegir els valors de la línia.
                            for (int i = 0; i < Capçalera.Length; i++)
                            {
                                // Missing or null cells are stored as empty strings, never as
                                // NULL. Parameters are typed nvarchar and converted to the column
                                // types; a non-numeric ID fails on the INT column.
                                sqlCommand.Parameters.AddWithValue($"@p{i}", (i < linia.Length ? linia[i] : null) ?? string.Empty);
                            }

                            liniesInserides += sqlCommand.ExecuteNonQuery();
                        }
                    }

                    // Zero only when no insert reported a row; the table has already been
                    // recreated empty.
                    if (liniesInserides == 0)
                    {
                        Overlays.MessageOverlay.Show(L10n.T("No s'ha inserit cap línia a la BDD."), L10n.T("Atenció"),
                        MessageBoxButton.OK, MessageBoxImage.Warning,
                        (r) =>
                        {

                        });

                        return;
                    }
                }

                Overlays.MessageOverlay.Show(L10n.T("S'han desat les dades a la BDD correctament."), L10n.T("Informació"),
                    MessageBoxButton.OK, MessageBoxImage.Information,
                    (r) =>
                    {

                    });
            }
            catch (Exception ex)
            {
                Overlays.MessageOverlay.Show(L10n.T("Hi ha haut un error al intentar desar les dades a la BDD:") + Environment.NewLine + Environment.NewLine + ex?.ToString(), L10n.T("Error al desar a la BDD"),
                     MessageBoxButton.OK, MessageBoxImage.Error,
                     (r) =>
                     {

                     });
            }
        }

        #endregion

        // Delimitar un identificador SQL escapant els claudàtors de tancament.
        private static string Delimitar(string nom) => "[" + nom?.Replace("]", "]]") + "]";
    }
}
