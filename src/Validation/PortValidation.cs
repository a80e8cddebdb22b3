using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using DrabetecTools;

namespace ODB_UI.Validation
{
    /// <summary>
    /// Up to five digits only; the range is not checked, so "99999" and "0" pass.
    /// </summary>
    public class PortValidation : ValidationRule
    {
        /// <summary>
        /// Mètode que valida el port introduit per l'usuari.
        /// </summary>
        /// <param name="value">Valor introduit per l'usuari.</param>
        /// <param name="cultureInfo">Informació de la cultura.</param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = ValidationResult.ValidResult;

            string valor;
            valor = value as string;

            if (!(value is string))
            {
                valor = string.Empty;
            }

            string pattern = @"^\d{1,5}$";


            if (!Regex.IsMatch(valor, pattern))
            {
                result = new ValidationResult(false, L10n.T("Port incorrecte"));
            }
            return result;
        }
    }
}
