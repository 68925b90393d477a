// Stand-in for the workflow platform that loads this module: the step types and registration attributes the module uses, no more.
using System;
using System.Collections.Generic;
using DecisionsFramework.Design.Flow.Mapping;

namespace DecisionsFramework.Design.Flow
{
    /// <summary>
    /// Here the registration attributes and the OutcomeScenarioData and DataDescription
    /// constructors keep none of their arguments; only StepStartData and ResultData hold values.
    /// </summary>
    public class AutoRegisterMethodsOnClassAttribute : Attribute
    {
        public AutoRegisterMethodsOnClassAttribute(bool exportAll, string category) { }
    }

    public class ExcludeMethodOnAutoRegisterAttribute : Attribute { }

    public class AutoRegisterStepAttribute : Attribute
    {
        public AutoRegisterStepAttribute(string name, string category) { }
    }

    public class AutoRegisterAgentFlowElementStepAttribute : Attribute
    {
        public AutoRegisterAgentFlowElementStepAttribute(string name, string category) { }
    }

    public interface ISyncStep
    {
        ResultData Run(StepStartData data);
    }

    public class StepStartData
    {
        public StepStartData(IDictionary<string, object> data)
        {
            Data = data;
        }

        // The step's inputs by name.
        public IDictionary<string, object> Data { get; }
    }

    public class ResultData
    {
        public ResultData(string exitPointName, IDictionary<string, object> data = null)
        {
            ExitPointName = exitPointName;
            Data = data ?? new Dictionary<string, object>();
        }

        public string ExitPointName { get; }
        // The outcome's outputs by name.
        public IDictionary<string, object> Data { get; }
    }

    public class OutcomeScenarioData
    {
        public OutcomeScenarioData(string exitPointName, params DataDescription[] outputValues) { }
    }
}

namespace DecisionsFramework.Design.Flow.CoreSteps
{
    public interface IDataConsumer
    {
        DataDescription[] InputData { get; }
    }

    public interface IDataProducer
    {
        OutcomeScenarioData[] OutcomeScenarios { get; }
    }
}

namespace DecisionsFramework.Design.Flow.Mapping
{
    public class DataDescription
    {
        public DataDescription(Type type, string name) { }
    }
}
