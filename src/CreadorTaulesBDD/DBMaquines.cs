using System.Data.SqlClient;
using DrabetecTools;

namespace ODB_UI.CreadorTaulesBDD
{
    /// <summary>
    /// Classe que crea una nova DBMaquines amb les seves taules
    /// </summary>
    internal class DBMaquines : ObjectePersistent
    {
        #region ATRIBUTS 

        /// <summary>
        /// Atribut per emmagatzemar la ubicació del script per crear la base de dades.
        /// </summary>
        private string _path_script_db;

        /// <summary>
        /// Atribut per emmagatzemar el nom de la base de dades a crear.
        /// </summary>
        private string _nomDB;

        /// <summary>
        /// Atribut constant per emmagatzemar la paraula que es substituirà al script de la base de dades.
        /// </summary>
        private const string PLACEHOLDER_NOM_DB = "NOM_DB";
        #endregion


        /// <summary>
        /// Constructor de la classe.
        /// </summary>
        /// <param name="con">Cadena de connexió.</param>
        /// <param name="nomDB">Nom de la base de dades a crear</param>
        public DBMaquines(string con, string nomDB) : base(con)
        {
            // Fixed relative path, resolved against the process working directory, not the
            // executable folder.
            _path_script_db = "../Dades/ScriptsBDD/ScriptsCFG/CFG/DB_CFG.sql";
            _nomDB = nomDB;
        }

        /// <summary>
        /// Mètode per executar els sripts per crear la base de dades de la màquina i les seves taules.
        /// </summary>
        public override void Crear()
        {
            //Creem la base de dades
            string[] db = ScriptEditor.ReadAndReplace(_path_script_db, PLACEHOLDER_NOM_DB, _nomDB);
            // Every occurrence of NOM_DB in the script is replaced, including inside other
            // identifiers, before the batches run.
            RunScriptList(db);
        }
    }
}
