/*
 * Inicialitzar does nothing and always returns true, reporting success.
 */
namespace ODB_UI
{
    class ConfiguracioUI
    {
        internal static bool Inicialitzar()
        {
            return true;
        }
    }
}
