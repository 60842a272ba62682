// The analyzer's part, played by a console program: reads a trace of what a capture device saw, feeds the FeliCa
// decoder with it in order, and prints what the decoder hands back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DecodeUtils;
using DecodeUtils.Enums;
using DecodeUtils.Events;
using DecoderContactLess;
using DecoderFeliCa;

namespace Example
{
    public static class CProgram
    {
        /// <summary>
        /// dotnet run --project example -- TRACE [ZERO|ACR122]
        /// </summary>
        public static int Main(string[] args)
        {
            // With no trace path given, the program prints usage and exits with code 2. A
            // successful run returns 0.
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: TRACE [ZERO|ACR122]");
                return 2;
            }
            // The optional second argument is parsed ignoring case ("acr122" works); a name
            // outside the enum makes Enum.Parse throw. Without it the device is ZERO.
            CDecoderFelica decoder = CreateDecoder(args.Length > 1 ? Enum.Parse<EMimeviaDeviceType>(args[1], true) : EMimeviaDeviceType.ZERO);
            Console.WriteLine("Reader frames: " + string.Join(", ", decoder.GetReaderFrames()));
            Console.WriteLine("Card frames: " + string.Join(", ", decoder.GetCardFrames()));
            // File.ReadLines reads lazily, but Decode feeds every line before it returns, so no
            // event prints until the whole trace is decoded.
            foreach (CEvent decoded in Decode(decoder, File.ReadLines(args[0])))
            {
                Console.WriteLine();
                // The status tag appears only when the status differs from NO_ERROR, so clean
                // frames print as date, direction and label.
                Console.WriteLine(decoded.EventDate.ToString(CultureInfo.InvariantCulture) + " " + decoded.Direction + " " + decoded.EventType.EventType +
                    (decoded.Status != EErrorCode.NO_ERROR ? "  [" + decoded.Status + "]" : string.Empty));
                // Only the root's children are printed. The root's own value is not, since the
                // header line above already shows the event type.
                PrintChildren(decoded.ValueNode, "  ");
            }
            return 0;
        }

        /// <summary>
        /// A FeliCa decoder on a capture device of the given kind, ready for its first card.
        /// </summary>
        public static CDecoderFelica CreateDecoder(EMimeviaDeviceType deviceType)
        {
            // SourceDevice is set in the initializer, so it is already in place when Init runs.
            var decoder = new CDecoderFelica { SourceDevice = new CMimeviaDevice(deviceType) };
            decoder.Init();
            return decoder;
        }

        /// <summary>
        /// Hands each line of a trace to the decoder; returns what the decoder handed back.
        /// </summary>
        public static List<CEvent> Decode(CDecoderContactLess decoder, IEnumerable<string> trace)
        {
            foreach (string line in trace)
            {
                // Fields are split on spaces and tabs, with empty entries dropped. Blank lines and
                // lines starting with # are skipped, so a trace can carry comments.
                string[] fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0 || fields[0].StartsWith("#"))
                {
                    continue;
                }
                // Every other line needs its date in fields[1], in nanoseconds. A line holding
                // only a kind throws IndexOutOfRangeException here.
                var captured = new CEvent { EventDate = double.Parse(fields[1], CultureInfo.InvariantCulture), DateUnit = CConfigurationFlags.EEventDateUnit.NanoSecond };
                switch (fields[0])
                {
                    case "MOD":
                        decoder.OnCaptureEvent(ECaptureEvent.Modulation, captured);
                        break;
                    case "FS":
                        decoder.OnCaptureEvent(ECaptureEvent.FieldStrength, captured);
                        break;
                    case "PHASE":
                        decoder.OnCaptureEvent(ECaptureEvent.Phase, captured);
                        break;
                    case "RESET":
                        // A RESET line also needs its end date in fields[2]. The base class stores
                        // both dates, hands on anything FlushAfterReset returns, and calls Init
                        // again.
                        captured.EventDateEnd = double.Parse(fields[2], CultureInfo.InvariantCulture);
                        decoder.OnCaptureEvent(ECaptureEvent.FieldReset, captured);
                        break;
                    case "FRAME":
                        captured.EventDateEnd = double.Parse(fields[2], CultureInfo.InvariantCulture);
                        // Example line: "FRAME 1000 1500 READER B2 4D 06 00 FF FF 00 00 09 21".
                        // The direction is parsed with case kept, so it must be READER, CARD or
                        // UNKNOWN. Fields from index 4 on are hex bytes, and one that is not valid
                        // hex throws FormatException.
                        captured.Direction = Enum.Parse<ESender>(fields[3]);
                        captured.EventProtocol = EProtocol.FELICA;
                        captured.ValueBytes = fields.Skip(4).Select(hex => Convert.ToByte(hex, 16)).ToArray();
                        decoder.OnCaptureEvent(ECaptureEvent.Frame, captured);
                        break;
                    default:
                        // An unknown kind stops the whole decode, and the events decoded so far
                        // are not returned.
                        throw new FormatException("Unknown trace line: " + line);
                }
            }
            // This returns the decoder's own Outputs list, not a copy. Calling Decode again on the
            // same decoder appends to the earlier results.
            return decoder.Outputs;
        }

        /// <summary>
        /// Walks the tree depth first, adding two spaces of indent per level. A node with an error
        /// status gets its trimmed description in brackets.
        /// </summary>
        private static void PrintChildren(CEventNode node, string indent)
        {
            foreach (CEventNode child in node.Children)
            {
                Console.WriteLine(indent + child.Value +
                    (child.EventNodeStatus != null ? "  [ERROR: " + child.EventNodeStatus.StatusDescription.Trim() + "]" : string.Empty));
                PrintChildren(child, indent + "  ");
            }
        }
    }
}
