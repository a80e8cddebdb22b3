// Substitut del model de configuració del servei ODB: una connexió amb el PLC d'una màquina.
using System.Xml.Serialization;
using SCPLibrary.Connection;

namespace ODB
{
    public class ConnexioOPC : Notificable
    {
        // Les submàquines que coneix CreadorTaulesBDD/Maquina.cs.
        private static readonly string[] CLAUS_SUBMAQUINES =
        {
            "MXP_Entrada1", "MXP_Entrada2", "MXP_Entrada3", "MXP_Entrada4",
            "MXP_Sortida1", "MXP_Sortida2", "MXP_Sortida3", "MXP_Sortida4",
            "MXP_Robot",
            "MXP_Apilador1", "MXP_Apilador2", "MXP_Apilador3", "MXP_Apilador4",
            "MXP_Girador1", "MXP_Girador2", "MXP_Girador3", "MXP_Girador4"
        };

        private string connectorID;
        private string direccioIP;
        private int port;
        private string nomServei;
        private ConnectorType tipus;
        private bool habilitada;
        private bool connectada;
        private string nomVarHeartbeatPC;
        private string nomVarHeartbeatPLC;
        private string tipusMaquina;
        private string almacen = "";
        private string camares = "";
        private string sufix;

        /// <summary>
        /// Totes les submàquines i robots fills hi són desactivats i sense càmeres.
        /// </summary>
        public ConnexioOPC()
        {
            foreach (string clau in CLAUS_SUBMAQUINES)
            {
                Submaquines[clau] = false;
                CameresSubmaquines[clau] = "";
            }
            for (int i = 1; i <= 4; i++)
            {
                RobotsFills["Robot_" + i] = false;
                CameresRobotsFills["Robot_" + i] = "";
            }
        }

        public string ConnectorID { get => connectorID; set => Canviar(ref connectorID, value); }

        public string DireccioIP { get => direccioIP; set => Canviar(ref direccioIP, value); }

        public int Port { get => port; set => Canviar(ref port, value); }

        public string NomServei { get => nomServei; set => Canviar(ref nomServei, value); }

        public ConnectorType Tipus { get => tipus; set => Canviar(ref tipus, value); }

        public bool Habilitada { get => habilitada; set => Canviar(ref habilitada, value); }

        /// <summary>
        /// Resultat de l'última comprovació; no es desa.
        /// </summary>
        [XmlIgnore]
        public bool Connectada { get => connectada; set => Canviar(ref connectada, value); }

        public string NomVarHeartbeatPC { get => nomVarHeartbeatPC; set => Canviar(ref nomVarHeartbeatPC, value); }

        public string NomVarHeartbeatPLC { get => nomVarHeartbeatPLC; set => Canviar(ref nomVarHeartbeatPLC, value); }

        /// <summary>
        /// Clau de Dades/TipusMaquines.json.
        /// </summary>
        public string TipusMaquina { get => tipusMaquina; set => Canviar(ref tipusMaquina, value); }

        /// <summary>
        /// Valor de CFG_Maquines.Magatzems.
        /// </summary>
        public string Almacen { get => almacen; set => Canviar(ref almacen, value); }

        /// <summary>
        /// Llista de càmeres, p. ex. "21;22".
        /// </summary>
        public string Camares { get => camares; set => Canviar(ref camares, value); }

        public string Sufix { get => sufix; set => Canviar(ref sufix, value); }

        public Diccionari<bool> Submaquines { get; set; } = new Diccionari<bool>();

        public Diccionari<bool> RobotsFills { get; set; } = new Diccionari<bool>();

        public Diccionari<string> CameresSubmaquines { get; set; } = new Diccionari<string>();

        public Diccionari<string> CameresRobotsFills { get; set; } = new Diccionari<string>();
    }
}
