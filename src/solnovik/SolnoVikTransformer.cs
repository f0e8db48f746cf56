/*
 * Converts the Ethiopic text of an RTF file to new character codes and writes the result next to
 * the input, with "_output" inserted before ".rtf". The font table is read first. Each font entry
 * whose name matches a row of cft is renamed to that row's target font, and its control word is
 * recorded in the row. The control words of entries that match no row go to fontDefList. The body
 * is then scanned, a code map is chosen from the current font control, and each mapped character
 * or escape is rewritten through convertCharControl. All edits happen in place on one
 * StringBuilder, so each scan moves its index by the change in length.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
namespace solnovik
{
    public class SolnoVikTransformer
    {
        /// <summary>
        /// Control words, such as \f5, of font-table entries that matched no cft row; text under
        /// these fonts is left unconverted.
        /// </summary>
        private List<string> fontDefList;
        /// <summary>
        /// Column 0 holds the font control recorded by processFontTable and stays empty until that
        /// font is found; column 1 is the source font name and column 2 its replacement. Row
        /// position matters: setConversionTable picks a code map from the row index, and
        /// setDefaultCodeConversionTable picks one from the first row left empty.
        /// </summary>
        private string[,] cft;
        public SolnoVikTransformer(string  inFile)
        {
            fontDefList = new List<string>();
            cft = new string[24, 3]
                {
                    {"", "Solnovik  Primary;",                   "Ethiopic SolnoVik SemiBold;"        },
                    {"", "Washrax Secondary;",                 "Ethiopic SolnoVik SemiBold;"        },
                    {"", "Washrasl  Primary Slanted;",         "Ethiopic SolnoVik SemiBold Slant;"  },
                    {"", "Washraxsl Secondary Slanted;",       "Ethiopic SolnoVik SemiBold Slant;"  },
                    
                    {"", "Ethiopia Primary;",                  "Ethiopic SolnoVik SemiBold;"        },
                    {"", "Ethiopia Secondary;",                "Ethiopic SolnoVik SemiBold;"        },
                    {"", "Ethiopia Primary Slanted;",          "Ethiopic SolnoVik SemiBold Slant;"  },
                    {"", "Ethiopia Secondary Slanted;",        "Ethiopic SolnoVik SemiBold Slant;"  },
                    
                    {"", "Wookianos Primary;",                 "Ethiopic Wookianos;"              },
                    {"", "Wookianos Secondary;",               "Ethiopic Wookianos;"              },
                    {"", "YebSe Primary;",                     "Ethiopic YebSe;"                  },
                    {"", "YebSe Secondary;",                   "Ethiopic YebSe;"                  },
                    
                    {"", "AEthiopia Jiret Set I;",             "Ethiopia Jiret;"                  },
                    {"", "AEthiopia Jiret Set II;",            "Ethiopia Jiret;"                  },
                    {"", "AEthiopia Set I;",                   "Ethiopic SolnoVik SemiBold;"        },
                    {"", "AEthiopia Set II;",                  "Ethiopic SolnoVik SemiBold;"        },

                    {"", "AHiwua Set I;",                      "Ethiopic Hiwua;"                  },
                    {"", "AHiwua Set II;",                     "Ethiopic Hiwua;"                  },
                    
                    {"", "ATint  Set I;",                      "Ethiopic Tint;"                   },
                    {"", "ATint Set II;",                      "Ethiopic Tint;"                   },
                    
                    {"", "AWookianos Set I;",                  "Ethiopic Wookianos;"              },
                    {"", "AWookianos Set II;",                 "Ethiopic Wookianos;"              },
                    
                    {"", "AYebSe Set I;",                      "Ethiopic YebSe;"                  },
                    {"", "AYebSe Set II;",                     "Ethiopic YebSe;"                  }
                };
            
            
            try
            {
                // Only the first ".rtf" counts, and the output name is built by inserting at that
                // spot, so "doc.rtf" becomes "doc_output.rtf". A name without it throws an
                // IOException, which the catch below just prints.
                int tailIndex = inFile.IndexOf(".rtf");
                if(tailIndex < 0)
                {
                    throw new IOException();
                }
                
                FileStream inFS = new FileStream(inFile, FileMode.Open, FileAccess.Read);
                StreamReader sr = new StreamReader(inFS);
                StringBuilder rtfText = new StringBuilder(sr.ReadToEnd());
                sr.Close();
                // processFontTable must run first, because convertEthiopicText relies on the
                // controls it records in cft and fontDefList.
                processFontTable(rtfText);
                convertEthiopicText(rtfText);
                
                string outFileName = inFile.Insert(tailIndex, "_output");                       
                FileStream outFS = new FileStream(outFileName, FileMode.Create, FileAccess.Write);                
                StreamWriter sw = new StreamWriter(outFS);
                sw.Write(rtfText.ToString());
                sw.Close();
                
                Console.WriteLine();
                Console.WriteLine("Done!");
              
            }
            catch(IOException e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Replaces the token at index with its mapped value followed by \'3f. It returns the index
        /// of the last inserted char, so the caller's ptr++ resumes just after the replacement. If
        /// the token has no mapping, the text is left as it is and the index of the token's last
        /// char is returned, so the whole token is skipped.
        /// </summary>
        private int  convertCharControl(StringBuilder rtfText, string token, string [,] codeMap, int index)
        {
            int ccIndex = getCodeMapIndex(codeMap, token);
               
            if (ccIndex >= 0)
            {
                // For these five controls, one char after the token is removed, and only if it is
                // a space, so the delimiter is not left behind after the mapped value.
                if(token.Equals("\\endash") || token.Equals("\\emdash") || token.Equals("\\lquote") || token.Equals("\\rquote") || token.Equals("\\bullet"))
                    rtfText.Replace(" ", "", index + token.Length, 1);
                rtfText.Replace(codeMap[ccIndex, 0], codeMap[ccIndex, 1] + "\\'3f", index, codeMap[ccIndex, 0].Length);
                // Worked example: a one-char token at 100 mapped to a 6-char value becomes 10
                // chars at 100..109, and 100 + 6 - 1 + 4 returns 109.
                index = index + codeMap[ccIndex, 1].Length - 1 + "\\'3f".Length;
            }
            else index = index + token.Length - 1;
            return index;
        }
        
        /// <summary>
        /// Reads the RTF token at startIndex. A \' escape is taken as exactly four chars with
        /// controlType 1. Otherwise chars are collected until, once a backslash has been seen, a
        /// char comes whose next char is a delimiter; e.g. "\f3 x" yields "\f3" with type 0, and
        /// "\emdash " yields type 1. If the text ends first, the rest of the text is returned and
        /// controlType keeps its old value.
        /// </summary>
        private string getControl(StringBuilder rtfText, int startIndex, ref int controlType)
        {
            int index = startIndex;
            if(rtfText[startIndex] == '\\' && rtfText[startIndex+1] == '\'')
            {
                controlType = 1;
                return rtfText.ToString(startIndex, 4);
            }
            
            string delimeter = "  \t\r\n{\\};";
            string result = "";            
            bool isDelimeterFound = false;
            for(int i = startIndex; i < rtfText.Length; i++)
            {
                if(rtfText[i] == '\\')
                {
                    result = result + rtfText[i];
                    isDelimeterFound = true;
                }
                else if(isDelimeterFound && (i + 1) < rtfText.Length && delimeter.IndexOf(rtfText[i+1])>= 0) 
                {
                    isDelimeterFound = false;
                    result = result + rtfText[i];
                    if(result.Equals("\\-")) controlType = 1;
                    else if(result.Equals("\"")) controlType = 1;
                    else if(result.Equals("\\endash")) controlType = 1;
                    else if(result.Equals("\\emdash")) controlType = 1;
                    else if(result.Equals("\\lquote")) controlType = 1;
                    else if(result.Equals("\\rquote")) controlType = 1;
                    else if(result.Equals("\\bullet")) controlType = 1;
                    else controlType = 0;
                    break;
                    
                }
                else
                {
                    result = result + rtfText[i];
                }
            }
            
            return result;
        }
        
        /// <summary>
        /// Picks the map used outside any recognised font, where i is the first row with no
        /// recorded control. With 24 rows, an i below 12 gives WPConversionTable, 12 to 23 gives
        /// ESIConversionTable, and all 24 rows filled gives null, which turns conversion off. For
        /// example, if only row 0 was found, i is 1 and WP is used.
        /// </summary>
        private String[,] setDefaultCodeConversionTable()
        {     
            int i = 0;
            for(; i < cft.Length/3; i++)
            {
                if(cft[i, 0].Equals("")) break;
            }
            if(i < cft.Length/3/2)
                return WPConversionTable.table;
            if(i < cft.Length/3)
                return ESIConversionTable.table;
            
            return null;
        }
        
        /// <summary>
        /// Returns the index just past the closing brace of the group that holds oldGroup, or -1 if
        /// oldGroup is not found or the braces never balance. The position before the match, taken
        /// as the group's opening brace, is pushed first, so the scan that starts at the match
        /// counts that brace once.
        /// </summary>
        private int getNewGroup(StringBuilder rtfText, string  oldGroup)
        {
            int searchResult = BMStringMatch.search(rtfText, oldGroup, 0, rtfText.Length);
            if(searchResult < 0) return -1;
            
            WStack<int> curlyBrackes = new WStack<int>();
            curlyBrackes.push(searchResult-1);
            for(;searchResult < rtfText.Length; searchResult++)
            {
                if(rtfText[searchResult] == '{')curlyBrackes.push(searchResult);
                else if(rtfText[searchResult] == '}') curlyBrackes.pop();
                if(curlyBrackes.getIndex() == -1)
                {
                    return searchResult+1;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// table.Length/2 is the row count of a two-column table; the first matching row in column
        /// 0 wins, and -1 means there is no mapping.
        /// </summary>
        private int getCodeMapIndex(string [,] table, string token) 
        {
            for(int i = 0; i < table.Length/2; i++)
            {
                if(table[i,0].Equals(token))
                {        
                    return i;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Walks the font table by brace depth. A group is handled as one font entry when popping
        /// its '}' leaves getIndex at 0, which puts it one level inside \fonttbl. For that entry,
        /// its first control word is read, and the first cft row whose name occurs in it is
        /// recorded and renamed.
        /// </summary>
        private void processFontTable(StringBuilder rtfText)
        {
            WStack<int> curlyBrackesStack = new WStack<int>();
            int groupStart = BMStringMatch.search(rtfText, "{\\fonttbl", 0, rtfText.Length);
            int groupEnd = groupStart;
            
            curlyBrackesStack.push(groupStart);
            for(int i = groupStart + 1; curlyBrackesStack.getIndex() != -1; i++)
            {
                if(rtfText[i] == '{')
                {
                    curlyBrackesStack.push(i);
                }
                else if(rtfText[i] == '}')
                {
                    groupStart = curlyBrackesStack.pop();
                    groupEnd = i;
                    // Deeper groups inside an entry are only popped; the entry itself is handled
                    // at its own closing brace.
                    if(curlyBrackesStack.getIndex() != 0) continue;
                    
                    bool hasReplaced = false;
                    int controlType = 0;
                    String fontControl = getControl(rtfText, groupStart+1, ref controlType);
                    for(int j = 0; j < cft.Length/3; j++)
                    {
                        // The search is limited to this entry's span, and the names end in ';' so
                        // a match takes in the entry's terminator.
                        int sIndex = BMStringMatch.search(rtfText, cft[j, 1], groupStart, groupEnd);
                        if(sIndex >= 0)
                        {
                            cft[j, 0] = fontControl;
                            rtfText.Replace(cft[j,1], cft[j,2], sIndex, cft[j, 1].Length);
                            // \fcharset2 and \fcharset0 have the same length, so only the name
                            // replacement shifts the text.
                            sIndex = BMStringMatch.search(rtfText, "\\fnil\\fcharset2", groupStart, groupEnd);
                            if(sIndex >= 0) rtfText.Replace("\\fnil\\fcharset2", "\\fnil\\fcharset0", sIndex, "\\fnil\\fcharset2".Length);
                            // Moves i by the length change so it stays on this entry's closing
                            // brace; e.g. replacing "Solnovik  Primary;" (18 chars) with "Ethiopic
                            // SolnoVik SemiBold;" (27 chars) adds 9.
                            i = i + cft[j, 2].Length - cft[j, 1].Length;
                            hasReplaced = true;
                            break;
                            
                        }
                        
                    }
                    // Unmatched entries still record their control, so convertEthiopicText can
                    // stop converting under them.
                    if(!hasReplaced) fontDefList.Add(fontControl);
                }
            }
        
        }
        
        private bool inFontDefList(string fontControl)
        {
            foreach(string control in fontDefList)
            {
                if(control.Equals(fontControl))
                {
                    return true;
                }
                
            }
            return false;
        }
        
        /// <summary>
        /// Maps a font control to the code map of its cft row. Even rows 0-10 (Primary names) use
        /// WPConversionTable, odd rows 1-11 (Secondary) use WSConversionTable, even rows 12-22 (Set
        /// I) use ESIConversionTable, and odd rows 13-23 (Set II) use ESIIConversionTable. A token
        /// not recorded in cft leaves codeMap as passed, null included.
        /// </summary>
        private String[,] setConversionTable(String [,] codeMap, string fontControl)
        {
            for(int index = 0; index < cft.Length / 3; index++)
            {
                if(cft[index, 0].Equals(fontControl))
                {
                    switch(index)
                    {
                        case 0:
                        case 2:
                        case 4:
                        case 6:
                        case 8:
                        case 10:
                            return WPConversionTable.table;
                        case 1:
                        case 3:
                        case 5:
                        case 7:
                        case 9:
                        case 11:
                            return WSConversionTable.table;
                        case 12:
                        case 14:
                        case 16:
                        case 18:
                        case 20:
                        case 22:
                            return ESIConversionTable.table;
                        case 13:
                        case 15:
                        case 17:
                        case 19:
                        case 21:
                        case 23:
                            return ESIIConversionTable.table;
                    }
                }
            }
            return codeMap;
        }
        
        private void convertEthiopicText(StringBuilder rtfText)
        {
            String [,] cmap = setDefaultCodeConversionTable();
            int start = getNewGroup(rtfText, "\\xmlnstbl");
            // Conversion starts after the \xmlnstbl group if it is present, else after the font
            // table, else at 0.
            start = start < 0 ? getNewGroup(rtfText, "\\fonttbl") : start;
            string buff = "";
            int controlType = 0;
            start = start < 0 ? 0 : start;
                        
            for(int ptr = start; ptr < rtfText.Length; ptr++)
            {
                
                if(ptr % 10000 == 0) Console.Write("."); // to show some action
                
                if(rtfText[ptr] == '}')
                {
                    // Any closing brace reverts to the default map rather than the enclosing
                    // group's font; e.g. in "{\f3 abc}def", "def" is converted with the default
                    // map.
                    cmap = setDefaultCodeConversionTable();
                }
                else if(rtfText[ptr] == '\\')
                {
                    buff = getControl(rtfText, ptr, ref controlType);
                    
                    // A control that matches a recorded font switches the map; any other control
                    // keeps the current one.
                    cmap = setConversionTable(cmap, buff);
                        
                    // A font that matched no cft row turns conversion off until the next '}' or
                    // recognised font control, since setConversionTable passes null through.
                    if( controlType == 0 && inFontDefList(buff))                     
                        cmap = null;
                    
                    if(controlType == 1 && cmap != null)
                    {
                        // Only the five special controls, \- and \' escapes are looked up in the
                        // map; other controls are skipped whole by jumping to their last char.
                        ptr = convertCharControl(rtfText, buff, cmap, ptr);
                    }
                    else
                    {
                        ptr = ptr + buff.Length - 1;
                    }
                    
                }
                else
                {
                    if(cmap != null)
                    {
                        // Each plain char, including '{', is looked up as a one-char token; an
                        // unmapped char is left as it is and passed over.
                        buff = ""+rtfText[ptr];
                        ptr = convertCharControl(rtfText, buff, cmap, ptr);
                    }
                }
            }
        }        
        
        /// <summary>
        /// Each argument is converted on its own; the constructor does all the work, and an
        /// IOException is printed for that file only.
        /// </summary>
        static void Main(string[] args)
        {
            foreach(string inFile in args) new SolnoVikTransformer(inFile);
        }
    }
}
