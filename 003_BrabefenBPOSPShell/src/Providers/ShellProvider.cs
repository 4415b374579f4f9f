/*
 * Runs commands through the older Pipeline API of a runspace; ShellProviderFactory picks it for
 * engine versions below 2.0. Each call builds a fresh Pipeline from the runspace, adds the
 * commands in order, runs it, then drains the pipeline's error reader into a list. Without a state
 * handler the run blocks on Invoke. With one, the run starts asynchronously and is polled every
 * 100 ms, and the pipeline is stopped once the handler's flag is set. The provider never reads a
 * warning stream and never raises progress events.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Threading;

namespace Brabefen.BPOS.PShell.Providers
{
    public class ShellProvider : IShellProvider
    {
        #region Private Methods
        /// <summary>
        /// Drains the error reader with ReadToEnd and keeps each entry as the object that was
        /// written. An empty stream gives an empty list.
        /// </summary>
        private IList<object> ConvertErrorsToObjects(PipelineReader<object> Errors)
        {
            IList<object> errorObjects = new List<object>();
            foreach (object oError in Errors.ReadToEnd())
            {
                errorObjects.Add(oError);
            }
            return errorObjects;
        }
        /// <summary>
        /// Same drain, but each error is kept as its ToString text.
        /// </summary>
        private IList<string> ConvertErrors(PipelineReader<object> Errors)
        {
            IList<string> strErrors = new List<string>();
            foreach (object oError in Errors.ReadToEnd())
            {
                strErrors.Add(oError.ToString());
            }
            return strErrors;
        }
        /// <summary>
        /// Returns the pipeline's output in both modes. A stop request is acted on from inside the
        /// polling loop, so it takes effect within about 100 ms of the flag being set.
        /// </summary>
        private Collection<PSObject> InvokePipeline(Pipeline pipeline, CommandStateHandler stateHandler)
        {
            if (stateHandler == null)
                return pipeline.Invoke();
            else
            {
                // InvokeAsync returns at once. Output collects in pipeline.Output and is read only
                // after the loop ends.
                pipeline.InvokeAsync();
                while (pipeline.PipelineStateInfo.State != PipelineState.Stopped &&
                    pipeline.PipelineStateInfo.State != PipelineState.Completed &&
                    pipeline.PipelineStateInfo.State != PipelineState.Failed)
                {
                    if (stateHandler.IsStopped)
                    {
                        pipeline.Stop();
                    }
                    // The sleep bounds the cost of polling, but it also means a finished pipeline
                    // is noticed up to 100 ms late.
                    Thread.Sleep(100);
                }
                // A failed pipeline throws its reason, as Invoke does without a handler; a stopped
                // one still returns whatever output was produced so far.
                if (pipeline.PipelineStateInfo.State == PipelineState.Failed)
                    throw pipeline.PipelineStateInfo.Reason;
                return pipeline.Output.ReadToEnd();
            }
        }




        #endregion

        #region ShellProvider Members
        #region PipelineInvoke
        public ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, CommandStateHandler stateHandler)
        {
            // Single-command overloads wrap the command in a one-item collection and reuse the
            // collection overloads below.
            return PipelineInvoke(r, new Collection<Command> { EMSCommand }, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, out IList<object> Errors, CommandStateHandler stateHandler)
        {
            return PipelineInvoke(r, new Collection<Command> { EMSCommand }, out Errors, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, out IList<string> Errors, CommandStateHandler stateHandler)
        {
            return PipelineInvoke(r, new Collection<Command> { EMSCommand }, out Errors, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, out IList<object> Errors, out IList<string> Warnings, CommandStateHandler stateHandler)
        {
            return PipelineInvoke(r, new Collection<Command> { EMSCommand }, out Errors, out Warnings, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Command EMSCommand, out IList<string> Errors, out IList<string> Warnings, CommandStateHandler stateHandler)
        {
            return PipelineInvoke(r, new Collection<Command> { EMSCommand }, out Errors, out Warnings, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, CommandStateHandler stateHandler)
        {
            Pipeline p = r.CreatePipeline();
            // The collection order is the pipeline order: each command receives the previous
            // command's output.
            foreach (Command c in EMSCommands)
            {
                p.Commands.Add(c);
            }
            return InvokePipeline(p, stateHandler);
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, out IList<object> Errors, CommandStateHandler stateHandler)
        {
            Pipeline p = r.CreatePipeline();
            foreach (Command c in EMSCommands)
            {
                p.Commands.Add(c);
            }
            ICollection<PSObject> psoCollection = InvokePipeline(p, stateHandler);
            // Errors are read only after InvokePipeline returns. A failed run throws first, so no
            // error list is produced for it.
            Errors = ConvertErrorsToObjects(p.Error);
            p = null;
            return psoCollection;
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, out IList<string> Errors, CommandStateHandler stateHandler)
        {
            Pipeline p = r.CreatePipeline();
            foreach (Command c in EMSCommands)
            {
                p.Commands.Add(c);
            }
            ICollection<PSObject> psoCollection = InvokePipeline(p, stateHandler);
            Errors = ConvertErrors(p.Error);
            p = null;
            return psoCollection;
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, out IList<object> Errors, out IList<string> Warnings, CommandStateHandler stateHandler)
        {
            Pipeline p = r.CreatePipeline();
            foreach (Command c in EMSCommands)
            {
                p.Commands.Add(c);
            }
            ICollection<PSObject> psoCollection = InvokePipeline(p, stateHandler);
            Errors = ConvertErrorsToObjects(p.Error);
            // The list has capacity 0 and is returned empty, only to satisfy the out parameter.
            Warnings = new List<string>(0);
            p = null;
            return psoCollection;
        }
        public ICollection<PSObject> PipelineInvoke(Runspace r, Collection<Command> EMSCommands, out IList<string> Errors, out IList<string> Warnings, CommandStateHandler stateHandler)
        {
            Pipeline p = r.CreatePipeline();
            foreach (Command c in EMSCommands)
            {
                p.Commands.Add(c);
            }
            ICollection<PSObject> psoCollection = InvokePipeline(p, stateHandler);
            Errors = ConvertErrors(p.Error);
            Warnings = new List<string>(0);
            p = null;
            return psoCollection;
        }
        #endregion
        #endregion
    }
}
