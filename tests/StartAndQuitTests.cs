/*
 * Starts the game in a GameDriver and checks how it starts and how it ends. The assembly attribute
 * turns off parallel test runs, so no two drivers run at once. The tests walk the logo sequence
 * into the main menu and try each way out: the Exit entry, Ctrl+Q and closing the window. For
 * these they use the DialogWatcher from Answer, which replies to any dialog and records its
 * caption. Further tests cover the fullscreen option and the form closing while a process named
 * PuzzleBox runs.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Syletix.Classes;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syletix.Tests
{
    public class StartAndQuitTests
    {
        [Fact]
        public void StartShowsTheThreeLogosThenTheMainMenu()
        {
            using (GameDriver d = new GameDriver())
            {
                d.Frames(1);
                Assert.Equal(d.Packet.LocalizedText.Strings[(int)GameString.MISC_GAME_TITLE], d.form.Text);
                // The windowed client area must be 800 by 600.
                Assert.Equal(new System.Drawing.Size(800, 600), d.form.ClientSize);
                Assert.Equal("logo_dalrivel", d.Scene.logo.sFile);
                Assert.NotNull(d.Packet.GameData);

                // the first logo gives way after about 5 s, the next ones to Space
                d.WaitFor(() => d.Scene.type == SceneType.LOGO && d.Scene.logo.sFile == "logo_sydarex", 400);
                // Space stays held through the next two waits, passing the last logo and reaching
                // the menu, and is released only afterwards.
                d.Hold(Keys.Space);
                d.WaitFor(() => d.Scene.logo.sFile == "logo_mivivia", 60);
                d.WaitFor(() => d.Scene.type == SceneType.MENU, 60);
                d.Release(Keys.Space);

                Assert.Equal(new[] { "Play", "Options", "Exit" }, d.Scene.menu.sOptions);
            }
        }

        [Fact]
        public void UpWrapsToExitAndEnterClosesTheWindowWithNoDialog()
        {
            using (GameDriver d = new GameDriver())
            using (DialogWatcher dialogs = d.Answer(DialogResult.No))
            {
                d.ToMainMenu();
                // Up from Play at index 0 wraps to Exit at index 2, and Down from there wraps back
                // to 0.
                d.Press(Keys.Up);
                Assert.Equal(2, d.Scene.menu.iSelected);
                d.Press(Keys.Down);
                Assert.Equal(0, d.Scene.menu.iSelected);
                d.Press(Keys.Up);

                d.Press(Keys.Enter);
                d.WaitFor(() => d.form.IsDisposed, 120);
                // No captions are recorded, so leaving through Exit must not raise the
                // confirmation that closing the window does.
                Assert.Empty(dialogs.captions);
            }
        }

        [Fact]
        public void CtrlQAsksBeforeItExits()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToMainMenu();
                // Ctrl and Q are let go while the question is up
                using (DialogWatcher no = d.Answer(DialogResult.No, System.Windows.Forms.Keys.ControlKey, System.Windows.Forms.Keys.Q))
                {
                    d.Hold(Keys.LeftControl, Keys.Q);
                    d.Frames(5);
                    // Answering No leaves the form open, and exactly one dialog must have
                    // appeared, captioned with the localized game title.
                    Assert.Equal(new[] { d.Packet.LocalizedText.Strings[(int)GameString.MISC_GAME_TITLE] }, no.captions);
                    Assert.False(d.form.IsDisposed);
                }
                using (DialogWatcher yes = d.Answer(DialogResult.Yes))
                {
                    // Right Control must work like Left Control; answering Yes must dispose the
                    // form within one frame.
                    d.Hold(Keys.RightControl, Keys.Q);
                    d.Frames(1);
                    Assert.Single(yes.captions);
                    Assert.True(d.form.IsDisposed);
                }
            }
        }

        [Fact]
        public void ClosingTheWindowAsksUnlessTheGameIsLeaving()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToMainMenu();
                using (DialogWatcher no = d.Answer(DialogResult.No))
                {
                    // Close is called directly on the form; the single dialog is answered No, so
                    // the form must stay undisposed.
                    d.form.Close();
                    Assert.Single(no.captions);
                    Assert.False(d.form.IsDisposed);
                }
            }
        }

        [Fact]
        public void FullscreenOptionSwitchesTheWindow()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToMainMenu();
                d.SelectInMenu(1);
                Assert.Equal(MenuType.OPTIONS, d.Scene.menu.type);
                // Four Down presses move from Music Volume at index 0 to Fullscreen at index 4.
                for (int i = 0; i < 4; i++) d.Press(Keys.Down);

                d.Press(Keys.Right);
                Assert.Equal("Fullscreen: On", d.Scene.menu.sOptions[4]);
                Assert.Equal(FormBorderStyle.None, d.form.FormBorderStyle);
                // With fullscreen on, the borderless form must cover the bounds of the screen it
                // is on.
                Assert.Equal(Screen.FromControl(d.form).Bounds, d.form.Bounds);

                d.Press(Keys.Left);
                Assert.Equal(FormBorderStyle.FixedSingle, d.form.FormBorderStyle);
                // Switching back must restore the fixed border and the 800 by 600 client area.
                Assert.Equal(new System.Drawing.Size(800, 600), d.form.ClientSize);
            }
        }

        [Fact]
        public void TheGameExitsWhileAPuzzleBoxProcessRunsAndOnlyThen()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToMainMenu();
                // Ten frames with no such process running must leave the form open, which is the
                // "only then" part of the test.
                d.Frames(10);
                Assert.False(d.form.IsDisposed);

                string sPuzzleBox = Path.Combine(Path.GetTempPath(), "PuzzleBox");
                // The copy of /bin/sleep overwrites any earlier one, so a process file named
                // PuzzleBox is always available to start.
                File.Copy("/bin/sleep", sPuzzleBox, true);
                // The argument 60 keeps the process alive for far longer than the one frame
                // checked below.
                using (Process puzzleBox = Process.Start(sPuzzleBox, "60"))
                {
                    try
                    {
                        d.Frames(1);
                        Assert.True(d.form.IsDisposed);
                    }
                    finally
                    {
                        // The process is killed even if the assertion fails, so it does not
                        // outlive the test.
                        puzzleBox.Kill();
                    }
                }
            }
        }
    }
}
