using System.IO;
using System.Text;

namespace Syletix
{
    //------------------------------------------------------------
    // GameEncryption
    //
    // Turns a shipped level file into its XML. Each byte is XORed
    // with the key, so the same pass over the XML makes the file.
    //------------------------------------------------------------
    public class GameEncryption
    {
        private static readonly byte[] KEY = Encoding.ASCII.GetBytes("Sydarex~Dalrivel~MiviVia");

        public void Decrypt(string sSource, string sDestination)
        {
            // The whole file is handled in memory, and WriteAllBytes replaces any existing
            // destination.
            byte[] bytes = File.ReadAllBytes(sSource);
            for (int i = 0; i < bytes.Length; i++)
            {
                // The key repeats over the file: byte i uses key byte i mod KEY.Length, so a file
                // of any length works.
                bytes[i] ^= KEY[i % KEY.Length];
            }
            File.WriteAllBytes(sDestination, bytes);
        }
    }
}
