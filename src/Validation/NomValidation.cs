using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using DrabetecTools;

namespace ODB_UI.Validation
{
    /// <summary>
    /// Like NomMaquinaValidation but also allows underscores.
    /// </summary>
    public class NomValidation : ValidationRule
    {

        /// <summary>
        /// Mètode que valida el nom introduit per l'usuari.
        /// </summary>
        /// <param name="value">Valor introduit per l'usuari.</param>
        /// <param name="cultureInfo">Informació de la cultura.</param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string input = (value as string) ?? string.Empty;

            // 1.- Comprovar que no és buit
            if (string.IsNullOrEmpty(input))
            {
                return new ValidationResult(false, L10n.T("Text incorrecte"));
            }

            // 2.- Comprovar que només conté lletres, números i guions baixos
            string pattern = @"^[a-zA-Z0-9_]*$";
            if (!Regex.IsMatch(input, pattern))
            {
                return new ValidationResult(false, L10n.T("Text incorrecte"));
            }

            return ValidationResult.ValidResult;
        }
    }

}
