/*
 * Holds a titled script text as a JSON-serializable model that notifies listeners of changes.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Melmevo.SatGen.Core;

[JsonObject(MemberSerialization.OptIn)]
public sealed class Script : BaseModel
{
    #region Members
    /// <summary>
    /// Every setter raises its change under this single name, so listeners watch for Script rather
    /// than for each property's own name.
    /// </summary>
    private const string paramName = "Script";

    private long scriptNum;
    private string title;
    private string contents;
    #endregion

    /// <summary>
    /// ScriptNum is seeded from the local clock's ticks, so scripts created in different ticks get
    /// different numbers. During deserialization the stored ScriptNum is assigned after this
    /// constructor and replaces the seed.
    /// </summary>
    [JsonConstructor]
    public Script(string title, string contents)
    {
        scriptNum = DateTime.Now.Ticks;

        this.title = title;
        this.contents = contents;
    }

    /// <summary>
    /// Takes its default title and its contents from the application settings.
    /// </summary>
    public Script() : this("Script#", ViewModelLocator.Settings.DefaultScript) { }

    #region Public properties
    [JsonProperty(PropertyName = nameof(ScriptNum))]
    public long ScriptNum
    {
        get => scriptNum;
        [param: DisallowNull]
        set
        {
            // Assigning the current value raises nothing.
            if (value == scriptNum)
                return;
            scriptNum = value;
            OnPropertyChanged(paramName);
        }
    }

    [JsonProperty(PropertyName = nameof(Title))]
    public string Title
    {
        get => title;
        [param: DisallowNull]
        set
        {
            if (value == title)
                return;
            title = value;
            OnPropertyChanged(paramName);
        }
    }

    [JsonProperty(PropertyName = nameof(Contents))]
    public string Contents
    {
        get => contents;
        [param: DisallowNull]
        set
        {
            if (value == contents)
                return;
            contents = value;
            OnPropertyChanged(paramName);
        }
    }
    #endregion
}
