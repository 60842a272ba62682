// Stand-in for the analyzer's decoding framework (assembly DecodeUtils, namespace DecodeUtils.Events): the analyzer
// cannot be had, so this holds just the members of its events that the FeliCa decoder calls.
using DecodeUtils.Enums;

namespace DecodeUtils.Events
{
    /// <summary>
    /// Anything the capture device saw, at a date.
    /// </summary>
    public class CEventBase
    {
        public double EventDate { get; set; }

        /// <summary>
        /// True for the reader (the terminal).
        /// </summary>
        public static bool IsTerminal(ESender sender)
        {
            return sender == ESender.READER;
        }
    }

    /// <summary>
    /// A frame, or a decoded event handed to the outputs.
    /// </summary>
    public class CEvent : CEventBase
    {
        public ESender Direction { get; set; }

        public EProtocol EventProtocol { get; set; }

        public byte[] ValueBytes { get; set; } = new byte[0];

        public int NBBytes
        {
            get { return ValueBytes.Length; }
        }

        public double EventDateEnd { get; set; }

        public CConfigurationFlags.EEventDateUnit DateUnit { get; set; }

        /// <summary>
        /// Root of the decoded tree.
        /// </summary>
        public CEventNode ValueNode { get; set; } = new CEventNode(string.Empty);

        public EErrorCode Status { get; set; }

        public CEventType EventType { get; set; }

        public CEventTiming EventTiming { get; set; }

        public bool IsTerminal()
        {
            return IsTerminal(Direction);
        }

        /// <summary>
        /// Adds a node per timing of the event, with its duration.
        /// </summary>
        public void AddTimingNode()
        {
            if (EventTiming == null)
            {
                return;
            }
            foreach (CEventTimingDetail detail in EventTiming.TimingsDetails.Values)
            {
                ValueNode.AddChild(detail.TimingName + " = " + (detail.TimingEndValue - detail.TimingStartValue) + " ns", 0);
            }
        }
    }
}
