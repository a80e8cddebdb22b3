// Substitut del toolkit DrabetecTools_UI del fabricant: qui mostra els overlays (MainWindow).
using System;
using DrabetecTools_UI.Overlays;

namespace DrabetecTools_UI
{
    public interface IOverlayHost
    {
        T ShowOverlay<T>(T over, Action<T, bool?> action = null) where T : OverlayBase;

        T ShowOverlay<T>(Action<T, bool?> action = null) where T : OverlayBase, new();

        void CloseOverlay(OverlayBase overlayBase);

        void CloseAllOverlays();

        bool OverlayOpened<T>();
    }
}
