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
            switch (timing)
            {
                case FeliCaTiming.ETimingFeliCa.Tr0:
                    return "Tr0";
                case FeliCaTiming.ETimingFeliCa.Tr0Pcd:
                    return "Tr0 Reader";
                case FeliCaTiming.ETimingFeliCa.Tr1:
                    return "Tr1";
                case FeliCaTiming.ETimingFeliCa.Tr1Pcd:
                    return "Tr1 Reader";
                case FeliCaTiming.ETimingFeliCa.FdtCard:
                    return "FDT Card";
                case FeliCaTiming.ETimingFeliCa.FdtReader:
                    return "FDT Reader";
                case FeliCaTiming.ETimingFeliCa.CardProcessingTime:
                    return "Card Processing Time";
                case FeliCaTiming.ETimingFeliCa.ReaderProcessingTime:
                    return "Reader Processing Time";
                case FeliCaTiming.ETimingFeliCa.PollToPoll:
                    return "Poll to Poll";
                default:
                    return "Card Response Time";
            }
        }

        /// <summary>
        /// A new, empty timing container in the given date unit.
        /// </summary>
        public CEventTiming CreateNewEventTiming(CConfigurationFlags.EEventDateUnit dateUnit)
        {
            return new CEventTiming(dateUnit);
        }
    }
}
