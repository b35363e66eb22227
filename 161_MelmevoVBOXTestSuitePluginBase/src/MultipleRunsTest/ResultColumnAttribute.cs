/*
 * Marks a result property as a grid column and records its sort order, an optional fixed unit
 * name, an optional test- or line-result content kind, and whether it starts hidden. The shorthand
 * constructors chain into the fuller ones, taking the order from the hidden flag.
 */
using System;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

[AttributeUsage(AttributeTargets.Property)]
[DataContract]
public class ResultColumnAttribute : Attribute
{
    [DataMember]
    private double order;

    [DataMember]
    private string fixedUnitName;

    [DataMember]
    private TestResultColumnContent? testResultContent;

    [DataMember]
    private LineResultColumnContent? lineResultContent;

    /// <summary>
    /// Not a data member, so a serialised copy of the attribute comes back with this false.
    /// </summary>
    private bool hideByDefault;

    // format, excludeFromAccuracy, isAggregatable and normalizationColumningURI are the newer plug-ins'
    // column options (display format, accuracy row, aggregate rows, normalising column); this grid has
    // none of those, so they are taken and not kept
    public ResultColumnAttribute(
        double order,
        string fixedUnitName = null,
        bool hideByDefault = false,
        string format = null,
        bool excludeFromAccuracy = false,
        bool isAggregatable = true)
    {
        this.order = order;
        this.fixedUnitName = fixedUnitName;
        this.hideByDefault = hideByDefault;
    }

    /// <summary>
    /// Hidden columns get order -1 and shown ones 1, so neither is ever 0 and both count as
    /// removable.
    /// </summary>
    public ResultColumnAttribute(
        bool hideByDefault,
        string fixedUnitName = null)
        : this(hideByDefault ? -1 : 1, fixedUnitName, hideByDefault)
    {
    }

    public ResultColumnAttribute(
        bool hideByDefault,
        TestResultColumnContent testResultContent)
        : this(hideByDefault ? -1 : 1, testResultContent, null, hideByDefault)
    {
    }

    public ResultColumnAttribute(
        double order,
        TestResultColumnContent testResultContent,
        string fixedUnitName = null,
        bool hideByDefault = false,
        string normalizationColumningURI = null)
        : this(order, fixedUnitName, hideByDefault)
    {
        this.testResultContent = testResultContent;
    }

    public ResultColumnAttribute(
        double order,
        LineResultColumnContent lineResultContent,
        string fixedUnitName = null,
        bool hideByDefault = false)
        : this(order, fixedUnitName, hideByDefault)
    {
        this.lineResultContent = lineResultContent;
    }

    public string FixedUnitName => fixedUnitName;

    public TestResultColumnContent? TestResultContent => testResultContent;

    public LineResultColumnContent? LineResultContent => lineResultContent;

    public bool HideByDefault => hideByDefault;

    public double Order => order;

    /// <summary>
    /// Only order 0 makes a column fixed; any other value, including the -1 and 1 set by the
    /// flag-only constructors, leaves it removable.
    /// </summary>
    public bool IsRemovable => order != 0;
}
