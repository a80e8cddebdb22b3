// Substitut del toolkit DrabetecTools_UI del fabricant: teclat de pantalla.
namespace DrabetecTools_UI.OSK
{
    public static class Keyboard
    {
        /// <summary>
        /// On es mostren els overlays; el fixa MainWindow.
        /// </summary>
        public static IOverlayHost OverlayHost { get; set; }
    }
}
