// Substitut del toolkit DrabetecTools_UI del fabricant: controls de les pàgines.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DrabetecTools_UI.Controls.LogViewerContext.Definicions;

namespace DrabetecTools_UI.Controls
{
    /// <summary>
    /// Entrada clicable amb un text.
    /// </summary>
    public class LinkItem : Button
    {
        public string Text
        {
            get { return Content as string; }
            set { Content = value; }
        }

        public event RoutedEventHandler LinkClick
        {
            add { Click += value; }
            remove { Click -= value; }
        }
    }

    /// <summary>
    /// Capsa de text de les pantalles tàctils.
    /// </summary>
    public class TouchBox : TextBox
    {
    }

    /// <summary>
    /// ListView que s'ordena clicant la capçalera d'una columna; un segon clic inverteix l'ordre.
    /// </summary>
    public class SortableListView : ListView
    {
        public SortableListView()
        {
            AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(OnCapcaleraClick));
        }

        /// <summary>
        /// Ordena pel camí de DisplayMemberBinding ("" és l'element mateix) o, si la columna té
        /// plantilla, per la propietat que diu la capçalera.
        /// </summary>
        private void OnCapcaleraClick(object sender, RoutedEventArgs e)
        {
            var columna = (e.OriginalSource as GridViewColumnHeader)?.Column;
            if (columna == null)
                return;
            var propietat = columna.DisplayMemberBinding is Binding b ? b.Path?.Path ?? "" : columna.Header as string;
            var ordre = Items.SortDescriptions.Count > 0 && Items.SortDescriptions[0].PropertyName == propietat &&
                        Items.SortDescriptions[0].Direction == ListSortDirection.Ascending
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;
            Items.SortDescriptions.Clear();
            Items.SortDescriptions.Add(new SortDescription(propietat, ordre));
        }
    }

    /// <summary>
    /// Mostra les línies d'un fitxer de log.
    /// </summary>
    public class LogViewer : ListBox, IDisposable
    {
        /// <summary>
        /// Si és cert, en carregar un fitxer es va a l'última línia.
        /// </summary>
        public bool AutoScroll { get; set; }

        public void CarregarConfiguracio(ConfigLogViewer config)
        {
        }

        /// <summary>
        /// El servei pot tenir el fitxer obert per escriure-hi.
        /// </summary>
        public void CarregarFitxer(string fitxer)
        {
            var linies = new List<string>();
            using (var reader = new StreamReader(new FileStream(fitxer, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                while (reader.ReadLine() is string linia)
                    linies.Add(linia);
            ItemsSource = linies;
            if (AutoScroll && linies.Count > 0)
                ScrollIntoView(linies[linies.Count - 1]);
        }

        public void Dispose()
        {
            ItemsSource = null;
        }
    }
}
