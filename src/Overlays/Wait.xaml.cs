/*
 * Shows a single wait overlay with a message and a progress bar, driven through static methods.
 * ShowThreaded stores the text and progress mode in static fields, closes other overlays and asks
 * the main window to show a Wait. The constructor reads those fields and records itself as the
 * current instance. CloseThreaded and SetProgressThreaded then act on that instance through its
 * Dispatcher.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DrabetecTools;
using ODB_UI.Finestres;
using DrabetecTools_UI.Overlays;
using System.Windows.Threading;
using Microsoft.Win32;

namespace ODB_UI.Overlays
{
    public partial class Wait : OverlayBase, INotifyPropertyChanged
    {
        /// <summary>
        /// These fields refer to the most recently constructed Wait and stay null until one is
        /// built, so the close and progress methods need ShowThreaded first.
        /// </summary>
        private static Wait window;
        private static ProgressBar _prgBar;
        private static string _text;
        private static bool _progress;
        
        public Wait()
        {
            InitializeComponent();
            window = this;
            _prgBar = prgBar;
            window.Text = _text;
            prgBar.IsIndeterminate = !_progress;
        }

        public static void ShowThreaded(string text = null, bool progress = false)
        {
            _text = (text != null) ? text : L10n.T("Esperi un moment, si us plau...");
            _progress = progress;
            MainWindow.Instancia.CloseAllOverlays();
            MainWindow.Instancia.ShowOverlay<Wait>(null);
        }

        public static void CloseThreaded()
        {
            // BeginInvoke queues the call on the window's UI thread and returns without waiting.
            window.Dispatcher.BeginInvoke((Action)window.Close);
        }

        public static void SetProgressThreaded(int progress)
        {
            window.Dispatcher.BeginInvoke((Action)(() => _prgBar.Value = progress));
        }
        private string text;
        public string Text
        {
            get { return text; }
            set
            {
                if (text == value)
                    return;
                text = value;
                OnPropertyChanged(nameof(Text));
            }
        }
    }
}
