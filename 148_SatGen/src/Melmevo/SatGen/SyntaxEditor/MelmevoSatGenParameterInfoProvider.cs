/*
 * Shows parameter tips in the SatGen script editor by scanning tokens backwards from the view's
 * reader to find which command is being typed and which parameter is current. FindMethodTracking
 * returns a ParameterInfoContext holding the parameter index, an anchor offset and a function
 * name, or null when no open command is recognised. RequestSession opens a tip with the HTML from
 * CommandCatalog.BuildDescriptionHtml, anchored at that offset. On each selection change, an open
 * tip is kept when the anchor is unchanged, reopened when a different context is found, and closed
 * otherwise.
 */
using QuaneniaSoftware.Windows.Controls.SyntaxEditor;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Outlining;
using System;

namespace Melmevo.SatGen.SyntaxEditor
{
    public sealed partial class MelmevoSatGenParameterInfoProvider : ParameterInfoProviderBase, IEditorDocumentTextChangeEventSink, IEditorViewSelectionChangeEventSink
    {
        public MelmevoSatGenParameterInfoProvider() : base(OutliningTagTagger.Key)
        {
        }

        /// <summary>
        /// The backward scan is bounded: after 11 examined tokens it gives up with null, so the
        /// delimiter that starts the parameter must be close by. Each recognised delimiter returns
        /// directly, and all other tokens are skipped.
        /// </summary>
        private ParameterInfoContext FindMethodTracking(IEditorView view)
        {
            QuaneniaSoftware.Text.ITextSnapshotReader reader = view.GetReader();
            if (!reader.IsAtTokenStart)
            {
                // Aligns the reader to a token boundary before reading backwards.
                reader.GoToCurrentTokenStart();
            }
            int? numberOfParameters = null;

            QuaneniaSoftware.Text.Lexing.IToken token = reader.ReadTokenReverse();
            int iterationBailOut = 0;
            while (token != null)
            {
                // Because of the post-increment, the first token checks 0, so the twelfth token
                // triggers the bail-out.
                if (iterationBailOut++  > 10)
                {
                    return null;
                }
                switch (token.Key)
                {
                    // If we ever get this then the method call will have been closed off and shouldn't be an intellisense target
                    case ")":
                        return null;

                    //Check if it's a start parameter token
                    case ";":
                        // A ';' as the nearest delimiter gives index -1, so the tip shows full
                        // descriptions with no parameter in bold.
                        return new ParameterInfoContext(-1, token.EndOffset)
                        {
                            FunctionName = reader.TokenText
                        };

                    // The text ";By" means the caret is at the first value parameter, index 0; the
                    // token before "By" must be ";" or the search fails.
                    case "By":
                        if (numberOfParameters == null)
                        {
                            numberOfParameters = 0;
                        }

                        ParameterInfoContext values = new ParameterInfoContext(numberOfParameters.Value, token.EndOffset);
                        token = reader.ReadTokenReverse();
                        if (token?.Key == ";")
                        {
                            values.FunctionName = reader.TokenText;
                            return values;
                        }
                        return null;
                    // A space is accepted only in the sequence ';' 'By' ' ', which gives index 0
                    // anchored after the space. Any other token before the space ends the search.
                    case " ":
                        if (numberOfParameters == null)
                        {
                            numberOfParameters = 0;
                        }

                        ParameterInfoContext parameterValues = new ParameterInfoContext(numberOfParameters.Value, token.EndOffset);
                        token = reader.ReadTokenReverse();

                        if (token?.Key == "By")
                        {
                            token = reader.ReadTokenReverse();
                            if (token?.Key == ";")
                            {
                                parameterValues.FunctionName = reader.TokenText;
                                return parameterValues;
                            }
                            return null;
                        }
                        return null;
                        
                    case "@":
                    case ",":
                        // An '@' or ',' starts the count at 1, and each further ',' found on the
                        // way back adds one. For example, the caret after '@' in a Signal command
                        // gives 1, which bolds SignalSource. After the second comma of AudioFilter
                        // it gives 2, which bolds Frequency / Gain.
                        if (numberOfParameters == null)
                        {
                            numberOfParameters = 1;
                        }

                        ParameterInfoContext atMethodTracking = new ParameterInfoContext(numberOfParameters.Value, token.EndOffset);

                        bool active = true;

                        // This inner scan is not counted against the outer limit; it stops only at
                        // ';', ')' or the start of the text.
                        while (active)
                        {
                            token = reader.ReadTokenReverse();
                            if (token?.Key == ";")
                            {
                                break;
                            }
                            else if (token?.Key == ",")
                            {
                                if (numberOfParameters != null)
                                {
                                    numberOfParameters = numberOfParameters + 1;
                                }
                            }
                            else if (token == null || token.Key == ")")
                            {
                                // Clearing token marks failure for the check below.
                                token = null;
                                active = false;
                            }
                        }

                        if (token != null)
                        {
                            // Rebuilt with the final count while keeping the offset of the first
                            // '@' or ',' found.
                            atMethodTracking = new ParameterInfoContext(numberOfParameters.Value, atMethodTracking.TokenOffset);
                            atMethodTracking.FunctionName = reader.TokenText;
                            return atMethodTracking;
                        }

                        return null;
                    default:
                        break;
                }
                token = reader.ReadTokenReverse();
            }
            return null;
        }
        
        /// <summary>
        /// Takes no action before text changes.
        /// </summary>
        private void NotifyDocumentTextChanging(QuaneniaSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor editor, EditorSnapshotChangingEventArgs e)
        {
        }

        private void NotifySelectionChanged(IEditorView view, EditorViewSelectionEventArgs e)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            // Only an open parameter info session on this same view is managed here.
            if (view.SyntaxEditor.IntelliPrompt.Sessions[IntelliPromptSessionTypes.ParameterInfo] is IParameterInfoSession session)
            {
                if (session.IsOpen)
                {
                    if (view != session.View)
                    {
                        return;
                    }
                    bool requestSession = false;
                    ParameterInfoContext methodTracking = FindMethodTracking(view);
                    if (methodTracking != null)
                    {
                        // The same anchor means the caret is still in the same parameter, so the
                        // tip stays open unchanged.
                        if (methodTracking.TokenOffset == session.SnapshotRange.StartOffset)
                        {
                            return;
                        }
                        requestSession = true;
                    }
                   
                    // Close intellisense window
                    session.Close(true);

                    // Reopening after the close rebuilds the tip for the new index or command.
                    // When no context was found, the tip simply stays closed.
                    if (requestSession)
                    {
                        RequestSession(view);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false without opening anything for a null view or when no recognised command
        /// surrounds the caret.
        /// </summary>
        public override bool RequestSession(IEditorView view)
        {
            if (view == null)
            {
                return false;
            }

            ParameterInfoContext methodTracking = FindMethodTracking(view);
            if (methodTracking == null)
            {
                return false;
            }

            ParameterInfoSession session = new ParameterInfoSession();
            IHighlightingStyleRegistry registry = view.HighlightingStyleRegistry;

            // The single signature item holds the HTML for every catalog definition with the found
            // name, with the current parameter in bold.
            session.Items.Add(
           new SignatureItem(new HtmlContentProvider(CommandCatalog.BuildDescriptionHtml(methodTracking.FunctionName, registry, methodTracking.ParameterIndex))));
            session.Selection = session.Items[0];
            // The anchor offset becomes the session's start offset, which NotifySelectionChanged
            // compares against.
            session.Open(view, new QuaneniaSoftware.Text.TextRange(methodTracking.TokenOffset));
            return true;
        }

        void IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanged(QuaneniaSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor editor, EditorSnapshotChangedEventArgs e)
        {
            // Forwards the document-changed notification to the class's own handler.
            this.NotifyDocumentTextChanged(editor, e);
        }

        void IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanging(QuaneniaSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor editor, EditorSnapshotChangingEventArgs e)
        {
            this.NotifyDocumentTextChanging(editor, e);
        }

        void IEditorViewSelectionChangeEventSink.NotifySelectionChanged(IEditorView view, EditorViewSelectionEventArgs e)
        {
            this.NotifySelectionChanged(view, e);
        }

        /// <summary>Represents the function call and parameter found at the caret.</summary>
        private class ParameterInfoContext
        {
            /// <summary>The index of the parameter at the caret.</summary>
            public int ParameterIndex;

            /// <summary>The end offset of the token that starts the parameter info session.</summary>
            public int TokenOffset;

            /// <summary>
            /// Set from the reader's token text once the leading ';' is reached; otherwise it stays
            /// empty.
            /// </summary>
            public string FunctionName;

            /// <summary>
            /// Initializes a new instance of the ParameterInfoContext class.
            /// </summary>
            public ParameterInfoContext(int parameterIndex, int tokenOffset)
            {
                // An index of -1 means no parameter is current.
                this.ParameterIndex = parameterIndex;
                this.TokenOffset = tokenOffset;
                this.FunctionName = string.Empty;
            }
        }
    }
}
