// Stand-in for the QuaneniaSoftware text framework's LexicalStateCollection: the lexical states of one lexer.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Lexing.Implementation
{
    public class LexicalStateCollection : System.Collections.ObjectModel.Collection<ILexicalState>, ILexicalStateCollection
    {
        public LexicalStateCollection(ILexer lexer)
        {
            if (lexer == null)
                throw new ArgumentNullException("lexer");
            }

            public ILexicalState this[string key]
        {
            get
            {
                foreach (ILexicalState state in this)
                    if (state.Key == key)
                        return state;
                return null;
            }
        }

        /// <summary>Every transition that leaves a state of the collection.</summary>
        public IEnumerable<ILexicalStateTransition> GetAllLexicalStateTransitions()
        {
            foreach (ILexicalState state in this)
            {
                ProgrammaticLexicalState programmatic = state as ProgrammaticLexicalState;
                if (programmatic != null)
                    foreach (ILexicalStateTransition transition in programmatic.ChildLexicalStateTransitions)
                        yield return transition;
            }
        }
    }
}
