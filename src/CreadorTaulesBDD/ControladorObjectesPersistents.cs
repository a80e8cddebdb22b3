using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

using DrabetecTools;

namespace ODB_UI.CreadorTaulesBDD
{
    /// <summary>
    /// Classe controladora dels objectes persistents (BDD/Màquines) a crear el nivell 1 i nivell 2.
    /// </summary>
    internal static class ControladorObjectesPersistents
    {
        #region ATRIBUTS
        /// <summary>
        /// Root of the SQL script tree; machine scripts live under PATH_SCRIPTS_MAQUINES, one
        /// folder per type named after the type.
        /// </summary>
        private const string PATH = @"../Dades/ScriptsBDD";

        private const string CONFIG_MAQUINES_PATH = @"../Dades/TipusMaquines.json";
        private const string PATH_SCRIPTS_MAQUINES = @"../Dades/ScriptsBDD/ScriptsMaquines";

        /// <summary>
        /// Filled on first read of LlistaMaquinesDisp; until then it is null.
        /// </summary>
        private static Dictionary<string, ODB.TipusMaquina> _configMaquines;

        private const string TIPUS_SIMPLE = "simple";
        private const string TIPUS_DATA = "data";

        /// <summary>
        /// Lazily built from the keys of TipusMaquines.json, so the list of valid types is whatever
        /// that file holds at first access and is never reloaded.
        /// </summary>
        private static List<string> _llistaMaquinesDisp = null;
        public static List<string> LlistaMaquinesDisp
        {
            get
            {
                // A failed load throws from carregarTipusMaquines and leaves the cache null, so
                // the next access retries the read.
                if (_llistaMaquinesDisp == null)
                {
                    carregarTipusMaquines();
                    _llistaMaquinesDisp = new List<string>(_configMaquines.Keys);
                }
                return _llistaMaquinesDisp;
            }
        }

        #endregion


        /// <summary>
        /// Mètode per crear una o múltiple màquina d'un determinat tipus.
        /// </summary>
        /// <param name="con">Cadena de connexió. Util per crear la màquina en una base de dades determianda</param>
        /// <param name="nom">Nom de la màquina a crear</param>
        /// <param name="tipus">Tipus de màquina a crear</param>
        /// <param name="IdxInicial">Index de màquines incial. Utilitzat quan hi ha múltiples màquines del mateix tipus</param>
        /// <param name="IdxFinal">Index de màquines final. Utilitzat quan hi ha múltiples màquines del mateix tipus</param>
        /// <param name="preIdx">Prenom del nom de la màquina. Serveix per normalitzar la creació de múltiples màquines. Per exemple per crear les robotitzadores de la línia 206</param>
        /// <param name="tipusSumaquines">Llista de tipus de màquines que formen part d'una màquina del tipus imputat. Per exemple una taula gir depen d'estacions i deslizadors</param>
        /// <param name="nomSumaquines">Llista de alies de màquines que formen part d'una màquina del tipus imputat.</param>
        /// <param name="conjunt">Controla si s'ha de crear un deslizador per cada estació de robot</param>
        public static void CrearMaquines(string con, string nom, string tipus, int IdxInicial, int IdxFinal, string preIdx, List<string> tipusSumaquines, List<string> nomSumaquines, bool conjunt)
        {
            //Si les cadenes de l'index són correctes
            if (IdxInicial > IdxFinal) { throw new Exception(L10n.T("L'índex final no pot ser inferior a l'índex inicial.")); }
            // Only reachable with IdxFinal not below IdxInicial, so checking IdxInicial alone
            // would suffice here; both are kept explicit.
            if (IdxInicial < 0 || IdxFinal < 0) { throw new Exception(L10n.T("Els índexs no poden ser negatius.")); }
            // Rejects types not listed in TipusMaquines.json before any script is looked up or any
            // SQL runs.
            if (!LlistaMaquinesDisp.Contains(tipus)) { throw new Exception(L10n.T("El tipus {0} no existeix", tipus)); }

            // Inclusive range: IdxInicial 1 and IdxFinal 3 create three machines.
            for (int i = IdxInicial; i < IdxFinal + 1; i++)
            {
                string _nomMaquina = nom;
                // A suffix is added only when more than one machine is created. Example: nom
                // "Robot", preIdx "L206_", indices 1..2 give "Robot_L206_1" and "Robot_L206_2"; a
                // single index keeps the plain name.
                if ((IdxFinal - IdxInicial) > 0)
                {
                    _nomMaquina = _nomMaquina + "_" + preIdx + i;
                }
                try
                {
                    Maquina newMaquina = null;

                    // For MXP the sub-machines are created before the MXP itself; for Robot with
                    // conjunt the parent goes first.
                    if (tipus == "MXP")
                    {
                        string _pathScriptMaquina = Path.Combine(PATH_SCRIPTS_MAQUINES, tipus, tipus + ".sql");
                        // A Dades_ script takes precedence: its presence selects MaquinaData,
                        // which runs the base script and then the data script; otherwise only the
                        // base script must exist.
                        if (File.Exists(Path.Combine(PATH_SCRIPTS_MAQUINES, tipus, "Dades_" + tipus + ".sql")))
                        {
                            newMaquina = new MaquinaData(con, tipus, _nomMaquina);
                        }
                        else if (File.Exists(_pathScriptMaquina))
                        {
                            newMaquina = new Maquina(con, tipus, _nomMaquina);
                        }
                        else
                        {
                            throw new Exception(L10n.T("La configuració de les màquines de tipus {0} és desconeguda", tipus));
                        }
                        // tipusSumaquines and nomSumaquines are paired by index, so nomSumaquines
                        // must have at least as many entries. Sub-machines keep their given names
                        // and get no index suffix, so each loop iteration recreates them with the
                        // same names.
                        for (int j = 0; j < tipusSumaquines.Count; j++)
                        {
                            CreadorTaulesBDD.Maquina newsuMaquina = null;
                            string _pathScriptsuMaquina = Path.Combine(PATH_SCRIPTS_MAQUINES, tipusSumaquines[j], tipusSumaquines[j] + ".sql");
                            if (File.Exists(Path.Combine(PATH_SCRIPTS_MAQUINES, tipusSumaquines[j], "Dades_" + tipusSumaquines[j] + ".sql")))
                            {
                                newsuMaquina = new MaquinaData(con, tipusSumaquines[j], nomSumaquines[j]);
                            }
                            else if (File.Exists(_pathScriptsuMaquina))
                            {
                                newsuMaquina = new Maquina(con, tipusSumaquines[j], nomSumaquines[j]);
                            }
                            else
                            {
                                throw new Exception(L10n.T("La configuració de les màquines de tipus {0} és desconeguda", tipusSumaquines[j]));
                            }
                            newsuMaquina.Crear();
                        }
                        newMaquina.Crear();
                    }
                    else if (tipus == "Robot" & conjunt == true)
                    {
                        string _pathScriptMaquina = Path.Combine(PATH_SCRIPTS_MAQUINES, tipus, tipus + ".sql");
                        if (File.Exists(Path.Combine(PATH_SCRIPTS_MAQUINES, tipus, "Dades_" + tipus + ".sql")))
                        {
                            newMaquina = new MaquinaData(con, tipus, _nomMaquina);
                        }
                        else if (File.Exists(_pathScriptMaquina))
                        {
                            newMaquina = new Maquina(con, tipus, _nomMaquina);
                        }
                        else
                        {
                            throw new Exception(L10n.T("La configuració de les màquines de tipus {0} és desconeguda", tipus));
                        }
                        newMaquina.Crear();
                        for (int j = 0; j < tipusSumaquines.Count; j++)
                        {
                            CreadorTaulesBDD.Maquina newsuMaquina = null;
                            string _pathScriptsuMaquina = Path.Combine(PATH_SCRIPTS_MAQUINES, tipusSumaquines[j], tipusSumaquines[j] + ".sql");
                            if (File.Exists(Path.Combine(PATH_SCRIPTS_MAQUINES, tipusSumaquines[j], "Dades_" + tipusSumaquines[j] + ".sql")))
                            {
                                newsuMaquina = new MaquinaData(con, tipusSumaquines[j], nomSumaquines[j]);
                            }
                            else if (File.Exists(_pathScriptsuMaquina))
                            {
                                newsuMaquina = new Maquina(con, tipusSumaquines[j], nomSumaquines[j]);
                            }
                            else
                            {
                                throw new Exception(L10n.T("La configuració de les màquines de tipus {0} és desconeguda", tipusSumaquines[j]));
                            }
                            newsuMaquina.Crear();
                        }
                    }
                    else
                    {
                        string _pathScriptMaquina = Path.Combine(PATH_SCRIPTS_MAQUINES, tipus, tipus + ".sql");
                        if (File.Exists(Path.Combine(PATH_SCRIPTS_MAQUINES, tipus, "Dades_" + tipus + ".sql")))
                        {
                            newMaquina = new MaquinaData(con, tipus, _nomMaquina);
                        }
                        else if (File.Exists(_pathScriptMaquina))
                        {
                            newMaquina = new Maquina(con, tipus, _nomMaquina);
                        }
                        else
                        {
                            throw new Exception(L10n.T("La configuració de les màquines de tipus {0} és desconeguda", tipus));
                        }
                        newMaquina.Crear();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure stops the whole loop; machines already created in earlier
                    // iterations stay in the database.
                    throw new Exception(L10n.T("No s'ha pogut crear la màquina {0} : {1}", _nomMaquina, ex.Message));
                }
            }
        }

        /// <summary>
        /// Mètode per crear la base de dades de nivell 1 (DBMaquines).
        /// </summary>
        /// <param name="con">Cadena de connexió.</param>
        /// <param name="nom">Nom de la base de dades a crear</param>
        public static void CrearDBMaquines(string con, string nom)
        {
            try
            {
                DBMaquines newDB = new DBMaquines(con, nom);

                newDB.Crear();
            }
            catch (Exception ex)
            {
                throw new Exception(L10n.T("No s'ha pogut crear la base de dades {0} : {1}", nom, ex.Message));
            }
        }

        /// <summary>
        /// Keys of the JSON object become the machine type names; the original exception is kept as
        /// InnerException.
        /// </summary>
        private static void carregarTipusMaquines()
        {
            try
            {
                _configMaquines = JsonConvert.DeserializeObject<Dictionary<string, ODB.TipusMaquina>>(File.ReadAllText(CONFIG_MAQUINES_PATH));
            }
            catch (Exception ex)
            {
                throw new Exception(L10n.T("Error al carregar les màquines disponibles: {0}", ex.Message), ex);
            }
        }

    }
}
