/*
 * Creates one machine's tables from SQL scripts in a folder named after its type, writing the
 * machine name where the script names the type. Beforehand, the type's shared script runs when a
 * query on its alarm info table fails. MaquinaData adds a data script after the base Crear.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using DrabetecTools;

namespace ODB_UI.CreadorTaulesBDD
{
    internal class Maquina : ObjectePersistent
    {
        protected string _tipus;
        protected string _nom;
        /// <summary>
        /// For tipus Robot this is ../Dades/ScriptsBDD/ScriptsMaquines/Robot/, which holds
        /// Robot.sql and DadesGenerals_Robot.sql.
        /// </summary>
        protected string _path_carpeta_maquina;
        protected string _path_script_maquina;

        protected string _path_script_dades_generals;

        /// <summary>
        /// Gives the plural used in each type's shared table name dbo.Info_&lt;plural&gt;_Alarmes.
        /// Crear indexes it directly, so a type not listed here throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> tipusPlural = new Dictionary<string, string>
        {
          { "Formadora","Formadores"},
          { "Tancadora","Tancadores"},
          { "Tapador","Tapadors"},
          { "Robot","Aranyes"},
          { "Robot_1","Aranyes"},
          { "Robot_2","Aranyes"},
          { "Robot_3","Aranyes"},
          { "Robot_4","Aranyes"},
          { "Transfer","Paletitzador_Transfer"},
          { "Linia","Linies"},
          { "MXP","Entrades"},
          { "MXP_Entrada1","Entrades"},
          { "MXP_Entrada2","Entrades"},
          { "MXP_Entrada3","Entrades"},
          { "MXP_Entrada4","Entrades"},
          { "MXP_Sortida1","Sortides"},
          { "MXP_Sortida2","Sortides"},
          { "MXP_Sortida3","Sortides"},
          { "MXP_Sortida4","Sortides"},
          { "MXP_Robot","Robots"},
          { "MXP_Apilador1","Apiladors"},
          { "MXP_Apilador2","Apiladors"},
          { "MXP_Apilador3","Apiladors"},
          { "MXP_Apilador4","Apiladors"},
          { "MXP_Girador1","Giradors"},
          { "MXP_Girador2","Giradors"},
          { "MXP_Girador3","Giradors"},
          { "MXP_Girador4","Giradors"},
      };

        /// <summary>
        /// Constructor de la classe.
        /// </summary>
        /// <param name="con">Cadena de connexió.</param>
        /// <param name="tipus">Tipus de la màquina a crear</param>
        /// <param name="nom">Nom de la màquina a crear</param>
        public Maquina(string con, string tipus, string nom) : base(con)
        {
            // The name is rejected before any path is built; because Equals is called on nom, nom
            // must also be non-null.
            if (nom.Equals(""))
            {
                throw new Exception(L10n.T("S'ha de proporcionar un nom per la màquina."));
            }
            _tipus = tipus;
            _nom = nom;
            _path_carpeta_maquina = _path + "ScriptsMaquines/" + _tipus + "/";

            _path_script_maquina = _path_carpeta_maquina + _tipus + ".sql";

            _path_script_dades_generals = _path_carpeta_maquina + "DadesGenerals_" + _tipus + ".sql";
        }


        public override void Crear()
        {
            //Treiem el index de la màquina nomes si es MXP
            string nom_ne = _nom.Split('_')[0];
            string[] table;
            // For MXP types only the literal MXP is replaced, by the part of the name before its
            // first underscore. For example, tipus MXP_Entrada1 with name L1_E1 turns MXP_Entrada1
            // in the script into L1_Entrada1.
            if (_tipus.Contains("MXP"))
            {
                table = ScriptEditor.ReadAndReplace(_path_script_maquina, "MXP", nom_ne);
            }
            else
            {
                //Taules particulars de la màquina
                table = ScriptEditor.ReadAndReplace(_path_script_maquina, _tipus, _nom);
            }


            //taules de dades generals per tots els objecte persistents del mateix tipus


            if (!exist(tipusPlural[_tipus]))
            {
                // Read without replacement and run before the machine's own tables. Once the table
                // check succeeds, later machines of the same type skip it.
                string[] tableDadesGenerals = ScriptEditor.Read(_path_script_dades_generals);
                RunScriptList(tableDadesGenerals);
            }

            RunScriptList(table);

        }
        public bool exist(string plural)
        {
            string query = "SELECT COUNT(*) FROM dbo.Info_" + plural + "_Alarmes";

            // Uses the connection string from Context.ConfigODB rather than _conStr. Only whether
            // the query runs matters, not the count it returns.
            using (SqlConnection conn = new SqlConnection(Context.ConfigODB.ConfiguracioBDD.ConnectionString))
            {
                try
                {

                    using (SqlCommand command = new SqlCommand(query, conn))
                    {
                        conn.Open();

                        command.ExecuteScalar();
                        return true;
                    }

                }
                catch (Exception)
                {
                    // Any failure, whether a missing table or an unreachable server, reads as not
                    // existing.
                    return false;
                }
            }
        }
    }
}
