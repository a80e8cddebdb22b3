using System.Globalization;
using System.Windows.Controls;
using DrabetecTools;


namespace ODB_UI.Validation
{
    /// <summary>
    /// Classe de validació de les cadenes introduides.
    /// </summary>
    public class NotNullOrEmptyValidation : ValidationRule
    {
        /// <summary>
        /// Mètode que valida la cadena introduida.
        /// </summary>
        /// <param name="value">Valor introduit per l'usuari.</param>
        /// <param name="cultureInfo">Informació de la cultura.</param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Non-string values, including null, count as empty. Whitespace-only text passes.
            string text = (value as string) ?? string.Empty;

            // Comprovar que no és buit
            if (string.IsNullOrEmpty(text))
            {
                return new ValidationResult(false, L10n.T("Valor incorrecte"));
            }

            return ValidationResult.ValidResult;
        }

        
    }
}
