// Picklist and status values the pages compare with obvaza_stage, obvaza_deliverables,
// obvaza_dependencytype and the task and job statuscode (the options of the Q-Project customizations).
namespace OBVAZA.Project
{
    public enum obvaza_proj_stagecode { OpportunityLost = 3 }
    public enum projectstatus { Stage_2 = 2 }
    public enum ProjectStatus { Closed = 3 }
    public enum ProjectJobStatus { Completed = 3 }
    public enum deliverablemilestone { None = 1 }
    public enum dependencytype { FStart = 1, SStart = 2, FFinish = 3 }
    public enum obvaza_q_projecttaskdependency_obvaza_dependencytype
    {
        FinishtoStart = 1, StarttoStart = 2, FinishtoFinish = 3, StarttoFinish = 4, StartonSpecificDate = 5, EndonSpecificDate = 6
    }
}

// The two namespaces ImplementProject imports; ProjectState is the name it takes from them.
namespace OBVAZA.ProjectTask
{
    public enum ProjectState { Implementation = 2 }
}

namespace OBVAZA.Extn
{
}
