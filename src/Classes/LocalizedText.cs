/*
 * Reads each line of a fixed text file into a list, in file order, when constructed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Syletix.Classes
{
    public class LocalizedText
    {
        public List<String> Strings;

        public LocalizedText()
        {
            Strings =  new List<string>();
            // The path is relative to the working directory, and a missing file throws here.
            var reader = new StreamReader("Content//Text//localization.txt");
            while (!reader.EndOfStream)
            {
                Strings.Add(reader.ReadLine());
            }
            reader.Close();
        }
    }
}
