// Stand-in for the maker's shared library: deployment recipes whose stages build a program and take it down again.
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Shared.Interfaces.Deployment;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.Process;
using Core.Shared.Utilities.Dispose;

namespace Core.Shared.Interfaces.Deployment
{
    /// <summary>
    /// The layer a stage builds; it names the stage in the log.
    /// </summary>
    public enum DeploymentStageTarget
    {
        Silverlight,
        Presentation
    }

    public interface IDeploymentStage
    {
        bool Executed { get; }
    }

    /// <summary>
    /// What the host hands to every stage.
    /// </summary>
    public interface IDeploymentModel
    {
        object Configuration { get; }

        object Session { get; }

        IDispatcher MainDispatcher { get; }

        IDispatcher DispatcherForNotifications { get; }

        IProcessLog Log { get; }
    }
}

namespace Core.Shared.Utilities.Deployment
{
    public sealed class DeploymentModel : IDeploymentModel
    {
        public object Configuration { get; init; }

        public object Session { get; init; }

        public IDispatcher MainDispatcher { get; init; }

        public IDispatcher DispatcherForNotifications { get; init; }

        public IProcessLog Log { get; init; }
    }

    /// <summary>
    /// The command line arguments the host did not take for itself (it takes none).
    /// </summary>
    public static class CommandLineArguments
    {
        public static string[] UnrecognizedArguments { get; set; } = Array.Empty<string>();
    }

    /// <summary>
    /// One step of a recipe: Execute builds with its own dispose stack, DeExecute saves and detaches
    /// before that stack is disposed.
    /// </summary>
    public abstract class DeploymentStage : IDeploymentStage
    {
        private IDeploymentModel model;

        protected DeploymentStage(DeploymentStageTarget deploymentStageTarget)
        {
            DeploymentStageTarget = deploymentStageTarget;
        }

        public DeploymentStageTarget DeploymentStageTarget { get; }

        public bool Executed { get; private set; }

        /// <summary>
        /// Stages that must have executed before this one.
        /// </summary>
        protected virtual IEnumerable<IDeploymentStage> InputStages => Enumerable.Empty<IDeploymentStage>();

        protected IDisposeStack DisposeStack { get; private set; }

        protected IProcessLog Log => model.Log;

        protected IDispatcher MainDispatcher => model.MainDispatcher;

        protected IDispatcher DispatcherForNotifications => model.DispatcherForNotifications;

        protected T GetConfiguration<T>() => (T)model.Configuration;

        protected T GetSession<T>() => (T)model.Session;

        protected abstract Result Execute(IDisposeStack disposeStack);

        protected abstract Result DeExecute();

        public override string ToString() => $"{GetType().Name} ({DeploymentStageTarget})";

        internal Result Run(IDeploymentModel deploymentModel)
        {
            model = deploymentModel;
            var missing = InputStages.FirstOrDefault(x => !x.Executed);
            if (missing != null)
                return Result.Failed($"{this} needs {missing}, which has not executed.");

            DisposeStack = new DisposeStack();
            using (Log.WriteBeginWithEnd("Execute " + this))
            {
                var result = Execute(DisposeStack);
                Executed = result.Succeeded;
                if (!Executed)
                    DisposeStack.Dispose();

                return result;
            }
        }

        internal Result Stop()
        {
            using (Log.WriteBeginWithEnd("DeExecute " + this))
            {
                Executed = false;
                var result = DeExecute();
                DisposeStack.Dispose();
                return result;
            }
        }
    }

    /// <summary>
    /// Runs its stages in the order they were added and takes them down in reverse order.
    /// </summary>
    public abstract class DeploymentRecipe
    {
        private readonly List<DeploymentStage> stages = new List<DeploymentStage>();

        protected abstract void AddStages(IDeploymentModel deploymentModel);

        protected T AddStage<T>(T stage) where T : DeploymentStage
        {
            stages.Add(stage);
            return stage;
        }

        /// <summary>
        /// Stops at the first stage that fails; the ones executed so far stay for DeExecute.
        /// </summary>
        public Result Execute(IDeploymentModel deploymentModel)
        {
            AddStages(deploymentModel);
            foreach (var stage in stages)
            {
                var result = stage.Run(deploymentModel);
                if (!result.Succeeded)
                {
                    deploymentModel.Log.WriteError($"{stage}: {result.Message}");
                    return Result.Failed($"{stage}: {result.Message}");
                }
            }

            return Result.OK();
        }

        /// <summary>
        /// De-executes every executed stage, newest first, each followed by the disposal of its
        /// stack; the first failure is returned.
        /// </summary>
        public Result DeExecute()
        {
            var failure = Result.OK();
            foreach (var stage in Enumerable.Reverse(stages).Where(x => x.Executed).ToList())
            {
                var result = stage.Stop();
                if (!result.Succeeded && failure.Succeeded)
                    failure = Result.Failed($"{stage}: {result.Message}");
            }

            return failure;
        }
    }
}
