/*
 * Holds the bindable configuration models behind the database and OPC configuration pages. In the
 * first three classes, each notifying setter returns early when the new value equals the stored
 * one; otherwise it stores the value and raises PropertyChanged with the property's name. Plain
 * auto-properties raise nothing. VariableBDDConfig links a named table column to a
 * VariableOPCConfig, and ColumnaBDD describes a column by name, table and type.
 * VariableOptimitzarBDD keeps only its column: its flags read and write the current optimisation
 * table of the shared Configuracio.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ODB;
using ODB_UI.Eines;
using ODB_UI.Estructures;
using ODB_UI.Finestres;
using ODB_UI.Overlays;
using DrabetecTools;
using DrabetecTools_UI;
using DrabetecTools_UI.Controls;
using DrabetecTools_UI.Pages;
using DrabetecTools_UI.Tools;

namespace ODB_UI.Pages
{
    public class VariablesCreadorTaulesBDD : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The defaults give an empty name and prefix, an index range from 1 to 1, the machine type
        /// text "NO TYPE" and an empty machine list.
        /// </summary>
        public VariablesCreadorTaulesBDD()
        {
            NomMaquina = "";
            IdxInicial = 1;
            IdxFinal = 1;
            PreIdx = "";
            TipusMaquina = "NO TYPE";
            _llistaMaquines = new List<string>();
        }

        public string _nomMaquina;

        public string NomMaquina
        {
            get => _nomMaquina;
            set
            {
                if (_nomMaquina == value) return;
                _nomMaquina = value;
                OnPropertyChanged("NomMaquina");
            }
        }
        /// <summary>
        /// Plain auto-property, so changing TipusMaquina raises no PropertyChanged and bound views
        /// do not see later changes.
        /// </summary>
        public string TipusMaquina { get; set; }
        private string _preIdx;
        public string PreIdx
        {
            get { return _preIdx; }
            set
            {
                if (_preIdx == value) return;
                _preIdx = value;
                OnPropertyChanged("PreIdx");
            }
        }
        public int _idxFinal;
        public int IdxFinal
        {
            get { return _idxFinal; }
            set
            {
                if (_idxFinal == value) return;
                _idxFinal = value;
                OnPropertyChanged("IdxFinal");
            }
        }
        public int _idxInicial;
        public int IdxInicial
        {
            get { return _idxInicial; }
            set
            {
                if (_idxInicial == value) return;
                _idxInicial = value;
                OnPropertyChanged("IdxInicial");
            }
        }
        public List<string> _llistaMaquines;

        public List<string> LlistaMaquines
        {
            get { return _llistaMaquines; }
            set
            {
                // Compares references, so adding to or removing from the current list raises
                // nothing; only assigning a different list instance notifies.
                if (_llistaMaquines == value) return;

                _llistaMaquines = value;
                OnPropertyChanged("LlistaMaquines");
            }
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
    public class VariableOPCConfig : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Prefix stripped from node identifiers to build NodeIDVisible.
        /// </summary>
        public const string INICI_NODE_BR = "ns=6;s=::";

        public VariableOPCConfig(bool _activada, string _nodeID, string _connectorID, int _frequenciaLlegir, ObservableCollection<string> varsEscriure)
        {
            Activada = _activada;
            NodeID = _nodeID;
            ConnectorID = _connectorID;
            FrequenciaLlegir = _frequenciaLlegir;
            // Copies the given items into a new collection, so later changes to varsEscriure do
            // not reach this object; a null varsEscriure makes the constructor throw.
            IDsVariablesEscriure = new ObservableCollection<string>(varsEscriure);
        }

        private bool activada;

        public bool Activada
        {
            get => activada;
            set
            {
                if (activada == value) return;
                activada = value;
                OnPropertyChanged("Activada");
            }
        }

        private string nodeID;

        public string NodeID
        {
            get => nodeID;
            set
            {
                if (nodeID == value) return;

                nodeID = value;
                // String.Replace removes every occurrence, so for "ns=6;s=::Prog:Var"
                // NodeIDVisible becomes "Prog:Var". When NodeID is set to null, the visible text
                // keeps its previous value, yet both events still fire.
                if (nodeID != null)
                    NodeIDVisible = nodeID.Replace(INICI_NODE_BR, "");

                OnPropertyChanged("NodeID");
                OnPropertyChanged("NodeIDVisible");
            }
        }

        public string NodeIDVisible { get; private set; }

        private string connectorID;

        public string ConnectorID
        {
            get => connectorID;
            set
            {
                if (connectorID == value) return;

                connectorID = value;
                OnPropertyChanged("ConnectorID");
            }
        }

        /// <summary>
        /// Derived on each read from ConnectorID and NodeID; no PropertyChanged is raised for
        /// IDVariable when either of them changes.
        /// </summary>
        public string IDVariable => VariableOPC.ObtenirID(ConnectorID, NodeID);

        private int frequenciaLlegir;

        public int FrequenciaLlegir
        {
            get => frequenciaLlegir;
            set
            {
                if (frequenciaLlegir == value) return;
                frequenciaLlegir = value;
                OnPropertyChanged("FrequenciaLlegir");
            }
        }

        public ObservableCollection<string> IDsVariablesEscriure { get; set; }


        private bool offline;

        public bool Offline
        {
            get => offline;
            set
            {
                if (offline == value) return;
                offline = value;
                OnPropertyChanged("Offline");
            }
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
    public class VariableBDDConfig : System.ComponentModel.INotifyPropertyChanged
    {
        public VariableBDDConfig(string nom, string taula)
        {
            Nom = nom;
            Taula = taula;
        }

        private VariableOPCConfig variableOPC;

        public VariableOPCConfig VariableOPC
        {
            get => variableOPC;
            set
            {
                // Compares references on the linked OPC variable.
                if (variableOPC == value) return;
                variableOPC = value;
                OnPropertyChanged("VariableOPC");
            }
        }

        public string Nom { get; set; }

        public string Taula { get; set; }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    public class ColumnaBDD
    {
        public ColumnaBDD(string nom, string taula, string tipus)
        {
            Nom = nom;
            Taula = taula;
            Tipus = tipus;
        }

        public string Nom { get; set; }

        public string Taula { get; set; }

        public string Tipus { get; set; }
    }
    public class VariableOptimitzarBDD : System.ComponentModel.INotifyPropertyChanged
    {
        private readonly Configuracio configuracio_ODB;

        public VariableOptimitzarBDD(ColumnaBDD columna, Configuracio configuracio_ODB)
        {
            Columna = columna;
            this.configuracio_ODB = configuracio_ODB;
        }

        public bool Activada
        {
            // True when at least one entry in the current table's VariablesOptimitzar has a
            // NomOriginal equal to the column name.
            get => configuracio_ODB.TaulaOptActual.VariablesOptimitzar.Count(v => v.NomOriginal == Columna.Nom) > 0;
            set
            {
                // Enabling adds the entry that Variable finds, or, when there is none, a new
                // VariableOptimitzar built from the column's name and type. Disabling removes the
                // entry Variable finds and then clears Trigger, so a column that is not optimised
                // is not left as a trigger.
                if (value)
                    configuracio_ODB.TaulaOptActual.VariablesOptimitzar.Add(Variable ?? new VariableOptimitzar(Columna.Nom, Columna.Tipus));
                else
                {
                    configuracio_ODB.TaulaOptActual.VariablesOptimitzar.Remove(Variable);
                    Trigger = false;
                }

                // Both events fire on every assignment, with no equality check, because Variable
                // is derived from the same list.
                OnPropertyChanged("Activada");
                OnPropertyChanged("Variable");
            }
        }

        public ColumnaBDD Columna { get; set; }

        /// <summary>
        /// Returns the first entry whose NomOriginal matches the column name, or null when the
        /// column is not optimised.
        /// </summary>
        public VariableOptimitzar Variable => configuracio_ODB.TaulaOptActual.VariablesOptimitzar.FirstOrDefault(v => v.NomOriginal == Columna.Nom);

        public bool Trigger
        {
            get => configuracio_ODB.TaulaOptActual.Cfg.VariablesTrigger.Count(v => v == Columna.Nom) > 0;
            set
            {
                // Checks the current state first, so the name is added only when absent and
                // removed only when present, and this setter never adds a duplicate.
                if (value && !Trigger)
                    configuracio_ODB.TaulaOptActual.Cfg.VariablesTrigger.Add(Columna.Nom);
                else if (!value && Trigger)
                    configuracio_ODB.TaulaOptActual.Cfg.VariablesTrigger.Remove(Columna.Nom);
                OnPropertyChanged("Trigger");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
