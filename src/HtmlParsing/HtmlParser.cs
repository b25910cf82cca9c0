/*
 * Reads a string forward one node per ReadNextNode call: text, element start or end tag, comment,
 * CDATA, doctype or script block. Every consumed character goes through Read into _sbText, so
 * after a call NodeHtml holds the node's exact source, while Name, Value, Attributes and
 * IsEmptyElement describe it. ResetProperties clears these at the start of each call, so callers
 * copy anything they keep before reading on. Curr and Read throw ParserError at end of input, so
 * an unterminated tag, comment, quote or script ends in ParserError rather than a partial node.
 */
#pragma warning disable 168
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AspNetScopes.HtmlParsing
{
    // implementation of partial well-formed HTML/XML parser
    internal class HtmlParser
    {
        /// <summary>
        /// Raw text of the current node; names and values are cut out of it by recording its length
        /// before reading them.
        /// </summary>
        private StringBuilder _sbText = new StringBuilder();
        private string _input;
        private int _pos;

        /// <summary>
        /// These describe only the node from the last ReadNextNode call and are cleared by the next
        /// one.
        /// </summary>
        public NodeTypes NodeType { get; private set; }
        public string NodeHtml { get; private set; }
        public string Name { get; private set; }
        public string Value { get; private set; }
        public bool IsEmptyElement { get; private set; }
        public List<KeyValuePair<string, string>> Attributes { get; private set; }

        public HtmlParser(string input)
        {
            _input = input;
            _pos = 0;
            Attributes = new List<KeyValuePair<string, string>>();
        }

        public bool ReadNextNode()
        {
            ResetProperties();

            // False only when the input is used up at a node boundary; end of input inside a node
            // throws instead.
            if (IsEOF)
                return false;

            if (Curr == '<')
            {
                Read();
                // After '<!', '-' starts a comment, '[' CDATA and d/D a doctype; any other
                // character throws NotImplementedException, not ParserError.
                if (Curr == '!')
                {
                    Read();
                    if (Curr == '-')
                    {
                        ReadComment();
                    }
                    else if (Curr == '[')
                    {
                        ReadCdata();
                    }
                    else if (IsOneOf('d', 'D'))
                    {
                        ReadDoctype();
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }
                }
                else if (Curr == '/')
                {
                    ReadEndElement();
                }
                else
                {
                    ReadStartElement();
                    // Script bodies are consumed whole here so a '<' inside script code is not
                    // taken as the start of a tag; a self-closing script has no body.
                    if (!IsEmptyElement && String.Compare(Name, "script", true) == 0)
                    {
                        ReadScriptBlock();
                    }
                }
            }
            else
            {
                // Text runs to the next '<' or to the end of input, so trailing text after the
                // last tag is still returned.
                NodeType = NodeTypes.Text;
                ReadTextToTag();
            }

            NodeHtml = _sbText.ToString();
            return true;
        }

        // --- STAG   ::= '<' Name (S Attribute)* S? '>'
        //               | '<' Name (S Attribute)* S? '/>'
        private void ReadStartElement()
        {
            if (!(char.IsLetter(Curr) || IsOneOf('_', ':')))    // Name ::= (Letter | '_' | ':') (NameChar)*
                throw new ParserError("Expected tag name char");

            NodeType = NodeTypes.Element;

            Name = ReadName();

            // --- Attributes
            SkipWhitespace();
            // Attributes are read until '>'; a '/' must be followed directly by '>' and marks the
            // element as empty.
            while (Curr != '>')
            {
                if (Curr == '/')
                {
                    Read();
                    if (Curr == '>')
                    {
                        IsEmptyElement = true;
                        break;
                    }
                    else
                    {
                        throw new ParserError("Expected '>'");
                    }
                }

                // An attribute without '=' gets a null value, as in <input disabled>; an unquoted
                // value throws.
                string attrName = ReadName();

                SkipWhitespace();

                string attrValue = null;
                if (Curr == '=')
                {
                    Read();
                    SkipWhitespace();
                    if (Curr == '\'' || Curr == '"')
                    {
                        attrValue = ReadAttrValue();
                    }
                    else
                    {
                        throw new ParserError("Expected attribute value");
                    }
                }

                Attributes.Add(new KeyValuePair<string, string>(attrName, attrValue));
                
                SkipWhitespace();
            }

            // Consumes the closing '>', which the '/>' case also leaves as Curr when it breaks
            // out.
            Read();
        }

        // --- ETag   ::= '</' Name S? '>'
        private void ReadEndElement()
        {
            // ReadNextNode has already consumed '<', so Curr is '/' here.
            if (Curr != '/')
                throw new ParserError("Expected '/'");

            NodeType = NodeTypes.EndElement;

            Read();
            Name = ReadName();
            SkipWhitespace();

            if (Curr == '>')
            {
                Read();
                return;
            }
            else
            {
                throw new ParserError("Expected '>'");
            }
        }

        // --- Comment ::= '<!--' ((Char - '-') | ('-' (Char - '-')))* '-->'
        private void ReadComment()
        {
            if (Curr != '-')
                throw new ParserError("Expected comment char");

            NodeType = NodeTypes.Comment;

            Read();
            if (Curr != '-')
                throw new ParserError("Expected comment char");

            Read();

            // Only the text after '<!--' is counted as the comment value.
            int startPos = _sbText.Length;
            SkipToSubstrEnd('-', '-', '>');
            // SkipToSubstrEnd leaves Curr on the final '>' unread, so _sbText ends with "--".
            // Example: "<!--abc-->" gives startPos 4 and text "<!--abc--" of length 9, so Value =
            // Substring(4, 3) = "abc".
            Value = _sbText.ToString().Substring(startPos, _sbText.Length - startPos - 2);

            Read();
        }

        // --- CDSect ::= CDStart CData CDEnd
        //     CDStart ::= '<![' S? CDATA S? '['
        //     CData ::= (Char* - (Char* ']]>' Char*))
        //     CDEnd ::= ']]>'
        private void ReadCdata()
        {
            if (Curr != '[')
                throw new ParserError("Expected CDATA declaration");

            NodeType = NodeTypes.CDATA;

            // Expects the name CDATA in any case, then '['; no whitespace is allowed around it.
            Read();
            string cdataName = ReadName();
            if (String.Compare(cdataName, "cdata", true) != 0)
                throw new ParserError("Expected CDATA declaration");

            if (Curr != '[')
                throw new ParserError("Expected CDATA declaration");

            Read();

            int startPos = _sbText.Length;
            SkipToSubstrEnd(']', ']', '>');
            // As with comments, the trailing "]]" is in _sbText and is trimmed, while the final
            // '>' is read below.
            Value = _sbText.ToString().Substring(startPos, _sbText.Length - startPos - 2);

            Read();
        }

        // --- doctypedecl ::= '<!DOCTYPE' (S Attribute)* S? '>'
        //[26] posinfo ::= 'SYSTEM' S SystemLiteral
        //               | 'PUBLIC' S PubidLiteral S SystemLiteral
        private void ReadDoctype()
        {
            if (!IsOneOf('d', 'D'))
                throw new ParserError("Expected doctype declaration");

            NodeType = NodeTypes.Doctype;

            // ReadName starting at 'd' reads the whole keyword, which must be DOCTYPE in any case;
            // the next name becomes Name.
            string attrName = ReadName();

            if (String.Compare(attrName, "doctype", true) != 0)
                throw new ParserError("Expected doctype declaration");

            SkipWhitespace();
            Name = ReadName();
            SkipWhitespace();

            // --- Attributes
            while (Curr != '>')
            {
                if (char.IsLetter(Curr) || IsOneOf('_', ':'))
                {
                    attrName = ReadName();
                }
                else
                {
                    // Doctype tokens are either names or quoted literals, all stored as attributes
                    // with null values.
                    attrName = ReadAttrValue();
                }

                Attributes.Add(new KeyValuePair<string, string>(attrName, null));

                SkipWhitespace();
            }

            Read();
        }

        /// <summary>
        /// Called right after a script start tag, this extends the same node through the body and
        /// end tag, so NodeHtml covers the whole script and NodeType changes to ScriptBlock.
        /// </summary>
        private void ReadScriptBlock()
        {
            NodeType = NodeTypes.ScriptBlock;

            int startPos = _sbText.Length;
            while (true)
            {
                // Finds "</script" in any case; Curr is left on its 't', so _sbText ends with the
                // 7 characters "</scrip", which the next line trims to leave the body in Value.
                SkipToSubstrEnd('<', '/', 's', 'c', 'r', 'i', 'p', 't');
                Value = _sbText.ToString().Substring(startPos, _sbText.Length - startPos - 7);

                Read();
                SkipWhitespace();

                // If '>' does not follow, as in "</scripts", the search continues and Value is
                // recomputed from the same start.
                if (Curr == '>')
                    break;
            }

            // --- skip '>'
            Read();
        }

        /// <summary>
        /// Returns a name starting with a letter, '_' or ':' and continuing with letters, digits,
        /// '.', '-', '_' or ':'.
        /// </summary>
        private string ReadName()
        {
            if (!(char.IsLetter(Curr) || IsOneOf('_', ':')))    // Name ::= (Letter | '_' | ':') (NameChar)*
                throw new ParserError("Expected name char");

            int startPos = _sbText.Length;
            Read();
            while (char.IsLetterOrDigit(Curr) || IsOneOf('.', '-', '_', ':'))
            {
                Read();
            }
            return _sbText.ToString().Substring(startPos, _sbText.Length - startPos);
        }

        /// <summary>
        /// Returns the text between matching quotes without the quotes; the other quote character
        /// may appear inside, and there is no escape handling.
        /// </summary>
        private string ReadAttrValue()
        {
            if (!IsOneOf('\'', '"'))
                throw new ParserError("Expected attribute value opening quote");

            char quote = Curr;

            Read();

            int startPos = _sbText.Length;
            while (Curr != quote)
            {
                Read();
            }
            Read();

            return _sbText.ToString().Substring(startPos, _sbText.Length - startPos - 1);
        }

        // -- Reference ::= EntityRef | CharRef
        private void ReadReference()
        {
            // Consumes '&', then expects a name followed by ';' or '#' with digits followed by
            // ';'.
            Read();

            // -- EntityRef ::= '&' Name ';'
            if (char.IsLetter(Curr) || IsOneOf('_', ':'))
            {
                ReadEntiryRef();
                return;
            }

            // -- CharRef ::= '&#' [0-9]+ ';' | '&#x' [0-9a-fA-F]+ ';'
            if (Curr == '#')
            {
                ReadCharRef();
                return;
            }
            throw new ParserError("Expected reference");
        }

        // -- EntityRef ::= '&' Name ';'
        private void ReadEntiryRef()
        {
            ReadName();

            if (Curr != ';')
                throw new ParserError("Expected ';'");

            Read();
        }

        // -- CharRef ::= '&#' [0-9]+ ';' | '&#x' [0-9a-fA-F]+ ';'
        private void ReadCharRef()
        {
            Read();

            int counter;
            // Only a lowercase 'x' selects hex digits; either form needs at least one digit and a
            // closing ';'.
            if (Curr == 'x')
            {
                Read();
                counter = 0;
                while (char.IsDigit(Curr) ||
                    IsOneOf('A', 'B', 'C', 'D', 'E', 'F', 'a', 'b', 'c', 'd', 'e', 'f'))
                {
                    counter++;
                    Read();
                }
                if (counter == 0)
                    throw new ParserError("Expected hexidecimal digit");
                if (Curr != ';')
                    throw new ParserError("Expected ';'");
                Read();
            }
            else
            {
                counter = 0;
                while (char.IsDigit(Curr))
                {
                    counter++;
                    Read();
                }
                if (counter == 0)
                    throw new ParserError("Expected digit");
                if (Curr != ';')
                    throw new ParserError("Expected ';'");
                Read();
            }
        }

        private void ReadTextToTag()
        {
            while (!IsEOF && Curr != '<')
            {
                Read();
            }

            // Text nodes have Value equal to their whole raw text, the same as NodeHtml.
            Value = _sbText.ToString();
        }

        private void SkipWhitespace()
        {
            while (char.IsWhiteSpace(Curr))
            {
                Read();
            }
        }

        /// <summary>
        /// Keeps a window of the last chars.Length characters, with the newest being the unread
        /// Curr, and stops when it equals chars ignoring case. Unfilled slots start as '\0', and
        /// reaching the end of input throws ParserError.
        /// </summary>
        private void SkipToSubstrEnd(params char[] chars)
        {
            char[] array = new char[chars.Length];
            array[array.Length - 1] = Curr;
            while (!(array.SequenceEqual(chars, new CharEquality(true))))
            {
                for (int i = 0; i <= array.Length - 2; i++)
                {
                    array[i] = array[i + 1];
                }
                Read();
                array[array.Length - 1] = Curr;
            }
        }

        private bool IsOneOf(params char[] chars)
        {
            return chars.Contains(Curr);
        }

        private void ResetProperties()
        {
            // Runs at the start of every ReadNextNode, so the buffer and node properties never
            // carry over between nodes.
            _sbText.Length = 0;
            NodeType = NodeTypes.Element;
            NodeHtml = null;
            Name = null;
            Value = null;
            IsEmptyElement = false;
            Attributes.Clear();
        }

        /// <summary>
        /// Read is the only place _pos advances, and every character it passes is recorded in
        /// _sbText.
        /// </summary>
        void Read()
        {
            if (IsEOF)
                throw new ParserError("Unexpected EOF");

            _sbText.Append(Curr);
            _pos++;
        }

        /// <summary>
        /// Throws at end of input, so loops such as while (Curr != quote) end in ParserError on
        /// unterminated input.
        /// </summary>
        private char Curr
        {
            get
            {
                if (IsEOF)
                    throw new ParserError("EOF is reached");

                return _input[_pos];
            }
        }

        private bool IsEOF
        {
            get
            {
                // True once _pos reaches the input length; an empty input is at EOF from the
                // start.
                return _pos > _input.Length - 1;
            }
        }

        /// <summary>
        /// Used by SkipToSubstrEnd for case-insensitive matching; GetHashCode lowercases as well so
        /// it agrees with Equals when case is ignored.
        /// </summary>
        private class CharEquality : IEqualityComparer<char>
        {
            public bool IgnoreCase { get; private set; }
            public CharEquality(bool ignoreCase)
            {
                IgnoreCase = ignoreCase;
            }

            public bool Equals(char x, char y)
            {
                if (IgnoreCase) return char.ToLower(x) == char.ToLower(y);
                return x == y;
            }

            public int GetHashCode(char obj)
            {
                return obj.ToString().ToLower().GetHashCode();
            }
        }
    }
}
