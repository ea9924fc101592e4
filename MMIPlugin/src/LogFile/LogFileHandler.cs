using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using ALRATO;

namespace LogFile {
  /// <summary>
  /// Renders dispatched log and data events in a log file.
  /// </summary>
  public class LogFileHandler : Renrenia.EventModule {
    /// <summary>
    /// The collection of unit log file objects indexed by unit log name constructed from
    /// unit type, unit id and unit network id separated by '.'.
    /// </summary>
    Dictionary<string, UnitLog> m_unitLogs;

    /// <summary>
    /// Constructor.
    /// </summary>
    public LogFileHandler()
      : base(5000, 5000, true) {
    }

    /// <summary>
    /// See base class.
    /// </summary>
    protected override void InitInstance() {
      m_unitLogs = new Dictionary<string, UnitLog>();

      Subscribe("Log", "New", new NamedEventHandler(OnLogNew));
    }

    /// <summary>
    /// See base class.
    /// </summary>
    protected override void ExitInstance() {
      foreach (UnitLog unitLog in m_unitLogs.Values) {
        // Entries are null after a failed re-open.
        if (unitLog == null) {
          continue;
        }
        ReleaseHandler(unitLog.LogHandler);
        ReleaseHandler(unitLog.DataHandler);
        unitLog.Close();
      }

      m_unitLogs.Clear();

      base.ExitInstance();
    }

    /// <summary>
    /// Callback to report error.
    /// </summary>
    /// <param name="log">Causing log entry.</param>
    /// <param name="eventId">Identifier of the error event.</param>
    /// <param name="ex">Caused exception or null.</param>
    void ErrorEvent(UnitLog log, string eventId, Exception ex) {
      var value = new NamedEventArgs(
          // Event
            "EventID", eventId
          , "UnitType", log.UnitType
          , "UnitID", log.UnitID
          , "Network", log.UnitNetwork
          , "Exception", ex
        );
      Event("Error.unit", log.UnitID).Raise(this, value);
    }

    /// <summary>
    /// Open log file and announce entry.
    /// </summary>
    /// <param name="log">Unit log file description.</param>
    /// <returns>true if successful</returns>
    bool OpenLog(UnitLog log) {
      try {
        log.Open(WrapHandler(new NamedEventHandler(log.OnLogEntry))
          , WrapHandler(new NamedEventHandler(log.OnLogData))
          );

        Log("Info", log.LogName + " started.");
        return true;
      } catch (Exception ex) {
        // On failure the caller does not store the log, and an error event is raised for the unit.
        Log(
            "parameter"
          , string.Format("Creating log file failed: {0}", log.FilePath)
          , ex
          );
        ErrorEvent(log, "open_logfile_failed", ex);

        return false;
      }
    }

    /// <summary>
    /// Callback to receive log file items.
    /// </summary>
    /// <param name="baseValue">
    /// An NamedEventArgs with these Key Value pairs where the log unit id and type are
    /// required.
    /// <code>
    ///   LogName - the log name
    ///   FileName - the log file name
    ///   Directory - the log file directory
    ///   UnitID - the unit id
    ///   Type - the unit type
    ///   Network - the unit network id
    ///   Parameters - the unit parameters name value collection with pairs of
    ///     ParameterName ParameterValue
    ///   Units - the parameter units with pairs of
    ///     ParameterName UnitName
    /// </code>
    /// </param>
    void OnLogNew(object sender, NamedEventArgs baseValue) {
      object obj = null;
      string unitId = baseValue.Value("UnitID", "");
      string unitType = baseValue.Value("Type", "");
      string unitNetwork = baseValue.Value("Network", "");
      // as leaves parameters and units null when the value is missing or not a
      // NameValueCollection.
      var parameters = baseValue.Value("Parameters", obj) as NameValueCollection;
      var units = baseValue.Value("Units", obj) as NameValueCollection;

      var unitLog = new UnitLog(
        baseValue.Value("LogName", ""),
        unitId,
        unitType,
        unitNetwork,
        baseValue.Value("FileName", ""),
        baseValue.Value("Directory", ""),
        parameters,
        units
        );
      string unitLogName = unitLog.UnitLogName;

      // The request is announced for every call, even when no file is opened or opening fails.
      Event("Log", unitLogName).Raise(this, baseValue);

      UnitLog oldUnitLog;
      // A null entry, left by a failed re-open, counts as absent, so the request tries to open the
      // log again.
      if (m_unitLogs.TryGetValue(unitLog.UnitLogName, out oldUnitLog) && oldUnitLog != null) {
        // With an unchanged path the open log is kept and the new description is dropped without
        // being opened.
        if (unitLog.FilePath != oldUnitLog.FilePath) {
          // The slot is cleared before closing so that, if the new file fails to open, the closed
          // log is never reused or closed again in ExitInstance.
          m_unitLogs[unitLogName] = null;
          // A close failure is only logged, so the log at the new path is still opened.
          try {
            oldUnitLog.Close();
          } catch (Exception closeEx) {
            Log(
                "Exception"
              , string.Format("Close failed for {0}", oldUnitLog.LogName)
              , closeEx
              );
          }

          if (OpenLog(unitLog)) {
            m_unitLogs[unitLogName] = unitLog;
          }
        }
      } else if (OpenLog(unitLog)) {
        m_unitLogs[unitLogName] = unitLog;
      }
    }
  }
}
