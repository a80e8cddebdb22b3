/*
 * The first wizard step. Next refuses to move on while any validation error remains on the page,
 * and otherwise opens the machines step. While the page exists, a change in security level
 * re-checks the Configuracio permission and sends the user to the start page if it is refused.
 */
using System.Windows;
using DrabetecTools_UI.Pages;
using DrabetecTools_UI.Validation;
using DrabetecTools;
using DrabetecTools_UI.Tools;
using ODB_UI.Estructures;
using ODB_UI.Eines;
using ODB_UI.Overlays;

namespace ODB_UI.Pages.Assistent
{
    public partial class Assistent_BDD : ContentPage
    {
        public Assistent_BDD()
        {
            InitializeComponent();
            // Subscribes to a static event, so Dispose must unsubscribe or the event keeps this
            // page alive.
            Usuaris.NivellSeguretatCanviat += UsuarisOnNivellSeguretatCanviat;
        }

        protected override void Dispose(bool disposing)
        {
            Usuaris.NivellSeguretatCanviat -= UsuarisOnNivellSeguretatCanviat;
            base.Dispose(disposing);
        }

        private void UsuarisOnNivellSeguretatCanviat(int anterior, int actual)
        {
            Usuaris.VerificarPermis(PermisODB.Configuracio, r =>
            {
                if (!r)
                {
                    Navigator.Instance.GoToStart();
                }
            });
        }

        private void Seguent_Click(object sender, RoutedEventArgs e)
        {
            // A non-null error source means at least one bound field on this page fails
            // validation.
            if (ValidationHelper.GetValidationErrorSource(this) != null)
            {
                MessageOverlay.Show(L10n.T("Hi ha errors de validació. No es pot continuar amb les dades actuals."),
                    L10n.T("Atenció"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning, _ => { });
                return;
            }
            Navigator.Instance.GoTo(Pagines.Assistent_Maquines);
        }
    }
}
