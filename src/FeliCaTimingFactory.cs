using System.Collections.Generic;
using DecodeUtils;
using DecodeUtils.Events;

namespace DecoderFeliCa
{
    /// <summary>
    /// Names the FeliCa timings and makes their containers, for a capture device.
    /// </summary>
    public class FeliCaTimingFactory
    {
        /// <summary>
        /// Every ETimingFeliCa value needs an entry here, because the dictionary indexer in
        /// GetLabel throws KeyNotFoundException for a missing key.
        /// </summary>
        private static readonly Dictionary<FeliCaTiming.ETimingFeliCa, string> Labels = new Dictionary<FeliCaTiming.ETimingFeliCa, string>
        {
            { FeliCaTiming.ETimingFeliCa.Tr0, "Tr0" },
            { FeliCaTiming.ETimingFeliCa.Tr0Pcd, "Tr0 Reader" },
            { FeliCaTiming.ETimingFeliCa.Tr1, "Tr1" },
            { FeliCaTiming.ETimingFeliCa.Tr1Pcd, "Tr1 Reader" },
            { FeliCaTiming.ETimingFeliCa.FdtCard, "FDT Card" },
            { FeliCaTiming.ETimingFeliCa.FdtReader, "FDT Reader" },
            { FeliCaTiming.ETimingFeliCa.CardProcessingTime, "Card Processing Time" },
            { FeliCaTiming.ETimingFeliCa.ReaderProcessingTime, "Reader Processing Time" },
            { FeliCaTiming.ETimingFeliCa.PollToPoll, "Poll to Poll" },
            { FeliCaTiming.ETimingFeliCa.CardResponseTime, "Card Response Time" }
        };

        /// <summary>
        /// The timings bear the same names on every capture device.
        /// </summary>
        public FeliCaTimingFactory(EMimeviaDeviceType deviceType)
        {
        }

        /// <summary>
        /// Name of a timing: the same for the frame that opens it and for the frame that ends it.
        /// </summary>
        public string GetLabel(FeliCaTiming.ETimingFeliCa timing, CEvent constructedEvent, CEventType previousEventType)
        {
            // The event and the previous type are not read, so the label depends only on the
            // timing kind.
            return Labels[timing];
        }

        /// <summary>
        /// A new, empty timing container in the given date unit.
        /// </summary>
        public CEventTiming CreateNewEventTiming(CConfigurationFlags.EEventDateUnit dateUnit)
        {
            // Each call returns a separate container with no timings in it, so containers are
            // never shared between callers.
            return new CEventTiming(dateUnit);
        }
    }
}
