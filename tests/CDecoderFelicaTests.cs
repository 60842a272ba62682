/*
 * Checks the FeliCa decoder by passing hex frames through the trace helper and reading the decoded
 * events it returns. Each frame in the data is built the same way: the sync code B2 4D, a LEN byte
 * that counts itself and the data, a command code, the data, and a two-byte CRC. Most cases decode
 * one frame alone through DecodeOne. The polling and search-service cases feed a command and then
 * its response, because the test data shows that how a response decodes depends on the command
 * before it. The assertions cover labels, statuses and node values only.
 */
using System.Linq;
using DecodeUtils.Enums;
using DecodeUtils.Events;
using Example;
using Xunit;

namespace DecoderFeliCa.Tests
{
    /// <summary>
    /// Frame decoding, CRC check and frame-type lists.
    /// </summary>
    public class CDecoderFelicaTests
    {

        /// <summary>
        /// Decodes one frame dated 1000. Single makes the test fail if the decoder returns no event
        /// or more than one.
        /// </summary>
        private static CEvent DecodeOne(string hex, string direction = "READER")
        {
            return CTrace.Run(new[] { CTrace.Frame(1000, direction, hex) }).Single();
        }

        /// <summary>
        /// In each row the byte after LEN is the command code: even for a command, and the next odd
        /// value for its response (00/01 through 92/93). Code 20 matches no command, so it decodes
        /// as "Unknown".
        /// </summary>
        [Theory]
        [InlineData("B2 4D 06 00 FF FF 00 00 09 21", "Polling Command")]
        [InlineData("B2 4D 12 01 01 2E 4C 7A 8B 9C 0D 1E 03 01 4B 02 4F 49 93 FF CF F8", "Polling Response")]
        [InlineData("B2 4D 0D 02 01 2E 4C 7A 8B 9C 0D 1E 01 4B 10 17 56", "Request Service Command")]
        [InlineData("B2 4D 0D 03 01 2E 4C 7A 8B 9C 0D 1E 01 FF FF CA 2B", "Request Service Response")]
        [InlineData("B2 4D 0A 04 01 2E 4C 7A 8B 9C 0D 1E 62 84", "Request Response Command")]
        [InlineData("B2 4D 0B 05 01 2E 4C 7A 8B 9C 0D 1E 00 7F E8", "Request Response Response")]
        [InlineData("B2 4D 10 06 01 2E 4C 7A 8B 9C 0D 1E 01 0B 00 01 80 00 C5 46", "Read Without Encryption Command")]
        [InlineData("B2 4D 1D 07 01 2E 4C 7A 8B 9C 0D 1E 00 00 01 00 11 22 33 44 55 66 77 88 99 AA BB CC DD EE FF 78 00", "Read Without Encryption Response")]
        [InlineData("B2 4D 20 08 01 2E 4C 7A 8B 9C 0D 1E 01 09 00 01 80 00 00 11 22 33 44 55 66 77 88 99 AA BB CC DD EE FF 81 7F", "Write Without Encryption Command")]
        [InlineData("B2 4D 0C 09 01 2E 4C 7A 8B 9C 0D 1E 00 00 9C FA", "Write Without Encryption Response")]
        [InlineData("B2 4D 0C 0A 01 2E 4C 7A 8B 9C 0D 1E 01 00 D7 31", "Search Service Code Command")]
        [InlineData("B2 4D 0C 0B 01 2E 4C 7A 8B 9C 0D 1E 09 10 94 E0", "Search Service Code Response")]
        [InlineData("B2 4D 0A 0C 01 2E 4C 7A 8B 9C 0D 1E 4B 7B", "Request System Code Command")]
        [InlineData("B2 4D 0D 0D 01 2E 4C 7A 8B 9C 0D 1E 01 88 B4 B2 DC", "Request System Code Response")]
        [InlineData("B2 4D 18 10 01 2E 4C 7A 8B 9C 0D 1E 01 00 00 01 09 10 01 12 23 34 45 56 67 78 82 97", "Authentication1 Command")]
        [InlineData("B2 4D 1A 11 01 2E 4C 7A 8B 9C 0D 1E 01 12 23 34 45 56 67 78 02 13 24 35 46 57 68 79 9A 59", "Authentication1 Response")]
        [InlineData("B2 4D 12 12 01 2E 4C 7A 8B 9C 0D 1E 01 12 23 34 45 56 67 78 2A 22", "Authentication2 Command")]
        [InlineData("B2 4D 1A 13 01 2E 4C 7A 8B 9C 0D 1E 01 12 23 34 45 56 67 78 03 01 4B 02 4F 49 93 FF 65 3B", "Authentication2 Response")]
        [InlineData("B2 4D 0D 14 01 2E 4C 7A 8B 9C 0D 1E 01 80 00 F3 A7", "Read Command")]
        [InlineData("B2 4D 1D 15 01 2E 4C 7A 8B 9C 0D 1E 00 00 01 00 11 22 33 44 55 66 77 88 99 AA BB CC DD EE FF 58 2A", "Read Response")]
        [InlineData("B2 4D 1D 16 01 2E 4C 7A 8B 9C 0D 1E 01 80 00 00 11 22 33 44 55 66 77 88 99 AA BB CC DD EE FF 1C 74", "Write Command")]
        [InlineData("B2 4D 0C 17 01 2E 4C 7A 8B 9C 0D 1E 00 00 9A BD", "Write Response")]
        [InlineData("B2 4D 32 80 01 2E 4C 7A 8B 9C 0D 1E 00 11 22 33 44 55 66 77 88 99 AA BB CC DD EE FF 20 31 21 32 22 33 44 55 66 77 88 99 23 34 45 56 24 35 46 57 68 79 8A 9B B7 66", "Register Issue ID Command")]
        [InlineData("B2 4D 0E 81 01 2E 4C 7A 8B 9C 0D 1E 00 00 00 10 49 DA", "Register Issue ID Response")]
        [InlineData("B2 4D 24 82 01 2E 4C 7A 8B 9C 0D 1E 20 31 21 32 22 33 23 34 24 35 25 36 47 58 69 7A 8B 9C 26 37 48 59 6A 7B 8C 9D BD 9C", "Register Area Command")]
        [InlineData("B2 4D 0E 83 01 2E 4C 7A 8B 9C 0D 1E 00 00 00 10 C3 1C", "Register Area Response")]
        [InlineData("B2 4D 24 84 01 2E 4C 7A 8B 9C 0D 1E 20 31 21 32 22 33 23 34 24 35 25 36 47 58 69 7A 8B 9C 26 37 48 59 6A 7B 8C 9D FF 03", "Register Service Command")]
        [InlineData("B2 4D 0E 85 01 2E 4C 7A 8B 9C 0D 1E 00 00 00 10 4C 77", "Register Service Response")]
        [InlineData("B2 4D 48 86 01 2E 4C 7A 8B 9C 0D 1E 00 11 22 33 44 55 66 77 88 99 AA BB CC DD EE FF 20 31 21 32 43 54 65 76 87 98 22 33 23 34 24 35 46 57 68 79 8A 9B 25 36 47 58 26 37 48 59 6A 7B 8C 9D 27 38 49 5A 28 39 4A 5B 6C 7D 8E 9F AD 1C", "Register Issue ID EX Command")]
        [InlineData("B2 4D 0E 87 01 2E 4C 7A 8B 9C 0D 1E 00 00 00 10 C6 B1", "Register Issue ID EX Response")]
        [InlineData("B2 4D 06 88 01 12 23 34 D3 C9", "Separate Command")]
        [InlineData("B2 4D 06 89 01 12 23 34 79 98", "Separate Response")]
        [InlineData("B2 4D 0A 8E 01 2E 4C 7A 8B 9C 0D 1E 32 AE", "Change System Block Command")]
        [InlineData("B2 4D 0C 8F 01 2E 4C 7A 8B 9C 0D 1E 00 00 E4 A4", "Change System Block Response")]
        [InlineData("B2 4D 3A 90 01 2E 4C 7A 8B 9C 0D 1E 01 2E 4C 7A 8B 9C 0D 1E 03 01 4B 02 4F 49 93 FF 20 31 21 32 22 33 44 55 66 77 88 99 23 34 24 35 46 57 68 79 8A 9B 25 36 26 37 48 59 6A 7B 8C 9D F4 01", "Register Manufacture ID Command")]
        [InlineData("B2 4D 0C 91 01 2E 4C 7A 8B 9C 0D 1E 00 00 E2 E3", "Register Manufacture ID Response")]
        [InlineData("B2 4D 0C 92 01 2E 4C 7A 8B 9C 0D 1E 00 01 8A 38", "Self Diagnosis Command")]
        [InlineData("B2 4D 1C 93 01 2E 4C 7A 8B 9C 0D 1E 00 00 00 11 22 33 44 55 66 77 88 99 AA BB CC DD EE FF D3 88", "Self Diagnosis Response")]
        [InlineData("B2 4D 04 20 01 02 5F 44", "Unknown")]
        public void DecodeFrame_GivesEachCommandAndResponseItsTree(string hex, string label)
        {
            // DecodeOne sends every row as READER, so the CARD direction this test expects for
            // responses cannot come from the trace line.
            CEvent decoded = DecodeOne(hex);

            Assert.Equal(label, decoded.EventType.EventType);
            Assert.Equal(label, decoded.ValueNode.Value);
            Assert.Equal(label.EndsWith("Response") ? ESender.CARD : ESender.READER, decoded.Direction);
            // Child 0 is always the LEN node, whatever the command, because LEN comes right after
            // the sync code.
            Assert.StartsWith("LEN: ", decoded.ValueNode.Children[0].Value);
            Assert.Equal(label == "Unknown" ? EErrorCode.UNKNOWN_FELICA_TAG : EErrorCode.NO_ERROR, decoded.Status);
        }

        /// <summary>
        /// The CRC is CRC-16 over the bytes from LEN to just before the CRC, skipping the sync
        /// code. The wrong frame changes only the last CRC byte (21 to 22), so the expected value
        /// named in the node's error is still 09 21.
        /// </summary>
        [Fact]
        public void AddCrc_ChecksTheCrcOverLenAndData()
        {
            CEvent right = DecodeOne(CTrace.Polling);
            CEvent wrong = DecodeOne("B2 4D 06 00 FF FF 00 00 09 22");

            Assert.Equal(EErrorCode.NO_ERROR, right.Status);
            Assert.Null(right.ValueNode.Children.Single(node => node.Value == "CRC: 09 21").EventNodeStatus);
            Assert.Equal(EErrorCode.CRC_ERROR, wrong.Status);
            Assert.Contains("09 21", wrong.ValueNode.Children.Single(node => node.Value == "CRC: 09 22").EventNodeStatus.StatusDescription);
        }

        /// <summary>
        /// The theory above covers 19 command labels and 19 response labels. These lists must hold
        /// exactly those counts, with no duplicates and no label on both sides.
        /// </summary>
        [Fact]
        public void GetReaderAndCardFrames_ListTheSettingsLabels()
        {
            CDecoderFelica decoder = CProgram.CreateDecoder(DecodeUtils.EMimeviaDeviceType.ZERO);

            Assert.Equal(19, decoder.GetReaderFrames().Distinct().Count());
            Assert.Equal(19, decoder.GetCardFrames().Distinct().Count());
            Assert.Contains("Polling Command", decoder.GetReaderFrames());
            Assert.Contains("Polling Response", decoder.GetCardFrames());
            Assert.Empty(decoder.GetReaderFrames().Intersect(decoder.GetCardFrames()));
        }

        /// <summary>
        /// LEN says 07, but only six bytes (LEN through the last data byte) come before the two CRC
        /// bytes.
        /// </summary>
        [Fact]
        public void DecodeFrame_FlagsALenThatDoesNotMatchTheFrame()
        {
            Assert.Equal(EErrorCode.INVALID_FELICA_LEN, DecodeOne("B2 4D 07 00 FF FF 00 00 4C 81").Status);
        }

        /// <summary>
        /// Here LEN 04 covers 04 20 01 02. After the unknown code, each leftover data byte gets its
        /// own node, and the CRC node comes last.
        /// </summary>
        [Fact]
        public void DecodeFrame_ShowsTheDataOfAnUnknownCommand()
        {
            CEvent decoded = DecodeOne("B2 4D 04 20 01 02 5F 44");

            Assert.Equal(new[] { "LEN: 04 (4 bytes)", "Unknown Command: 20", "01", "02", "CRC: 5F 44" },
                decoded.ValueNode.Children.Select(node => node.Value));
        }

        /// <summary>
        /// The polling command has 01 where the first theory row has 00. The same 18-byte (0x12)
        /// response that decoded clean there now gets INVALID_POLLING_RESPONSE_LEN_12, so the
        /// command before it changes how the response is judged.
        /// </summary>
        [Fact]
        public void DecodePollingResponse_FlagsAMissingSystemCodeThatThePollingAskedFor()
        {
            var trace = new[]
            {
                CTrace.Frame(1000, "READER", "B2 4D 06 00 FF FF 01 00 3A 10"),
                CTrace.Frame(5000, "CARD", "B2 4D 12 01 01 2E 4C 7A 8B 9C 0D 1E 03 01 4B 02 4F 49 93 FF CF F8")
            };

            Assert.Equal(EErrorCode.INVALID_POLLING_RESPONSE_LEN_12, CTrace.Run(trace)[1].Status);
        }

        /// <summary>
        /// All three rows are Write Without Encryption Responses (code 09). Flag 1 00 reads OK and
        /// 01 reads NG. For a success, flag 2 is the "Success: " label followed by nothing, which
        /// is why that string ends in a space.
        /// </summary>
        [Theory]
        [InlineData("B2 4D 0C 09 01 2E 4C 7A 8B 9C 0D 1E 00 00 9C FA", "Status Flag 1: 00 OK", "Status Flag 2: 00 Success: ")]
        [InlineData("B2 4D 0C 09 01 2E 4C 7A 8B 9C 0D 1E 01 A5 4A 84", "Status Flag 1: 01 NG", "Status Flag 2: A5 Failure: Incorrect Access")]
        [InlineData("B2 4D 0C 09 01 2E 4C 7A 8B 9C 0D 1E 01 FF B1 3B", "Status Flag 1: 01 NG", "Status Flag 2: FF Failure: Unknown Error")]
        public void DecodeStatusFlag2_NamesTheError(string hex, string flag1, string flag2)
        {
            var values = CTrace.Values(DecodeOne(hex, "CARD").ValueNode);

            Assert.Contains(flag1, values);
            Assert.Contains(flag2, values);
        }

        /// <summary>
        /// LEN 0x13 (19) = LEN 1 + code 1 + eight bytes + service count 1 + service code 0B 00 +
        /// block count 02 + block list 5. The first block starts with 80, which has bit 7 set, so
        /// it takes two bytes (80 00). The second starts with 00, so it takes three (00 01 00).
        /// </summary>
        [Fact]
        public void Add2Or3BlockListNode_ReadsTwoBytesWhenBit7IsSetAndThreeOtherwise()
        {
            CEvent decoded = DecodeOne("B2 4D 13 06 01 2E 4C 7A 8B 9C 0D 1E 01 0B 00 02 80 00 00 01 00 E5 BC");

            // Children[1] is the command node, right after the LEN node at index 0.
            var blockList = decoded.ValueNode.Children[1].Children.Single(node => node.Value == "Block List");
            Assert.Equal(new[] { "80 00", "00 01 00" }, blockList.Children.Select(node => node.Value));
            Assert.Equal(EErrorCode.NO_ERROR, decoded.Status);
        }

        /// <summary>
        /// The two bytes after the eight-byte field set the index: 00 00 in the first row and 01 00
        /// in the second. Only the first row's response has the extra 00 00 that the decoder shows
        /// as an Area Code.
        /// </summary>
        [Theory]
        [InlineData("B2 4D 0C 0A 01 2E 4C 7A 8B 9C 0D 1E 00 00 E4 00", "B2 4D 0E 0B 01 2E 4C 7A 8B 9C 0D 1E 00 00 09 10 C7 7E",
            new[] { "Area Code: 00 00", "Service Index: 09 10" })]
        [InlineData("B2 4D 0C 0A 01 2E 4C 7A 8B 9C 0D 1E 01 00 D7 31", "B2 4D 0C 0B 01 2E 4C 7A 8B 9C 0D 1E 09 10 94 E0",
            new[] { "Service Index: 09 10" })]
        public void DecodeSearchServiceCodeResponse_GivesTheAreaCodeAfterIndexZero(string command, string response, string[] expected)
        {
            var trace = new[] { CTrace.Frame(1000, "READER", command), CTrace.Frame(5000, "CARD", response) };

            // Skip(1) passes over the response node's first child, so only the nodes that follow
            // it are compared.
            var responseNode = CTrace.Run(trace)[1].ValueNode.Children[1];
            Assert.Equal(expected, responseNode.Children.Skip(1).Select(node => node.Value));
        }

        /// <summary>
        /// The second sync byte is 4E instead of 4D. The decoder must return nothing for such a
        /// frame rather than an error event.
        /// </summary>
        [Fact]
        public void DecodeFrame_LeavesAFrameWithoutSyncCode()
        {
            Assert.Empty(CTrace.Run(new[] { CTrace.Frame(1000, "READER", "B2 4E 06 00 FF FF 00 00 09 21") }));
        }
    }
}
