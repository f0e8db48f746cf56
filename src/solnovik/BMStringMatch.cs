using System;
using System.Text;

namespace solnovik {
	class BMStringMatch{
		/// <summary>
		/// The skip table is indexed directly by char code, so it has a slot for every char value.
		/// </summary>
		static int MAXCHARS = 65536;
		
		/*****************************************************************************************************/

		public static int search(StringBuilder text, String pattern, int startIndex){
			// Scans from startIndex and returns the index of the first occurrence of
			// pattern, or -1. An empty pattern returns 0. A pattern longer than the text returns
			// -1 without any comparison.
			int n = text.Length;
			int p = pattern.Length - 1;
			int[] skip = new int[MAXCHARS];
			// initialize skip table with default values;
			int i = 0;
			while(i < MAXCHARS) { skip[i] = p + 1; i++;} // modify default once chracter of the pattern matches
			i = 0;
			// Later occurrences overwrite earlier ones, so each character keeps its distance from
			// its last occurrence to the pattern end. For "abca", p = 3: skip['a'] = 0, skip['b']
			// = 2, skip['c'] = 1, and every other character gets 4.
			while(i <= p){ skip[pattern[i]] = p - i; i++;} // check text against pattern

			int offsetToStartOfText = 0;
			int offsetToStartOfPattern = 0;
			int textIndex = 0;
			try{
				offsetToStartOfText = startIndex + p;
				while (offsetToStartOfText < n){
					offsetToStartOfPattern = p;
					textIndex = offsetToStartOfText;
					while (offsetToStartOfPattern >= 0 && pattern[offsetToStartOfPattern] == text[textIndex]){
						offsetToStartOfPattern--;
						textIndex--;
					}
					if(offsetToStartOfPattern == -1){
						// textIndex has stepped one place past the first matched character, hence
						// the +1.
						return textIndex + 1; // return match start index
					}
					offsetToStartOfText = textIndex + Math.Max(p + 1 - offsetToStartOfPattern, skip[text[textIndex]]);
				}
			}catch(Exception e){
				// Any exception is printed to the console and reported as -1, the same as no
				// match.
				Console.WriteLine("BMStringMatch: " + e);
			}
			return -1;
		}
		
		/********************************************************************************************************/

		public static int search(StringBuilder text, String pattern, int startIndex, int endIndex){
			int n = text.Length;
			int p = pattern.Length - 1;
			int[] skip = new int[MAXCHARS];
			// initialize skip table with default values;
			int i = 0;
			while(i < MAXCHARS) { skip[i] = p + 1; i++;} // modify default once chracter of the pattern matches
			i = 0;
			while(i <= p){ skip[pattern[i]] = p - i; i++;} // check text against pattern

			int offsetToStartOfText = 0;
			int offsetToStartOfPattern = 0;
			int textIndex = 0;
			try{
				offsetToStartOfText = startIndex + p;
				// endIndex replaces the text length as the bound. Alignments whose last pattern
				// character falls at or past endIndex are never tried.
				while (offsetToStartOfText < endIndex){
					offsetToStartOfPattern = p;
					textIndex = offsetToStartOfText;
					while (offsetToStartOfPattern >= 0 && pattern[offsetToStartOfPattern] == text[textIndex]){
						offsetToStartOfPattern--;
						textIndex--;
					}
					if(offsetToStartOfPattern == -1){
						return textIndex + 1; // return match start index
					}
					offsetToStartOfText = textIndex + Math.Max(p + 1 - offsetToStartOfPattern, skip[text[textIndex]]);
				}
			}catch(Exception e){
				Console.WriteLine("BMStringMatch: " + e);
			}
			return -1;
		}
		
		/***********************************************************************************************************/

	}
}
