/*
 * Defines a prerequisite item that runs its check, carries an order plus title and text, and
 * exposes a Changed event, along with possible check outcomes.
 */
namespace SetupPrerequisites
{
    using System;

    public enum CheckStatus
    {
        Success,
        Failed,
        Warning,
        NotStarted
    }

    public interface IPrerequisiteItem
    {
        event EventHandler Changed;

        void CheckPrerequisite();

        int Order { get; set; }

        string Text { get; set; }

        string Title { get; set; }
    }
}
