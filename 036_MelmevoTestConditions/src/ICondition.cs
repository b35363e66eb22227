/*
 * Defines a boolean-evaluating, XML-serializable condition that holds a collection of child
 * conditions.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Melmevo.TestConditions
{
    public interface ICondition : IEvaluatesToBoolean, IXmlSerializable
    {
        Collection<IEvaluatesToBoolean> TestConditions { get; }
    }
}
