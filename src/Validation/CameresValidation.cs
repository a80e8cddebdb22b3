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

            string patroUnaCamera = @"^\d{1,3}$";
            // Only the start is anchored, so "21;21;x5" also passes; the patroPuntIComaFinal and
            // patroLletraFinal checks reject a trailing ";" or letter.
            string patroLlista = @"^\d{1,3}\;\d{1,3}"; // 21;21;
            string patroPuntIComaFinal = @";$";
            string patroBuit = @"^$";
            string patroLletraFinal = @"[A-Za-z]$";


            if ((!Regex.IsMatch(valor, patroUnaCamera) && !Regex.IsMatch(valor, patroLlista) && !Regex.IsMatch(valor, patroBuit)) || (Regex.IsMatch(valor, patroPuntIComaFinal) || Regex.IsMatch(valor, patroLletraFinal)))
            {
                result = new ValidationResult(false, L10n.T("Format de cameres incorrecte. Assegurat de que hi hagi el punt i coma"));
            }
            return result;
        }
    }
}
