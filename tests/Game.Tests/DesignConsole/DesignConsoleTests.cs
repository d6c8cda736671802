using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DesignConsoleTests
    {
        /// <summary>
        /// Logs each lifecycle callback as Title.Event into a shared list, so a test can assert the
        /// exact order of push, pop, show, hide, appear and disappear calls across several screens.
        /// </summary>
        class RecordingScreen : DesignConsoleScreen
        {
            readonly List<string> log;
            public RecordingScreen(string title, List<string> log) : base(title) { this.log = log; }
            public override void OnPush() { log.Add(WindowTitle + ".Push"); }
            public override void OnPop() { log.Add(WindowTitle + ".Pop"); }
            public override void OnShow() { log.Add(WindowTitle + ".Show"); }
            public override void OnHide() { log.Add(WindowTitle + ".Hide"); }
            public override void OnAppear() { log.Add(WindowTitle + ".Appear"); }
            public override void OnDisappear() { log.Add(WindowTitle + ".Disappear"); }
        }

        /// <summary>
        /// Fresh engine, data folder and gameplay constants; the console's screen stack is static (the
        /// console reopens on its last screen), so it is emptied too.
        /// </summary>
        internal static void ResetConsole()
        {
            // Each reset uses a new random folder under the temp path, so files written by one
            // test are never read by the next.
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            StandInEngine.Reset();
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            // Both static fields are private, so reflection is the only way to clear them. The
            // field name strings must match the displayer's own field names.
            typeof(DesignConsoleDisplayer).GetField("currentScreen", flags).SetValue(null, null);
            ((List<DesignConsoleScreen>)typeof(DesignConsoleDisplayer).GetField("screens", flags).GetValue(null)).Clear();
            // The gameplay constants are initialized again after the engine reset, so they are
            // read under the new data folder.
            GameplayConfigurationConstants.Initialize();
        }

        internal static DesignConsoleDisplayer OpenConsole(DesignConsoleScreen first = null)
        {
            ResetConsole();
            DesignConsoleDisplayer displayer = DesignConsoleDisplayer.ShowDesignConsole(new GameObject("Console"), first);
            // One step lets the displayer draw its first screen before any Press looks for a label
            // on it.
            StandInEngine.Step();
            return displayer;
        }

        internal static void Press(string label)
        {
            // Each action is followed by one engine step, so the console has handled it before the
            // caller asserts anything.
            GUI.Press(label);
            StandInEngine.Step();
        }

        internal static void Type(string shownText, string newText)
        {
            // The field is found by the text it currently shows, so the caller must pass that
            // exact current value.
            GUI.SetText(shownText, newText);
            StandInEngine.Step();
        }

        static DesignConsoleScreen CurrentScreen()
        {
            return (DesignConsoleScreen)typeof(DesignConsoleDisplayer).GetField("currentScreen", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>The device's own answer, asked anew as on a fresh launch (TestDevice keeps it per launch), then the boot's toggler start.</summary>
        static void LaunchOnDevice(bool testDevice)
        {
            AndroidBridge.TestDeviceHelper.MarkedAsTestDevice = testDevice;
            // Clearing the private cache flag makes TestDevice ask the bridge again, so the new
            // MarkedAsTestDevice value takes effect.
            typeof(TestDevice).GetField("hasCachedTestDevice", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            DesignConsoleToggler.DesignConsoleEnabled = false;
            // The flag an earlier enabling persisted; Initialize enables the console again from it.
            PlayerPrefs.SetInt("DesignConsole", 995.GetHashCode());
            DesignConsoleToggler.Initialize();
        }

        static void TwoFingerDoubleTap()
        {
            // Two touches with a tap count of two are held for one step and then lifted on the
            // next step, which forms the toggler's two-finger double tap.
            Input.SetTouches(new Touch { fingerId = 0, tapCount = 2 }, new Touch { fingerId = 1, tapCount = 2 });
            StandInEngine.Step();
            Input.SetTouches();
            StandInEngine.Step();
        }

        [Fact]
        public void TogglerOpensTheMainScreenOnlyOnATestDevice()
        {
            ResetConsole();
            TestSupport.NewSave();
            // As the boot sets it.
            DesignConsoleDisplayer.SetMainScreenType<DesignConsoleAldedexScreen>();
            // The finally block restores the main screen type, a non-test device and the cheat
            // flag. All three are static and would otherwise leak into later tests.
            try
            {
                LaunchOnDevice(false);
                TwoFingerDoubleTap();
                Assert.False(DesignConsoleToggler.DesignConsoleEnabled);
                Assert.Null(UnityEngine.Object.FindObjectOfType<DesignConsoleDisplayer>());

                LaunchOnDevice(true);
                TwoFingerDoubleTap();
                Assert.True(DesignConsoleToggler.DesignConsoleDisplaying);
                // Opening the console on a test device marks the request parameters as cheated.
                Assert.True(RequestParameters.Instance.Cheated);
                Assert.IsType<DesignConsoleAldedexScreen>(CurrentScreen());
                Press("Time");
                Assert.IsType<DesignConsoleTimeScreen>(CurrentScreen());
                Press("Back");
                Assert.IsType<DesignConsoleAldedexScreen>(CurrentScreen());
                Press("Dismiss");
                Assert.False(DesignConsoleToggler.DesignConsoleDisplaying);
            }
            finally
            {
                DesignConsoleDisplayer.SetMainScreenType<DesignConsoleMainScreen>();
                LaunchOnDevice(false);
                RequestParameters.Instance.Cheated = false;
            }
        }

        [Fact]
        public void CurrencyAndInventoryScreensChangeTheSave()
        {
            DesignConsoleDisplayer displayer = OpenConsole();
            // The tackle box is reloaded here so that the inventory screen below lists items from
            // the current configuration.
            TackleBox.Reinitialize();
            var save = new SaveGame(new GameData(), new PreferencesData(), new IdentityData(), new MergedTransactionData());

            displayer.PushScreen(new DesignConsoleBrowseCurrencyDataScreen(save));
            // The balance field is found by its current text and set to 250. The new value reaches
            // the save only after Set Balances is pressed.
            Type(save.Currency.GetCurrency(CurrencyType.Basic).Balance.ToString(), "250");
            Press("Set Balances");
            Assert.Equal(250, save.Currency.GetCurrency(CurrencyType.Basic).Balance);

            InventoryItem lure = ConfigurationFile.Instance.Inventory.GetItems<Lure>().First();
            displayer.PushScreen(new DesignConsoleBrowseInventoryDataScreen(save));
            Press(lure.GetType().Name);
            // Item rows are labelled as ID, colon, name, equals, owned count, so the label is
            // built the same way to press the right row.
            Press(lure.ID + ": " + lure.Name + " = " + save.Inventory[lure.ID]);
            int owned = save.Inventory[lure.ID];
            int earned = save.GameDataBase.Inventory.GetEarned(lure.ID);
            // The field shows the earned count. Raising it by 3 raises the owned count by the same
            // 3; for example, an owned count of 1 becomes 4.
            Type(earned.ToString(), (earned + 3).ToString());
            Assert.Equal(owned + 3, save.Inventory[lure.ID]);
        }

        static void WriteConfig(int revision, string lakeName)
        {
            // Copies the shipped tacklebox.json to the loader's cache path with a new revision and
            // a new first lake name, so a later load can be told apart by both values.
            JsonNode root = JsonNode.Parse(File.ReadAllText(Path.Combine(StandInEngine.ResourcesPath, "tacklebox.json")));
            root["revision"] = revision;
            root["lakes"][0]["name"] = lakeName;
            File.WriteAllText(TackleBox.TackleBoxLoader.CachePath, root.ToJsonString());
        }

        [Fact]
        public void TackleboxScreenBrowsesTheLoadedConfigAndReloadsIt()
        {
            DesignConsoleDisplayer displayer = OpenConsole();
            WriteConfig(1000, "First Lake");
            TackleBox.Reinitialize();
            Fish fish = TackleBox.Instance.Fish.First();
            displayer.PushScreen(new DesignConsoleTackleboxScreen());

            Press("Browse Fish");
            Press(fish.Name);
            Type(fish.Name, "Edited Fish");
            // Editing through the screen writes straight into the loaded Fish object, which the
            // test still holds.
            Assert.Equal("Edited Fish", fish.Name);
            Press("Back");
            Press("Back");

            WriteConfig(1001, "Reloaded Lake");
            // Reload reads the cache file written just before it. The LoadedRevision check shows
            // revision 1001 is now the live configuration, and the renamed lake is what Browse
            // Lakes lists.
            Press("Reload");
            Assert.Equal(1001, TackleBox.TackleBoxLoader.LoadedRevision);
            Press("Browse Lakes");
            Press("Reloaded Lake");
            Type("Reloaded Lake", "Edited Lake");
            Assert.Equal("Edited Lake", TackleBox.Instance.Lakes.First().Name);
        }

        [Fact]
        public void GamePlayFlagsChangeTheConstantsAndPersist()
        {
            DesignConsoleDisplayer displayer = OpenConsole();
            // Save slot 7 is selected and its file deleted, so the constants start from their
            // defaults rather than from a file saved by an earlier run.
            PlayerPrefs.SetInt(GameplayConfigurationConstantsManager.PlayerPrefsSaveSlotKey, 7);
            GameplayConfigurationConstantsManager.DeleteFile(7);
            GameplayConfigurationConstants.Initialize();
            displayer.PushScreen(new DesignConsoleGamePlayScreen());

            Press("Hide Fish Weight");
            Press("Allow access to beta lakes");
            Assert.True(GameplayConfigurationConstants.Instance.HideFishWeight);
            Press("Dismiss");
            // Initializing again after Dismiss shows that the two pressed flags were persisted,
            // while a flag that was never pressed stays false.
            GameplayConfigurationConstants.Initialize();

            Assert.True(GameplayConfigurationConstants.Instance.HideFishWeight);
            Assert.True(GameplayConfigurationConstants.Instance.ShowBetaLakesInNonBeta);
            Assert.False(GameplayConfigurationConstants.Instance.HideFishing3DUI);
        }

        [Fact]
        public void ScreensPushAndPopAndTheConsoleReopensOnTheLastScreen()
        {
            var log = new List<string>();
            var root = new RecordingScreen("Root", log);
            var child = new RecordingScreen("Child", log);
            // The button pushes the child screen through the displayer that is handed to its
            // callback.
            root.AddButton("Open Child", parameters => parameters.Displayer.PushScreen(child));
            DesignConsoleDisplayer displayer = OpenConsole(root);

            Press("Open Child");
            Press("Back");
            Press("Dismiss");
            // Dismiss destroys the displayer. Unity's overloaded == makes a destroyed object
            // compare equal to null, which Assert.Null would not detect, hence the == comparison.
            Assert.True(displayer == null);
            DesignConsoleDisplayer.ShowDesignConsole(new GameObject("Console"));

            // The whole lifecycle sequence is compared in order, so any extra, missing or
            // reordered callback fails the test.
            Assert.Equal(new[] { "Root.Push", "Root.Show", "Root.Disappear", "Child.Push", "Child.Pop", "Root.Appear", "Root.Show" }, log);
        }

        [Fact]
        public void TimeScreenDayOffsetShiftsGameTime()
        {
            DesignConsoleDisplayer displayer = OpenConsole();
            displayer.PushScreen(new DesignConsoleTimeScreen());

            Press("Use Local Device Time");
            // Local device time with a day offset of 2 puts GameTime.Now two days after UTC now,
            // within one minute either way.
            Type("0", "2");
            Assert.InRange((GameTime.Now - DateTime.UtcNow.AddDays(2)).TotalMinutes, -1, 1);

            // A value of 99 is clamped, and the field then showing 30 shows that 30 is the upper
            // bound. The text "many" is not a number and leaves 30 unchanged.
            Type("2", "99");
            Type("30", "many");
            Assert.Equal(30, GameplayConfigurationConstants.Instance.LocalTimeDayOffset);
        }

        [Fact]
        public void GroupsShowWhileVisibleAndFieldsTakeOnlyNumbers()
        {
            int value = 5;
            bool visible = false;
            var screen = new DesignConsoleScreen("Rules");
            // The group's button is shown only while its getter returns true, so the first Add One
            // press finds no button and value stays 5.
            screen.AddGroup(() => visible, new DesignConsoleButtonControl("Add One", () => value++));
            screen.AddIntTextField("Value", () => value, v => value = v, 0, 10);
            screen.AddToggle("Visible", visible, v => visible = v);
            OpenConsole(screen);

            Press("Add One");
            // The text "x" is refused and the field keeps 5. Then -3 is below the 0 to 10 range
            // and is clamped to 0.
            Type("5", "x");
            Type("5", "-3");
            Assert.Equal(0, value);
            // Toggling makes the group visible, so the next Add One press raises value from 0 to
            // 1.
            Press("Visible");
            Press("Add One");
            Assert.Equal(1, value);
        }
    }
}
