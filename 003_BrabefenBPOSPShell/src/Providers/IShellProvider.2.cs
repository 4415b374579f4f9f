namespace Brabefen.BPOS.PShell.Providers
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;

    /// <summary>
    /// Each overload runs the given commands in the runspace supplied by the caller and never
    /// returns null. When the pipeline fails it returns an empty collection, so callers should look
    /// at the Errors output rather than at a null result.
    /// </summary>
    public interface IShellProvider
    {
        //Executes a pipeline of commands (created by the Command class and contained within a collection)
        //and returns the results.
        //
        //Parameters:
        //  r:
        //      Runspace to invoke the pipeline in.
        //  EMSCommands:
        //      Pipeline to invoke.
        //  stateHandler:
        //      State handler that has the output and error data handlers needed to execute the pipeline.
        //Returns:
        //  PSObjects returned by the invoked pipeline on success,
        //  otherwise an empty collection.
        ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, CommandStateHandler stateHandler);

        //Executes a pipeline of commands (created by the Command class and contained within a collection)
        //and returns the results.
        //
        //Parameters:
        //  r:
        //      Runspace to invoke the pipeline in.
        //  EMSCommands:
        //      Pipeline to invoke.
        //  Errors:
        //      IList to store any errors emitted while invoking the pipeline.
        //  stateHandler:
        //      State handler that has the output and error data handlers needed to execute the pipeline.
        //Returns:
        //  PSObjects returned by the invoked pipeline on success,
        //  otherwise an empty collection
        ICollection<PSObject> PipelineInvoke(Runspace r,
                        Collection<Command> EMSCommands, out IList<object> Errors, CommandStateHandler stateHandler);

        /// <summary>
        /// Same as the overload that returns Errors as IList&lt;object&gt;, but each error comes
        /// back as a string.
        /// </summary>
        ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands,
                                out IList<string> Errors, CommandStateHandler stateHandler);

        /// <summary>
        /// Errors and Warnings are separate lists, so a call can return output and also report
        /// warnings.
        /// </summary>
        ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands,
                                        out IList<object> Errors, out IList<string> Warnings, CommandStateHandler stateHandler);

        //Executes a pipeline of commands (created by the Command class and contained within a collection)
        //and returns the results.
        //
        //Parameters:
        //  r:
        //      Runspace to invoke the pipeline in.
        //  EMSCommands:
        //      Pipeline to invoke.
        //  Errors:
        //      IList to store any errors emitted while invoking the pipeline.
        //  Warnings:
        //      IList to store any warnings emitted while invoking the pipeline.
        //  stateHandler:
        //      State handler that has the output and warning data handlers needed to execute the pipeline.
        //Returns:
        //  PSObjects returned by the invoked pipeline on success,
        //  otherwise an empty collection
        ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, out IList<string> Errors, out IList<string> Warnings, CommandStateHandler stateHandler);

        //Executes a pipeline of commands (created by the Command class and contained within a collection)
        //and returns the results.
        //
        //Parameters:
        //  r:
        //      Runspace to invoke the pipeline in.
        //  EMSCommand:
        //      Pipeline to invoke.
        //  stateHandler:
        //      State handler that has the output and error data handlers needed to execute the pipeline.
        //Returns:
        //  PSObjects returned by the invoked pipeline on success,
        //  otherwise an empty collection
        ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, CommandStateHandler stateHandler);

        //Executes a pipeline of commands (created by the Command class and contained within a collection)
        //and returns the results.
        //
        //Parameters:
        //  r:
        //      Runspace to invoke the pipeline in.
        //  EMSCommand:
        //      Pipeline to invoke.
        //  Errors:
        //      IList to store any errors emitted while invoking the pipeline.
        //  stateHandler:
        //      State handler that has the output and error data handlers needed to execute the pipeline.
        //Returns:
        //  PSObjects returned by the invoked pipeline on success,
        //  otherwise an empty collection
        ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, out IList<object> Errors, CommandStateHandler stateHandler);

        //Executes a pipeline of commands (created by the Command class and contained within a collection)
        //and returns the results.
        //
        //Parameters:
        //  r:
        //      Runspace to invoke the pipeline in.
        //  EMSCommand:
        //      Pipeline to invoke.
        //  Errors:
        //      IList to store any errors emitted while invoking the pipeline.
        //  stateHandler:
        //      State handler that has the output and error data handlers needed to execute the pipeline.
        //Returns:
        //  PSObjects returned by the invoked pipeline on success,
        //  otherwise an empty collection
        ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, out IList<string> Errors, CommandStateHandler stateHandler);

        //Executes a pipeline of commands (created by the Command class and contained within a collection)
        //and returns the results.
        //
        //Parameters:
        //  r:
        //      Runspace to invoke the pipeline in.
        //  EMSCommand:
        //      Pipeline to invoke.
        //  Errors:
        //      IList to store any errors emitted while invoking the pipeline.
        //  Warnings:
        //      IList to store any warnings emitted while invoking the pipeline.
        //  stateHandler:
        //      State handler that has the output, error, and warning data handlers needed to execute the pipeline.
        //Returns:
        //  PSObjects returned by the invoked pipeline on success,
        //  otherwise an empty collection
        ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, out IList<object> Errors, out IList<string> Warnings, CommandStateHandler stateHandler);

        //Executes a pipeline of commands (created by the Command class and contained within a collection)
        //and returns the results.
        //
        //Parameters:
        //  r:
        //      Runspace to invoke the pipeline in.
        //  EMSCommand:
        //      Pipeline to invoke.
        //  Errors:
        //      IList to store any errors emitted while invoking the pipeline.
        //  Warnings:
        //      IList to store any warnings emitted while invoking the pipeline.
        //  stateHandler:
        //      State handler that has the output and error data handlers needed to execute the pipeline.
        //Returns:
        //  PSObjects returned by the invoked pipeline on success,
        //  otherwise an empty collection
        ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, out IList<string> Errors, out IList<string> Warnings, CommandStateHandler stateHandler);
    }
}
