/*
 * Builds the syntax language the editor uses and offers static events that editor parts raise and
 * listen to. CreateSyntaxLanguage loads a language definition from an embedded resource, then
 * registers quick info, completion, parameter info, indicator quick info and snippet services on
 * it. SyntaxResources finds embedded resources by name suffix. It copies the snippet XML into a
 * folder under the temp path and loads a snippet folder from there. The events are static, so each
 * subscriber stays referenced until it unsubscribes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Tagging;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Melmevo.SatGen.SyntaxEditor;

internal static class EditorEvents
{
    /// <summary>
    /// All four events are raised with a null sender, since no instance exists to pass.
    /// </summary>
    public static event EventHandler LanguageLoaded;
    public static event EventHandler StylesChanged;
    public static event EventHandler ErrorsCleared;
    public static event EventHandler<TagVersionRange<ErrorIndicatorTag>> ErrorIndicatorAdded;

    /// <summary>Raises the <see cref="LanguageLoaded" /> event.</summary>
    public static void RaiseLanguageLoaded()
    {
        LanguageLoaded?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>Raises the <see cref="StylesChanged" /> event.</summary>
    public static void RaiseStylesChanged()
    {
        StylesChanged?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>Raises the <see cref="ErrorsCleared" /> event.</summary>
    public static void RaiseErrorsCleared()
    {
        ErrorsCleared?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>Raises the <see cref="ErrorIndicatorAdded" /> event.</summary>
    public static void RaiseErrorIndicatorAdded(TagVersionRange<ErrorIndicatorTag> range)
    {
        // The found indicator range itself is the event argument.
        ErrorIndicatorAdded?.Invoke(null, range);
    }

    /// <summary>
    /// Each call builds new provider instances, rewrites the snippet file to disk, and calls
    /// RegisterAll again.
    /// </summary>
    public static ISyntaxLanguage CreateSyntaxLanguage()
    {
        ISyntaxLanguage language = SyntaxResources.LoadSyntaxLanguage("CSharp.langdef");
        language.RegisterService(new WordQuickInfoProvider());
        // The completion provider's other flags keep their default false. RequestSession therefore
        // gives case-insensitive, non-exact matching with acronyms and shorthand.
        language.RegisterService(new SatGenCompletionProvider()
        {
            UseAcronyms = true,
            UseShorthand = true
        });
        language.RegisterService(new Melmevo.SatGen.SyntaxEditor.MelmevoSatGenParameterInfoProvider());
        language.RegisterService(new IndicatorQuickInfoProvider());

        // Loading the folder here first writes the snippet resource into RootPath.
        language.RegisterService(new ShortcutSnippetProvider
        {
             RootFolder = SyntaxResources.LoadSnippetFolder()
        });
        new DisplayItemClassificationTypeProvider().RegisterAll();
        return language;
    }
}

internal static class SyntaxResources
{
    #region Properties
    private static string RootPath
    {
        // Recomputed on every access from the current temp path plus two fixed folder names.
        get { return Path.Combine(Path.GetTempPath(), "Melmevo SatGenPro", "Code Snippets"); }
    }
    #endregion

    #region Methods
    #region Internal
    /// <summary>
    /// Loads a <see cref="ISyntaxLanguage"/> from the defining code file embedded in the resource manager.
    /// </summary>
    /// <param name="codeFile">The code file.</param>
    /// <returns>The language if load was successful, otherwise the plain text language.</returns>
    public static ISyntaxLanguage LoadSyntaxLanguage(string codeFile)
    {
        using Stream stream = GetStream(codeFile);
        if (stream is not null)
        {
            // The using declaration keeps the stream open until LoadFromStream returns.
            QuaneniaSoftware.Text.Implementation.SyntaxLanguageDefinitionSerializer serializer = new QuaneniaSoftware.Text.Implementation.SyntaxLanguageDefinitionSerializer();
            return serializer.LoadFromStream(stream);
        }
        return QuaneniaSoftware.Text.Implementation.SyntaxLanguage.PlainText;
    }

    /// <summary>
    /// Creates a code snippet folder if possible from the embedded resources.
    /// </summary>
    /// <returns>The code snippet folder generated from the resource manager.</returns>
    public static ICodeSnippetFolder LoadSnippetFolder()
    {
        // Tries the write at most three times, with i running 1, 2, 3. Any exception only advances
        // the counter, and the first success breaks out.
        int i = 1;
        while (i < 4)
        {
            try
            {
                CreateCodeSnippetFile("Melmevo_Satellite_Simulator_Pro_Code_Snippets.xml");
                break;
            }
            catch (Exception)
            {
                i += 1;
                continue;
            }
        }
        // The folder is loaded from RootPath whether or not a write succeeded, so a file written
        // by an earlier run may be what is read.
        return CodeSnippetFolder.LoadFrom(RootPath, StringLookup.LookupString(15873));
    }

    /// <summary>
    /// CreateDirectory does nothing if the folder exists. The file is written only when the
    /// resource has content, and the method returns its path or an empty string.
    /// </summary>
    private static string CreateCodeSnippetFile(string codeFile)
    {
        Directory.CreateDirectory(RootPath);
        string contents = string.Empty;
        using (Stream stream = GetStream(codeFile))
        {
            using StreamReader reader = new(stream);
            {
                contents = reader.ReadToEnd();
            }
        }
        string filePath = string.Empty;
        if (!string.IsNullOrEmpty(contents))
        {
            filePath = Path.Combine(RootPath, codeFile);
            File.WriteAllText(filePath, contents);
        }

        return filePath;
    }

    private static Stream GetStream(string codeFile)
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        string resourceName = string.Empty;
        // Matching by suffix finds resources whose names carry a namespace prefix. If several
        // names end the same way, the first in the list wins.
        resourceName = assembly.GetManifestResourceNames().FirstOrDefault(s => s.EndsWith(codeFile));
        if (!string.IsNullOrEmpty(resourceName))
        {
            // An empty stream stands in for a missing resource, so reading it yields an empty
            // string instead of failing.
            return assembly.GetManifestResourceStream(resourceName) ?? Stream.Null;
        }
        return Stream.Null;
    }
    #endregion
    #endregion
}
