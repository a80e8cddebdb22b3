// Substitut de la llibreria SCPLibrary del fabricant: en lloc d'OPC UA obre una connexió TCP a Ip:Port
// i llegeix com a nodes les línies que envia l'altre extrem, p. ex. el substitut de PLC de stubs/PLC.
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using SCPLibrary.Connection;

namespace SCPLibrary
{
    public class SCP
    {
        // Temps màxim per obrir una connexió, en mil·lisegons.
        private const int TEMPS_ESPERA = 2000;

        // Connexions obertes per identificador de connector.
        private readonly Dictionary<string, TcpClient> connexions = new Dictionary<string, TcpClient>();

        /// <summary>
        /// Obre la connexió TCP i la desa amb connectorID; llança una excepció si ningú respon a temps.
        /// </summary>
        public void OpenConnection(string connectorID, ConnectorConfiguration config)
        {
            TcpClient client = new TcpClient();
            using (CancellationTokenSource cts = new CancellationTokenSource(TEMPS_ESPERA))
            {
                client.ConnectAsync(config.Ip, config.Port, cts.Token).AsTask().GetAwaiter().GetResult();
            }
            connexions[connectorID] = client;
        }

        /// <summary>
        /// Retorna les línies que envia l'altre extrem, una per node, fins que tanca la connexió.
        /// El segon paràmetre no té efecte en el substitut.
        /// </summary>
        public List<string> BrowseNodeIdList(string connectorID, bool opcio)
        {
            List<string> nodes = new List<string>();
            using (StreamReader lector = new StreamReader(connexions[connectorID].GetStream()))
            {
                string linia;
                while ((linia = lector.ReadLine()) != null)
                {
                    nodes.Add(linia);
                }
            }
            return nodes;
        }

        public void CloseConnection(string connectorID)
        {
            connexions[connectorID].Close();
            connexions.Remove(connectorID);
        }
    }
}
