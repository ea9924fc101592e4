namespace Plotter
{
    /// <summary>
    /// Data structure 
    /// 
    /// </summary>

    public enum PLOT_TYPE
    {
        /// this old logging is to be used in 3 (flow) and 4 (Ad555c) units
        /// As per current codes all os these units are collecting 2
        /// parameters and doing the logging, will not work if more than
        /// 2 parameters are considered.
        /// 
        Plot,
        // No limit on parameter to be logged.
        TempLogger,
    }
}
