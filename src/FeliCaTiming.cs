using System.Collections.Generic;
using DecodeUtils.Events;

namespace DecoderFeliCa
{
    /// <summary>
    /// FeliCa timings: their kinds, and the start of sequence (the preamble) of a frame.
    /// </summary>
    public static class FeliCaTiming
    {
        /// <summary>
        /// Kinds of FeliCa timing.
        /// </summary>
        public enum ETimingFeliCa
        {
            Tr0,
            Tr0Pcd,
            Tr1,
            Tr1Pcd,
            FdtCard,
            FdtReader,
            CardProcessingTime,
            ReaderProcessingTime,
            PollToPoll,
            CardResponseTime
        }

        /// <summary>
        /// Finds the preamble patterns of a frame: the slots from the frame's start to its first phase change (the sync code).
        /// </summary>
        /// <returns>the dates of the first and last patterns and the number of patterns between them, null when none</returns>
        public static SoSDates CheckSoS(CEvent frame, List<CEventBase> slotList, List<CEventBase> phaseList)
        {
            // The sync code is the first phase change strictly after the frame's start and no
            // later than its end. A phase change exactly at the frame's start is not taken.
            CEventBase syncCode = phaseList.Find(phase => phase.EventDate > frame.EventDate && phase.EventDate <= frame.EventDateEnd);
            // With no sync code, every slot up to the frame's end counts as preamble.
            double preambleEnd = (syncCode != null) ? syncCode.EventDate : frame.EventDateEnd;
            // Slots at the frame's start are kept, and a slot at the sync code's date is not. The
            // first and last are taken in list order, so slotList must be sorted by date.
            List<CEventBase> patterns = slotList.FindAll(slot => slot.EventDate >= frame.EventDate && slot.EventDate < preambleEnd);
            // The count is of the gaps between the first and last pattern, so at least two are
            // needed. For example, slots at 0, 10 and 20 give a start of 0, an end of 20 and a
            // count of 2.
            if (patterns.Count < 2)
            {
                return null;
            }
            return new SoSDates(patterns[0].EventDate, patterns[patterns.Count - 1].EventDate, patterns.Count - 1);
        }
    }
}
