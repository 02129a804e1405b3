// Stand-in for the Wibci.LogicCommand part of the Wibci packages (not served here): command
// results carrying notifications with a severity, and the async command interface.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Wibci.LogicCommand
{
    // Ordered from least to most severe.
    public enum NotificationSeverity { NoIssue, Warning, Error }

    public class NotificationItem
    {
        public NotificationItem(string message, NotificationSeverity severity)
        {
            Message = message; Severity = severity;
        }
        public string Message { get; }
        public NotificationSeverity Severity { get; }
        public override string ToString() { return Severity + ": " + Message; }
    }

    public class Notification : List<NotificationItem>
    {
        public void Add(string message, NotificationSeverity severity = NotificationSeverity.Error)
        {
            Add(new NotificationItem(message, severity));
        }

        public NotificationSeverity Severity
        {
            get { return Count == 0 ? NotificationSeverity.NoIssue : this.Max(n => n.Severity); }
        }
    }

    public class CommandResult
    {
        public Notification Notification { get; } = new Notification();

        // True when no notification is more severe than the allowed one.
        public bool IsValid(NotificationSeverity allowed = NotificationSeverity.NoIssue)
        {
            return Notification.Severity <= allowed;
        }
    }

    public interface IAsyncLogicCommand<TContext, TResult>
    {
        Task<TResult> ExecuteAsync(TContext request);
    }
}
