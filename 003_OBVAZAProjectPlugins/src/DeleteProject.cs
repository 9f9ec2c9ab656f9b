/*
 * Inspects the project's pre-delete image and throws an InvalidPluginExecutionException unless its
 * stage or status permits removal.
 */
using Microsoft.Crm.Sdk;
using Microsoft.Crm.SdkTypeProxy;
using Microsoft.Crm.Sdk.Query;

namespace OBVAZA.ProjectPlugins
{
    /// <summary>
    /// Refuses deletion of a project, judged on the pre-image registered as "imgProject". That
    /// image must contain obvaza_stage and statuscode for the check to see them.
    /// </summary>
    public class DeleteProject : IPlugin
    {
        private ICrmService serviceWrapper;

        public void Execute(IPluginExecutionContext context)
        {
            serviceWrapper = context.CreateCrmService(true);
            DynamicEntity projectsPre = context.PreEntityImages["imgProject"] as DynamicEntity;

            PicklistProperty stageProperty = null;
            StatusProperty statusProperty = null;

            // Collects both properties by name; a property absent from the image leaves its
            // variable null.
            foreach (Property property in projectsPre.Properties)
            {
                if (property.Name == "obvaza_stage")
                {
                    stageProperty = (PicklistProperty)property;
                }
                else if (property.Name == "statuscode")
                {
                    statusProperty = (StatusProperty)property;
                }
            }

            // If either value is absent, the check is skipped and the delete proceeds.
            if (stageProperty != null && statusProperty != null)
            {
                // Deletion passes when obvaza_stage is 1 or statuscode is 2; for example, stage 3
                // with status 1 throws.
                if (stageProperty.Value.Value != 1 && statusProperty.Value.Value != 2)
                {
                    throw new InvalidPluginExecutionException("Project cannot be deleted in implementation stage.");   
                }
            }
        }
    }
}
