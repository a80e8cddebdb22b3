// Substitut del toolkit DrabetecTools_UI del fabricant: cerca d'errors de validació.
using System.Windows;
using System.Windows.Media;

namespace DrabetecTools_UI.Validation
{
    public static class ValidationHelper
    {
        /// <summary>
        /// Primer element de l'arbre visual (ell inclòs) amb un error de validació, o null.
        /// </summary>
        public static DependencyObject GetValidationErrorSource(DependencyObject element)
        {
            if (System.Windows.Controls.Validation.GetHasError(element))
                return element;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var font = GetValidationErrorSource(VisualTreeHelper.GetChild(element, i));
                if (font != null)
                    return font;
            }
            return null;
        }
    }
}
