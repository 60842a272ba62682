/*
 * Builds captured frames, with modulation, field-strength and phase lines, through
 * CTrace.Captured, runs them for a given device type and searches the resulting node values for
 * bit rate and timing results.
 */
using System.Collections.Generic;
using System.Linq;
using DecodeUtils;
using DecodeUtils.Events;
using Xunit;

namespace DecoderFeliCa.Tests
{
    /// <summary>
    /// Bit rate and timing analysis.
    /// </summary>
    public class CTimingTests
    {
        private const string PollingResponse = "B2 4D 12 01 01 2E 4C 7A 8B 9C 0D 1E 03 01 4B 02 4F 49 93 FF CF F8";

        /// <summary>
        /// A polling, and its response 2417000 ns after the polling's end.
        /// </summary>
        private static List<CEvent> PollingExchange(EMimeviaDeviceType device)
        {
            // A 10-byte polling at 212 kbit/s ends at 1000000 + (48 + 80) × 4720 = 1604160 ns, so
            // the response starts at 4021160.
            var trace = CTrace.Captured(1000000, "READER", CTrace.Polling, out long end);
            trace.AddRange(CTrace.Captured(end + 2417000, "CARD", PollingResponse, out end));
            return CTrace.Run(trace, device);
        }

        [Fact]
        public void AnalyzeTimings_MeasuresBitRateTr0Tr1AndFdt()
        {
            var response = CTrace.Values(PollingExchange(EMimeviaDeviceType.ZERO)[1].ValueNode);

            Assert.Contains("Bit rate measured = fc/64", response);
            Assert.Contains("Tr0 = 2417000 ns", response);
            // Tr1 covers the response's 48 preamble bits up to its PHASE line: 48 × 4720 = 226560
            // ns.
            Assert.Contains("Tr1 = " + 48 * CTrace.Bit212 + " ns", response);
            // FDT is Tr0 plus Tr1: 2417000 + 226560 = 2643560 ns.
            Assert.Contains("FDT Card = " + (2417000 + 48 * CTrace.Bit212) + " ns", response);
        }

        /// <summary>
        /// 2360 ns is half a 212 kbit/s bit, so it reads as fc/32 and is accepted without a status;
        /// 9440 ns is twice one, so it reads as fc/128 and is flagged.
        /// </summary>
        [Theory]
        [InlineData(2360, "Bit rate measured = fc/32", false)]
        [InlineData(9440, "Bit rate measured = fc/128", true)]
        public void CreateBitRateNode_AcceptsFc64AndFc32Only(long bit, string expected, bool flagged)
        {
            var frame = CTrace.Run(CTrace.Captured(1000000, "READER", CTrace.Polling, out _, bit)).Single();

            CEventNode bitRate = frame.ValueNode.Children.Single(node => node.Value.StartsWith("Bit rate"));
            Assert.Equal(expected, bitRate.Value);
            Assert.Equal(flagged, bitRate.EventNodeStatus != null);
        }

        [Fact]
        public void AnalyzeTimings_GivesNoBitRateAndNoUnendedTimingWithoutPatterns()
        {
            // Frame lines alone carry no MOD, FS or PHASE lines, so no node may report a bit rate
            // or any value ending in " ns".
            var frames = CTrace.Run(new[] { CTrace.Frame(1000000, "READER", CTrace.Polling), CTrace.Frame(5000000, "READER", CTrace.Polling) });

            Assert.DoesNotContain(frames.SelectMany(frame => frame.ValueNode.Children),
                node => node.Value.StartsWith("Bit rate") || node.Value.EndsWith(" ns"));
        }

        [Fact]
        public void AnalyzeTimings_MeasuresPollToPollWhenNothingAnswers()
        {
            var trace = CTrace.Captured(1000000, "READER", CTrace.Polling, out long end);
            trace.AddRange(CTrace.Captured(end + 20000000, "READER", CTrace.Polling, out _));

            // The gap runs from the first polling's end to the second's start, 20000000 ns, with
            // no card frame between them.
            Assert.Contains("Poll to Poll = 20000000 ns", CTrace.Values(CTrace.Run(trace)[1].ValueNode));
        }

        [Fact]
        public void AnalyzeTimings_OnAcr122MeasuresNoBitRateTr1OrFdt()
        {
            var response = CTrace.Values(PollingExchange(EMimeviaDeviceType.ACR122)[1].ValueNode);

            Assert.Contains("Tr0 = 2417000 ns", response);
            // On this device only Tr0 is kept; bit rate, Tr1 and FDT are all absent.
            Assert.DoesNotContain(response, value => value.StartsWith("Bit rate") || value.StartsWith("Tr1") || value.StartsWith("FDT"));
        }
    }
}
