/*
 * Enumerates permission values, implicitly numbered zero to four in order.
 */
namespace ODB_UI.Estructures
{
    public enum PermisODB
    {
        Inici,
        Log,
        EstatServei,
        Configuracio,
        ConfiguracioAvançada
    }
}
