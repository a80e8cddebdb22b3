// Substitut de la llibreria SCPLibrary del fabricant (connexió OPC UA amb els PLC): configuració d'un connector.
namespace SCPLibrary.Connection
{
    /// <summary>
    /// Tipus de connector; ConnexioOPC.Tipus el desa a ODB.xml.
    /// </summary>
    public enum ConnectorType
    {
        OpcUa
    }

    /// <summary>
    /// Dades per obrir una connexió. El substitut només fa servir Ip i Port.
    /// </summary>
    public class ConnectorConfiguration
    {
        public string Ip { get; set; }

        public int Port { get; set; }

        public string NomServei { get; set; }

        public ConnectorType ConnectorType { get; set; }

        public bool BrowseOnlyVariables { get; set; }

        public string SessionName { get; set; }
    }
}
