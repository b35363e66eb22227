// Stand-in for the QuaneniaSoftware text framework's CharClass: a set of characters.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.RegularExpressions
{
    public class CharClass
    {
        private readonly string characters;

        public CharClass(string characters)
        {
            this.characters = characters ?? string.Empty;
        }

        public bool Contains(char ch) { return this.characters.IndexOf(ch) >= 0; }
    }
}
