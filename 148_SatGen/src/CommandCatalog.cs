/*
 * Holds a fixed table of script command definitions and turns them into HTML for the editor's
 * completion list and parameter tips. GetCatalogEntries walks the visible definitions and keeps
 * one entry per name, compared case-insensitively, then appends each hidden-list definition; every
 * entry's description comes from BuildDescriptionHtml. BuildDescriptionHtml gathers every
 * definition in the main table that shares a name, so a method and property pair such as Signal
 * appear together in one tip. Each definition renders as a header holding its signature, built by
 * GetHtmlFunctionInfo and GetParameter, followed by a description chosen by GetHtmlDescription and
 * colored with the registry's comment color.
 */
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal static class CommandCatalog
{
    #region Properties

    /// <summary>
    /// Main table, and its order matters: BuildDescriptionHtml emits same-named definitions in this
    /// order, and GetCatalogEntries keeps the first one's image kind. Within each dictionary the
    /// first ValueParameterCount keys are the value parameters. When the @ flag is set, the next
    /// key names the source written after the @. Keys are looked up by position, so their order is
    /// significant.
    /// </summary>
    private static readonly CommandDefinition[] methods = new CommandDefinition[]
    {
        new CommandDefinition("Decibel", "Decibel method", CommonImageKind.ParameterInfo, new Dictionary<string, string>()
        {
            { "Value", "Decibel value" }
        }, 1, "", true, false, false),
        new CommandDefinition("Latitude", "Latitude method", CommonImageKind.ParameterInfo, new Dictionary<string, string>()
        {
            { "Value", "Latitude value" }
        }, 1, "", true, false, false),
        new CommandDefinition("Fullscale", "Fullscale method", CommonImageKind.ParameterInfo, new Dictionary<string, string>()
        {
            { "Fraction", "Fraction value" }
        }, 1, "", true, false, false),
        new CommandDefinition("Lightspeed", "Lightspeed value in m/s", CommonImageKind.ParameterInfo, new Dictionary<string, string>()
        {
            { "Speed", "Lightspeed value in m/s" }
        }, 1, "", true, false, false),
        new CommandDefinition("Signal", "Signal method", CommonImageKind.Keyword, new Dictionary<string, string>()
        {
            { "Value", "Signal value" },
            { "SignalSource", "Source for the RF signal values e.g L1, E1B. The source must have been previously specified with Signal command" }
        }, 1, " dB", true, true, false),
        new CommandDefinition("Signal", "Signal property", CommonImageKind.Keyword, new Dictionary<string, string>()
        {
            { "Value", "Signal value" },
            { "SignalSource", "Source for the RF signal property" }
        }, 1, " dBm", true, true, false),
        new CommandDefinition("RoundRobin", "RoundRobin method", CommonImageKind.Keyword, new Dictionary<string, string>()
        {
            { "Value", "RoundRobin value" },
            { "SignalSource", "Source for the round robin signal values" }
        }, 1, " dBm", true, true, false),
        new CommandDefinition("Sma", "Sma method", CommonImageKind.Keyword, new Dictionary<string, string>()
        {
            { "Value", "SMA pin value" },
            { "SignalSource", "The Signal Source in which the SMA pin will be for" }
        }, 1, " dB", true, true, false),
        new CommandDefinition("Sma", "Sma property", CommonImageKind.Keyword, new Dictionary<string, string>()
        {
            { "Value", "SMA pin value" },
            { "SignalSource", "The Signal Source of the SMA property" }
        }, 1, " dBm", true, true, false),
        new CommandDefinition("Sound", "Sound method", CommonImageKind.Keyword, new Dictionary<string, string>()
        {
            { "Value", "The sound setting, on or off" },
            { "SignalSource", "The sound channel source" }
        }, 1, " dB", true, true, false),
        new CommandDefinition("Sound", "Sound property", CommonImageKind.Keyword, new Dictionary<string, string>()
        {
            { "Value", "The sound setting, on or off" },
            { "SignalSource", "The sound property source" }
        }, 1, " dBm", true, true, false),
        new CommandDefinition("Stream", "Stream method", CommonImageKind.Keyword, new Dictionary<string, string>()
        {
            { "Value", "Stream value" },
            { "SignalSource", "Stream source" }
        }, 1, " dB", true, true, false),
        new CommandDefinition("Stream", "Stream property", CommonImageKind.Keyword, new Dictionary<string, string>()
        {
            { "Value", "Stream value" },
            { "SignalSource", "Stream property source" }
        }, 1, " dBm", true, true, false),
        new CommandDefinition("Gain", "Gain method", CommonImageKind.Keyword, new Dictionary<string, string>()
        {
            { "Gain", "The gain value" }
        }, 1, " dBm", true, false, false),
        new CommandDefinition("Gain", "Gain property", CommonImageKind.Keyword, new Dictionary<string, string>()
        {
            { "Gain", "The gain property value" }
        }, 1, " dBm", true, false, false),
        new CommandDefinition("Alert{tsv}", "Alert{tsv} method", CommonImageKind.Keyword, new Dictionary<string, string>()
        {
            { "mode", "1 if required, 0 if optional" }
        }, 1, "", true, false, true),
        new CommandDefinition("Alert{tsv}", "Alert{awl} method", CommonImageKind.Keyword, new Dictionary<string, string>()
        {
            { "Mode", "Alert{awl} method" }
        }, 1, "", true, false, true),
        new CommandDefinition("AudioFilter", "AudioFilter method", CommonImageKind.Keyword, new Dictionary<string, string>()
        {
            { "Headroom", "Headroom in dB" },
            { "Setting", "LowPass, HighPass or Notch" },
            { "Frequency / Gain", "The frequency of the notch filter in Hz (20-20,000 Hz) or the gain in dB (-95 to 0 dB)" },
            { "Quality Factor", "(notch case only) the quality factor of the notch filter, Q > 0" }
        }, 4, "", true, false, false),
    };

    /// <summary>
    /// Added to the catalog after the deduplicated entries, with no duplicate check. Descriptions
    /// are still built from the main table, so this Alert{tsv} entry shows the two Alert{tsv}
    /// definitions there, which their Hidden flag keeps out of the first loop.
    /// </summary>
    private static readonly CommandDefinition[] hiddenMethods = new CommandDefinition[]
    {
        new CommandDefinition("Alert{tsv}", "Alert{tsv} method", CommonImageKind.ParameterInfo, new Dictionary<string, string>()
        {
            { "mode", "1 if required, 0 if optional" }
        }, 1, "", true, false, false),
    };

    #endregion Properties

    #region Methods

    /// <summary>Returns an array of registered methods.</summary>
    /// <param name="registry">Highlighting style registry.</param>
    /// <returns>An array of registered methods.</returns>
    public static CatalogEntry[] GetCatalogEntries(IHighlightingStyleRegistry registry)
    {
        // Built in order: visible definitions first, then the hidden list.
        List<CatalogEntry> registeredMethods = new List<CatalogEntry>();

        // Hidden definitions are skipped here but still feed BuildDescriptionHtml.
        foreach (var method in methods.Where(x => !x.Hidden))
        {
            // The linear search keeps only the first definition per name, ignoring case; for
            // example, the second Signal, Sma, Sound, Stream and Gain rows add no new entry.
            if (registeredMethods.Any(x => string.Equals(x.Name, method.Name, StringComparison.InvariantCultureIgnoreCase)))
            {
                continue;
            }

            // The lookup is by name, so the description covers all same-named definitions, not
            // just this one.
            registeredMethods.Add(new CatalogEntry(method.Name, method.CommonImageKind, BuildDescriptionHtml(method.Name, registry)));
        }

        foreach (var method in hiddenMethods)
        {
            // No name check here, so a name already added above would appear twice.
            registeredMethods.Add(new CatalogEntry(method.Name, method.CommonImageKind, BuildDescriptionHtml(method.Name, registry)));
        }

        return registeredMethods.ToArray();
    }

    /// <summary>
    /// The default valueIndex of -1 shows full descriptions with no parameter in bold. A valueIndex
    /// from the editor bolds that parameter and shows its own description instead. Returns an empty
    /// string when no definition has the name.
    /// </summary>
    public static string BuildDescriptionHtml(string method, IHighlightingStyleRegistry registry, int valueIndex = -1)
    {
        string content = string.Empty;
        // Matches case-insensitively against the main table only, hidden definitions included.
        foreach (CommandDefinition currentMethod in methods.Where(x => string.Equals(x.Name, method, StringComparison.InvariantCultureIgnoreCase)).ToList())
        {
            if (!string.IsNullOrEmpty(content))
            {
                // Closes the previous block's div and opens a text div before each later
                // definition, so the two Signal definitions render as two blocks.
                content += "<br/></div><div class=\"text\">";
            }

            content += GetHtmlContent(GetHtmlFunctionInfo(currentMethod, valueIndex), GetHtmlDescription(currentMethod, valueIndex), currentMethod.CommonImageKind, registry);
        }

        return content;
    }

    private static string GetHtmlContent(string methodText, string descriptionText, CommonImageKind functionKind, IHighlightingStyleRegistry registry)
    {
        // The header shows the image kind's enum name before the bold signature. The description
        // div takes its inline color from the registry's comment style, converted to a web color
        // string.
        string[] htmlSections = new string[]
        {
            $"<div class=\"header\">{functionKind}<strong>{methodText}</strong></div>",
            "<div style=\"color:",
            HtmlContentProvider.GetCommentForegroundColor(registry).ToWebColor(),
            "\">",
            descriptionText,
            "</div>"
        };

        return string.Concat(htmlSections);
    }

    private static string GetHtmlFunctionInfo(CommandDefinition method, int valueIndex)
    {
        StringBuilder functionHtml = new StringBuilder();

        // Opens with "[ " when the equals flag is set, otherwise with "(". When there are several
        // value parameters they are wrapped in italics.
        functionHtml.Append(method.Name).Append(method.RequiresEqualsOperator ? "[ " : "(").Append(method.ValueParameterCount > 1 ? "<i>" : "");
        for (int i = 0; i < method.ValueParameterCount; i++)
        {
            // Italic comma separators go only between value parameters, none after the last.
            functionHtml.Append(GetParameter(i, valueIndex, ref method)).Append(i < method.ValueParameterCount - 1 ? "<i>, </i>" : "");
        }

        functionHtml.Append(method.ValueParameterCount > 1 ? "</i>" : "");
        if (method.RequiresAtOperator)
        {
            // The source is the key right after the value parameters, at index
            // ValueParameterCount. For Signal (count 1, unit " dB") that key is SignalSource,
            // giving Signal[ Value<b>@</b>SignalSource dB.
            functionHtml.Append("<b>@</b>").Append(GetParameter(method.ValueParameterCount, valueIndex, ref method));
        }

        // Unit text such as " dB" ends the signature; an empty unit adds nothing.
        functionHtml.Append(method.UnitType);
        return functionHtml.ToString();
    }

    private static string GetHtmlDescription(CommandDefinition method, int valueIndex)
    {
        // Out-of-range indices, including the default of -1, fall back to the whole description.
        // For example, valueIndex 1 on Signal returns the SignalSource text.
        if (valueIndex < 0 || valueIndex >= method.ParameterInfo.Count)
        {
            return method.Description;
        }
        else
        {
            // The position lookup relies on the dictionary enumerating keys in the order they were
            // listed.
            return method.ParameterInfo.ElementAt(valueIndex).Value;
        }
    }

    private static string GetParameter(int paramIndex, int valueIndex, ref CommandDefinition method)
    {
        StringBuilder builder = new StringBuilder();
        // Bold is applied only where the index equals valueIndex, so at most one parameter is
        // emphasized.
        if (method.ParameterInfo.Count > paramIndex && valueIndex == paramIndex)
        {
            builder.Append("<b>");
        }

        // ElementAt throws unless paramIndex is below the dictionary count. A definition therefore
        // needs at least ValueParameterCount keys, plus one more when it uses @.
        builder.Append(method.ParameterInfo.ElementAt(paramIndex).Key);
        if (method.ParameterInfo.Count > paramIndex && valueIndex == paramIndex)
        {
            builder.Append("</b>");
        }

        return builder.ToString();
    }

    #endregion Methods
    
    #region Nested classes

    /// <summary>
    /// Immutable name, image kind and HTML description handed to the editor for one catalog entry.
    /// </summary>
    public class CatalogEntry
    {
        private readonly string name;
        private readonly CommonImageKind commonImageKind;
        private readonly string description;

        public CatalogEntry(string name, CommonImageKind commonImageKind, string description)
        {
            this.name = name;
            this.commonImageKind = commonImageKind;
            this.description = description;
        }

        public string Name => this.name;
        public CommonImageKind CommonImageKind => this.commonImageKind;
        public string Description => this.description;
    }

    /// <summary>
    /// One command form; the same Name may appear on several forms, and the flags drive the
    /// signature layout in GetHtmlFunctionInfo.
    /// </summary>
    private class CommandDefinition
    {
        private readonly string name;
        private readonly string description;
        private readonly CommonImageKind commonImageKind;
        private readonly Dictionary<string, string> parameterInfo;
        /// <summary>
        /// Number of leading ParameterInfo keys shown as value parameters before any @ source.
        /// </summary>
        private readonly int valueParameterCount;
        private readonly string unitType;
        /// <summary>
        /// Chooses "[ " rather than "(" after the name.
        /// </summary>
        private readonly bool requiresEqualsOperator;
        /// <summary>
        /// Adds an @ followed by the key that comes after the value parameters.
        /// </summary>
        private readonly bool requiresAtOperator;
        /// <summary>
        /// Read only by GetCatalogEntries; BuildDescriptionHtml ignores it.
        /// </summary>
        private readonly bool hidden;

        public CommandDefinition(string name, string description, CommonImageKind commonImageKind, Dictionary<string, string> parameterInfo, int valueParameterCount = 1, string unitType = "", bool requiresEqualsOperator = true, bool requiresAtOperator = true, bool hidden = false)
        {
            this.name = name;
            this.description = description;
            this.commonImageKind = commonImageKind;
            this.parameterInfo = parameterInfo;
            this.valueParameterCount = valueParameterCount;
            this.unitType = unitType;
            this.requiresEqualsOperator = requiresEqualsOperator;
            this.requiresAtOperator = requiresAtOperator;
            this.hidden = hidden;
        }

        public string Name => this.name;
        public string Description => this.description;
        public CommonImageKind CommonImageKind => this.commonImageKind;
        public Dictionary<string, string> ParameterInfo => this.parameterInfo;
        public int ValueParameterCount => this.valueParameterCount;
        public string UnitType => this.unitType;
        public bool RequiresEqualsOperator => this.requiresEqualsOperator;
        public bool RequiresAtOperator => this.requiresAtOperator;
        public bool Hidden => this.hidden;
    }

    #endregion Nested classes
}
