/*
 * Measures FeliCa frame timings and the bit rate of each decoded frame. A reader frame closes the
 * timings the previous frame left open and opens card processing time and Tr0; a card frame closes
 * those and opens reader processing time and Tr0Pcd. Open timings sit in the inherited
 * CurrentTimingEvent, keyed by factory labels, and are cloned out and cleared when closed. Dates
 * come from the modulation list (FS-detect list on ACR122) and the phase list, and each search
 * trims consumed entries from their front, so calls must follow frame order.
 */
using System;
using DecodeUtils;
using DecodeUtils.Enums;
using DecodeUtils.Events;
using DecoderContactLess;
using DecoderISO14443_3;

namespace DecoderFeliCa
{
    public class AnalyzeTimingsFeliCa : CAnalyzeTimingsIso14443
    {
        /// <summary>
        /// Supplies the timing labels, which depend on the current event and the previous event
        /// type, and creates the empty timing containers.
        /// </summary>
        private readonly FeliCaTimingFactory _factory;

        public AnalyzeTimingsFeliCa(FeliCaTimingFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Returns the timings closed by this frame, or null when none were pending, the arguments
        /// are not AnalyzeFeliCaArgs or the protocol is not FeliCa; dataRate gets the measured
        /// divisor, even if zero or negative, or stays 64 on ACR122 and on those early returns.
        /// </summary>
        public override CEventTiming AnalyzeTimings(CEvent constructedEvent, CAnalyseTimingsArgs args, string moduleId, out int dataRate)
        {
            CEventTiming timingResult = null;
            CEventNode bitRateEventNode = null;
            dataRate = 64; //In case of wake up the bit rate is fc/64. After the first message a bit rate negociation process can be applied (normally 0x44 cmd).

            AnalyzeFeliCaArgs castArgs = args as AnalyzeFeliCaArgs;
            if (constructedEvent == null || castArgs == null)
            {
                return null;
            }

            // Any other protocol drops the pending timings, so the next FeliCa frame starts with
            // none open.
            if (constructedEvent.EventProtocol != EProtocol.FELICA && constructedEvent.EventProtocol != EProtocol.FELICA_212kbps)
            {
                CurrentTimingEvent = null;
                return null;
            }

            // These fields are refreshed from the arguments on every frame because the helper
            // methods below read them instead of taking parameters.
            CurrentEventType = constructedEvent.EventType;
            ModulationList = castArgs.ModulationList;
            IsCardEmulation = args.CardEmulation;
            PhaseList = castArgs.PhaseList;
            double startPreambleDate = castArgs.StartSequenceDate;
            double endPreambleDate = castArgs.EndSequenceDate;
            FsDetectList = castArgs.FsDetectList;
            var nbPatternsD = castArgs.NbPatternsD;

            // On ACR122 no bit rate is measured, so dataRate keeps 64 and no bit rate node is
            // added.
            if (MimeviaDevice.MimeviaDeviceType != EMimeviaDeviceType.ACR122)
            {
                dataRate = CalculateBitRate(constructedEvent.DateUnit, startPreambleDate, endPreambleDate, nbPatternsD);
                // A non-positive result gives no node but is still passed to GetBitRateRange,
                // which maps it to FC_DIV_128.
                if (dataRate > 0)
                {
                    bitRateEventNode = CreateBitRateNode(constructedEvent.Direction, dataRate);
                }
            }

            // Frames for which IsTerminal holds take the reader-side path, which also gets the
            // preamble start; all others take the card-side path.
            if (constructedEvent.IsTerminal())
            {
                timingResult = AnalyzePcdTiming(constructedEvent, startPreambleDate);
            }
            else
            {
                timingResult = AnalyzePiccTiming(constructedEvent);
            }
            if (timingResult != null)
            {
                timingResult.Finalyse();
            }
            // Analyze runs even when timingResult is null, and the bit rate node is attached only
            // after it has run.
            Analyze(timingResult, constructedEvent, GetBitRateRange(dataRate));
            if (bitRateEventNode != null)
            {
                constructedEvent.ValueNode.AddChild(bitRateEventNode);
            }
            // Stored only now: every helper above reads PreviousSender and PreviousEventType as
            // the values of the frame before this one, both for labels and for choosing the
            // reader-to-reader or card-to-reader path.
            PreviousSender = constructedEvent.Direction;
            PreviousEventType = constructedEvent.EventType;
            return timingResult;
        }

        /// <summary>
        /// If the previous frame also came from the reader, or there was none, the open card-side
        /// timings become reader-to-reader timings; otherwise the card-to-reader timings are
        /// closed. Either way, card processing time and Tr0 are then opened for the reply to this
        /// frame.
        /// </summary>
        protected virtual CEventTiming AnalyzePcdTiming(CEvent constructedEvent, double startPreambleDate)
        {
            double startCardDate = 0;
            CEventTiming timingResult = null;

            CleanNotFinishedTimings(false, LastResetDateEnd, constructedEvent);
            if (CEventBase.IsTerminal(PreviousSender) ||
                    PreviousSender == ESender.UNKNOWN)
            {
                timingResult = TimingReaderToReader(constructedEvent, startPreambleDate, out startCardDate);
            }
            else if (CurrentTimingEvent != null)
            {
                timingResult = TimingCardToReader(constructedEvent, startPreambleDate, out startCardDate);
            }
            // startCardDate is the end of the closed reader processing time, or 0, in which case
            // the new timings search the modulation list for their start.
            StartCardTime(constructedEvent, startCardDate);

            return timingResult;
        }

        protected virtual void StartCardTime(CEvent constructedEvent, double startCardDate)
        {
            var processingTime = NewListenerProcessingTime(constructedEvent, startCardDate);
            NewTr0(constructedEvent, processingTime.TimingStartValue);
        }

        /// <summary>
        /// Two reader frames in a row mean no card answer came between them: the open Tr0 becomes
        /// the poll-to-poll time and the open card processing time is relabelled as reader
        /// processing time, both ending around this frame.
        /// </summary>
        protected virtual CEventTiming TimingReaderToReader(CEvent constructedEvent, double startPreambleDate, out double startCardDate)
        {
            CEventTiming timingResult = null;
            bool isNotEmpty = false;

            CEventTimingDetail tr0 = TransformTr0InReaderToReader(constructedEvent);
            if (tr0 != null)
            {
                isNotEmpty = true;
            }

            CEventTimingDetail readerProcessing = TransformCardProcessingInReaderProcessing(constructedEvent);
            if (readerProcessing != null)
            {
                isNotEmpty = true;
            }

            // The pending set is handed out only if at least one of the two was found; otherwise
            // CurrentTimingEvent stays as it was and the old set is kept.
            if (isNotEmpty)
            {
                // The clone is returned and the pending set cleared, so later frames open fresh
                // timings.
                timingResult = CurrentTimingEvent.Clone();
                CurrentTimingEvent = null;
            }

            startCardDate = 0;
            if (readerProcessing != null)
            {
                startCardDate = readerProcessing.TimingEndValue;
            }

            return timingResult;
        }

        /// <summary>
        /// Requires a non-null CurrentTimingEvent, which the caller checks. Closes reader
        /// processing time at this frame's start and Tr0Pcd at the preamble start, then, off
        /// ACR122, adds Tr1Pcd from the next phase event and FdtReader spanning both.
        /// </summary>
        protected virtual CEventTiming TimingCardToReader(CEvent constructedEvent, double startPreambleDate, out double startCardDate)
        {
            CEventTiming timingResult = null;
            bool isNotEmpty = false;

            CEventTimingDetail readerProcessing = AddEndReaderProcessingTime(constructedEvent);
            if (readerProcessing != null)
            {
                isNotEmpty = true;
            }

            CEventTimingDetail tr0Reader = AddEndTr0Reader(constructedEvent, startPreambleDate);
            if (tr0Reader != null)
            {
                isNotEmpty = true;
            }

            if (MimeviaDevice.MimeviaDeviceType != EMimeviaDeviceType.ACR122)
            {
                CEventTimingDetail tr1Reader = AddTr1Reader(tr0Reader, constructedEvent);
                AddFdtReader(tr0Reader, tr1Reader, constructedEvent);
            }

            if (isNotEmpty)
            {
                timingResult = CurrentTimingEvent.Clone();
                CurrentTimingEvent = null;
            }

            startCardDate = 0;
            if (readerProcessing != null)
            {
                startCardDate = readerProcessing.TimingEndValue;
            }
            return timingResult;
        }

        protected CEventTimingDetail NewTr0(CEvent constructedEvent, double startDate)
        {
            var timing = new CEventTimingDetail(_factory.GetLabel(FeliCaTiming.ETimingFeliCa.Tr0, constructedEvent, PreviousEventType));
            NewPollerToListenerTiming(constructedEvent, timing, startDate);
            return timing;
        }

        /// <summary>
        /// The start is startDate, or, when it is 0 or negative, the modulation search around the
        /// frame end; the pending set is created if needed and an entry of the same name is
        /// overwritten.
        /// </summary>
        protected void NewPollerToListenerTiming(CEvent constructedEvent, CEventTimingDetail detail, double startDate)
        {
            detail.TimingStartValue = (startDate > 0 ? startDate : FindStartDateFeliCa(constructedEvent));
            if (CurrentTimingEvent == null)
            {
                CurrentTimingEvent = _factory.CreateNewEventTiming(constructedEvent.DateUnit);
            }

            if (CurrentTimingEvent.TimingsDetails.ContainsKey(detail.TimingName))
            {
                CurrentTimingEvent.TimingsDetails[detail.TimingName] = detail;
            }
            else
            {
                CurrentTimingEvent.TimingsDetails.Add(detail.TimingName, detail);
            }
        }

        /// <summary>
        /// Keys are timing names, so renaming means removing the entry and adding it again under
        /// the new label; the end becomes the start of this frame.
        /// </summary>
        protected CEventTimingDetail TransformCardProcessingInReaderProcessing(CEvent constructedEvent)
        {
            string cardProcessingTimeLabel = _factory.GetLabel(FeliCaTiming.ETimingFeliCa.CardProcessingTime, constructedEvent, PreviousEventType);
            if (CurrentTimingEvent == null || !CurrentTimingEvent.TimingsDetails.ContainsKey(cardProcessingTimeLabel))
            {
                return null;
            }

            CEventTimingDetail detail = CurrentTimingEvent.TimingsDetails[cardProcessingTimeLabel];
            CurrentTimingEvent.TimingsDetails.Remove(cardProcessingTimeLabel);
            detail.TimingName = _factory.GetLabel(FeliCaTiming.ETimingFeliCa.ReaderProcessingTime, constructedEvent, PreviousEventType);
            detail.TimingEndValue = FindStartDateFeliCa(constructedEvent);
            CurrentTimingEvent.TimingsDetails.Add(detail.TimingName, detail);
            return detail;
        }

        /// <summary>
        /// The end of the poll-to-poll time is the first modulation after its start, without the
        /// four-pattern check used for card frames.
        /// </summary>
        protected CEventTimingDetail TransformTr0InReaderToReader(CEvent constructedEvent)
        {
            string tr0Label = _factory.GetLabel(FeliCaTiming.ETimingFeliCa.Tr0, constructedEvent, PreviousEventType);
            if (CurrentTimingEvent == null || !CurrentTimingEvent.TimingsDetails.ContainsKey(tr0Label))
            {
                return null;
            }

            CEventTimingDetail detail = CurrentTimingEvent.TimingsDetails[tr0Label];
            CurrentTimingEvent.TimingsDetails.Remove(tr0Label);
            detail.TimingName = _factory.GetLabel(FeliCaTiming.ETimingFeliCa.PollToPoll, constructedEvent, PreviousEventType);
            detail.TimingEndValue = FindEndDateFeliCa(detail.TimingStartValue, false);
            CurrentTimingEvent.TimingsDetails.Add(detail.TimingName, detail);
            return detail;
        }

        /// <summary>
        /// Closes Tr0 with the card pattern check, adds Tr1, FdtCard and the response time off
        /// ACR122, ends card processing time at this frame and returns those timings. It then
        /// always opens reader processing time and Tr0Pcd for the reader's next frame, both
        /// starting at the modulation nearest this frame's end.
        /// </summary>
        protected virtual CEventTiming AnalyzePiccTiming(CEvent constructedEvent)
        {
            CEventTiming timingResult = null;

            if (CurrentTimingEvent != null)
            {
                CEventTimingDetail tr0 = AddEndTr0(constructedEvent);
                if (MimeviaDevice.MimeviaDeviceType != EMimeviaDeviceType.ACR122)
                {
                    CEventTimingDetail tr1 = AddTr1(tr0, constructedEvent);
                    AddFdtCard(tr0, tr1, constructedEvent);
                    AddCardResponseTime(constructedEvent, tr0, tr1);
                }

                AddEndCardProcessingTime(constructedEvent);

                timingResult = CurrentTimingEvent.Clone();
                CurrentTimingEvent = null;
            }

            CEventTimingDetail processingTime = NewPollerProcessingTime(constructedEvent, 0);
            NewTr0_POLL(constructedEvent, processingTime.TimingStartValue);
            return timingResult;
        }

        /// <summary>
        /// Dereferences CurrentTimingEvent without a check, so the caller must ensure it is set;
        /// the end uses the same search as a frame start.
        /// </summary>
        protected CEventTimingDetail AddEndReaderProcessingTime(CEvent constructedEvent)
        {
            string readerProcessingTimeLabel = _factory.GetLabel(FeliCaTiming.ETimingFeliCa.ReaderProcessingTime, constructedEvent, PreviousEventType);
            if (!CurrentTimingEvent.TimingsDetails.ContainsKey(readerProcessingTimeLabel))
            {
                return null;
            }

            CEventTimingDetail timing = CurrentTimingEvent.TimingsDetails[readerProcessingTimeLabel];
            timing.TimingEndValue = FindStartDateFeliCa(constructedEvent);
            return timing;
        }

        /// <summary>
        /// The Tr0Pcd end is the preamble start taken from the arguments, not a list search.
        /// </summary>
        protected CEventTimingDetail AddEndTr0Reader(CEvent constructedEvent, double startPreambleDate)
        {
            string tr0Label = _factory.GetLabel(FeliCaTiming.ETimingFeliCa.Tr0Pcd, constructedEvent, PreviousEventType);
            if (!CurrentTimingEvent.TimingsDetails.ContainsKey(tr0Label))
            {
                return null;
            }

            CEventTimingDetail tr0Reader = CurrentTimingEvent.TimingsDetails[tr0Label];
            tr0Reader.TimingEndValue = startPreambleDate;
            return tr0Reader;
        }

        protected CEventTimingDetail AddEndCardProcessingTime(CEvent constructedEvent)
        {
            CEventTimingDetail processingTime = null;
            string processingTimeLabel = _factory.GetLabel(FeliCaTiming.ETimingFeliCa.CardProcessingTime, constructedEvent, PreviousEventType);
            if (CurrentTimingEvent != null && CurrentTimingEvent.TimingsDetails.ContainsKey(processingTimeLabel))
            {
                processingTime = CurrentTimingEvent.TimingsDetails[processingTimeLabel];
                processingTime.TimingEndValue = FindStartDateFeliCa(constructedEvent);
            }
            return processingTime;
        }

        /// <summary>
        /// The end must be followed by four gaps under 15000 each, so an isolated modulation after
        /// the start does not end Tr0.
        /// </summary>
        protected CEventTimingDetail AddEndTr0(CEvent constructedEvent)
        {
            CEventTimingDetail eventTiming = null;
            string tr0Label = _factory.GetLabel(FeliCaTiming.ETimingFeliCa.Tr0, constructedEvent, PreviousEventType);
            if (CurrentTimingEvent != null && CurrentTimingEvent.TimingsDetails.ContainsKey(tr0Label))
            {
                eventTiming = CurrentTimingEvent.TimingsDetails[tr0Label];
                eventTiming.TimingEndValue = FindEndDateFeliCa(eventTiming.TimingStartValue, true);
            }
            return eventTiming;
        }

        /// <summary>
        /// Tr1 runs from the Tr0 end to the first phase event, in list order, lying strictly
        /// between that end and the end of this frame. Earlier phase events are dropped from the
        /// shared list, while the one found is kept for later searches.
        /// </summary>
        protected virtual CEventTimingDetail AddTr1(CEventTimingDetail tr0, CEvent constructedEvent)
        {
            if (tr0 == null || CurrentTimingEvent == null)
            {
                return null;
            }
            var phase = PhaseList.Find(currentPhase => currentPhase.EventDate > tr0.TimingEndValue && currentPhase.EventDate < constructedEvent.EventDateEnd);
            if (phase == null)
            {
                return null;
            }
            var timing = new CEventTimingDetail(_factory.GetLabel(FeliCaTiming.ETimingFeliCa.Tr1, constructedEvent, PreviousEventType))
            {
                TimingStartValue = tr0.TimingEndValue,
                TimingEndValue = phase.EventDate
            };
            PhaseList.RemoveAll(currentPhase => currentPhase.EventDate < phase.EventDate);
            CurrentTimingEvent.TimingsDetails.Add(timing.TimingName, timing);
            return timing;
        }

        /// <summary>
        /// Same as AddTr1 but without the upper bound at the frame end, so the phase event may lie
        /// after this frame.
        /// </summary>
        protected virtual CEventTimingDetail AddTr1Reader(CEventTimingDetail tr0, CEvent constructedEvent)
        {
            if (tr0 == null || CurrentTimingEvent == null)
            {
                return null;
            }
            var phase = PhaseList.Find(currentPhase => currentPhase.EventDate > tr0.TimingEndValue);
            if (phase == null)
            {
                return null;
            }
            var timing = new CEventTimingDetail(_factory.GetLabel(FeliCaTiming.ETimingFeliCa.Tr1Pcd, constructedEvent, PreviousEventType))
            {
                TimingStartValue = tr0.TimingEndValue,
                TimingEndValue = phase.EventDate
            };
            PhaseList.RemoveAll(currentPhase => currentPhase.EventDate < phase.EventDate);
            CurrentTimingEvent.TimingsDetails.Add(timing.TimingName, timing);
            return timing;
        }
	
        /// <summary>
        /// FdtCard spans from the Tr0 start to the Tr1 end, so both must exist.
        /// </summary>
        protected virtual CEventTimingDetail AddFdtCard(CEventTimingDetail tr0, CEventTimingDetail tr1, CEvent constructedEvent)
        {
            if (tr0 == null || tr1 == null || CurrentTimingEvent == null)
            {
                return null;
            }
            var timing = new CEventTimingDetail(_factory.GetLabel(FeliCaTiming.ETimingFeliCa.FdtCard, constructedEvent, PreviousEventType))
            {
                TimingStartValue = tr0.TimingStartValue,
                TimingEndValue = tr1.TimingEndValue
            };
            CurrentTimingEvent.TimingsDetails.Add(timing.TimingName, timing);
            return timing;
        }

        protected virtual CEventTimingDetail AddFdtReader(CEventTimingDetail tr0, CEventTimingDetail tr1, CEvent constructedEvent)
        {
            if (tr0 == null || tr1 == null || CurrentTimingEvent == null)
            {
                return null;
            }
            var timing = new CEventTimingDetail(_factory.GetLabel(FeliCaTiming.ETimingFeliCa.FdtReader, constructedEvent, PreviousEventType))
            {
                TimingStartValue = tr0.TimingStartValue,
                TimingEndValue = tr1.TimingEndValue
            };
            CurrentTimingEvent.TimingsDetails.Add(timing.TimingName, timing);
            return timing;
        }

        /// <summary>
        /// Applies only to frames of at least two bytes whose first byte is 0xb2 or 0x4d. The end
        /// is the twelfth phase event at or after the Tr1 end, or the last such one if there are
        /// fewer: with five qualifying events it ends at the fifth, and with none it stays 0.
        /// </summary>
        protected virtual void AddCardResponseTime(CEvent constructedEvent, CEventTimingDetail detailTr0, CEventTimingDetail detailTr1)
        {
            if (detailTr1 == null || detailTr0 == null || constructedEvent.NBBytes < 2 ||
                (constructedEvent.ValueBytes[0] != 0xb2 && constructedEvent.ValueBytes[0] != 0x4d)) // b2 : read, 4d : write
            {
                return;
            }
            double endDateSync = 0;
            int i = 0;
            // i counts every entry scanned and o only the qualifying ones; the loop stops once o
            // reaches 12.
            for (int o = 0; i < PhaseList.Count && o < 12; i++)
            {
                if (PhaseList[i].EventDate >= detailTr1.TimingEndValue)
                {
                    endDateSync = PhaseList[i].EventDate;
                    o++;
                }
            }

            var timing = new CEventTimingDetail(_factory.GetLabel(FeliCaTiming.ETimingFeliCa.CardResponseTime, constructedEvent, PreviousEventType))
            {
                TimingStartValue = detailTr0.TimingStartValue,
                TimingEndValue = endDateSync
            };
            // The shared phase list loses every event before the chosen end.
            PhaseList.RemoveAll(currentPhase => currentPhase.EventDate < endDateSync);
            CurrentTimingEvent.TimingsDetails.Add(timing.TimingName, timing);
        }

        /// <summary>
        /// Walks the list backwards. Each entry after the frame end overwrites the candidate,
        /// leaving the earliest such entry; the latest entry at or before the end then replaces it
        /// only if it is closer to the end by more than 10000. With end 100000, entries 95000 and
        /// 120000 give 95000 (5000 against 20000), while 95000 and 105000 give 105000.
        /// </summary>
        protected double FindStartDateFeliCa(CEvent constructedEvent)
        {
            var foundDateStart = 0D;
            int size = 0;
            var listToUse = MimeviaDevice.MimeviaDeviceType == EMimeviaDeviceType.ACR122 ? FsDetectList : ModulationList;
            if (listToUse != null && listToUse.Count > 0)
            {
                size = listToUse.Count - 1;
                for (; size >= 0; size--)
                {
                    if (listToUse[size].EventDate > constructedEvent.EventDateEnd)
                    {
                        foundDateStart = listToUse[size].EventDate;
                        continue;
                    }

                    if (Math.Abs(listToUse[size].EventDate - constructedEvent.EventDateEnd) < Math.Abs(foundDateStart - constructedEvent.EventDateEnd) &&
                            Math.Abs(foundDateStart - constructedEvent.EventDateEnd) - Math.Abs(listToUse[size].EventDate - constructedEvent.EventDateEnd) > 10000)
                    {
                        foundDateStart = listToUse[size].EventDate;
                    }
                    break;
                }
            }

            // Entries before the stopping index are dropped; size ends at -1 when every entry lies
            // after the frame end, and at 0 nothing is removed either.
            if (size > 0 && listToUse != null)
            {
                listToUse.RemoveRange(0, size);
            }

            return foundDateStart;
        }

        /// <summary>
        /// Walks forward to entries after timingStartDate. For a reader the first one is the end;
        /// for a card it must have four successors, each within 15000 of its predecessor. With
        /// start 0 and entries 100, 50000, 60000, 70000, 80000, 90000, the card search rejects 100
        /// (gap 49900) and returns 50000. Returns 0 when nothing qualifies.
        /// </summary>
        protected double FindEndDateFeliCa(double timingStartDate, bool isCard)
        {
            var foundDateEnd = 0D;
            int i = 0;
            var listToUse = MimeviaDevice.MimeviaDeviceType == EMimeviaDeviceType.ACR122 ? FsDetectList : ModulationList;
            if (listToUse != null && listToUse.Count > 0)
            {
                for (i = 0; i < listToUse.Count; i++)
                {
                    if (listToUse[i].EventDate <= timingStartDate)
                    {
                        continue;
                    }

                    bool ok = false;
                    if (isCard)
                    {
                        if (listToUse.Count > i + 4)
                        {
                            int nbPatternsShorterThan15 = 0;
                            for (int j = 1; j <= 4; j++)
                            {
                                if ((listToUse[i + j].EventDate - listToUse[i + j - 1].EventDate) < 15000)
                                {
                                    nbPatternsShorterThan15++;
                                }
                            }
                            ok = (nbPatternsShorterThan15 == 4);
                        }
                    }
                    else
                    {
                        ok = true;
                    }

                    if (ok)
                    {
                        foundDateEnd = listToUse[i].EventDate;
                        break;
                    }
                }
            }

            // Removes the first i-1 entries, keeping the one just before the found entry; when
            // nothing was found i equals the count and only the last entry remains.
            if (i > 0 && listToUse != null)
            {
                listToUse.RemoveRange(0, i - 1);
            }

            return foundDateEnd;
        }

        /// <summary>
        /// Returns whichever is closer to the frame end, the latest entry at or before it or the
        /// earliest after it, with a tie going to the later one; unlike FindStartDateFeliCa there
        /// is no 10000 margin. Earlier entries are consumed the same way.
        /// </summary>
        private double FindLastModulation(CEvent constructedEvent)
        {
            var foundDate = 0D;
            int size = 0;
            var listToUse = MimeviaDevice.MimeviaDeviceType == EMimeviaDeviceType.ACR122 ? FsDetectList : ModulationList;
            if (listToUse != null && listToUse.Count > 0)
            {
                size = listToUse.Count - 1;
                for (; size >= 0; size--)
                {
                    if (listToUse[size].EventDate > constructedEvent.EventDateEnd)
                    {
                        foundDate = listToUse[size].EventDate;
                        continue;
                    }

                    if (Math.Abs(listToUse[size].EventDate - constructedEvent.EventDateEnd) < Math.Abs(foundDate - constructedEvent.EventDateEnd))
                    {
                        foundDate = listToUse[size].EventDate;
                    }
                    break;
                }
            }

            if (size > 0 && listToUse != null)
            {
                listToUse.RemoveRange(0, size);
            }

            return foundDate;
        }

        /// <summary>
        /// A new pending set is created when none exists or the previous frame came from a card. An
        /// existing reader processing entry is kept, and then the returned detail is not the stored
        /// one, though its start still feeds Tr0Pcd.
        /// </summary>
        protected CEventTimingDetail NewPollerProcessingTime(CEvent constructedEvent, double startDate)
        {
            var detail = new CEventTimingDetail(_factory.GetLabel(FeliCaTiming.ETimingFeliCa.ReaderProcessingTime, constructedEvent, PreviousEventType))
            {
                TimingStartValue = (startDate > 0 ? startDate : FindLastModulation(constructedEvent))
            };
            if (CurrentTimingEvent == null || EventTechnology.IsCard(PreviousSender))
            {
                CurrentTimingEvent = _factory.CreateNewEventTiming(constructedEvent.DateUnit);
            }

            if (!CurrentTimingEvent.TimingsDetails.ContainsKey(detail.TimingName))
            {
                CurrentTimingEvent.TimingsDetails.Add(detail.TimingName, detail);
            }
            return detail;
        }

        /// <summary>
        /// If the pending set already holds a card processing time, it is replaced by a fresh set,
        /// so every unclosed timing of the earlier exchange is dropped at once.
        /// </summary>
        protected CEventTimingDetail NewListenerProcessingTime(CEvent constructedEvent, double startDate)
        {
            var detail = new CEventTimingDetail(_factory.GetLabel(FeliCaTiming.ETimingFeliCa.CardProcessingTime, constructedEvent, PreviousEventType))
            {
                TimingStartValue = (startDate > 0 ? startDate : FindStartDateFeliCa(constructedEvent))
            };
            if (CurrentTimingEvent == null || CurrentTimingEvent.TimingsDetails.ContainsKey(detail.TimingName))
            {
                CurrentTimingEvent = _factory.CreateNewEventTiming(constructedEvent.DateUnit);
            }

            if (!CurrentTimingEvent.TimingsDetails.ContainsKey(detail.TimingName))
            {
                CurrentTimingEvent.TimingsDetails.Add(detail.TimingName, detail);
            }
            return detail;
        }

        /// <summary>
        /// Tr0Pcd starts at startDate, or at the modulation nearest the frame end when startDate is
        /// 0; an existing Tr0Pcd is overwritten.
        /// </summary>
        protected CEventTimingDetail NewTr0_POLL(CEvent constructedEvent, double startDate)
        {
            var timing = new CEventTimingDetail(_factory.GetLabel(FeliCaTiming.ETimingFeliCa.Tr0Pcd, constructedEvent, PreviousEventType))
            {
                TimingStartValue = (startDate > 0 ? startDate : FindLastModulation(constructedEvent))
            };
            if (CurrentTimingEvent == null)
            {
                CurrentTimingEvent = _factory.CreateNewEventTiming(constructedEvent.DateUnit);
            }

            if (CurrentTimingEvent.TimingsDetails.ContainsKey(timing.TimingName))
            {
                CurrentTimingEvent.TimingsDetails[timing.TimingName] = timing;
            }
            else
            {
                CurrentTimingEvent.TimingsDetails.Add(timing.TimingName, timing);
            }
            return timing;
        }

        /// <summary>
        /// The node is flagged as an error unless the divisor is within one of 64 or of 32: 64 and
        /// 33 pass, while 40 and 128 are flagged.
        /// </summary>
        protected CEventNode CreateBitRateNode(ESender sender, long bitRateMeasured)
        {
            var node = new CEventNode("Bit rate measured = fc/" + bitRateMeasured);
            if (bitRateMeasured < 63 || bitRateMeasured > 65)
            {
                if (bitRateMeasured < 31 || bitRateMeasured > 33)
                {
                    node.EventNodeStatus = new CEventNodeStatus(CEventNodeStatus.ENodeStatusBase.CommonError);
                    node.EventNodeStatus.StatusDescription += " Bit rate expected was fc/64 or fc/32";
                }
            }
            return node;
        }

        /// <summary>
        /// The inclusive bands 118 to 138, 54 to 74, 27 to 37 and 11 to 21 do not overlap, so at
        /// most one test matches; any other value, including 0 or a negative result, falls back to
        /// FC_DIV_128. For example 70 gives FC_DIV_64 and 45 gives FC_DIV_128.
        /// </summary>
        private EBitRate GetBitRateRange(int bitRateMeasured)
        {
            EBitRate bitRate = EBitRate.FC_DIV_128;
            if (IsNearBy(bitRateMeasured, 128, 10))
            {
                bitRate = EBitRate.FC_DIV_128;
            }
            if (IsNearBy(bitRateMeasured, 64, 10))
            {
                bitRate = EBitRate.FC_DIV_64;
            }
            if (IsNearBy(bitRateMeasured, 32, 5))
            {
                bitRate = EBitRate.FC_DIV_32;
            }
            if (IsNearBy(bitRateMeasured, 16, 5))
            {
                bitRate = EBitRate.FC_DIV_16;
            }
            return bitRate;
        }

        /// <summary>
        /// Divides the preamble span by nbPatternsD to get the duration of one pattern, scales it
        /// by Frequency / 1000 and rounds to the divisor N of fc/N. A span of 37760 over 8 patterns
        /// with Frequency 13.56 gives 4720 × 13.56 / 1000 ≈ 64.
        /// </summary>
        private int CalculateBitRate(CConfigurationFlags.EEventDateUnit dateUnit, double startPreambleDate, double endPreambleDateEnd, int nbPatternsD)
        {
            int bitRate;
            if (dateUnit == CConfigurationFlags.EEventDateUnit.NanoSecond)
            {
                bitRate = (int)Math.Round((((endPreambleDateEnd - startPreambleDate) / nbPatternsD) * Frequency / 1000), 0);
            }
            else
            {
                bitRate = (int) Math.Round((((endPreambleDateEnd - startPreambleDate) / nbPatternsD) / (1 / Frequency) / 1000), 0);
            }
            return bitRate;
        }

        /// <summary>
        /// Bounds are inclusive: with tolerance 10, both 54 and 74 count as near 64.
        /// </summary>
        private bool IsNearBy(int value, int nearby, int tolerance)
        {
            if(IsBetween(value, nearby - tolerance, nearby + tolerance))
                return true;
            return false;
        }

        private bool IsBetween(int value, int min, int max)
        {
            if (value >= min && value <= max)
                return true;
            return false;
        }

        /// <summary>
        /// Empty here; being virtual, it lets a derived class examine each frame's timings,
        /// possibly null, together with the bit rate band.
        /// </summary>
        protected virtual void Analyze(CEventTiming timingToAnalyze, CEvent constructedEvent, EBitRate bitRate)
        {
        }
    }
}
