using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DrabetecTools;

namespace ODB_UI.CreadorTaulesBDD
{
    /// <summary>
    /// Classe que permet l'edició dels scripts
    /// </summary>
    internal static class ScriptEditor
    {
        /// <summary>
        /// Mètode per llegir un arxiu i canviar les paraules designades per les escollides
        /// </summary>
        /// <param name="path">Ubicació del script</param>
        /// <param name="placeholder">Paraula a canviar</param>
        /// <param name="newValue">Nou valor</param>
        /// <returns>Script canviat</returns>
        public static string[] ReadAndReplace(string path, string placeholder, string newValue)
        {
            // The path is concatenated into the text before translation, so the L10n key differs
            // per path.
            if (!File.Exists(path))
            {
                throw new Exception(L10n.T("L'script " + path + " no existeix."));
            }
            // Placeholders are replaced line by line before splitting into batches.
            return Parse_to_single_query(Find_and_repace(File.ReadAllLines(path), placeholder, newValue));
        }

        /// <summary>
        /// Mètode per llegir i montar un arxiu.
        /// </summary>
        /// <param name="path">Ubicació del script.</param>
        /// <returns>Script netejat.</returns>
        public static string[] Read(string path)
        {
            if (!File.Exists(path))
            {
                throw new Exception(L10n.T("L'script " + path + " no existeix."));
            }
            return Parse_to_single_query(File.ReadAllLines(path));
        }


        /// <summary>
        /// Plain ordinal, case-sensitive substring replacement on every line.
        /// </summary>
        private static string[] Find_and_repace(string[] text, string old_word, string new_word)
        {
            List<string> linies = new List<string>();
            foreach (string linia in text)
            {
                linies.Add(linia.Replace(old_word, new_word));
            }
            return linies.ToArray();
        }

        private static string[] Parse_to_single_query(string[] query_script)
        {
            List<string> consultes = new List<string>();
            StringBuilder consulta = new StringBuilder();
            foreach (string linia in query_script)
            {
                if (linia.Equals("GO") || linia.Contains("/***") || linia.Trim().Equals(""))
                {
                    if (!linia.Trim().Equals("") || consulta.Length > 0)
                    {
                        consultes.Add(consulta.ToString());
                    }

                    consulta = new StringBuilder();
                }

                else
                {
                    consulta.AppendLine(linia);
                }
            }
            // Last batch without a closing GO is kept unless blank.
            if (consulta.ToString().Trim().Equals(""))
            {
                return consultes.ToArray();
            }

            consultes.Add(consulta.ToString());
            return consultes.ToArray();
        }
    }
}
