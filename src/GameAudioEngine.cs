using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;


namespace Syletix
{
    /// <summary>
    /// Wraps the XACT engine: numbered effects play in a ring of cues, only one classmate voice
    /// plays at a time, and music fades out before a switch.
    /// </summary>
    public class GameAudioEngine
    {
        #region Definitions
        /// <summary>
        /// Must equal the number of GameCue values: 15 effects, 22 male voices, 22 female voices
        /// and 1 spider cue make 60.
        /// </summary>
        private const uint GAMECUECOUNT = 60;
        /// <summary>
        /// Size of the ring of effect cues, so the 16th effect played reuses slot 0.
        /// </summary>
        private const uint GAMECUESIZE = 15;
        private const float AUDIO_FADE_RATE = 0.75f;
        private const float VOLUME_CUTOFF = 0.01f;
        private const double LOCK_RATTLE_DELAY = 500;

        /// <summary>
        /// The order here is the index into sCue, so LoadSoundEffects must list names in exactly
        /// this order. The voices must stay contiguous from MALE_TAUNT_0 to FEMALE_PIGGYBACK_4,
        /// because PlaySound tests that range.
        /// </summary>
        public enum GameCue
        {
            // Sound effects
            ROTATE, ROTATE_END, LAND, DOOR_OPEN, LOCK_RATTLE, JUMP,
            BLOCK_LAND, HIGHLIGHT, SELECT, KEY, CLEARED, POP, DIE, THUNDER_0, THUNDER_1,

            // Classmate voices
            MALE_TAUNT_0, MALE_TAUNT_1, MALE_TAUNT_2, MALE_TAUNT_3, MALE_TAUNT_4, MALE_UHOH_0, MALE_OUCH_0,
            MALE_OUCH_1, MALE_OUCH_2, MALE_OUCH_3, MALE_OUCH_4, MALE_THANKS_0, MALE_LEAVING_0, MALE_LEAVING_1,
            MALE_LEAVING_2, MALE_LEAVING_3, MALE_LEAVING_4, MALE_PIGGYBACK_0, MALE_PIGGYBACK_1,
            MALE_PIGGYBACK_2, MALE_PIGGYBACK_3, MALE_PIGGYBACK_4,

            FEMALE_TAUNT_0, FEMALE_TAUNT_1, FEMALE_TAUNT_2, FEMALE_TAUNT_3, FEMALE_TAUNT_4, FEMALE_UHOH_0, FEMALE_OUCH_0,
            FEMALE_OUCH_1, FEMALE_OUCH_2, FEMALE_OUCH_3, FEMALE_OUCH_4, FEMALE_THANKS_0, FEMALE_LEAVING_0, FEMALE_LEAVING_1,
            FEMALE_LEAVING_2, FEMALE_LEAVING_3, FEMALE_LEAVING_4, FEMALE_PIGGYBACK_0, FEMALE_PIGGYBACK_1,
            FEMALE_PIGGYBACK_2, FEMALE_PIGGYBACK_3, FEMALE_PIGGYBACK_4,

            // Spider
            SPIDER_SLAKE
        };

        /// <summary>
        /// _NOTHING marks that no change is pending in nextMusic and that no track has started in
        /// currentMusic.
        /// </summary>
        public enum GameMusic
        {
            _NOTHING, MENU_MAIN, LEVEL, CUTSCENE_INTRODUCTION, CUTSCENE_CONCLUSION
        };
        #endregion

        #region Member variables
        protected AudioEngine audioEngine;
        protected WaveBank waveBankStreaming;
        protected WaveBank waveBankNonstreaming;
        protected SoundBank soundBank;

        // Categories
        public AudioCategory SoundCategory;
        public AudioCategory MusicCategory;
        public AudioCategory SpiderCategory;
        public AudioCategory VoiceoverCategory;
        #endregion

        #region Data
        // Cues
        protected string[] sCue;
        protected Cue[] cue = new Cue[GAMECUESIZE];

        // Music track info
        protected GameMusic currentMusic = GameMusic._NOTHING, nextMusic = GameMusic._NOTHING; 
        protected Cue music = null;
        protected Cue classmate = null;
        protected Cue spider = null;
        protected Cue ambience = null;
        /// <summary>
        /// This is the music category volume during a fade. It starts at 1, not at the settings
        /// value.
        /// </summary>
        protected float fVolume = 1;
        protected uint iCueCount;
        double dLockRattleDelay;
        #endregion


        #region Constructor
        public GameAudioEngine(ref GamePacket packet)
        {
            // Create audio engine and banks
            audioEngine = new AudioEngine("Content//Audio//pm_audio.xgs");
            soundBank = new SoundBank(audioEngine, "Content//Audio//Sound Bank.xsb");
            waveBankNonstreaming = new WaveBank(audioEngine, "Content//Audio//nonstreaming.xwb");
            // A streaming wave bank is only prepared by an engine update, hence the call at the
            // end of the constructor.
            waveBankStreaming = new WaveBank(audioEngine, "Content//Audio//streaming.xwb", 0, 16);

            // Get categories
            MusicCategory = audioEngine.GetCategory("Music");
            SoundCategory = audioEngine.GetCategory("Default");
            SpiderCategory = audioEngine.GetCategory("Spider");

            // Load sound effects
            LoadSoundEffects();

            // Done
            audioEngine.Update();
        }
        #endregion


        #region Update
        public void Update(ref GamePacket gamePacket)
        {
            // Fade out current music, if any, and then make the switch
            if (nextMusic != GameMusic._NOTHING)
            {
                // Each update scales the volume by 0.75. From 1 it reaches 0.01 or less after 17
                // updates, since 0.75^16 ≈ 0.01002 is still above.
                fVolume *= AUDIO_FADE_RATE;

                if (fVolume <= VOLUME_CUTOFF)
                {
                    // Stop current song
                    if (music != null)
                        music.Stop(AudioStopOptions.AsAuthored);

                    // Play new song
                    currentMusic = nextMusic;
                    // SelectTrack reads nextMusic, so nextMusic may only be cleared after this
                    // call.
                    SelectTrack();
                    // GameData must exist by the time a switch completes.
                    fVolume = gamePacket.GameData.data.fMusicVolume; // Bring song back to volume specified in settings
                    music.Play();

                    // Done
                    nextMusic = GameMusic._NOTHING;
                }

                // Get the audio library to take notice of the change in volume
                MusicCategory.SetVolume(fVolume);
            }

            // Run the audio engine
            audioEngine.Update();

            // Get the spooky music body playing after its intro is done
            PlayBodyFromIntro();
        }
        #endregion


        #region Playback functions
        // Play an effect
        public void PlaySound(ref GamePacket gamePacket, GameCue gc)
        {
            int iGC = (int)gc;
            bool bPlaySound = true;
    
            // Handle the lock rattle sound, played when the player touches a locked door but doesn't have a key.
            // The delay makes it so that the player can't spam the lock rattle
            if (gc == GameCue.LOCK_RATTLE)
            {
                // At most one rattle plays per 500 ms. Calls inside that window are dropped, not
                // queued.
                if (dLockRattleDelay < gamePacket.TotalMS())
                    dLockRattleDelay = gamePacket.TotalMS() + LOCK_RATTLE_DELAY;
                else
                    bPlaySound = false;
            }

            // Play a classmate voice
            if (iGC >= (int)GameCue.MALE_TAUNT_0 && iGC <= (int)GameCue.FEMALE_PIGGYBACK_4)
            {
                // Stop any previous classmate voice
                if (classmate != null)
                    classmate.Stop(AudioStopOptions.AsAuthored);

                // Play the voice
                classmate = soundBank.GetCue(sCue[iGC]);
                classmate.Play();
                // Voices never take a slot in the effect ring.
                bPlaySound = false;
            }

            // Play a normal sound effect
            if (bPlaySound == true)
            {
                // Play the sound
                cue[iCueCount] = soundBank.GetCue(sCue[iGC]);
                cue[iCueCount].Play();

                // Manage cue count
                iCueCount++;
                // The index wraps at 15, and the cue that held the slot is replaced here without
                // being stopped.
                if (iCueCount >= GAMECUESIZE)
                    iCueCount = 0;
            }
        }


        // Play a different song
        public void PlayMusic(GameMusic gm)
        {
            // Stick this change on the queue to be dealt with when the current
            // track is done fading out
            if (currentMusic != gm)
                nextMusic = gm;
        }


        /// <summary>
        /// Sets the music category directly. During a fade, the next Update overrides it with
        /// fVolume. The spider category is scaled in SpiderVolume instead.
        /// </summary>
        public void UpdateVolume(ref GamePacket packet)
        {
            // Set volume of categories
            MusicCategory.SetVolume(packet.GameData.data.fMusicVolume);
            SoundCategory.SetVolume(packet.GameData.data.fSoundVolume);
        }
        #endregion


        #region Spider
        // Start the spider sound loop
        public void PlaySpider(ref GamePacket packet)
        {
            spider = soundBank.GetCue("spider_loop");
            spider.Play();
        }


        // Stop the spider sound loop
        public void StopSpider(ref GamePacket packet)
        {
            // Muting first silences whatever the authored stop still plays, and it also works when
            // PlaySpider never ran.
            SpiderCategory.SetVolume(0);
            if (spider != null)
                spider.Stop(AudioStopOptions.AsAuthored);
        }


        // Set the spider sound loop's volume
        public void SpiderVolume(ref GamePacket packet, float fVolume)
        {
            // The volume is the caller's level times the sound setting: 0.5 at a setting of 0.8
            // gives 0.4.
            SpiderCategory.SetVolume(fVolume * packet.GameData.data.fSoundVolume);
        }
        #endregion


        #region Ambience
        public void PlayAmbience()
        {
            ambience = soundBank.GetCue("ambience");
            ambience.Play();
        }


        public void StopAmbience()
        {
            // Requires PlayAmbience to have run, since ambience starts null.
            ambience.Stop(AudioStopOptions.AsAuthored);
        }
        #endregion


        #region Scary music fun times
        // Based on the music track that we're switching to, create a cue out of
        // its intro part
        private void SelectTrack()
        {
            // For tracks with an intro and a body, only the intro is chosen here, and
            // PlayBodyFromIntro follows with the body. LEVEL is a single cue with no body.
            switch (nextMusic)
            {
                case GameMusic.MENU_MAIN:
                    music = soundBank.GetCue("music_menu-start");
                    break;

                case GameMusic.LEVEL:
                    music = soundBank.GetCue("music_dance-of-the-knights");
                    nextMusic = GameMusic.LEVEL;
                    break;

                case GameMusic.CUTSCENE_CONCLUSION:
                    music = soundBank.GetCue("music_conclusion-start");
                    break;

                case GameMusic.CUTSCENE_INTRODUCTION:
                    music = soundBank.GetCue("music_intro-start");
                    break;
            }
        }


        // If the music is the spooky music, which has an intro + body part, wait
        // for the intro to finish playing before switching to the body part
        private void PlayBodyFromIntro()
        {
            // Main menu music
            if (currentMusic == GameMusic.MENU_MAIN && music.IsStopped)
            {
                // Reached once the intro has stopped. currentMusic is _NOTHING until the first
                // switch, so music is not read before then. If the body stops, it is started again
                // on the next update.
                music = soundBank.GetCue("music_menu-body");
                music.Play();
            }

            // Cutscene music - intro
            if (currentMusic == GameMusic.CUTSCENE_INTRODUCTION && music.IsStopped)
            {
                music = soundBank.GetCue("music_intro-body");
                music.Play();
            }

            // Cutscene music - conclusion
            if (currentMusic == GameMusic.CUTSCENE_CONCLUSION && music.IsStopped)
            {
                music = soundBank.GetCue("music_conclusion-body");
                music.Play();
            }
        }
        #endregion


        #region Sound effects
        // Set up the array of sound cues that the engine can access
        private void LoadSoundEffects()
        {
            uint i = 0;
            // Names are filled in GameCue order, and i ends at 60, equal to GAMECUECOUNT. One more
            // name would throw.
            sCue = new string[GAMECUECOUNT];

            // Sound effects
            sCue[i++] = "rotate";            // GameCue.ROTATE
            sCue[i++] = "rotate_end";        // GameCue.ROTATE_END
            sCue[i++] = "land";              // GameCue.LAND
            sCue[i++] = "dooropen";          // GameCue.DOOR_OPEN
            sCue[i++] = "lockrattle";        // GameCue.LOCK_RATTLE
            sCue[i++] = "jump";              // GameCue.JUMP
            sCue[i++] = "blockland";         // GameCue.BLOCK_LAND
            sCue[i++] = "select";            // GameCue.HIGHLIGHT
            sCue[i++] = "click";             // GameCue.SELECT
            sCue[i++] = "key";               // GameCue.KEY
            sCue[i++] = "cleared";           // GameCue.CLEARED
            sCue[i++] = "pop";               // GameCue.POP
            sCue[i++] = "damage";            // GameCue.DIE
            sCue[i++] = "lightning_0";       // GameCue.THUNDER_0
            sCue[i++] = "lightning_1";       // GameCue.THUNDER_1
            
            // Classmate voices - Male. Numbers specified for reference and consistency
            sCue[i++] = "classmate_male_taunt-0";        // GameCue.MALE_TAUNT_0
            sCue[i++] = "classmate_male_taunt-1";        // GameCue.MALE_TAUNT_1
            sCue[i++] = "classmate_male_taunt-2";        // GameCue.MALE_TAUNT_2
            sCue[i++] = "classmate_male_taunt-3";        // GameCue.MALE_TAUNT_3
            sCue[i++] = "classmate_male_taunt-4";        // GameCue.MALE_TAUNT_4
            sCue[i++] = "classmate_male_uhoh-0";         // GameCue.MALE_UHOH_0
            sCue[i++] = "classmate_male_ouch-0";         // GameCue.MALE_OUCH_0
            sCue[i++] = "classmate_male_ouch-1";         // GameCue.MALE_OUCH_1
            sCue[i++] = "classmate_male_ouch-2";         // GameCue.MALE_OUCH_2
            sCue[i++] = "classmate_male_ouch-3";         // GameCue.MALE_OUCH_3
            sCue[i++] = "classmate_male_ouch-4";         // GameCue.MALE_OUCH_4
            sCue[i++] = "classmate_male_thanks-0";       // GameCue.MALE_THANKS_0
            sCue[i++] = "classmate_male_leaving-0";      // GameCue.MALE_LEAVING_0
            sCue[i++] = "classmate_male_leaving-1";      // GameCue.MALE_LEAVING_1
            sCue[i++] = "classmate_male_leaving-2";      // GameCue.MALE_LEAVING_2
            sCue[i++] = "classmate_male_leaving-3";      // GameCue.MALE_LEAVING_3
            sCue[i++] = "classmate_male_leaving-4";      // GameCue.MALE_LEAVING_4
            sCue[i++] = "classmate_male_piggyback-0";    // GameCue.MALE_PIGGYBACK_0
            sCue[i++] = "classmate_male_piggyback-1";    // GameCue.MALE_PIGGYBACK_1
            sCue[i++] = "classmate_male_piggyback-2";    // GameCue.MALE_PIGGYBACK_2
            sCue[i++] = "classmate_male_piggyback-3";    // GameCue.MALE_PIGGYBACK_3
            sCue[i++] = "classmate_male_piggyback-4";    // GameCue.MALE_PIGGYBACK_4
            
            // Classmate voices - Female. Numbers specified for reference and consistency
            sCue[i++] = "classmate_female_taunt-0";        // GameCue.FEMALE_TAUNT_0
            sCue[i++] = "classmate_female_taunt-1";        // GameCue.FEMALE_TAUNT_1
            sCue[i++] = "classmate_female_taunt-2";        // GameCue.FEMALE_TAUNT_2
            sCue[i++] = "classmate_female_taunt-3";        // GameCue.FEMALE_TAUNT_3
            sCue[i++] = "classmate_female_taunt-4";        // GameCue.FEMALE_TAUNT_4
            sCue[i++] = "classmate_female_uhoh-0";         // GameCue.FEMALE_UHOH_0
            sCue[i++] = "classmate_female_ouch-0";         // GameCue.FEMALE_OUCH_0
            sCue[i++] = "classmate_female_ouch-1";         // GameCue.FEMALE_OUCH_1
            sCue[i++] = "classmate_female_ouch-2";         // GameCue.FEMALE_OUCH_2
            sCue[i++] = "classmate_female_ouch-3";         // GameCue.FEMALE_OUCH_3
            sCue[i++] = "classmate_female_ouch-4";         // GameCue.FEMALE_OUCH_4
            sCue[i++] = "classmate_female_thanks-0";       // GameCue.FEMALE_THANKS_0
            sCue[i++] = "classmate_female_leaving-0";      // GameCue.FEMALE_LEAVING_0
            sCue[i++] = "classmate_female_leaving-1";      // GameCue.FEMALE_LEAVING_1
            sCue[i++] = "classmate_female_leaving-2";      // GameCue.FEMALE_LEAVING_2
            sCue[i++] = "classmate_female_leaving-3";      // GameCue.FEMALE_LEAVING_3
            sCue[i++] = "classmate_female_leaving-4";      // GameCue.FEMALE_LEAVING_4
            sCue[i++] = "classmate_female_piggyback-0";    // GameCue.FEMALE_PIGGYBACK_0
            sCue[i++] = "classmate_female_piggyback-1";    // GameCue.FEMALE_PIGGYBACK_1
            sCue[i++] = "classmate_female_piggyback-2";    // GameCue.FEMALE_PIGGYBACK_2
            sCue[i++] = "classmate_female_piggyback-3";    // GameCue.FEMALE_PIGGYBACK_3
            sCue[i++] = "classmate_female_piggyback-4";    // GameCue.FEMALE_PIGGYBACK_4

            // Spider
            sCue[i++] = "spider_slake";
        }
        #endregion
    }
}
