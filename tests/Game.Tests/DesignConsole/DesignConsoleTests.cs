using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DesignConsoleTests
    {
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
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            StandInEngine.Reset();
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            typeof(DesignConsoleDisplayer).GetField("currentScreen", flags).SetValue(null, null);
            ((List<DesignConsoleScreen>)typeof(DesignConsoleDisplayer).GetField("screens", flags).GetValue(null)).Clear();
            GameplayConfigurationConstants.Initialize();
        }

        internal static DesignConsoleDisplayer OpenConsole(DesignConsoleScreen first = null)
        {
            ResetConsole();
            DesignConsoleDisplayer displayer = DesignConsoleDisplayer.ShowDesignConsole(new GameObject("Console"), first);
            StandInEngine.Step();
            return displayer;
        }

        internal static void Press(string label)
        {
            GUI.Press(label);
            StandInEngine.Step();
        }

        internal static void Type(string shownText, string newText)
        {
            GUI.SetText(shownText, newText);
            StandInEngine.Step();
        }

        [Fact]
        public void ScreensPushAndPopAndTheConsoleReopensOnTheLastScreen()
        {
            var log = new List<string>();
            var root = new RecordingScreen("Root", log);
            var child = new RecordingScreen("Child", log);
            root.AddButton("Open Child", parameters => parameters.Displayer.PushScreen(child));
            DesignConsoleDisplayer displayer = OpenConsole(root);

            Press("Open Child");
            Press("Back");
            Press("Dismiss");
            Assert.True(displayer == null);
            DesignConsoleDisplayer.ShowDesignConsole(new GameObject("Console"));

            Assert.Equal(new[] { "Root.Push", "Root.Show", "Root.Disappear", "Child.Push", "Child.Pop", "Root.Appear", "Root.Show" }, log);
        }

        [Fact]
        public void TimeScreenDayOffsetShiftsGameTime()
        {
            DesignConsoleDisplayer displayer = OpenConsole();
            displayer.PushScreen(new DesignConsoleTimeScreen());

            Press("Use Local Device Time");
            Type("0", "2");
            Assert.InRange((GameTime.Now - DateTime.UtcNow.AddDays(2)).TotalMinutes, -1, 1);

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
            screen.AddGroup(() => visible, new DesignConsoleButtonControl("Add One", () => value++));
            screen.AddIntTextField("Value", () => value, v => value = v, 0, 10);
            screen.AddToggle("Visible", visible, v => visible = v);
            OpenConsole(screen);

            Press("Add One");
            Type("5", "x");
            Type("5", "-3");
            Assert.Equal(0, value);
            Press("Visible");
            Press("Add One");
            Assert.Equal(1, value);
        }
    }
}
