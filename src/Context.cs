using System;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;
using DrabetecTools.Windows;
using System.Windows;
using DrabetecTools_UI.Controls.LogViewerContext.Definicions;

namespace ODB_UI
{
    /// <summary>
    /// Static state shared by the whole UI; Inicialitzar must run before any property here is read.
    /// </summary>
    public static class Context
    {
        #region Camps

        // Noms fitxers de configuracións.
        private const string NOM_CONFIG_ODB = "ODB.xml";
        /// <summary>
        /// Relative file names resolve against the process working directory, not the executable
        /// folder.
        /// </summary>
        private const string NOM_CONFIG_LOGVIEWER = "LogViewer.xcfg";

        /// <summary>
        /// Relative to the working directory, so starting the tool from another folder breaks data
        /// loading.
        /// </summary>
        private const string RUTA_DADES = @"..\Dades";
        private const string NOM_TIPUS_MAQUINES = "TipusMaquines.json";
        private const string RUTA_PLANTILLES_MAQUINA = "PlantillesMaquines";

        #endregion

        #region Propietats

        // Servei ODB.
        public static WindowsService ServeiODB { get; private set; }

        // Configuració ODB.
        public static ODB.ConfiguracioODB ConfigODB { get; set; }

        // Configuració LogViewer.
        public static ConfigLogViewer ConfigLogViewer { get; set; }

        // Tipus de màquines.
        public static Dictionary<string, ODB.TipusMaquina> TipusMaquines { get; set; }

        // Plantilles de les màquines.
        public static Dictionary<string, Estructures.PlantillaMaquina> PlantillesMaquina { get; set; }

        #endregion

        #region Mètodes interns

        // Inicialitza dades que necessita el context.
        internal static bool Inicialitzar()
        {
            // Servei ODB.
            Context.ServeiODB = new DrabetecTools.Windows.WindowsService(ODB.Servei.ServeiODB.NOM_SERVEI_ODB,
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ODB.exe"));

            // Carregar la configuració del sistema.
            CarregarConfigODB();
            // Runs after the ODB configuration, so if ODB.xml is missing or malformed the
            // exception stops everything after it.
            CarregarConfigLogViewer();

            // Carregar dades del catàleg de maquines.
            TipusMaquines = JsonConvert.DeserializeObject<Dictionary<string, ODB.TipusMaquina>>(File.ReadAllText(Path.Combine(RUTA_DADES, NOM_TIPUS_MAQUINES))) ;

            // Carregar les plantilles de les diferents màquines.
            CarregarPlantillesMaquina();

            // Retornar quelcom per indicar que ha anat bé.
            return true;
        }

        // Carregar la configuració del sistema.
        internal static void CarregarConfigODB()
        {
            // Instanciar configuració.
            ConfigODB = new ODB.ConfiguracioODB();

            // Processar fitxer XML de configuració.
            XmlSerializer deserializer = new XmlSerializer(typeof(ODB.ConfiguracioODB));
            using (StreamReader reader = new StreamReader(NOM_CONFIG_ODB))
            {
                // Replaces the instance created above; if deserialization throws, ConfigODB keeps
                // that empty default.
                ConfigODB = (ODB.ConfiguracioODB)deserializer.Deserialize(reader);
            }
        }

        // Desar la configuració del sistema.
        public static void DesarConfigODB()
        {
            // Processar fitxer XML de configuració.
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Empty prefix and namespace stop the serializer writing xsi/xsd declarations on the
            // root element.
            ns.Add("", "");
            XmlSerializer serializer = new XmlSerializer(typeof(ODB.ConfiguracioODB));
            // StreamWriter truncates the file first, so an exception during Serialize leaves
            // ODB.xml partly written.
            using (StreamWriter writer = new StreamWriter(NOM_CONFIG_ODB))
            {
                serializer.Serialize(writer, ConfigODB, ns);
            }
        }

        /// <summary>
        /// Reads LogViewer.xcfg; a missing file throws FileNotFoundException to the caller.
        /// </summary>
        internal static void CarregarConfigLogViewer()
        {
            // Instanciar configuració.
            ConfigLogViewer = new ConfigLogViewer();

            // Processar fitxer XML de configuració.
            XmlSerializer deserializer = new XmlSerializer(typeof(ConfigLogViewer));
            // Path is relative to the working directory, the same as ODB.xml.
            using (StreamReader reader = new StreamReader(NOM_CONFIG_LOGVIEWER))
            {
                ConfigLogViewer = (ConfigLogViewer)deserializer.Deserialize(reader);
            }
        }

        // Llegir la configuració de les variables del TCP.
        internal static void CarregarNomsVariablesTCP()
        {
            // Instanciar configuració.
            ConfigODB = new ODB.ConfiguracioODB();

            // Processar fitxer XML de configuració.
            XmlSerializer deserializer = new XmlSerializer(typeof(ODB.ConfiguracioODB));
            // Reloads the whole ODB configuration, overwriting any unsaved changes in ConfigODB.
            using (StreamReader reader = new StreamReader(NOM_CONFIG_ODB))
            {
                ConfigODB = (ODB.ConfiguracioODB)deserializer.Deserialize(reader);
            }
        }

        // Carregar les plantilles de les màquines.
        private static void CarregarPlantillesMaquina()
        {
            // Instanciar el diccionari de les plantilles.
            PlantillesMaquina = new Dictionary<string, Estructures.PlantillaMaquina>();

            // Recórrer les plantilles i designar-les al diccionari.
            foreach (string fitxerPlantilla in Directory.EnumerateFiles(Path.Combine(RUTA_DADES, RUTA_PLANTILLES_MAQUINA), "*.xml"))
            {
                // El nom que es guardarà será el nom del fitxer (sense la extensió).
                string nomPlantilla = Path.GetFileNameWithoutExtension(fitxerPlantilla);
                // El contingut serà el contingut del fitxer.
                string contingutPlantilla = File.ReadAllText(fitxerPlantilla);

                // Guardar.
                PlantillesMaquina.Add(nomPlantilla, new Estructures.PlantillaMaquina(nomPlantilla, contingutPlantilla));
            }
        }

        #endregion
    }
}
