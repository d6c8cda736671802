/*
 * Steps actions attached to game objects through fixed quarter-second frames, checking that a
 * sequence runs its parts in turn behind a leading delay and that a parallel pair ends only with
 * its longer part.
 */
using System.Collections.Generic;
using Rebar.Ui;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ActionTests
    {
        // Frames of a quarter second keep the sums exact.
        static void RunFrames(int frames)
        {
            // The old frame length is put back even if Run throws, so later tests keep their
            // timing.
            float frameLength = StandInEngine.FrameLength;
            StandInEngine.FrameLength = 0.25f;
            try { StandInEngine.Run(frames); }
            finally { StandInEngine.FrameLength = frameLength; }
        }

        [Fact]
        public void SequenceRunsPartsInTurnAndADelayWaits()
        {
            StandInEngine.Reset();
            var go = new GameObject("Sequence");
            var group = go.AddComponent<CanvasGroup>();
            var log = new List<string>();
            go.AddAction(new RunnableAction(() => log.Add("a"), 0.5f)
                + (0.25f + new FadeAction(group, 0.5f, 0f))
                + new RunnableAction.DoAction(() => log.Add("done")));

            // Three frames give 0.75 s, spent by the 0.5 s runnable and the 0.25 s delay, so alpha
            // is still untouched.
            RunFrames(3);
            Assert.Equal(new[] { "a" }, log);
            Assert.Equal(1f, group.alpha);
            RunFrames(1);
            Assert.Equal(0.5f, group.alpha, 3);
            RunFrames(1);
            Assert.Equal(0f, group.alpha);
            Assert.Equal(new[] { "a", "done" }, log);
            Assert.Equal(0, go.GetActionRunner().Count);
        }

        [Fact]
        public void ParallelFinishesWithTheLongerPart()
        {
            StandInEngine.Reset();
            var go = new GameObject("Parallel");
            go.AddAction(new MoveAction(go.transform, 0.5f, new Vector3(2, 0, 0)) & new ScaleAction(go.transform, 1f, Vector3.zero));

            // Two frames give 0.5 s, which finishes the move but only halfway through the 1 s
            // scale, so one action remains.
            RunFrames(2);
            Assert.Equal(new Vector3(2, 0, 0), go.transform.localPosition);
            Assert.Equal(Vector3.one * 0.5f, go.transform.localScale);
            Assert.Equal(1, go.GetActionRunner().Count);
            RunFrames(2);
            Assert.Equal(Vector3.zero, go.transform.localScale);
            Assert.Equal(0, go.GetActionRunner().Count);
        }
    }
}
