/*
 * A masked numeric login overlay. Digits from the on-screen buttons or the keyboard go through
 * Append, which keeps the real code in a private field of at most five characters and shows only
 * bullets in the text box. The Enter button passes the code to Usuaris.IniciSessio. On failure it
 * shows a message and clears the code once that message is dismissed, and on success it closes
 * with OverlayResult true. Cancel closes with OverlayResult false.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using DrabetecTools;
using DrabetecTools_UI.Overlays;
using DrabetecTools_UI.Tools;

namespace ODB_UI.Overlays
{
    /// <summary>
    /// Lògica d'interacció per a Login.xaml
    /// </summary>
    public partial class Login: OverlayBase
    {
        /// <summary>
        /// The real digits live only here, because passwordBox.Text holds nothing but bullet
        /// characters.
        /// </summary>
        private string password = "";

        public Login()
        {
            InitializeComponent();
            // Focusing the box at once lets key presses reach passwordBox_PreviewKeyDown without a
            // click first.
            passwordBox.Focus();
        }

        private void Button1_OnClick(object sender, RoutedEventArgs e)
        {
            Append('1');
        }

        private void Button2_OnClick(object sender, RoutedEventArgs e)
        {
            Append('2');
        }

        private void Button3_OnClick(object sender, RoutedEventArgs e)
        {
            Append('3');
        }

        private void Button4_OnClick(object sender, RoutedEventArgs e)
        {
            Append('4');
        }

        private void Button5_OnClick(object sender, RoutedEventArgs e)
        {
            Append('5');
        }

        private void Button6_OnClick(object sender, RoutedEventArgs e)
        {
            Append('6');
        }

        private void Button7_OnClick(object sender, RoutedEventArgs e)
        {
            Append('7');
        }

        private void Button8_OnClick(object sender, RoutedEventArgs e)
        {
            Append('8');
        }

        private void Button9_OnClick(object sender, RoutedEventArgs e)
        {
            Append('9');
        }

        private void Button0_OnClick(object sender, RoutedEventArgs e)
        {
            Append('0');
        }

        private void Append(char c)
        {
            // Digits past the fifth are dropped, but the mask below is still rebuilt: after
            // "12345", pressing 6 leaves the code and the five bullets as they were.
            if (password.Length<5) password += c.ToString();
            // One bullet per stored digit, so "123" is shown as "•••".
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < password.Length; i++)
            {
                sb.Append('•');
            }
            passwordBox.Text = sb.ToString();
            // Keeps the caret after the last bullet.
            passwordBox.SelectionStart = passwordBox.Text.Length;
        }

        /// <summary>
        /// Resets both the stored code and its mask together; the clear button, Backspace and a
        /// failed login all use it.
        /// </summary>
        private void Clear()
        {
            password = "";
            passwordBox.Text = "";
        }

        private void OnClearClicked(object sender, RoutedEventArgs e)
        {
            Clear();
        }

        private void OnEntrarClicked(object sender, RoutedEventArgs e)
        {
            // comprovem si el password és OK i fem log-in
            if (!Usuaris.IniciSessio(password))
            {
                // The callback runs when the message is dismissed, so the wrong code is wiped and
                // the user starts again.
                MessageOverlay.Show(L10n.T("El codi introduït no es vàlid."), r =>
                {
                    Clear();
                    return;
                });
                // Returning here keeps the overlay open and leaves OverlayResult unset.
                return;
            }
            OverlayResult = true;
            Close();
        }

        private void OnCancelarClicked(object sender, RoutedEventArgs e)
        {
            OverlayResult = false;
            Close();
        }

        private void passwordBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Converts the key to its virtual-key code, whose digit keys match the ASCII codes for
            // '0' to '9'; the numeric keypad's digits are mapped to the same characters.
            char c = (char)KeyInterop.VirtualKeyFromKey(e.Key);
            // The keypad's digit keys form a contiguous range, so NumPad7 gives '0' + 7 = '7'.
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) c = (char)('0' + (e.Key - Key.NumPad0));
            if (Char.IsDigit(c)) Append(c);
            // Backspace wipes the whole code, not just the last digit.
            if (e.Key == Key.Back) Clear();
            // Every other key is marked handled so the box never receives typed text; Escape,
            // Enter and Return are left unhandled so they keep routing.
            if (e.Key != Key.Escape && e.Key != Key.Enter && e.Key != Key.Return) e.Handled = true;
        }
    }
}
