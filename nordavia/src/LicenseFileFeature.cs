/*
 * Parses one feature section of a licence file by the position of its space-separated tokens. The
 * setters strip all whitespace from each stored string.
 */
using System;
using System.Text.RegularExpressions;

namespace nordavia
{
	partial	class LicenseFile
	{
		internal class Feature
		{
			
			const string PT_TOKEN = "PT=";
			const string DSN_TOKEN = "DSN=";
			string name;
			string type;
			string version;
			string encryptionKey;
			string serialNumber;

			
			//
			// Constructor
			//
			internal Feature (string text)
			{
				// Backslashes are dropped before splitting, so lines joined with them read as one.
				text = text.Replace ("\\", "");
				string[] tokens = text.Split (new char[]{
				' '
			}, 
					StringSplitOptions.RemoveEmptyEntries);
				Name = tokens [0];
				Version = tokens [2];
				// Tokens are read by position. In F1 v 1.0 d 5 k "PT=MGCSTK,DSN=abc" SN=123, index
				// 0 gives Name F1, 2 gives Version 1.0, 4 gives Count 5, 6 holds the settings and
				// the last gives SerialNumber 123. uint.Parse throws if index 4 is not a number.
				Count = uint.Parse (tokens [4]);
				// A space inside the quoted settings splits them, and then only their first part
				// is searched.
				string remainingText = tokens [6];
				// If "PT=" is absent, Type is left unset.
				int index = remainingText.IndexOf (PT_TOKEN);
				if (index != -1)
					this.Type = remainingText.Substring (index + PT_TOKEN.Length).TrimStart ().Split (new char[] {
				',', '"'
			}) [0];
				// The value runs to the next comma or quote, so "DSN=abc\"" gives abc.
				index = remainingText.IndexOf (DSN_TOKEN);
				if (index != -1)
					EncryptionKey = remainingText.Substring (index + DSN_TOKEN.Length).TrimStart ().Split (new char[] {
				',', '"'
			}) [0];
				// Everything after the first '=' is split off and only the next part is kept, so
				// SN=1=2 gives 1.
				this.SerialNumber = tokens [tokens.Length - 1].Split (new char[] {
				'='
			}) [1];
			}

		
			
			//
			// AUXILIARY METHODS:
			//
			static string removeWhiteSpaces (string source)
			{
				// Each whitespace run matched by \s* is removed, so " 1. 0 " becomes "1.0".
				Regex rx = new Regex ("\\s*");
				return rx.Replace (source, "");
			}

			
			//
			// PROPERTIES:
			//
			internal string Name {
				get { return name; }
				set { name = removeWhiteSpaces (value); }
			}

			internal string Type {
				get{ return type;}
				set{ type = removeWhiteSpaces (value);}
			}

			internal string Version {
				get{ return version; }
				set{ version = removeWhiteSpaces (value);}
			}

			internal string EncryptionKey {
				get{ return encryptionKey;}
				set{ encryptionKey = removeWhiteSpaces (value);}
			}

			internal uint Count {
				get;

				set;
			}

			internal string SerialNumber {
				get{ return serialNumber;}
				set{ serialNumber = removeWhiteSpaces (value);}
			}
		}

	}

}
