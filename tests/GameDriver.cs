using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Input;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Syletix.Tests
{
    // Runs Game1 as Program.Main does, one fixed step at a time, with keys held in its window.
    // The tests run with a scratch HOME (see README), so the saved data they delete is never a player's.
    internal sealed class GameDriver : IDisposable
    {
        public readonly Game1 game;
        public readonly Form form;

        public GameDriver(bool bNewPlayer = true)
        {
            // Relative paths then resolve from the test assembly's folder, wherever the runner was
            // started.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Deleting the saved data makes a new player; pass false to keep what an earlier
            // driver saved.
            if (bNewPlayer && Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
            // Held keys are static, so keys left down by an earlier test would otherwise carry
            // into this one.
            Keyboard.ReleaseAll();
            game = new Game1();
            form = (Form)Control.FromHandle(game.Window.Handle);
            form.Show();
        }

        public static string SaveFolder
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/MiviVia/Syletix Saint-Pierre Delacroix"; }
        }

        public GamePacket Packet
        {
            // Reads a private field by name, so renaming it makes GetField return null and this
            // line throw.
            get { return (GamePacket)typeof(Game1).GetField("packet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game); }
        }

        public GameScene Scene { get { return Packet.Scene; } }

        public void Frames(int iFrames)
        {
            // Stops early once the game has closed its window.
            for (int i = 0; i < iFrames && !form.IsDisposed; i++) game.Step();
        }

        public void Hold(params Keys[] keys)
        {
            // The cast relies on XNA key values being the same virtual-key codes as the Windows
            // Forms ones.
            foreach (Keys key in keys) Keyboard.SetKey((System.Windows.Forms.Keys)(int)key, true);
        }

        public void Release(params Keys[] keys)
        {
            foreach (Keys key in keys) Keyboard.SetKey((System.Windows.Forms.Keys)(int)key, false);
        }

        // Holds the keys for the frames given, lets them go, and waits out the menus' repeat delay.
        public void Press(Keys key, int iFrames = 2)
        {
            Hold(key);
            Frames(iFrames);
            Release(key);
            Frames(25);
        }

        // Steps until the condition holds or the window is gone; whether it holds.
        public bool Until(Func<bool> condition, int iMaxFrames)
        {
            for (int i = 0; i < iMaxFrames && !condition() && !form.IsDisposed; i++) game.Step();
            // Checked again after the loop, so it is false when the frames ran out or the window
            // closed first.
            return condition();
        }

        // Steps until the condition holds, failing the test when it does not within the frames given.
        public void WaitFor(Func<bool> condition, int iMaxFrames, [CallerLineNumber] int iLine = 0)
        {
            // The caller's line, filled in by the compiler, tells which wait failed.
            Xunit.Assert.True(Until(condition, iMaxFrames), "waited in vain at line " + iLine);
        }

        // From the start, past the three logos with Space, to the main menu taking input.
        public void ToMainMenu()
        {
            Hold(Keys.Space);
            // Packet is null until the game's first steps create it, so it is checked before Scene
            // is read.
            Until(() => Packet != null && Scene.type == SceneType.MENU, 600);
            Release(Keys.Space);
            // The menu is only taken to accept input once it reaches IDLE.
            Until(() => Scene.menu.state == MenuState.IDLE, 600);
        }

        // From the main menu into the menu at the option given, once it takes input.
        public void SelectInMenu(int iOption)
        {
            for (int i = 0; i < iOption; i++) Press(Keys.Down);
            Press(Keys.Enter);
            Until(() => Scene.menu.state == MenuState.IDLE, 600);
            Frames(2);
        }

        // Straight into a level, as Game1 starts the scene that a finished one names.
        public void ToLevel(int iLevel)
        {
            // A level cannot be named before the game has a packet, so it first goes through the
            // logos.
            if (Packet == null) ToMainMenu();
            // File and type are set before bFinished, so the single step below starts this level
            // and no other.
            Scene.sNextFile = iLevel.ToString();
            Scene.nextType = SceneType.LEVEL;
            Scene.bFinished = true;
            Frames(1);
        }

        // Plays a route: tokens KEYS:frames, KEYS of R L U (up) Q E N (enter) joined by +, or . to wait.
        public void Route(string sRoute)
        {
            foreach (string sToken in sRoute.Split(' '))
            {
                string[] parts = sToken.Split(':');
                List<Keys> keys = new List<Keys>();
                // '+' and '.' are dropped, so ".:30" holds nothing for 30 frames; any letter other
                // than R L U Q E means Enter.
                foreach (char c in parts[0].Replace("+", string.Empty).Replace(".", string.Empty))
                    keys.Add(c == 'R' ? Keys.Right : c == 'L' ? Keys.Left : c == 'U' ? Keys.Up : c == 'Q' ? Keys.Q : c == 'E' ? Keys.E : Keys.Enter);
                Hold(keys.ToArray());
                // Tokens must be split by single spaces and each must have a colon, or parts[1]
                // throws.
                Frames(int.Parse(parts[1]));
                // No step runs between one token's release and the next one's hold, so a key in
                // both tokens, as R in "R:20 R+U:40", never comes up.
                Release(keys.ToArray());
            }
        }

        // Answers the next message box with the button given, after letting go of the keys given in it, and keeps what it asked.
        public DialogWatcher Answer(DialogResult answer, params System.Windows.Forms.Keys[] keysLetGo)
        {
            return new DialogWatcher(form, answer, keysLetGo);
        }

        public void Dispose()
        {
            // Keys still held would otherwise leak into the next test.
            Keyboard.ReleaseAll();
            if (!form.IsDisposed) form.Dispose();
        }
    }

    internal sealed class DialogWatcher : IDisposable
    {
        private readonly Timer timer = new Timer();
        public readonly List<string> captions = new List<string>();

        public DialogWatcher(Form gameForm, DialogResult answer, System.Windows.Forms.Keys[] keysLetGo)
        {
            // A Forms timer ticks from the message loop, which the message box runs while the
            // game's step is blocked inside it.
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    // Modal picks out the message box; the game's own window is never answered.
                    if (f != gameForm && f.Visible && f.Modal)
                    {
                        // Every dialog shown until disposal is answered and recorded, not only the
                        // first.
                        captions.Add(f.Text);
                        // a key-up addressed to the message box, through the filters that the message loop runs it through
                        foreach (System.Windows.Forms.Keys key in keysLetGo)
                        {
                            Message keyUp = Message.Create(f.Handle, 0x101, (IntPtr)(int)key, IntPtr.Zero);
                            Application.FilterMessage(ref keyUp);
                        }
                        // Setting DialogResult closes the modal box with that answer; break
                        // answers one per tick.
                        f.DialogResult = answer;
                        break;
                    }
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
