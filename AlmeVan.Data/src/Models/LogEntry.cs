/*
 * Represents one log record: a severity, a time, an action category and message lines that
 * MessageText joins for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlmeVan.Data.Models
{
    /// <summary>
    /// Log entry class
    /// </summary>
    public class LogEntry
    {
        /// <summary>
        /// Logging types
        /// </summary>
        public enum LogType
        {
            /// <summary>
            /// Info is the first member and so the value of Log_Type when it is never set; likewise
            /// None for Action_Type.
            /// </summary>
            Info,
            Warning,
            Critical
        }

        /// <summary>
        /// Logging action types
        /// </summary>
        public enum ActionType
        {
            None,
            IO,
            Version,
            Specs,
            Registry,
            FileClean,
            Repair,
            Tools
        }

        /// <summary>
        /// Returns log type
        /// </summary>
        public LogType Log_Type { get; set; }
        /// <summary>
        /// Returns log time
        /// </summary>
        public DateTime Time { get; set; }
        /// <summary>
        /// Returns log action type
        /// </summary>
        public ActionType Action_Type { get; set; }
        /// <summary>
        /// Starts as an empty list, so MessageText is an empty string until lines are added; each
        /// entry becomes one line of the joined text.
        /// </summary>
        private List<string> _message = new List<string>();

        public List<string> Message
        {
            get => _message;
            set => _message = value;
        }

        public string MessageText => string.Join(Environment.NewLine, Message);
    }
}
