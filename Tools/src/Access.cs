using System;

namespace Tools
{
    /// <summary>
    /// Access definition class
    /// </summary>
    public class Access
    {
        /// <summary>
        /// Unset flags stay false, so an empty rights string grants nothing.
        /// </summary>
        private bool  m_ReadAccess;     ///<summary>Read access allowed</summary> 
        private bool  m_DisplayAccess;  ///<summary>Display access allowed</summary> 
        private bool  m_WriteAccess;    ///<summary>Write access allowed</summary> 
        private bool  m_LogAccess;      ///<summary>Log access allowed</summary> 
        private bool  m_ConfigureAccess;///<summary>Configure attribute allowed</summary> 
        private bool  m_PlotAccess;     ///<summary>Plot access allowed</summary> 

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rights">Access rights speciafied as a string. Currently only "DLRWCP" are avliable</param>
        public Access(string rights)
        {
            // Letters are case-insensitive and surrounding blanks are ignored; a null string
            // throws.
            rights = rights.Trim().ToUpper();

            // Each letter only sets flags, so order and repeats make no difference, e.g. "wd"
            // gives read, write and display.
            foreach (char right in rights)
                switch (right)
                {
                    case 'D':
                        m_DisplayAccess = true;
                        m_ReadAccess = true;
                        break;
                    case 'L':
                        m_ReadAccess = true;
                        m_LogAccess = true;
                        break;
                    case 'R':
                        m_ReadAccess = true;
                        break;
                    case 'W':
                        m_WriteAccess = true;
                        m_ReadAccess = true;
                        break;
                    // C grants configure together with read and write.
                    case 'C':
                        m_ReadAccess = true;
                        m_WriteAccess = true;
                        m_ConfigureAccess = true;
                        break;
                    // P grants log and read as well as plot, as L does.
                    case 'P':
                        m_ReadAccess = true;
                        m_LogAccess = true;
                        m_PlotAccess = true;
                        break;
                    // Unknown letters are skipped without error.
                    default:
                        break;
                }
        }

        /// <summary>
        /// Constructore
        /// </summary>
        /// <param name="readAccess"></param>
        /// <param name="writeAccess"></param>
        /// <param name="logAccess"></param>
        /// <param name="displayAccess"></param>
        /// <param name="configureAccess"></param>
        /// <param name="plotAccess"></param>
        public Access(bool readAccess, bool writeAccess, bool logAccess, bool displayAccess, bool configureAccess, bool plotAccess)
        {
            m_ConfigureAccess = configureAccess;
            m_ReadAccess = readAccess;
            m_WriteAccess = writeAccess;
            m_LogAccess = logAccess;
            m_DisplayAccess = displayAccess;
            m_PlotAccess = plotAccess;
        }

        /// <summary>
        /// Configure access to parameter
        /// </summary>
        public bool Configure
        {
            get {return m_ConfigureAccess;}
            set {m_ConfigureAccess = value;}
        }

        /// <summary>
        /// Read access to parameter
        /// </summary>
        public bool Read
        {
            get { return m_ReadAccess; }
            // The setters change one flag only; clearing read leaves write, log and the others
            // set.
            set { m_ReadAccess = value; }
        }

        /// <summary>
        /// Write to parameter
        /// </summary>
        public bool Write
        {
            get { return m_WriteAccess; }
            set { m_WriteAccess = value; }
        }

        /// <summary>
        /// Log to parameter
        /// </summary>
        public bool Log
        {
            get { return m_LogAccess; }
            set { m_LogAccess = value; }
        }

        /// <summary>
        /// Display objects with this access
        /// </summary>
        public bool Display
        {
            get { return m_DisplayAccess; }
            set { m_DisplayAccess = value; }
        }


        /// <summary>
        /// Plot parameter
        /// </summary>
        public bool Plot
        {
            get { return m_PlotAccess; }
            set { m_PlotAccess = value; }
        }
    }
}
