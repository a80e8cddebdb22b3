using System;
using System.Data.SqlClient;
using DrabetecTools;

namespace ODB_UI.CreadorTaulesBDD
{
    /// <summary>
    /// Classe abstracte genèrica que hereden tots els tipus d'objectes (Base de dades, Maquina)
    /// </summary>
    internal abstract class ObjectePersistent
    {
        #region ATRIBUTS
        /// <summary>
        /// Relative to the working directory; the trailing slash is needed because paths are built
        /// by concatenation.
        /// </summary>
        protected const string _path = "../Dades/ScriptsBDD/";
        /// <summary>
        /// Atribut de la classe per emmagatzemar la cadena de connexió.
        /// </summary>
        protected string _conStr;
        #endregion

        /// <summary>
        /// Constructor de la classe.
        /// </summary>
        /// <param name="conStr">Cadena de connexió</param>
        protected ObjectePersistent(string conStr)
        {
            _conStr = conStr;
        }

        /// <summary>
        /// Mètode abstracte per crear un objecte.
        /// </summary>
        public abstract void Crear();


        /// <summary>
        /// Mètode genèric per executar querys a les taules d'una base de dades.
        /// </summary>
        /// <param name="queryList">Conjunt de querys a executar</param>
        protected void RunScriptList(string[] queryList)
        {
            // All batches share one connection and run in order with no transaction; a failing
            // batch stops the rest, and earlier batches stay applied.
            try
            {
                using (SqlConnection connection = new SqlConnection(_conStr))
                {
                    connection.Open();

                    foreach (string query in queryList)
                    {
                        SqlCommand command = new SqlCommand(query, connection)
                        {
                            CommandText = query
                        };
                        // Whitespace-only batches are skipped, since ScriptEditor can emit empty
                        // entries.
                        if (!query.Trim().Equals(""))
                        {
                            command.ExecuteNonQuery();
                        }
                    }

                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(L10n.T("Error executant script a la BDD: {0}", ex.Message), ex);
            }
        }

    }
}
