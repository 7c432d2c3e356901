using System;
using System.Collections.Generic;

namespace SolteVan.PortalParser
{
    /// <summary>
    /// A minimal parser that reads top-level keys with their values as raw text; nested objects and
    /// arrays are kept as text and are not parsed.
    /// </summary>
    public class JSON
    {
        private Dictionary<string, string> parameters;
        private string source = "";

        public JSON(string jsonString)
        {
            parameters = new Dictionary<string, string>();
            this.source = jsonString;
            this.parseJSON();
        }

        public string Source
        {
            get { return this.source; }
        }

        public Dictionary<string, string> JSONValues
        {
            get { return this.parameters; }
        }

        private void parseJSON()
        {
            string src = this.source;
            // Any text before the first brace is removed; if there is no brace at all, IndexOf
            // gives -1 and Remove throws.
            if (!src.StartsWith("{"))
            {
                src = src.Remove(0, src.IndexOf("{"));
            }
            char[] jsonSignArray = src.ToCharArray();
            bool bReadToken = false;
            bool bReadCompleteKey = false;
            char cNextCharacter = ',';
            // Holds the opening character of the current value, so that nested openers of the same
            // kind can be counted against their closers.
            char lastToken = '[';
            string sKey = "";
            string sValue = "";
            int iLastArrayCount = 0;

            for (int i = 0; i < jsonSignArray.Length; ++i)
            {
                if (bReadCompleteKey == false) // read key
                {
                    if (jsonSignArray[i].Equals('\"'))
                    {
                        if (bReadToken == true)
                        {
                            bReadToken = false;
                            bReadCompleteKey = true;
                        }
                        else
                        {
                            bReadToken = true;
                            // The opening quote is skipped so that it is not added to the key.
                            ++i; // skip readed '"
                        }
                    }

                    if (bReadToken == true)
                    {
                        sKey += jsonSignArray[i];
                    }
                }
                else if (bReadToken == true) // read value
                {
                    // A value ends at its matching closer, or at a comma or the closing brace when it
                    // is a bare value; the closing character itself is never added to the value.
                    if ((jsonSignArray[i].Equals(cNextCharacter) && !(cNextCharacter == '\"' && isEscaped(sValue)))
                        || (cNextCharacter == ',' && jsonSignArray[i].Equals('}')))
                    {
                        // For Example: "y":["true"], Last Character should be '\"' but this
                        // function expect that the next chacracter is a ']'
                        if (iLastArrayCount == 0)
                        {
                            // Add parsed Key-Value pair to directory           
                            parameters.Add(sKey, sValue);
                            sKey = "";
                            sValue = "";
                            bReadToken = false;
                            bReadCompleteKey = false;
                        }
                        else
                        {
                            --iLastArrayCount;
                            sValue += jsonSignArray[i];
                        }
                    }
                    else
                    {
                        // For Example: [[8, 9]] is an complex array which is wrong if we did only
                        // search for the next ']' character.
                        if (jsonSignArray[i].Equals(lastToken) && lastToken != cNextCharacter)
                        {
                            // A nested opener of the same kind is counted and also added to the
                            // value.
                            ++iLastArrayCount;
                        }
                        sValue += jsonSignArray[i];
                    }
                }
                else if (jsonSignArray[i].Equals(':')) // check if it is a key-value pair
                {
                    // check 'kind of' value, the parsed value could be an array, a string 
                    // or an array --> expecting a ']', '"' or a '{' as next character
                    ++i;
                    while (jsonSignArray[i] == ' ')
                    {
                        ++i;
                    }
                    if (jsonSignArray[i] == '[')
                    {
                        lastToken = '[';
                        cNextCharacter = ']';
                    }
                    else if (jsonSignArray[i].Equals('{'))
                    {
                        lastToken = '{';
                        cNextCharacter = '}';
                    }
                    else if (jsonSignArray[i].Equals('\"'))
                    {
                        lastToken = '\"';
                        cNextCharacter = '\"';
                    }
                    else
                    {
                        cNextCharacter = ',';
                        // Steps back so that the first character of a bare value, such as a number
                        // or true, is read as part of the value.
                        --i;
                    }
                    bReadToken = true;
                }
            }
        }

        private static bool isEscaped(string value)
        {
            int count = 0;
            for (int j = value.Length - 1; j >= 0 && value[j] == '\\'; --j)
            {
                ++count;
            }
            return count % 2 == 1;
        }
    }

}
