/*
 * Keeps one GameData value in a file under the user's Personal folder. LoadData fills it from that
 * file, or with a new player's defaults when there is none, and SaveData writes it back whole.
 * SaveData does not create the folder, so LoadData has to run before it.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Syletix
{
    //------------------------------------------------------------
    // GameDataManager
    //
    // Loads and saves the player's progress and settings in the
    // folder the levels are decrypted into.
    //------------------------------------------------------------
    public class GameDataManager
    {
        private const string FOLDER = "//MiviVia//Syletix Saint-Pierre Delacroix";
        private const string FILE = "//gamedata.dat";

        public GameData data;

        public void LoadData(ref GamePacket packet)
        {
            string sFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + FOLDER;
            Directory.CreateDirectory(sFolder);

            if (!File.Exists(sFolder + FILE))
            {
                // a new player
                data.iLevelsUnlocked = 1;
                // There is one slot per level, and the nullable best records start null until a
                // level has a record.
                data.fTimeScore = new float[GameInfo.MAX_LEVELS];
                data.fTurnScore = new float[GameInfo.MAX_LEVELS];
                data.fBestTime = new float?[GameInfo.MAX_LEVELS];
                data.fLeastTurns = new float?[GameInfo.MAX_LEVELS];
                data.bCaptions = true;
                data.bShaders = true;
                data.bFullscreen = false;
                data.fMusicVolume = 1f;
                data.fSoundVolume = 1f;
                data.sEmail = string.Empty;
                data.sUsername = string.Empty;
                data.sPassword = string.Empty;
                return;
            }

            using (FileStream fs = File.OpenRead(sFolder + FILE))
            {
                // Loading replaces data as a whole with the stored value; nothing is merged with
                // defaults.
                data = (GameData)new BinaryFormatter().Deserialize(fs);
            }
        }

        public void SaveData(ref GamePacket packet)
        {
            // File.Create replaces any earlier file.
            using (FileStream fs = File.Create(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + FOLDER + FILE))
            {
                new BinaryFormatter().Serialize(fs, data);
            }
        }
    }
}
