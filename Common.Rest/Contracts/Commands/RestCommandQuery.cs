/*
 * Declares the event payloads raised around REST commands, and the query used to page through
 * stored commands. Enqueued, processed and failed events each come in a RestCommandModel form and
 * a generic form carrying the typed command. The failed events also hold the exception, and the
 * batch event holds an array of models. RestCommandQuery adds date, type, dispatch, error and text
 * filters to PagedQuery.
 */
using System;
using Common.Data;
using Common.Queries;

namespace Common.Contracts.Commands
{
    public class RestCommandEnqueuedEvent
    {
        public RestCommandModel RestCommand { get; set; }
    }

    public class RestCommandEnqueuedEvent<TCommand>
    {
        public TCommand Command { get; set; }
    }

    public class RestCommandProcessedEvent<TCommand>
    {
        public TCommand Command { get; set; }
    }

    public class RestCommandProcessedEvent
    {
        public RestCommandModel RestCommand { get; set; }
    }

    public class RestCommandFailedEvent<TCommand>
    {
        public TCommand Command { get; set; }

        public Exception Exeption { get; set; }
    }

    public class RestCommandFailedEvent
    {
        public RestCommandModel RestCommand { get; set; }

        public Exception Exeption { get; set; }
    }

    public class RestCommandBatchProcessedEvent
    {
        public RestCommandModel[] RestCommands { get; set; }

        public Exception Exeption { get; set; }
    }

    public class RestCommandQuery : PagedQuery
    {
        public DateTime? CreatedAfter { get; set; }
        public DateTime? CreatedBefore { get; set; }
        public string CommandType { get; set; }
        public DateTime? DispatchedAfter { get; set; }
        public DateTime? DispatchedBefore { get; set; }
        /// <summary>
        /// Nullable, so null is a third value besides true and false.
        /// </summary>
        public bool? Dispatched { get; set; }
        public bool? HasErrors { get; set; }
        public string Text { get; set; }
    }
}
