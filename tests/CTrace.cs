using System.Collections.Generic;
using System.Linq;
using DecodeUtils;
using DecodeUtils.Events;
using Example;

namespace DecoderFeliCa.Tests
{
    /// <summary>
    /// Test helper: writes trace lines and runs them through the example's host, as the program does.
    /// </summary>
    internal static class CTrace
    {
        /// <summary>
        /// One bit at 212 kbit/s: 64 carrier periods of 13.56 MHz, in nanoseconds.
        /// </summary>
        public const long Bit212 = 4720;

        /// <summary>
        /// A polling of every system code, its CRC 09 21.
        /// </summary>
        public const string Polling = "B2 4D 06 00 FF FF 00 00 09 21";

        public static List<CEvent> Run(IEnumerable<string> trace, EMimeviaDeviceType device = EMimeviaDeviceType.ZERO)
        {
            // A decoder is created on every call, so runs do not share decoder state.
            return CProgram.Decode(CProgram.CreateDecoder(device), trace);
        }

        /// <summary>
        /// A frame line alone: no modulation, field-strength or phase event.
        /// </summary>
        public static string Frame(long start, string direction, string hex)
        {
            return "FRAME " + start + " " + (start + 1000) + " " + direction + " " + hex;
        }

        /// <summary>
        /// A frame as captured: a MOD and an FS per preamble bit (48), a PHASE at its sync code, a MOD and an FS at its end.
        /// </summary>
        public static List<string> Captured(long start, string direction, string hex, out long end, long bit = Bit212)
        {
            var lines = new List<string>();
            // One MOD and one FS line per preamble bit, spaced one bit apart; the bit rate is
            // measured from these.
            for (int i = 0; i < 48; i++)
            {
                lines.Add("MOD " + (start + i * bit));
                lines.Add("FS " + (start + i * bit));
            }
            // The frame spans 48 preamble bits plus 8 bits per hex byte. For example, a 10-byte
            // polling at 4720 ns ends 604160 ns after its start.
            end = start + (48 + 8 * hex.Split(' ').Length) * bit;
            // The sync code follows the preamble, 48 bits after the start.
            lines.Add("PHASE " + (start + 48 * bit));
            lines.Add("MOD " + end);
            lines.Add("FS " + end);
            // The FRAME line is written after all of its pattern lines.
            lines.Add("FRAME " + start + " " + end + " " + direction + " " + hex);
            return lines;
        }

        /// <summary>
        /// The values of an event's nodes, its whole tree.
        /// </summary>
        public static List<string> Values(CEventNode node)
        {
            // Depth first, with each child's value before its descendants' values; the root's own
            // value is left out.
            return node.Children.SelectMany(child => new[] { child.Value }.Concat(Values(child))).ToList();
        }
    }
}
