using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using DrabetecTools;

namespace ODB_UI.Validation
{
    public class IPValidation : ValidationRule
    {
        /// <summary>
        /// Mètode que valida la IP introduida per l'usuari.
        /// </summary>
        /// <param name="value">Valor introduit per l'usuari.</param>
        /// <param name="cultureInfo">Informació de la cultura.</param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = ValidationResult.ValidResult;

            string valor;
            valor = value as string;

            // Non-string values, including null, are validated as empty and so fail.
            if (! (value is string))
            {
                valor = string.Empty;
            }

            // \d without RegexOptions.ECMAScript also matches non-ASCII Unicode digits.
            string pattern = @"^\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}$";


            if (!Regex.IsMatch(valor, pattern))
            {
                result = new ValidationResult(false, L10n.T("Adreça IP incorrecte"));
            }
            return result;
        }
    }
}
