// Stand-in for the analyzer's decoding framework (assembly DecoderISO14443_3): the analyzer cannot be had, so this
// holds just the base of its timing analyses as the FeliCa decoder calls it.
using System.Collections.Generic;
using System.Linq;
using DecodeUtils;
using DecodeUtils.Enums;
using DecodeUtils.Events;
using DecoderContactLess;

namespace DecoderISO14443_3
{
    /// <summary>
    /// Arguments of a timing analysis: what the capture device saw besides the frames.
    /// </summary>
    public class CAnalyzeISOArgs : CAnalyseTimingsArgs
    {
        public CAnalyzeISOArgs(List<CEventBase> modulationList, List<CEventBase> fsDetectList, List<CEventBase> phaseList)
        {
            ModulationList = modulationList;
            FsDetectList = fsDetectList;
            PhaseList = phaseList;
        }

        public List<CEventBase> ModulationList { get; set; }

        public List<CEventBase> FsDetectList { get; set; }

        public List<CEventBase> PhaseList { get; set; }
    }

    /// <summary>
    /// Base of the timing analyses: the state kept from one frame to the next.
    /// </summary>
    public abstract class CAnalyzeTimingsIso14443
    {
        public abstract CEventTiming AnalyzeTimings(CEvent constructedEvent, CAnalyseTimingsArgs args, string moduleId, out int dataRate);

        /// <summary>
        /// The timings opened and not yet ended.
        /// </summary>
        public CEventTiming CurrentTimingEvent { get; set; }

        public CEventType CurrentEventType { get; set; }

        public CEventType PreviousEventType { get; set; }

        public ESender PreviousSender { get; set; } = ESender.UNKNOWN;

        public List<CEventBase> ModulationList { get; set; }

        public List<CEventBase> PhaseList { get; set; }

        public List<CEventBase> FsDetectList { get; set; }

        public bool IsCardEmulation { get; set; }

        public CMimeviaDevice MimeviaDevice { get; set; }

        public double LastResetDate { get; set; }

        public double LastResetDateEnd { get; set; }

        /// <summary>
        /// The carrier frequency fc, in MHz.
        /// </summary>
        public double Frequency { get; set; } = 13.56;

        /// <summary>
        /// Drops the open timings that a field reset cut (they began before the field came back), or all when cleanAll.
        /// </summary>
        public void CleanNotFinishedTimings(bool cleanAll, double lastResetDateEnd, CEvent constructedEvent)
        {
            if (CurrentTimingEvent == null)
            {
                return;
            }
            foreach (var name in CurrentTimingEvent.TimingsDetails.Values
                .Where(detail => cleanAll || detail.TimingStartValue < lastResetDateEnd).Select(detail => detail.TimingName).ToList())
            {
                CurrentTimingEvent.TimingsDetails.Remove(name);
            }
            if (CurrentTimingEvent.TimingsDetails.Count == 0)
            {
                CurrentTimingEvent = null;
            }
        }
    }
}
