/*
 * Extends the ISO 14443 analysis arguments with a sequence start date, end date and pattern count,
 * which the FeliCa timing analysis uses to measure the bit rate.
 */
using System.Collections.Generic;
using DecodeUtils.Events;
using DecoderISO14443_3;

namespace DecoderFeliCa
{
    [System.Serializable]
    public class AnalyzeFeliCaArgs : CAnalyzeISOArgs
    {
        public AnalyzeFeliCaArgs(List<CEventBase> modulationList, List<CEventBase> fsDetectList, List<CEventBase> phaseList)
            : base(modulationList, fsDetectList, phaseList)
        {
        }

        public double StartSequenceDate { get; set; }

        public double EndSequenceDate { get; set; }

        public int NbPatternsD{ get; set; }
    }
}
