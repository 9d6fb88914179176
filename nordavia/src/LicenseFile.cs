/*
 * Keeps a licence file's path and the features parsed from it. load must run before Features has
 * any entries. Each call appends to the same list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace nordavia
{
    partial class LicenseFile
    {
        List<Feature> features = new List<Feature>();

        //
        // Constructor:
        //
        internal LicenseFile(string name)
        {
            this.Name = name;
        }

        //
        // loads the given file data:
        //
        internal void load()
        {
            string content = File.ReadAllText(Name);
            // Every occurrence of "FEATURE", even inside other text, starts a new piece. Starting
            // at index 1 skips whatever precedes the first one.
            string[] tokens = content.Split(new string[]{"FEATURE"}, StringSplitOptions.None);
            for (int i = 1; i < tokens.Length; i++)
            {
                features.Add(new Feature(tokens[i]));
            }
        }

        //
        // Properties:
        //
        internal string Name
        {
            get;
            set;
        }
        internal List<Feature> Features
        {
            get { return features; }
        }

    }
}
