/*
 * Turns an XML machine template into configuration entries. The connector id and machine name are
 * written into its placeholders, and the text is deserialized as ConfiguracioODB. Its OPC bindings
 * and tables to optimize are then appended to the caller's configuration on the UI thread.
 */
using ODB;
using System;
using System.IO;
using System.Security;
using System.Xml.Serialization;

namespace ODB_UI.Estructures
{
    public class PlantillaMaquina
    {
        private const string PLACEHOLDER_ID_CONNECTOR = "{ID_CONNECTOR}";
        private const string PLACEHOLDER_NOM_MAQUINA = "{NOM_MAQUINA}";

        private string tipus;
        private string contingut;

        public PlantillaMaquina(string tipus, string contingut)
        {
            this.tipus = tipus;
            this.contingut = contingut;
        }

        /// <summary>
        /// Replace fills every occurrence of each placeholder. Entries already in configODB are
        /// kept, and nothing checks for duplicates.
        /// </summary>
        public void ObtenirConfiguracioODB(string idConnector, string nomMaquina, ConfiguracioODB configODB)
        {
            // Values are escaped, so characters like '<' or '&' in them stay text in the XML.
            string xml = contingut.Replace(PLACEHOLDER_ID_CONNECTOR, SecurityElement.Escape(idConnector))
                .Replace(PLACEHOLDER_NOM_MAQUINA, SecurityElement.Escape(nomMaquina));

            XmlSerializer serializer = new XmlSerializer(typeof(ConfiguracioODB));
            using (TextReader r = new StringReader(xml))
            {
                // Malformed XML makes Deserialize throw InvalidOperationException before anything
                // is added.
                var configFitxer = (ConfiguracioODB)serializer.Deserialize(r);
                foreach (var bindingOPC in configFitxer.BindingsOPC)
                {
                    // Si no fem això, falla per desincronia amb altres threads.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Invoke blocks until the add runs, so items are appended in file order
                        // and all of them are in place when the method returns.
                        configODB.BindingsOPC.Add(bindingOPC);
                    });
                }
                foreach (Optimitzador taulaOptimitzar in configFitxer.Optimitzador.TaulesOptimitzar)
                {
                    // Si no fem això, falla per desincronia amb altres threads.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        configODB.Optimitzador.TaulesOptimitzar.Add(taulaOptimitzar);
                    });
                }
            }
        }
    }
}
