/*
 * Holds the settings of one plotter as plain mutable fields: a type fixed at construction, view
 * window, timing, line style, value range, and a dictionary from string keys to string settings
 * dictionaries. Callers read and write everything through properties with no checks, and the copy
 * constructor starts a new setup from an existing one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Plotter
{
    class UnitPlotterSetupState
    {
        private string m_Type;
        private bool m_running;
        private int m_pointsPerView = 0;
        private int m_firstPointIndex = 0;
        private bool m_realtime = false;
        private bool m_update = false;
        private int m_logInterval;
        private string m_linetype;
        private int m_lineWidth;
        /// <summary>
        /// These are the two named plot-type values; new states start as Stacked, though plotType
        /// accepts any string.
        /// </summary>
        public const string Combined = "combined";
        public const string Stacked = "stacked";
        private string m_plotType = Stacked;
        private double m_Minvalue;
        private double m_Maxvalue;

        private Dictionary<string, StringDictionary> m_ParameterSettings;        

        public UnitPlotterSetupState(string type)
        {
            m_ParameterSettings = new Dictionary<string, StringDictionary>();
            m_Type = type;
        }

        /// <summary>
        /// Copies only the type, plot type, log interval, points per view, line width and line
        /// type. Realtime, Update, IsRunning, FirstPointIndex, MinValue and MaxValue go back to
        /// their defaults of false or zero.
        /// </summary>
        public UnitPlotterSetupState(UnitPlotterSetupState state)
        {
            // The outer dictionary is new, but its StringDictionary values are the same objects as
            // the source's, so editing one key's settings shows up in both states.
            m_ParameterSettings = new Dictionary<string, StringDictionary>(state.parameterSettings);
            m_Type = state.Type;
            m_plotType = state.plotType;
            m_logInterval = state.LogInterval;
            m_pointsPerView = state.PointsPerView;
            m_lineWidth = state.LineWidth;
            m_linetype = state.LineType;
        }

        public Dictionary<string, StringDictionary> parameterSettings
        {
            get { return m_ParameterSettings; }
            set { m_ParameterSettings = value; }
        }

        public int LogInterval
        {
            get { return m_logInterval; }
            set { m_logInterval = value; }
        }
        
        public bool Realtime
        {
            get { return m_realtime; }
            set { m_realtime = value; }
        }

        public bool Update
        {
            get { return m_update; }
            set { m_update = value; }
        }

        public bool IsRunning
        {
            get { return m_running; }
            set { m_running = value; }
        }

        /// <summary>
        /// Read-only; set once by either constructor.
        /// </summary>
        public string Type
        {
            get { return m_Type; }
        }
        public string plotType
        {
            get { return m_plotType; }
            set { m_plotType = value; }
        }

        public int PointsPerView
        {
            get { return m_pointsPerView; }
            set { m_pointsPerView = value; }
        }

        public int FirstPointIndex
        {
            get { return m_firstPointIndex; }
            set { m_firstPointIndex = value; }
        }    

        /// <summary>
        /// Linewidth of the graph lines
        /// </summary>
        public int LineWidth
        {
            get { return m_lineWidth; }
            set { m_lineWidth = value; }
        }

        /// <summary>
        /// Line type of the graph line
        /// </summary>
        public string LineType
        {
            get { return m_linetype; }
            set { m_linetype = value; }
        }

        public double MinValue
        {
            get { return m_Minvalue; }
            set { m_Minvalue = value; }
        }

        public double MaxValue
        {
            get { return m_Maxvalue; }
            set { m_Maxvalue = value; }
        }
    }
}
