// Substitut del toolkit DrabetecTools_UI del fabricant: configuració del LogViewer (LogViewer.xcfg).
// Sense cap tipus WPF: els tests de Linux la deserialitzen.
namespace DrabetecTools_UI.Controls.LogViewerContext.Definicions
{
    /// <summary>
    /// El LogViewer mostra les línies tal com són i no en necessita cap paràmetre.
    /// </summary>
    public class ConfigLogViewer
    {
    }
}
