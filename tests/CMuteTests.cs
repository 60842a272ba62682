/*
 * Runs short traces through CTrace.Run and checks the dates of the Mute events it yields, and that
 * a RESET line between two pollings keeps a poll-to-poll timing from forming.
 */
using System.Linq;
using DecodeUtils.Events;
using Xunit;

namespace DecoderFeliCa.Tests
{
    /// <summary>
    /// Mute events and field resets.
    /// </summary>
    public class CMuteTests
    {
        private const string Read = "B2 4D 10 06 01 2E 4C 7A 8B 9C 0D 1E 01 0B 00 01 80 00 C5 46";
        private const string ReadResponse = "B2 4D 0C 07 01 2E 4C 7A 8B 9C 0D 1E 01 A6 29 9D";

        private static double[] MuteDates(string[] trace)
        {
            // Keeps only events whose type is "Mute" and returns their dates in the order the
            // decoder produced them.
            return CTrace.Run(trace).Where(decoded => decoded.EventType.EventType == "Mute").Select(mute => mute.EventDate).ToArray();
        }

        [Fact]
        public void CheckMute_SendsOneMuteBeforeTheReaderFrameThatFollowsAnUnansweredCommand()
        {
            var trace = new[]
            {
                CTrace.Frame(1000, "READER", Read),
                CTrace.Frame(10000, "CARD", ReadResponse),
                CTrace.Frame(20000, "READER", Read),
                CTrace.Frame(50000, "READER", CTrace.Polling)
            };

            // The first Read is answered at 10000 and the second is not, so one mute is expected,
            // dated 100 ns before the next reader frame: 50000 - 100 = 49900.
            Assert.Equal(new[] { 49900d }, MuteDates(trace));
        }

        [Fact]
        public void CheckMute_SendsNoMuteAfterAnUnansweredPolling()
        {
            Assert.Empty(MuteDates(new[] { CTrace.Frame(1000, "READER", CTrace.Polling), CTrace.Frame(50000, "READER", CTrace.Polling) }));
        }

        [Fact]
        public void FlushAfterReset_SendsTheMuteAtTheResetDateOnce()
        {
            var trace = new[] { CTrace.Frame(1000, "READER", Read), "RESET 20000 25000", CTrace.Frame(30000, "READER", CTrace.Polling) };

            // The unanswered Read's mute is dated at the reset's start, 20000, and the polling at
            // 30000 adds none.
            Assert.Equal(new[] { 20000d }, MuteDates(trace));
        }

        [Fact]
        public void CleanNotFinishedTimings_DropsATimingThatAResetCut()
        {
            var trace = CTrace.Captured(1000000, "READER", CTrace.Polling, out long end);
            trace.Add("RESET " + (end + 1000000) + " " + (end + 6000000));
            trace.AddRange(CTrace.Captured(end + 20000000, "READER", CTrace.Polling, out _));

            // Without the RESET line, the same two pollings yield "Poll to Poll = 20000000 ns" in
            // CTimingTests.
            Assert.DoesNotContain(CTrace.Values(CTrace.Run(trace)[1].ValueNode), value => value.StartsWith("Poll to Poll"));
        }
    }
}
