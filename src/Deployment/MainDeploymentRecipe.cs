/*
 * Registers three deployment stages: platform deployment, model creation and view-model creation.
 * Each later stage is handed the earlier stage objects it reads from.
 */
namespace Core.Tools.LogViewer.Deployment;

using Core.Shared.Interfaces.Deployment;
using Core.Shared.Utilities.Deployment;

public sealed class MainDeploymentRecipe : DeploymentRecipe
{
    protected override void AddStages(IDeploymentModel deploymentModel)
    {
        var stagePlatformDeployment = this.AddStage(new StagePlatformDeployment(DeploymentStageTarget.Silverlight));
        var stageCreateModel = this.AddStage(new StageCreateModel(DeploymentStageTarget.Silverlight, stagePlatformDeployment));
        // The view-model stage targets Presentation, while the first two target Silverlight.
        this.AddStage(new StageCreateViewModel(DeploymentStageTarget.Presentation, stagePlatformDeployment, stageCreateModel));
    }
}
