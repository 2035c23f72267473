/*
 * Holds one event-log record as four strings (severity, date-time, component and event text), all
 * set by the constructor and left writable.
 */
namespace AMSSWUpgrade
{
    public class Eventlogs
    {
        public string Severity { get; set; }
        public string Datetime { get; set; }
        public string Component { get; set; }
        public string Event { get; set; }

        public Eventlogs(string severity, string datetime, string component, string events)
        {
            Severity = severity;
            Datetime = datetime;
            Component = component;
            Event = events;
        }
    }
}
