/*
 * Adds a third script to Maquina.Crear: Dades_<tipus>.sql in the same folder, with the type name
 * replaced by the machine name, run once the base tables exist. For Robot it runs only if the
 * alarm info table was missing beforehand.
 */
using System;
using System.Data.SqlClient;
using DrabetecTools;

namespace ODB_UI.CreadorTaulesBDD
{
    internal class MaquinaData : Maquina
    {
        /// <summary>
        /// ControladorObjectesPersistents picks MaquinaData over Maquina when this file exists.
        /// </summary>
        private string _path_data;
        public MaquinaData(string con, string tipus, string nom) : base(con, tipus, nom)

        {
            _path_data = _path_carpeta_maquina + "Dades_" + _tipus + ".sql";
        }

        public override void Crear()
        {
            // For Robot the data is inserted only when Info_Aranyes_Alarmes could not be queried
            // before base.Crear made the shared tables.
            bool existia = _tipus == "Robot" && exist();
            // base.Crear runs outside the try below, so its errors reach the caller without this
            // method's machine-name wrapper.
            base.Crear();
            try
            {
                //Taules de dades per inserir a la taula (per exemple robot programes)
                string[] tableData = ScriptEditor.ReadAndReplace(_path_data, _tipus, _nom);
                if (_tipus == "Robot")
                {
                    if (!existia)
                    {
                        RunScriptList(tableData);
                    }
                }
                else
                {
                    RunScriptList(tableData);
                } 
 
            }
            catch (Exception ex)
            {
                throw new Exception(L10n.T("Error creant les dades de la màquina {0}: {1}", _nom, ex.Message), ex);
            }
        }

        /// <summary>
        /// Same check as Maquina.exist with the plural Aranyes, which tipusPlural gives for Robot;
        /// any failure returns false.
        /// </summary>
        public bool exist()
        {
            string query = "SELECT COUNT(*) FROM dbo.Info_Aranyes_Alarmes";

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
                    return false;
                }
            }
        }
    }
}
