using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Syletix.Classes
{
    public class LocalizedText
    {
        public List<String> TalkinBout;

        public LocalizedText()
        {
            TalkinBout =  new List<string>();
            var reader = new StreamReader("Content//Text//localization.txt");
            while (!reader.EndOfStream)
            {
                TalkinBout.Add(reader.ReadLine());
            }
            reader.Close();
        }
    }
}
