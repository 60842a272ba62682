// Stand-in for the analyzer's decoding framework (assembly DecoderContactLess): the analyzer cannot be had, so this
// holds just the base of its contactless decoders as the FeliCa decoder calls it, and the one way in for the host.
using System.Collections.Generic;
using DecodeUtils;
using DecodeUtils.Enums;
using DecodeUtils.Events;

namespace DecoderContactLess
{
    /// <summary>
    /// (host) What the capture device saw.
    /// </summary>
    public enum ECaptureEvent
    {
        Modulation,
        FieldStrength,
        Phase,
        FieldReset,
        Frame
    }

    /// <summary>
    /// Base of the contactless decoders: keeps what the capture device saw and hands the decoded events on.
    /// </summary>
    public abstract class CDecoderContactLess
    {
        protected CEvent m_constructedEvent;
        protected CEventType m_previousEvent;
        protected bool m_resetHappened;
        protected double m_resetDate;
        protected double m_resetDateEnd;
        protected List<CEventBase> m_modulationList = new List<CEventBase>();
        protected List<CEventBase> m_fsDetectList = new List<CEventBase>();
        protected List<CEventBase> m_phaseList = new List<CEventBase>();
        protected string m_moduleIdentifier = string.Empty;

        public EProtocol DecoderProtocol { get; set; }

        public bool TimingAnalysisAvailable { get; set; }

        public bool StatsEnabled { get; set; }

        public CMimeviaDevice SourceDevice { get; set; }

        public bool CardEmulation { get; set; }

        /// <summary>
        /// (host) The decoded events and the mute events, in the order they were handed on.
        /// </summary>
        public List<CEvent> Outputs { get; } = new List<CEvent>();

        /// <summary>
        /// Init the decoder before each new card.
        /// </summary>
        public virtual void Init()
        {
            m_constructedEvent = null;
            m_previousEvent = null;
        }

        protected abstract CEvent DecodeFrame();

        protected virtual CEvent FlushAfterReset()
        {
            return null;
        }

        public virtual List<string> GetReaderFrames()
        {
            return new List<string>();
        }

        public virtual List<string> GetCardFrames()
        {
            return new List<string>();
        }

        /// <summary>
        /// (host) Takes what the capture device saw, in date order; a field reset's end date is its EventDateEnd.
        /// </summary>
        public void OnCaptureEvent(ECaptureEvent kind, CEvent captured)
        {
            switch (kind)
            {
                case ECaptureEvent.Modulation:
                    m_modulationList.Add(captured);
                    break;
                case ECaptureEvent.FieldStrength:
                    m_fsDetectList.Add(captured);
                    break;
                case ECaptureEvent.Phase:
                    m_phaseList.Add(captured);
                    break;
                case ECaptureEvent.FieldReset:
                    m_resetHappened = true;
                    m_resetDate = captured.EventDate;
                    m_resetDateEnd = captured.EventDateEnd;
                    SendToOutputs(FlushAfterReset());
                    Init();
                    break;
                case ECaptureEvent.Frame:
                    m_constructedEvent = captured;
                    SendToOutputs(DecodeFrame());
                    m_constructedEvent = null;
                    break;
            }
        }

        /// <summary>
        /// Hands the host a mute event: the card stayed silent.
        /// </summary>
        protected void SendMuteEventToOutputs(double date)
        {
            var mute = new CEvent
            {
                EventDate = date,
                EventDateEnd = date,
                Direction = ESender.CARD,
                EventProtocol = DecoderProtocol,
                EventType = new CEventType { EventType = "Mute" }
            };
            mute.ValueNode.Value = mute.EventType.EventType;
            Outputs.Add(mute);
        }

        private void SendToOutputs(CEvent decoded)
        {
            if (decoded != null)
            {
                m_previousEvent = decoded.EventType;
                Outputs.Add(decoded);
            }
        }
    }

    /// <summary>
    /// Who is who in a contactless exchange.
    /// </summary>
    public static class EventTechnology
    {
        public static bool IsCard(ESender sender)
        {
            return sender == ESender.CARD;
        }
    }

    /// <summary>
    /// Arguments of a timing analysis.
    /// </summary>
    public class CAnalyseTimingsArgs
    {
        public bool CardEmulation { get; set; }
    }
}
