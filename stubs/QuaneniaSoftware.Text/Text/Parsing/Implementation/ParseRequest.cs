// Stand-in for the QuaneniaSoftware text framework's ParseRequest: a request to parse a text with a parser.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.Implementation
{
    public class ParseRequest : IParseRequest
    {
        public ParseRequest(string key, ITextBufferReader textBufferReader, IParser parser, ITextDocument document)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            if (textBufferReader == null)
                throw new ArgumentNullException("textBufferReader");
            if (parser == null)
                throw new ArgumentNullException("parser");
            this.Key = key;
            this.TextBufferReader = textBufferReader;
            this.Parser = parser;
            this.Document = document;
        }

        public string Key { get; private set; }
        public IParser Parser { get; private set; }
        public ITextBufferReader TextBufferReader { get; private set; }
        public ITextDocument Document { get; private set; }
        public ITextSnapshot Snapshot { get; set; }
        public int Priority { get; set; }
        public int RepeatedRequestPause { get; set; }
    }
}
