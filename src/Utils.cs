/*
 * Splits a command line into arguments at spaces outside double quotes, keeping the quotes in the
 * elements. A run of n spaces yields n-1 empty elements. For example, a, two spaces, then "b c"
 * gives a, an empty element, and "b c" with its quotes.
 */
using System;

class Utils
{
	public static string [] sanitiseCommandLine(string commandLine)
	{
		char [] character_buffer = commandLine.ToCharArray();
		bool quotations_open     = false;

		for(int char_index = 0; char_index < character_buffer.Length; char_index++)
		{
			if(character_buffer[char_index] == '"')
			{
				quotations_open = !quotations_open;
			}

			if(!quotations_open && character_buffer[char_index] == ' ')
			{
				character_buffer[char_index] = '\n';
			}
		}

		return new string(character_buffer).Split('\n');
	}
}
