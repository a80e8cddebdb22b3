// Substitut del model de configuració del servei ODB: enllaç d'una variable OPC amb columnes de la base de dades.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ODB
{
    public class BindingOPC
    {
        public BindingOPC()
        {
        }

        public BindingOPC(string nodeID, string connectorID, int frequenciaLlegir)
        {
            VariableOPC.NodeID = nodeID;
            VariableOPC.ConnectorID = connectorID;
            VariableOPC.FrequenciaLlegir = frequenciaLlegir;
        }

        public VariableOPC VariableOPC { get; set; } = new VariableOPC();

        public List<VariableBDDXML> VariablesBDD { get; set; } = new List<VariableBDDXML>();

        /// <summary>
        /// IDs (VariableOPC.ObtenirID) de les variables que escriu aquesta.
        /// </summary>
        public ObservableCollection<string> VariablesEscriureBDD { get; set; } = new ObservableCollection<string>();
    }

    public class VariableOPC
    {
        public string NodeID { get; set; }

        public string ConnectorID { get; set; }

        public int FrequenciaLlegir { get; set; }

        /// <summary>
        /// L'identificador únic d'una variable: connector i node.
        /// </summary>
        public static string ObtenirID(string connectorID, string nodeID)
        {
            return connectorID + ":" + nodeID;
        }
    }

    public class VariableBDDXML
    {
        public VariableBDDXML()
        {
        }

        public VariableBDDXML(string nom, string taula)
        {
            Nom = nom;
            Taula = taula;
        }

        public string Nom { get; set; }

        /// <summary>
        /// Esquema i taula, p. ex. "dbo.Maquina1".
        /// </summary>
        public string Taula { get; set; }
    }
}
