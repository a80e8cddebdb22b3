using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using DrabetecTools;

namespace ODB_UI.Validation
{
    /// <summary>
    /// Accepts empty, a single 1 to 3 digit number, or text starting "n;n" with no trailing ";" and
    /// no final letter.
    /// </summary>
    public class CameresValidation : ValidationRule
    {


        /// <summary>
        /// Mètode que valida la llista de càmeres introduida per l'usuari.
        /// </summary>
        /// <param name="value">Valor introduit per l'usuari.</param>
        /// <param name="cultureInfo">Informació de la cultura.</param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = ValidationResult.ValidResult;

            string valor = ((value as string) ?? string.Empty);

            string pattern1 = @"^\d{1,3}$";
            // Only the start is anchored, so "21;21;x5" also passes; the pattern3 and pattern5
            // checks reject a trailing ";" or letter.
            string pattern2 = @"^\d{1,3}\;\d{1,3}"; // 21;21;
            string pattern3 = @";$";
            string pattern4 = @"^$";
            string pattern5 = @"[A-Za-z]$";


            if ((!Regex.IsMatch(valor, pattern1) && !Regex.IsMatch(valor, pattern2) && !Regex.IsMatch(valor, pattern4)) || (Regex.IsMatch(valor, pattern3) || Regex.IsMatch(valor, pattern5)))
            {
                result = new ValidationResult(false, L10n.T("Format de cameres incorrecte. Assegurat de que hi hagi el punt i coma"));
            }
            return result;
        }
    }
}
