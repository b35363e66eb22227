using System;
using System.Linq;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract partial class MultipleRunsTestViewModel
    {
        /// <summary>
        /// The type of the plug-in's session data: the session data class its test conditions take
        /// (the SessionData of TestConditionBase&lt;Settings, SessionData&gt; that the condition
        /// classes of the plug-in's namespace derive from, found as Extensions.GetConditions finds
        /// the conditions); none when no condition names one. A plug-in with no test conditions
        /// takes the session data class of its namespace, as it takes its settings class.
        /// </summary>
        public override Type SessionDataType
        {
            get
            {
                var pluginTypes = TypesOfPluginAssembly().Where(c => c.Namespace == GetType().Namespace).ToList();
                var conditionTypes = pluginTypes.Where(c => c.IsSubclassOf(typeof(TestConditionBase)) && !c.IsGenericType && !c.IsAbstract).ToList();
                foreach (Type conditionType in conditionTypes)
                {
                    for (Type type = conditionType.BaseType; type != null; type = type.BaseType)
                    {
                        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(TestConditionBase<,>))
                        {
                            return type.GetGenericArguments()[1];
                        }
                    }
                }
                return conditionTypes.Count == 0 ? pluginTypes.FirstOrDefault(c => c.IsSubclassOf(typeof(SessionDataBase)) && !c.IsAbstract) : null;
            }
        }
    }
}
