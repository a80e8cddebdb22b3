/*
 * Handles page navigation. Each Pagines value is mapped to a content page type, and that page
 * opens only after Usuaris grants the permission the page requires. The outcome is reported
 * through the canChange callback, together with the final enqueue flag. History is kept in
 * Anteriors, and one shared instance serves the whole application.
 */
using System;
using System.Linq;
using ODB;
using ODB_UI.Estructures;
using ODB_UI.Pages;
using DrabetecTools_UI.Tools;
using ODB_UI.Pages.Assistent;

namespace ODB_UI.Eines;

class Navigator : Navigation<Pagines>
{
    public static Navigator Instance = new();

    protected override void TryChangePage(Pagines pagina, bool enqueue, Action<bool, bool> canChange)
    {
        // When the page being left is the start page or any assistant step, enqueue is forced to
        // false. That flag is what is passed on to canChange.
        if (PasActual == Pagines.Inici)
            enqueue = false;
        else if (PasActual == Pagines.Assistent_BDD)
            enqueue = false;
        else if (PasActual == Pagines.Assistent_Maquines)
            enqueue = false;
        else if (PasActual == Pagines.Assistent_Resum)
            enqueue = false;

        // If the target is the top entry of Anteriors and is not being queued, that entry is
        // popped. For example, going from Log to Inici when Inici is on top removes Inici from the
        // history.
        if (Anteriors.Count > 0)
            if (Anteriors.First() == pagina && !enqueue)
                Anteriors.Pop();

        switch (pagina)
        {
            case Pagines.Inici:
                NavegarAmbPermis<ODB_UI.Pages.Inici>(PermisODB.Inici, b => canChange?.Invoke(b, enqueue));
                break;
            case Pagines.Log:
                NavegarAmbPermis<VisualitzacioLog>(PermisODB.Log, b => canChange?.Invoke(b, enqueue));
                break;
            case Pagines.Configuracio:
                NavegarAmbPermis<ODB_UI.Pages.Configuracio>(PermisODB.Configuracio, b => canChange?.Invoke(b, enqueue));
                break;
            case Pagines.EstatServei:
                NavegarAmbPermis<ODB_UI.Pages.EstatServei>(PermisODB.EstatServei, b => canChange?.Invoke(b, enqueue));
                break;
            case Pagines.CarregarConfigPlc:
                NavegarAmbPermis<Pages.LlegirConfigPlc>(PermisODB.Configuracio, b => canChange?.Invoke(b, enqueue));
                break;
            case Pagines.Assistent_BDD:
                NavegarAmbPermis<Pages.Assistent.Assistent_BDD>(PermisODB.Configuracio, b => canChange?.Invoke(b, enqueue));
                break;
            case Pagines.Assistent_Maquines:
                NavegarAmbPermis<Pages.Assistent.Assistent_Maquines>(PermisODB.Configuracio, b => canChange?.Invoke(b, enqueue));
                break;
            case Pagines.Assistent_Resum:
                NavegarAmbPermis<Pages.Assistent.Assistent_Resum>(PermisODB.Configuracio, b => canChange?.Invoke(b, enqueue));
                break;
        }
    }

    /// <summary>
    /// Asks Usuaris for the permission. If it is granted, the navigator opens page type T and
    /// passes canContinue on. If it is refused, false is reported and the page stays as it is.
    /// </summary>
    private void NavegarAmbPermis<T>(PermisODB permis, Action<bool> canContinue) where T : DrabetecTools_UI.Pages.ContentPage
    {
        Usuaris.NecessitaPermis(permis, b =>
        {
            if (b)
                Navigate<T>(canContinue);
            else
                canContinue?.Invoke(false);
        });
    }

    public override void GoToStart()
    {
        GoTo(Pagines.Inici);
    }

    /// <summary>
    /// Resets the history so that it holds only Inici.
    /// </summary>
    public void NetejarHistoriaAlCarregar()
    {
        Anteriors.Clear();
        Anteriors.Push(Pagines.Inici);
    }
}
