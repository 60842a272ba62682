using System;
using System.Collections.Generic;
using System.Linq;

using DecodeUtils;
using DecodeUtils.Events;
using DecoderContactLess;

namespace DecoderFeliCa
{
    /// <summary>
    /// Decodes FeliCa frames laid out as sync code (2 bytes), LEN (1), command code (1), payload,
    /// then CRC (2). The header is therefore 4 bytes, and every command decoder starts reading at
    /// offset 4.
    /// </summary>
    public class CDecoderFelica : CDecoderContactLess
    {
        public const int NB_BYTES_SYNC_CODE = 2;
        public const int NB_BYTES_LEN = 1;
        public const int NB_BYTES_RESPONSE_CODE = 1;
        public const int NB_BYTES_MANUFACTURE_IDm = 8;
        public const int NB_BYTES_MANUFACTURE_PMm = 8;
        public const int NB_BYTES_MANUFACTURE_ID_BLOCK = 16;
        public const int NB_BYTES_CRC = 2;

        #region Members
        /// <summary>
        /// Both are set by a command and read by the response that follows, so they carry state
        /// from one frame to the next. Init does not reset them.
        /// </summary>
        private byte _pollingReserved = 0;
        private bool _sendAreaAndServiceCode = false;

        private AnalyzeTimingsFeliCa _analyzeTiming = null;
        private double _previousEventDate;
        private DecodeUtils.Enums.ESender _previousSender;
        #endregion

        #region Constructors
        public CDecoderFelica()
        {
            DecoderProtocol = DecodeUtils.Enums.EProtocol.FELICA;

            TimingAnalysisAvailable = true;
            StatsEnabled = true;
        }

        #endregion

        #region Init and Terminate
        /// <summary>
        /// Init the decoder before each new card
        /// </summary>
        public override void Init()
        {
            // With _previousEventDate at 0, any later reset date counts as lying after the
            // previous frame.
            base.Init();

            _previousEventDate = 0d;
            _previousSender = DecodeUtils.Enums.ESender.READER;
        }
        #endregion
        #region Accessors

        /// <summary>
        /// Transmission Block Length
        /// </summary>
        protected int DataLength
        {
            get;
            set;
        }

        /// <summary>
        /// Position of the next data to decode
        /// </summary>
        protected int CurrentOffset
        {
            get;
            set;
        }

        protected byte CurrentCommandCode
        {
            get;
            set;
        }

        #endregion

        #region Decoding

        /// <summary>
        /// Events are still on decoder stack. We decode them any way.
        /// </summary>
        protected override CEvent FlushAfterReset()
        {
            // After a reset, the frame still under construction is decoded as usual. When there is
            // no such frame, DecodeFrame only runs the mute check.
            return DecodeFrame();
        }

        /// <summary>
        /// <para>FELICA protocol decoding.</para>
        /// <para>Decode all events with protocol FELICA</para>
        /// </summary>
        /// <returns>a decoded event for real interface</returns>
        protected override CEvent DecodeFrame()
        {
            CEvent newEvent = m_constructedEvent;

            // Runs before the null and protocol checks, so a flush with no frame can still report
            // a mute. It sees the captured direction, not the one set later from the command code.
            CheckMute(newEvent, m_resetDate);
            if (newEvent == null) return null;
            DecodeUtils.Enums.ESender sender = newEvent.Direction;

            // Make all checks
            if (newEvent.EventProtocol != DecodeUtils.Enums.EProtocol.FELICA) return null;
            // Only the captured direction is checked here. The direction that is reported is set
            // later from the command code.
            if (sender != DecodeUtils.Enums.ESender.CARD && sender != DecodeUtils.Enums.ESender.READER) return null;
            // Frames that do not start with B2 4D yield no event from this decoder.
            if (newEvent.NBBytes < NB_BYTES_SYNC_CODE
                || (newEvent.NBBytes >= NB_BYTES_SYNC_CODE &&
                (newEvent.ValueBytes[0] != 0xB2 || newEvent.ValueBytes[1] != 0x4D)))
            {
                return null;
            }

            // A reset lying between the previous frame and this one is passed to the timing
            // analysis. Before the first analysed frame the analyser does not exist yet, so such a
            // reset is not recorded.
            if (m_resetHappened && m_resetDate < newEvent.EventDate && m_resetDate > _previousEventDate &&
                (_analyzeTiming != null)
                )
            {
                _analyzeTiming.LastResetDate = m_resetDate;
                _analyzeTiming.LastResetDateEnd = m_resetDateEnd;
            }

            // Decode Sync Code
            CurrentOffset = NB_BYTES_SYNC_CODE;
            // A frame too short to hold LEN and the command code is returned with an empty type
            // and INVALID_FELICA_LEN. It gets no CRC check and no timing analysis.
            if (newEvent.NBBytes < NB_BYTES_SYNC_CODE + NB_BYTES_LEN + NB_BYTES_RESPONSE_CODE)
            {
                newEvent.EventType = new CEventType();
                newEvent.Status = DecodeUtils.Enums.EErrorCode.INVALID_FELICA_LEN;
                return newEvent;
            }

            // Decode LEN
            DataLength = newEvent.ValueBytes[CurrentOffset];
            string afterMessageForLen = " (" + DataLength;
            if (DataLength > 1)
                afterMessageForLen += " bytes)";
            else
                afterMessageForLen += " byte)";
            CurrentOffset += NB_BYTES_LEN;
            newEvent.ValueNode.AddChild("LEN: " + DataLength.ToString("X2") + afterMessageForLen, 1);
            // LEN counts itself, the command code and the payload, but not the sync code or CRC. A
            // 12-byte frame therefore needs LEN 08 (12 - 2 - 2). A mismatch only sets the status,
            // and decoding goes on.
            if (DataLength != newEvent.NBBytes - NB_BYTES_SYNC_CODE - NB_BYTES_CRC)
            {
                newEvent.Status = DecodeUtils.Enums.EErrorCode.INVALID_FELICA_LEN;
            }

            // Decode Command Code
            CurrentCommandCode = newEvent.ValueBytes[CurrentOffset];
            CurrentOffset += NB_BYTES_RESPONSE_CODE;

            // Read/decode all the rest of the data

            // B2 4D 06 00 0A 03 0B 00 01 80 00 EF 5E for the terminal
            // B2 4D 0C 01 26 05 01 4B 01 8B 01 02 HL for the card
            if (CurrentCommandCode % 2 == 0)
            {// It is form a Reader
                // Even command codes are reader commands and odd codes are card responses (00/01,
                // 02/03, ...). This overrides the captured direction and is what _previousSender
                // records.
                newEvent.Direction = DecodeUtils.Enums.ESender.READER;
            }
            else
            {// From the Card
                newEvent.Direction = DecodeUtils.Enums.ESender.CARD;                
            }

            // Start-of-sequence dates come from field-strength detections on ZERO and from
            // modulations otherwise. They are taken before the command decoders move anything.
            List<CEventBase> slotList = (this.SourceDevice.MimeviaDeviceType == DecodeUtils.EMimeviaDeviceType.ZERO) ? m_fsDetectList : m_modulationList;
            SoSDates sosDates = FeliCaTiming.CheckSoS(newEvent, slotList, m_phaseList);

            switch (CurrentCommandCode)
            {
                case 0x00: // Polling Command
                    newEvent = DecodePollingCommand(newEvent);
                    break;
                case 0x01: // Polling Response
                    newEvent = DecodePollingResponse(newEvent);
                    break;
                case 0x02: // Request Service Command
                    newEvent = DecodeRequestServiceCommand(newEvent);
                    break;
                case 0x03: // Request Service Response
                    newEvent = DecodeRequestServiceResponse(newEvent);
                    break;
                case 0x04: // Request Response Command
                    newEvent = DecodeRequestResponseCommand(newEvent);
                    break;
                case 0x05: // Request Response Response
                    newEvent = DecodeRequestResponseResponse(newEvent);
                    break;
                case 0x06: // Read Without Encryption Command
                    newEvent = DecodeReadWithoutEncryptionCommand(newEvent);
                    break;
                case 0x07: // Read Without Encryption Response
                    newEvent = DecodeReadWithoutEncryptionResponse(newEvent);
                    break;
                case 0x08: // Write Without Encryption Command
                    newEvent = DecodeWriteWithoutEncryptionCommand(newEvent);
                    break;
                case 0x09: // Write Without Encryption Response
                    newEvent = DecodeWriteWithoutEncryptionResponse(newEvent);
                    break;
                case 0x0A: // Search Service Code Command
                    newEvent = DecodeSearchServiceCodeCommand(newEvent);
                    break;
                case 0x0B: // Search Service Code Response
                    newEvent = DecodeSearchServiceCodeResponse(newEvent);
                    break;
                case 0x0C: // Request System Code Command
                    newEvent = DecodeRequestSystemCodeCommand(newEvent);
                    break;
                case 0x0D: // Request System Code Response
                    newEvent = DecodeRequestSystemCodeResponse(newEvent);
                    break;
                case 0x10: // Authentication1 Command
                    newEvent = DecodeAuthentication1Command(newEvent);
                    break;
                case 0x11: // Authentication1 Response
                    newEvent = DecodeAuthentication1Response(newEvent);
                    break;
                case 0x12: // Authentication2 Command
                    newEvent = DecodeAuthentication2Command(newEvent);
                    break;
                case 0x13: // Authentication2 Response
                    newEvent = DecodeAuthentication2Response(newEvent);
                    break;
                case 0x14: // Read Command
                    newEvent = DecodeReadCommand(newEvent);
                    break;
                case 0x15: // Read Response
                    newEvent = DecodeReadResponse(newEvent);
                    break;
                case 0x16: // Write Command
                    newEvent = DecodeWriteCommand(newEvent);
                    break;
                case 0x17: // Write Response
                    newEvent = DecodeWriteResponse(newEvent);
                    break;
                case 0x80: // Register Issue ID Command
                    newEvent = DecodeRegisterIssueIdCommand(newEvent);
                    break;
                case 0x81: // Register Issue ID Response
                    newEvent = DecodeRegisterIssueIdResponse(newEvent);
                    break;
                case 0x82: // Register Area Command
                    newEvent = DecodeRegisterAreaCommand(newEvent);
                    break;
                case 0x83: // Register Area Response
                    newEvent = DecodeRegisterAreaResponse(newEvent);
                    break;
                case 0x84: // Register Service Command
                    newEvent = DecodeRegisterServiceCommand(newEvent);
                    break;
                case 0x85: // Register Service Response
                    newEvent = DecodeRegisterServiceResponse(newEvent);
                    break;
                case 0x86: // Register Issue ID EX Command
                    newEvent = DecodeRegisterIssueIdExCommand(newEvent);
                    break;
                case 0x87: // Register Issue ID EX Response
                    newEvent = DecodeRegisterIssueIdExResponse(newEvent);
                    break;
                case 0x88: // Separate Command
                    newEvent = DecodeSeparateCommand(newEvent);
                    break;
                case 0x89: // Separate Response
                    newEvent = DecodeSeparateResponse(newEvent);
                    break;
                case 0x8E: // Change System Block Command
                    newEvent = DecodeChangeSystemBlockCommand(newEvent);
                    break;
                case 0x8F: // Change System Block Response
                    newEvent = DecodeChangeSystemBlockResponse(newEvent);
                    break;
                case 0x90: // Register ManufactureId Command
                    newEvent = DecodeRegisterManufactureIdCommand(newEvent);
                    break;
                case 0x91: // Register ManufactureId Response
                    newEvent = DecodeRegisterManufactureIdResponse(newEvent);
                    break;
                case 0x92: // Self Diagnosis Command
                    newEvent = DecodeSelfDiagnosisCommand(newEvent);
                    break;
                case 0x93: // Self Diagnosis Response
                    newEvent = DecodeSelfDiagnosisResponse(newEvent);
                    break;
                default: // Unknow Felica tag
                    newEvent = DecodeUnknownCommand(newEvent);
                    break;
            }

            // CRC
            DecodeUtils.CCRCTools.AddCrc(newEvent, DecodeUtils.CCRCTools.ECrcType.CRC_FELICA,
                NB_BYTES_CRC, newEvent.NBBytes - NB_BYTES_CRC);

            // Runs after the command decoder, because the timing labels depend on the event type
            // set there.
            AnalyzeTimings(newEvent, sosDates);

            // Updated only after the timing analysis. CheckMute on the next frame compares against
            // these values.
            _previousEventDate = newEvent.EventDate;
            _previousSender = newEvent.Direction;

            return newEvent;
        }

        /// <summary>
        /// <para>Check if no card presented, mute has occured</para>
        /// </summary>
        /// <param name="myEvent">the event</param>
        /// <param name="lastPowerOff">last power off date</param>
        private void CheckMute(CEvent myEvent, double lastPowerOff)
        {
            // A mute is reported only when a reader command other than Polling got no card
            // response. That means this frame is from the reader (or absent, on flush), the
            // previous frame was also from the reader, and the previous type is a FeliCa type
            // other than POLLING_COMMAND.
            CFelicaType cEventType = m_previousEvent as CFelicaType;
            if (myEvent != null && !myEvent.IsTerminal()) return;
            if (!CEventBase.IsTerminal(_previousSender)) return;
            if (cEventType == null || cEventType.IsType(CFelicaType.EFelicaType.POLLING_COMMAND)) return;

            // On flush, the mute is dated at the reset, and only when the reset came after the
            // previous frame.
            if (myEvent == null)
            {
                if (lastPowerOff > _previousEventDate)
                    SendMuteEventToOutputs(lastPowerOff);
                return;
            }

            // A reset between the two reader frames dates the mute. Otherwise the mute is placed
            // 100 date units before this frame, e.g. at 499900 for a frame at 500000.
            if (lastPowerOff > _previousEventDate && lastPowerOff < myEvent.EventDate)
            {
                SendMuteEventToOutputs(lastPowerOff);
                return;
            }

            SendMuteEventToOutputs(myEvent.EventDate - 100.0);
        }

        /// <summary>
        /// <para>Ask Analyze to do the timing Analysis</para>
        /// </summary>
        /// <param name="newEvent">the new decoded event</param>
        /// <param name="sosDates">the SOS and EOS Dates</param>
        private void AnalyzeTimings(CEvent newEvent, SoSDates sosDates)
        {
            if (newEvent == null) return;
            // Created on first use with the device kind current at that time. On later frames only
            // the device object is refreshed.
            if (_analyzeTiming == null)
                _analyzeTiming = new AnalyzeTimingsFeliCa(new FeliCaTimingFactory(SourceDevice.MimeviaDeviceType));

            _analyzeTiming.MimeviaDevice = this.SourceDevice;


            int error;
            AnalyzeFeliCaArgs args = new AnalyzeFeliCaArgs(m_modulationList, m_fsDetectList, m_phaseList);
            args.CardEmulation = CardEmulation;
            // Without start-of-sequence dates, the two preamble dates and the pattern count are
            // all passed as 0.
            args.StartSequenceDate = sosDates == null ? 0.0 : sosDates.StartDate;
            args.EndSequenceDate = sosDates == null ? 0.0 : sosDates.EndDate;
            args.NbPatternsD = sosDates == null ? 0 : sosDates.NbPatternsD;

            // before going in details, buid list of modulations for this event
            newEvent.EventTiming = _analyzeTiming.AnalyzeTimings(newEvent, args, 
                m_moduleIdentifier, out error);

            newEvent.AddTimingNode();
        }

        /// <summary>
        /// <para>Decode FeliCA Polling command</para>
        /// <para>Send the formated Polling Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">FeliCa Polling Command to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodePollingCommand(CEvent newEvent)
        {
            CEventNode pollingCommandValueNode = newEvent.ValueNode.AddChild("Polling Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            // The command node and type are set before the length check, so a short frame still
            // shows its type.
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.POLLING_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Decode System Code
            if (newEvent.NBBytes - NB_BYTES_SYNC_CODE - NB_BYTES_LEN - NB_BYTES_RESPONSE_CODE - NB_BYTES_CRC < 4)
            {
                // The payload must hold 4 bytes: system code 2, reserved 1, time slot 1. The frame
                // therefore needs at least 10 bytes, and a shorter one stops here.
                newEvent.Status = DecodeUtils.Enums.EErrorCode.INVALID_FELICA_LEN;
                return newEvent;
            }
            byte sc1 = newEvent.ValueBytes[CurrentOffset++];
            byte sc2 = newEvent.ValueBytes[CurrentOffset++];
            string systemCode = sc1.ToString("X2") + " " + sc2.ToString("X2");
            // FF FF is labelled as all system codes.
            if (sc1 == 0xFF && sc2 == 0xFF)
                systemCode += " (All System Code)";
            pollingCommandValueNode.AddChild("System Code = " + systemCode, 2);

            // Decode Reserved
            _pollingReserved = newEvent.ValueBytes[CurrentOffset++];
            // Stored for DecodePollingResponse, where 0x01 makes it expect a 2-byte system code
            // after PMm.
            string reserved = _pollingReserved.ToString("X2") + ": " +
                (_pollingReserved == 0x01 ?
                "System Code is requested" : "System Code is not requested");
            pollingCommandValueNode.AddChild("Reserved = " + reserved, 1);

            // Decode Time Slot
            pollingCommandValueNode.AddChild("Time Slot = " + newEvent.ValueBytes[CurrentOffset++].ToString("X2"),
                1);

            return newEvent;
        }

        /// <summary>
        /// <para>Decode FeliCa Polling response</para>
        /// <para>Send the formated Polling Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">FeliCa Polling Response to decode</param>
        /// <returns>a decoded event newEvent</returns>
        public CEvent DecodePollingResponse(CEvent newEvent)
        {
            CEventNode pollingResponseValueNode = newEvent.ValueNode.AddChild("Polling Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.POLLING_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Decode response IDm and PMm
            if (newEvent.NBBytes - NB_BYTES_SYNC_CODE - NB_BYTES_LEN - NB_BYTES_RESPONSE_CODE - NB_BYTES_CRC < NB_BYTES_MANUFACTURE_ID_BLOCK)
            {
                // IDm and PMm need 16 payload bytes, so a frame under 22 bytes gets
                // INVALID_FELICA_LEN and no IDm or PMm nodes. Decoding still goes on to the system
                // code check.
                newEvent.Status = DecodeUtils.Enums.EErrorCode.INVALID_FELICA_LEN;
            }
            else
            {
                AddIDmNode(pollingResponseValueNode, newEvent);
                AddPMmNode(pollingResponseValueNode, newEvent);
            }

            // Depends on the last Polling Command decoded, not on this frame's length.
            if (_pollingReserved == 0x01)
            {
                // Two bytes must lie before the CRC. In a 24-byte frame the offset after PMm is
                // 20, and 20 < 24 - 2 - 1, so bytes 20 and 21 are read and bytes 22–23 remain the
                // CRC.
                if (CurrentOffset < newEvent.NBBytes - NB_BYTES_CRC - 1)
                {
                    string systemCode = newEvent.ValueBytes[CurrentOffset++].ToString("X2")
                        + " " + newEvent.ValueBytes[CurrentOffset++].ToString("X2");
                    pollingResponseValueNode.AddChild("System Code = " + systemCode, 2);
                }
                else
                {
                    // When exactly one byte is left, it is shown as incomplete, written in
                    // decimal, and the status is set.
                    if (CurrentOffset < newEvent.NBBytes - NB_BYTES_CRC)
                        pollingResponseValueNode.AddChild("System Code (Incomplete) = " + 
                            newEvent.ValueBytes[CurrentOffset++], 1);
                    newEvent.Status = DecodeUtils.Enums.EErrorCode.INVALID_POLLING_RESPONSE_LEN_12;
                }
            }

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Request Service Command' FeliCa command</para>
        /// <para>Send the formated Request Service Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeRequestServiceCommand(CEvent newEvent)
        {
            CEventNode requestServiceCommandValueNode = 
                newEvent.ValueNode.AddChild("Request Service Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.REQUEST_SERVICE_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;


            // Decode IDm
            if (newEvent.NBBytes - NB_BYTES_SYNC_CODE - NB_BYTES_LEN - NB_BYTES_RESPONSE_CODE - NB_BYTES_CRC < NB_BYTES_MANUFACTURE_IDm)
                newEvent.Status = DecodeUtils.Enums.EErrorCode.INVALID_FELICA_LEN;
            else
                AddIDmNode(requestServiceCommandValueNode, newEvent);

            // Decode Nodes or Areas
            byte nbBlocks = newEvent.ValueBytes[CurrentOffset++];
            // The count is of 2-byte codes, each read by AddAreaServiceListNode.
            requestServiceCommandValueNode.AddChild("Number of Areas/Services: " + nbBlocks.ToString("X2")
                + " (" + nbBlocks + " bytes)", 1);

            // Decode Area/Service Code List
            CEventNode blockListNode = requestServiceCommandValueNode.AddChild("Area/Service Code List", 0);
            AddAreaServiceListNode(blockListNode, newEvent, nbBlocks);
            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Request Service response' FeliCa command</para>
        /// <para>Send the formated Request Service Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeRequestServiceResponse(CEvent newEvent)
        {
            CEventNode requestServiceResponseValueNode =
                newEvent.ValueNode.AddChild("Request Service Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.REQUEST_SERVICE_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Decode IDm
            AddIDmNode(requestServiceResponseValueNode, newEvent);

            // Decode Nodes
            byte nbBlocks = newEvent.ValueBytes[CurrentOffset++];
            requestServiceResponseValueNode.AddChild("Number of Areas/Services: " + nbBlocks.ToString("X2")
                + " (" + nbBlocks + " bytes)", 1);

            // Decode Service Code List
            CEventNode blockListNode = requestServiceResponseValueNode.AddChild("Area/Service Code List", 0);
            AddAreaServiceListNode(blockListNode, newEvent, nbBlocks);
            // CurrentOffset-2 and CurrentOffset-1 are the two bytes of the single code just read.
            // FF FF there marks the list as holding no service.
            if (nbBlocks == 1 && newEvent.ValueBytes[CurrentOffset-1] == 0xFF &&
                newEvent.ValueBytes[CurrentOffset-2] == 0xFF)
            {
                blockListNode.Value += " (No Services)";
            }

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Request Response Command' FeliCa command</para>
        /// <para>Send the formated Request Response Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeRequestResponseCommand(CEvent newEvent)
        {
            CEventNode requestResponseCommandValueNode =
                newEvent.ValueNode.AddChild("Request Response Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.REQUEST_RESPONSE_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Decode IDm
            AddIDmNode(requestResponseCommandValueNode, newEvent);

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Request Response response' FeliCa command</para>
        /// <para>Send the formated Request Response Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeRequestResponseResponse(CEvent newEvent)
        {
            CEventNode requestResponseResponseValueNode =
                newEvent.ValueNode.AddChild("Request Response Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.REQUEST_RESPONSE_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Decode IDm
            AddIDmNode(requestResponseResponseValueNode, newEvent);

            // Decode current mode
            requestResponseResponseValueNode.AddChild("Mode: " + newEvent.ValueBytes[CurrentOffset].ToString("X2"),
                1);

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Read Without Encryption command' FeliCa command</para>
        /// <para>Send the formated Read Without Encryption Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        public CEvent DecodeReadWithoutEncryptionCommand(CEvent newEvent)
        {
            CEventNode readWithoutEncryptionCommandValueNode =
                newEvent.ValueNode.AddChild("Read Without Encryption Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.READ_WITHOUT_ENCRYPTION_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Decode IDm
            AddIDmNode(readWithoutEncryptionCommandValueNode, newEvent);

            // Direct reads like this one need the byte to be present; unlike AddBlockListNode,
            // they do not stop at the frame end.
            byte nbBlocks = newEvent.ValueBytes[CurrentOffset++];
            readWithoutEncryptionCommandValueNode.AddChild("Number of Services: " + nbBlocks.ToString("X2")
                + " (" + nbBlocks + " bytes)", 1);

            // Decode Service Code List
            CEventNode serviceCodeListNode = readWithoutEncryptionCommandValueNode.AddChild("Service Code List", 0);
            AddServiceListNode(serviceCodeListNode, newEvent, nbBlocks);

            byte nbBlocksData = newEvent.ValueBytes[CurrentOffset++];
            readWithoutEncryptionCommandValueNode.AddChild("Number of Blocks: " + nbBlocksData.ToString("X2")
                + " (" + nbBlocksData + " bytes)", 1);

            // Decode Block List
            CEventNode blockListNode = readWithoutEncryptionCommandValueNode.AddChild("Block List", 0);
            // Block list elements are 2 or 3 bytes each, chosen per element from its first byte.
            Add2Or3BlockListNode(blockListNode, newEvent, nbBlocksData);

			return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Read Without Encryption response' FeliCa command</para>
        /// <para>Send the formated Read Without Encryption Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        public CEvent DecodeReadWithoutEncryptionResponse(CEvent newEvent)
        {
            CEventNode readWithoutEncryptionResponseValueNode =
                newEvent.ValueNode.AddChild("Read Without Encryption Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.READ_WITHOUT_ENCRYPTION_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Decode IDm
            AddIDmNode(readWithoutEncryptionResponseValueNode, newEvent);

            // Decode StatusFlag
            byte statusFlag1 = newEvent.ValueBytes[CurrentOffset++];
            readWithoutEncryptionResponseValueNode.AddChild("Status Flag 1: " + statusFlag1.ToString("X2") +
                (statusFlag1 == 0x00 ? " OK" : " NG"), 1);

            // Decode Status Flag 2
            DecodeStatusFlag2(readWithoutEncryptionResponseValueNode, newEvent.ValueBytes[CurrentOffset++]);

            // Block count and block data follow only when Status Flag 1 is 00, and each block is
            // 16 bytes.
            if (statusFlag1 == 0x00)
            {
                byte nbBlocks = newEvent.ValueBytes[CurrentOffset++];
                readWithoutEncryptionResponseValueNode.AddChild("Number of Blocks: " + nbBlocks.ToString("X2")
                    + " (" + nbBlocks + " bytes)", 1);

                // Decode Block Data
                CEventNode blockListNode = readWithoutEncryptionResponseValueNode.AddChild("Block Data", 0);
                AddBlockListNode(blockListNode, newEvent, nbBlocks, NB_BYTES_MANUFACTURE_ID_BLOCK);
            }
            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Write Without Encryption command' FeliCa command</para>
        /// <para>Send the formated Write Without Encryption Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeWriteWithoutEncryptionCommand(CEvent newEvent)
        {
            CEventNode writeWithoutEncryptionCommandValueNode =
                newEvent.ValueNode.AddChild("Write Without Encryption Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.WRITE_WITHOUT_ENCRYPTION_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Decode IDm
            AddIDmNode(writeWithoutEncryptionCommandValueNode, newEvent);

            // Decode Number Of services and services in a list
            byte nbBlocks = newEvent.ValueBytes[CurrentOffset++];
            writeWithoutEncryptionCommandValueNode.AddChild("Number of Services: " + nbBlocks.ToString("X2")
                + " (" + nbBlocks + " bytes)", 1);

            // Decode Service Code List
            CEventNode serviceCodeListNode = writeWithoutEncryptionCommandValueNode.AddChild("Service Code List", 0);
            AddServiceListNode(serviceCodeListNode, newEvent, nbBlocks);

            // Decode Number of blocks and blocks in a list
            byte nbBlocksData = newEvent.ValueBytes[CurrentOffset++];
            writeWithoutEncryptionCommandValueNode.AddChild("Number of Blocks: " + nbBlocksData.ToString("X2")
                + " (" + nbBlocksData + " bytes)", 1);

            // Decode Block List
            CEventNode blockListNode = writeWithoutEncryptionCommandValueNode.AddChild("Block List", 0);
            Add2Or3BlockListNode(blockListNode, newEvent, nbBlocksData);

            // Decode Block Data
            CEventNode blockDataListNode = writeWithoutEncryptionCommandValueNode.AddChild("Block Data", 0);
            // The same block count sizes both the block list and the block data. With 2 blocks,
            // two list elements are followed by 2 × 16 data bytes.
            AddBlockListNode(blockDataListNode, newEvent, nbBlocksData, NB_BYTES_MANUFACTURE_ID_BLOCK);
            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Write Without Encryption response' FeliCa command</para>
        /// <para>Send the formated Write Without Encryption Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeWriteWithoutEncryptionResponse(CEvent newEvent)
        {
            CEventNode writeWithoutEncryptionResponseValueNode =
                newEvent.ValueNode.AddChild("Write Without Encryption Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.WRITE_WITHOUT_ENCRYPTION_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Decode IDm
            AddIDmNode(writeWithoutEncryptionResponseValueNode, newEvent);

            // Decode StatusFlag
            byte statusFlag1 = newEvent.ValueBytes[CurrentOffset++];
            writeWithoutEncryptionResponseValueNode.AddChild("Status Flag 1: " + statusFlag1.ToString("X2") +
                (statusFlag1 == 0x00 ? " OK" : " NG"), 1);

            // Decode Status Flag 2
            DecodeStatusFlag2(writeWithoutEncryptionResponseValueNode, newEvent.ValueBytes[CurrentOffset++]);

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Search Service Code command' FeliCa command</para>
        /// <para>Send the formated Search Service Code Command Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeSearchServiceCodeCommand(CEvent newEvent)
        {
            CEventNode searchServiceCodeCommandValueNode =
                newEvent.ValueNode.AddChild("Search Service Code Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.SEARCH_SERVICE_CODE_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Decode IDm
            AddIDmNode(searchServiceCodeCommandValueNode, newEvent);

            // Decode Code Number
            byte serviceIndex1 = newEvent.ValueBytes[CurrentOffset++];
            byte serviceIndex2 = newEvent.ValueBytes[CurrentOffset++];
            string serviceIndex = serviceIndex1.ToString("X2") + " " + serviceIndex2.ToString("X2");
            // Index 00 00 is remembered for the response, which then carries a 2-byte area code
            // before the service index.
            _sendAreaAndServiceCode = (serviceIndex1 == 0x00 && serviceIndex2 == 0x00);

            searchServiceCodeCommandValueNode.AddChild("Service Index: " + serviceIndex, 2);

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Search Service Code response' FeliCa command</para>
        /// <para>Send the formated Search Service Code Response Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeSearchServiceCodeResponse(CEvent newEvent)
        {
            CEventNode searchServiceCodeResponseValueNode =
                newEvent.ValueNode.AddChild("Search Service Code Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.SEARCH_SERVICE_CODE_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Decode IDm
            AddIDmNode(searchServiceCodeResponseValueNode, newEvent);

            // Decode Code Number
            byte serviceIndex1 = newEvent.ValueBytes[CurrentOffset++];
            byte serviceIndex2 = newEvent.ValueBytes[CurrentOffset++];
            string serviceIndex = serviceIndex1.ToString("X2") + " " + serviceIndex2.ToString("X2");

            // The flag comes from the last Search Service Code Command decoded.
            if (_sendAreaAndServiceCode)
            {
                searchServiceCodeResponseValueNode.AddChild("Area Code: " + serviceIndex, 2);
                serviceIndex1 = newEvent.ValueBytes[CurrentOffset++];
                serviceIndex2 = newEvent.ValueBytes[CurrentOffset++];
                serviceIndex = serviceIndex1.ToString("X2") + " " + serviceIndex2.ToString("X2");
            }

            searchServiceCodeResponseValueNode.AddChild("Service Index: " + serviceIndex, 2);

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Request System Code command' FeliCa command</para>
        /// <para>Send the formated Request System Code Command Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeRequestSystemCodeCommand(CEvent newEvent)
        {
            CEventNode requestSystemCodeCommandValueNode =
                newEvent.ValueNode.AddChild("Request System Code Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.REQUEST_SYSTEM_CODE_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Decode IDm
            AddIDmNode(requestSystemCodeCommandValueNode, newEvent);

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Request System Code response' FeliCa command</para>
        /// <para>Send the formated Request System Code Response Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeRequestSystemCodeResponse(CEvent newEvent)
        {
            CEventNode requestSystemCodeResponseValueNode =
                newEvent.ValueNode.AddChild("Request System Code Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.REQUEST_SYSTEM_CODE_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Decode IDm
            AddIDmNode(requestSystemCodeResponseValueNode, newEvent);

            // Decide Number of System Codes
            byte nbBlocks = newEvent.ValueBytes[CurrentOffset++];
            requestSystemCodeResponseValueNode.AddChild("Number of System Codes: " + nbBlocks.ToString("X2")
                + " (" + nbBlocks + " bytes)", 1);

            // Decode System Code List
            CEventNode blockListNode = requestSystemCodeResponseValueNode.AddChild("System Code List", 0);
            AddSystemCodeListNode(blockListNode, newEvent, nbBlocks);

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Authentication1 command' FeliCa command</para>
        /// <para>Send the formated Authentication1 Command Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeAuthentication1Command(CEvent newEvent)
        {
            CEventNode authentication1CommandValueNode =
                newEvent.ValueNode.AddChild("Authentication1 Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.ANTHENTICATION1_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Decode IDm
            AddIDmNode(authentication1CommandValueNode, newEvent);

            //nbBlocks
            byte nbBlocks = newEvent.ValueBytes[CurrentOffset++];
            authentication1CommandValueNode.AddChild("Number of Areas: " + nbBlocks.ToString("X2")
                + " (" + nbBlocks + " bytes)", 1);
            CEventNode areaListNode = authentication1CommandValueNode.AddChild("Areas Code List", 0);
            // Areas come first, then services, then the 8-byte M1c, each read in frame order from
            // CurrentOffset.
            AddAreaCodeListNode(areaListNode, newEvent, nbBlocks);

            nbBlocks = newEvent.ValueBytes[CurrentOffset++];
            authentication1CommandValueNode.AddChild("Number of Services: " + nbBlocks.ToString("X2")
                + " (" + nbBlocks + " bytes)", 1);
            CEventNode blockListNode = authentication1CommandValueNode.AddChild("Service Code List", 0);
            AddServiceListNode(blockListNode, newEvent, nbBlocks);

            AddBlockListNode(authentication1CommandValueNode, newEvent, 1, 
                NB_BYTES_MANUFACTURE_IDm, "M1c");

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Authentication1 response' FeliCa command</para>
        /// <para>Send the formated Authentication1 Response Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeAuthentication1Response(CEvent newEvent)
        {
            CEventNode Authentication1ResponseValueNode = 
                newEvent.ValueNode.AddChild("Authentication1 Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.ANTHENTICATION1_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Decode IDm
            AddIDmNode(Authentication1ResponseValueNode, newEvent);

            // After IDm at offsets 4–11, M2c takes offsets 12–19 and M3c offsets 20–27, with the
            // CRC after them.
            AddBlockListNode(Authentication1ResponseValueNode, newEvent, 1, 
                NB_BYTES_MANUFACTURE_IDm, "M2c");
            AddBlockListNode(Authentication1ResponseValueNode, newEvent, 1, 
                NB_BYTES_MANUFACTURE_IDm, "M3c");
            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Authentication2 command' FeliCa command</para>
        /// <para>Send the formated Authentication2 Command Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeAuthentication2Command(CEvent newEvent)
        {
            CEventNode authentication2CommandValueNode = 
                newEvent.ValueNode.AddChild("Authentication2 Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.ANTHENTICATION2_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Decode IDm
            AddIDmNode(authentication2CommandValueNode, newEvent);

            AddBlockListNode(authentication2CommandValueNode, newEvent, 1, 
                NB_BYTES_MANUFACTURE_IDm, "M4c");
            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Authentication2 response' FeliCa command</para>
        /// <para>Send the formated Authentication2 Response Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeAuthentication2Response(CEvent newEvent)
        {
            CEventNode authentication2ResponseValueNode =
                newEvent.ValueNode.AddChild("Authentication2 Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.ANTHENTICATION2_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // From here on, the 8-byte identifier is shown as IDtc instead of IDm. It has the same
            // width.
            AddIDtcNode(authentication2ResponseValueNode, newEvent);
            AddBlockListNode(authentication2ResponseValueNode, newEvent, 1, NB_BYTES_MANUFACTURE_IDm, "IDi");
            // IDi and PMi follow IDtc at 8 bytes each, making a 24-byte payload.
            AddBlockListNode(authentication2ResponseValueNode, newEvent, 1, NB_BYTES_MANUFACTURE_PMm, "PMi");
            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Read command' FeliCa command</para>
        /// <para>Send the formated Read Command Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeReadCommand(CEvent newEvent)
        {
            CEventNode readCommandValueNode =
                newEvent.ValueNode.AddChild("Read Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.READ_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            AddIDtcNode(readCommandValueNode, newEvent);

            // Decode Number Of blocks
            byte nbBlocks = newEvent.ValueBytes[CurrentOffset++];
            readCommandValueNode.AddChild("Number of Blocks: " + nbBlocks.ToString("X2")
                + " (" + nbBlocks + " bytes)", 1);

            // Decode Block Code List
            CEventNode blockListNode = readCommandValueNode.AddChild("Block List", 0);
            Add2Or3BlockListNode(blockListNode, newEvent, nbBlocks);

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Read response' FeliCa command</para>
        /// <para>Send the formated Read Response Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeReadResponse(CEvent newEvent)
        {
            CEventNode readResponseValueNode =
                newEvent.ValueNode.AddChild("Read Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.READ_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            AddIDtcNode(readResponseValueNode, newEvent);

            // Decode StatusFlag
            byte statusFlag1 = newEvent.ValueBytes[CurrentOffset++];
            readResponseValueNode.AddChild("Status Flag 1: " + statusFlag1.ToString("X2") +
                (statusFlag1 == 0x00 ? " OK" : " NG"), 1);

            // Decode Status Flag 2
            DecodeStatusFlag2(readResponseValueNode, newEvent.ValueBytes[CurrentOffset++]);

            if (statusFlag1 == 0x00)
            {
                byte nbBlocks = newEvent.ValueBytes[CurrentOffset++];
                readResponseValueNode.AddChild("Number of Blocks: " + nbBlocks.ToString("X2")
                    + " (" + nbBlocks + " bytes)", 1);

                // Decode Block Data
                CEventNode blockListNode = readResponseValueNode.AddChild("Block Data", 0);
                AddBlockListNode(blockListNode, newEvent, nbBlocks, NB_BYTES_MANUFACTURE_ID_BLOCK);
            }
            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Write command' FeliCa command</para>
        /// <para>Send the formated Write Command Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeWriteCommand(CEvent newEvent)
        {

            CEventNode writeCommandValueNode =
                newEvent.ValueNode.AddChild("Write Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.WRITE_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            AddIDtcNode(writeCommandValueNode, newEvent);

            //nbBlocks
            byte nbBlocks = newEvent.ValueBytes[CurrentOffset++];
            writeCommandValueNode.AddChild("Number of Blocks: " + nbBlocks.ToString("X2")
                + " (" + nbBlocks + " bytes)", 1);
            CEventNode blockListNode = writeCommandValueNode.AddChild("Block List", 0);
            Add2Or3BlockListNode(blockListNode, newEvent, nbBlocks);

            CEventNode blockDataListNode = writeCommandValueNode.AddChild("Block Data", 0);
            AddBlockListNode(blockDataListNode, newEvent, nbBlocks, NB_BYTES_MANUFACTURE_ID_BLOCK);
            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Write response' FeliCa command</para>
        /// <para>Send the formated Write Response Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeWriteResponse(CEvent newEvent)
        {
            CEventNode writeResponseValueNode =
                newEvent.ValueNode.AddChild("Write Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.WRITE_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            AddIDtcNode(writeResponseValueNode, newEvent);

            // Decode StatusFlag
            byte statusFlag1 = newEvent.ValueBytes[CurrentOffset++];
            writeResponseValueNode.AddChild("Status Flag 1: " + statusFlag1.ToString("X2") +
                (statusFlag1 == 0x00 ? " OK" : " NG"), 1);

            // Decode Status Flag 2
            DecodeStatusFlag2(writeResponseValueNode, newEvent.ValueBytes[CurrentOffset++]);
            return newEvent;
        }


        /// <summary>
        /// <para>Try to decode the 'Register Issue ID' FeliCa command</para>
        /// <para>Send the formated Register Issue ID Command Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeRegisterIssueIdCommand(CEvent newEvent)
        {
            CEventNode registerIssueIdCommandValueNode =
                newEvent.ValueNode.AddChild("Register Issue ID Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.REGISTER_ISSUE_ID_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            AddIDtcNode(registerIssueIdCommandValueNode, newEvent);

            // The 16-byte issue ID block comes first, then the package fields in this order: 2 + 2
            // + 8 + 4 + 8 = 24 bytes.
            AddBlockListNode(registerIssueIdCommandValueNode, newEvent, 1,
                NB_BYTES_MANUFACTURE_ID_BLOCK, "Issue ID Block");

            // Fields are read strictly one after another, so the node they hang under does not
            // change the offset.
            CEventNode issuePackageNode = registerIssueIdCommandValueNode.AddChild("Issue Package", 0);
            AddBlockListNode(issuePackageNode, newEvent, 1, 2, "System Code");
            AddBlockListNode(issuePackageNode, newEvent, 1, 2, "Area Key Version");
            AddBlockListNode(issuePackageNode, newEvent, 1, 8, "Area Key");
            AddBlockListNode(issuePackageNode, newEvent, 1, 4, "Padding Data");
            AddBlockListNode(issuePackageNode, newEvent, 1, 8, "Parity of Package");

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Register Issue ID response' FeliCa command</para>
        /// <para>Send the formated Register Issue ID Response Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeRegisterIssueIdResponse(CEvent newEvent)
        {
            CEventNode registerIssueIdResponseValueNode =
                newEvent.ValueNode.AddChild("Register Issue ID Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.REGISTER_ISSUE_ID_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            AddIDtcNode(registerIssueIdResponseValueNode, newEvent);

            // Decode StatusFlag
            byte statusFlag1 = newEvent.ValueBytes[CurrentOffset++];
            registerIssueIdResponseValueNode.AddChild("Status Flag 1: " + statusFlag1.ToString("X2") +
                (statusFlag1 == 0x00 ? " OK" : " NG"), 1);

            // Decode Status Flag 2
            DecodeStatusFlag2(registerIssueIdResponseValueNode, newEvent.ValueBytes[CurrentOffset++]);

            // Number of blocks
            byte nbBlocks1 = newEvent.ValueBytes[CurrentOffset++];
            byte nbBlocks2 = newEvent.ValueBytes[CurrentOffset++];
            // The two bytes are shown as they appear, not combined into one number.
            string nbBlocks = nbBlocks1.ToString("X2") + " " + nbBlocks2.ToString("X2");

            registerIssueIdResponseValueNode.AddChild("Remaining number of Blocks: " + nbBlocks, 2);

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Register Area command' FeliCa command</para>
        /// <para>Send the formated Register Area Command Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeRegisterAreaCommand(CEvent newEvent)
        {
            CEventNode registerAreaCommandValueNode =
                newEvent.ValueNode.AddChild("Register Area Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.REGISTER_AREA_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            AddIDtcNode(registerAreaCommandValueNode, newEvent);

            // A 2-byte code precedes the package, which is 2 + 2 + 2 + 2 + 8 + 8 = 24 bytes.
            AddBlockListNode(registerAreaCommandValueNode, newEvent, 1, 2,
                "Area Code/Start Service Code");

            CEventNode areaPackageNode = registerAreaCommandValueNode.AddChild("Area Package", 0);
            AddBlockListNode(areaPackageNode, newEvent, 1, 2, "Area Code/Start Service Code");
            AddBlockListNode(areaPackageNode, newEvent, 1, 2, "End Service Code");
            AddBlockListNode(areaPackageNode, newEvent, 1, 2, "Number of Blocks");
            AddBlockListNode(areaPackageNode, newEvent, 1, 2, "Area Key Version");
            AddBlockListNode(areaPackageNode, newEvent, 1, 8, "Area Key");
            AddBlockListNode(areaPackageNode, newEvent, 1, 8, "Parity of Package");

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Register Area Response' FeliCa command</para>
        /// <para>Send the formated Register Area Response Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeRegisterAreaResponse(CEvent newEvent)
        {
            CEventNode registerAreaResponseValueNode =
                newEvent.ValueNode.AddChild("Register Area Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.REGISTER_AREA_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            AddIDtcNode(registerAreaResponseValueNode, newEvent);

            // Decode StatusFlag
            byte statusFlag1 = newEvent.ValueBytes[CurrentOffset++];

            registerAreaResponseValueNode.AddChild("Status Flag 1: " + statusFlag1.ToString("X2") +
                (statusFlag1 == 0x00 ? " OK" : " NG"), 1);

            // Decode Status Flag 2
            DecodeStatusFlag2(registerAreaResponseValueNode, newEvent.ValueBytes[CurrentOffset++]);

            // Number of blocks
            byte nbBlocks1 = newEvent.ValueBytes[CurrentOffset++];
            byte nbBlocks2 = newEvent.ValueBytes[CurrentOffset++];
            string nbBlocks = nbBlocks1.ToString("X2") + " " + nbBlocks2.ToString("X2");

            registerAreaResponseValueNode.AddChild("Remaining number of Blocks: " + nbBlocks, 2);

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Register Service command' FeliCa command</para>
        /// <para>Send the formated Register Service Command Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeRegisterServiceCommand(CEvent newEvent)
        {
            CEventNode registerServiceCommandValueNode =
                newEvent.ValueNode.AddChild("Register Service Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.REGISTER_SERVICE_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            AddIDtcNode(registerServiceCommandValueNode, newEvent);

            // Same shape as Register Area: a 2-byte service code, then a 24-byte package.
            AddBlockListNode(registerServiceCommandValueNode, newEvent, 1, 2, "Service Code");

            CEventNode servicePackageNode = registerServiceCommandValueNode.AddChild("Service Package", 0);
            AddBlockListNode(servicePackageNode, newEvent, 1, 2, "Service Code");
            AddBlockListNode(servicePackageNode, newEvent, 1, 2, "Reserved");
            AddBlockListNode(servicePackageNode, newEvent, 1, 2, "Number of Blocks");
            AddBlockListNode(servicePackageNode, newEvent, 1, 2, "Service Key Version");
            AddBlockListNode(servicePackageNode, newEvent, 1, 8, "Service Key");
            AddBlockListNode(servicePackageNode, newEvent, 1, 8, "Parity of Package");

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Register Service Response' FeliCa command</para>
        /// <para>Send the formated Register Service Response Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeRegisterServiceResponse(CEvent newEvent)
        {
            CEventNode registerServiceResponseValueNode =
                newEvent.ValueNode.AddChild("Register Service Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.REGISTER_SERVICE_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            AddIDtcNode(registerServiceResponseValueNode, newEvent);

            // Decode StatusFlag
            byte statusFlag1 = newEvent.ValueBytes[CurrentOffset++];

            registerServiceResponseValueNode.AddChild("Status Flag 1: " + statusFlag1.ToString("X2") +
                 (statusFlag1 == 0x00 ? " OK" : " NG"), 1);

            // Decode Status Flag 2
            DecodeStatusFlag2(registerServiceResponseValueNode, newEvent.ValueBytes[CurrentOffset++]);

            // Number of blocks
            byte nbBlocks1 = newEvent.ValueBytes[CurrentOffset++];
            byte nbBlocks2 = newEvent.ValueBytes[CurrentOffset++];
            string nbBlocks = nbBlocks1.ToString("X2") + " " + nbBlocks2.ToString("X2");

            registerServiceResponseValueNode.AddChild("Remaining number of Blocks: " + nbBlocks, 2);

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Register Issue ID EX Command' FeliCa command</para>
        /// <para>Send the formated Register Issue ID EX Command Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeRegisterIssueIdExCommand(CEvent newEvent)
        {
            CEventNode registerIssueIdExCommandValueNode =
                newEvent.ValueNode.AddChild("Register Issue ID EX Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.REGISTER_ISSUE_ID_EX_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            AddIDtcNode(registerIssueIdExCommandValueNode, newEvent);

            AddBlockListNode(registerIssueIdExCommandValueNode, newEvent, 1,
                NB_BYTES_MANUFACTURE_ID_BLOCK, "Issue ID Block");

            // After the 16-byte issue ID block, the package holds 2 + 8 bytes of system key, the
            // nested 24-byte area 0000 package, then 4 padding and 8 parity bytes, 46 bytes in
            // all.
            CEventNode packageNode = registerIssueIdExCommandValueNode.AddChild("Package (System Key)", 0);
            AddBlockListNode(packageNode, newEvent, 1, 2, "System Key Version");
            AddBlockListNode(packageNode, newEvent, 1, 8, "System Key");

            CEventNode package2Node = packageNode.AddChild("Package (Area 0000 Key)", 0);
            AddBlockListNode(package2Node, newEvent, 1, 2, "System Code");
            AddBlockListNode(package2Node, newEvent, 1, 2, "Area 0000 Key Version");
            AddBlockListNode(package2Node, newEvent, 1, 8, "Area 0000 Key");
            AddBlockListNode(package2Node, newEvent, 1, 4, "Padding Data");
            AddBlockListNode(package2Node, newEvent, 1, 8, "Parity of Package");

            // These belong to the outer package. They are read after the nested package's fields,
            // in frame order.
            AddBlockListNode(packageNode, newEvent, 1, 4, "Padding Data");
            AddBlockListNode(packageNode, newEvent, 1, 8, "Parity of Package");

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Register Issue ID EX Response' FeliCa command</para>
        /// <para>Send the formated Register Issue ID EX Response Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeRegisterIssueIdExResponse(CEvent newEvent)
        {
            CEventNode registerIssueIdExResponseValueNode =
                newEvent.ValueNode.AddChild("Register Issue ID EX Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.REGISTER_ISSUE_ID_EX_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            AddIDtcNode(registerIssueIdExResponseValueNode, newEvent);

            // Decode StatusFlag
            byte statusFlag1 = newEvent.ValueBytes[CurrentOffset++];

            registerIssueIdExResponseValueNode.AddChild("Status Flag 1: " + statusFlag1.ToString("X2") +
                (statusFlag1 == 0x00 ? " OK" : " NG"), 1);

            // Decode Status Flag 2
            DecodeStatusFlag2(registerIssueIdExResponseValueNode, newEvent.ValueBytes[CurrentOffset++]);

            // Number of blocks
            byte nbBlocks1 = newEvent.ValueBytes[CurrentOffset++];
            byte nbBlocks2 = newEvent.ValueBytes[CurrentOffset++];
            string nbBlocks = nbBlocks1.ToString("X2") + " " + nbBlocks2.ToString("X2");

            registerIssueIdExResponseValueNode.AddChild("Remaining number of Blocks: " + nbBlocks, 2);

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Separate command' FeliCa command</para>
        /// <para>Send the formated Separate Command Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeSeparateCommand(CEvent newEvent)
        {
            CEventNode separateCommandValueNode =
                newEvent.ValueNode.AddChild("Separate Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.SEPARATE_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Every byte up to the CRC becomes its own data node, and nothing is interpreted.
            while (CurrentOffset < newEvent.NBBytes - NB_BYTES_CRC)
            {
                separateCommandValueNode.AddChild(newEvent.ValueBytes[CurrentOffset].ToString("X2"),
                    new CEventNodeType(CEventNodeType.EEventNodeTypeBase.DATA), 1);
                CurrentOffset++;
            }

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Separate response' FeliCa command</para>
        /// <para>Send the formated Separate Response Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeSeparateResponse(CEvent newEvent)
        {
            CEventNode separateResponseValueNode =
                newEvent.ValueNode.AddChild("Separate Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.SEPARATE_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            while (CurrentOffset < newEvent.NBBytes - NB_BYTES_CRC)
            {
                separateResponseValueNode.AddChild(newEvent.ValueBytes[CurrentOffset].ToString("X2"),
                    new CEventNodeType(CEventNodeType.EEventNodeTypeBase.DATA), 1);
                CurrentOffset++;
            }

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Change System Block command' FeliCa command</para>
        /// <para>Send the formated Change System Block Command Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeChangeSystemBlockCommand(CEvent newEvent)
        {
            CEventNode changeSystemBlockCommandValueNode =
                newEvent.ValueNode.AddChild("Change System Block Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.CHANGE_SYSTEM_BLOCK_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // Only IDtc is shown for this command.
            AddIDtcNode(changeSystemBlockCommandValueNode, newEvent);

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Change System Block response' FeliCa command</para>
        /// <para>Send the formated Change System Block Response Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeChangeSystemBlockResponse(CEvent newEvent)
        {
            CEventNode changeSystemBlockResponseValueNode =
                newEvent.ValueNode.AddChild("Change System Block Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.CHANGE_SYSTEM_BLOCK_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            AddIDtcNode(changeSystemBlockResponseValueNode, newEvent);

            // Decode StatusFlag
            byte statusFlag1 = newEvent.ValueBytes[CurrentOffset++];

            changeSystemBlockResponseValueNode.AddChild("Status Flag 1: " + statusFlag1.ToString("X2") +
                (statusFlag1 == 0x00 ? " OK" : " NG"), 1);

            // Decode Status Flag 2
            DecodeStatusFlag2(changeSystemBlockResponseValueNode, newEvent.ValueBytes[CurrentOffset++]);

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Register ManufactureId command' FeliCa command</para>
        /// <para>Send the formated Register ManufactureId Command Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeRegisterManufactureIdCommand(CEvent newEvent)
        {
            CEventNode registerManufactureIdCommandValueNode =
                newEvent.ValueNode.AddChild("Register Manufacture StatusId Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.REGISTER_MANUFACTURE_ID_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            // IDtc, IDm and PMm are 8 bytes each. They are followed by a 32-byte package (2 + 2 +
            // 8 + 2 + 8 + 2 + 8).
            AddIDtcNode(registerManufactureIdCommandValueNode, newEvent);
            AddIDmNode(registerManufactureIdCommandValueNode, newEvent);
            AddPMmNode(registerManufactureIdCommandValueNode, newEvent);

            CEventNode manufacturePackageNode = registerManufactureIdCommandValueNode.AddChild("Manufacture Package (Area 0000 Key)", 0);
            AddBlockListNode(manufacturePackageNode, newEvent, 1, 2, "System Code");
            AddBlockListNode(manufacturePackageNode, newEvent, 1, 2, "System Key Version");
            AddBlockListNode(manufacturePackageNode, newEvent, 1, 8, "System Key");
            AddBlockListNode(manufacturePackageNode, newEvent, 1, 2, "Area 0000 Key Version");
            AddBlockListNode(manufacturePackageNode, newEvent, 1, 8, "Area 0000 Key");
            AddBlockListNode(manufacturePackageNode, newEvent, 1, 2, "Padding Data");
            AddBlockListNode(manufacturePackageNode, newEvent, 1, 8, "Parity of Package");

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Register ManufactureId response' FeliCa command</para>
        /// <para>Send the formated Register ManufactureId Response Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeRegisterManufactureIdResponse(CEvent newEvent)
        {
            CEventNode registerManufactureIdResponseValueNode =
                newEvent.ValueNode.AddChild("Register Manufacture StatusId Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.REGISTER_MANUFACTURE_ID_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            AddIDtcNode(registerManufactureIdResponseValueNode, newEvent);

            // Decode StatusFlag
            byte statusFlag1 = newEvent.ValueBytes[CurrentOffset++];
            registerManufactureIdResponseValueNode.AddChild("Status Flag 1: " + statusFlag1.ToString("X2") +
                (statusFlag1 == 0x00 ? " OK" : " NG"), 1);

            // Decode Status Flag 2
            DecodeStatusFlag2(registerManufactureIdResponseValueNode, newEvent.ValueBytes[CurrentOffset++]);

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Self Diagnosis command' FeliCa command</para>
        /// <para>Send the formated Self Diagnosis Command Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeSelfDiagnosisCommand(CEvent newEvent)
        {
            CEventNode selfDiagnosisCommandValueNode =
                newEvent.ValueNode.AddChild("Self Diagnosis Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.SELF_DIAGNOSIS_COMMAND);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            AddIDtcNode(selfDiagnosisCommandValueNode, newEvent);
            AddBlockListNode(selfDiagnosisCommandValueNode, newEvent, 1, 2, "Diagnosis Code");

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'Self Diagnosis response' FeliCa command</para>
        /// <para>Send the formated Self Diagnosis Response Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeSelfDiagnosisResponse(CEvent newEvent)
        {
            CEventNode selfDiagnosisResponseValueNode =
                newEvent.ValueNode.AddChild("Self Diagnosis Response: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CFelicaType(CFelicaType.EFelicaType.SELF_DIAGNOSIS_RESPONSE);
            newEvent.ValueNode.Value = newEvent.EventType.EventType;

            AddIDtcNode(selfDiagnosisResponseValueNode, newEvent);

            // Decode StatusFlag
            byte statusFlag1 = newEvent.ValueBytes[CurrentOffset++];
            selfDiagnosisResponseValueNode.AddChild("Status Flag 1: " + statusFlag1.ToString("X2") +
                (statusFlag1 == 0x00 ? " OK" : " NG"), 1);

            // Decode Status Flag 2
            DecodeStatusFlag2(selfDiagnosisResponseValueNode, newEvent.ValueBytes[CurrentOffset++]);

            // A 16-byte signature follows the two status flags.
            AddBlockListNode(selfDiagnosisResponseValueNode, newEvent, 1, 
                NB_BYTES_MANUFACTURE_ID_BLOCK, "Signature");

            return newEvent;
        }

        /// <summary>
        /// <para>Try to decode the 'unknown' FeliCA command</para>
        /// <para>Send the formated unknown Event with the inside decoded events</para>
        /// </summary>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        /// <returns>a decoded event newEvent</returns>
        protected CEvent DecodeUnknownCommand(CEvent newEvent)
        {
            newEvent.ValueNode.AddChild("Unknown Command: " +
                CurrentCommandCode.ToString("X2"), 1);
            newEvent.EventType = new CEventType();
            newEvent.ValueNode.Value = newEvent.EventType.EventType;
            // An unknown code keeps an empty type and gets a status. Its payload is listed byte by
            // byte up to the CRC.
            newEvent.Status = DecodeUtils.Enums.EErrorCode.UNKNOWN_FELICA_TAG;

            while (CurrentOffset < newEvent.NBBytes - NB_BYTES_CRC)
            {
                newEvent.ValueNode.AddChild(newEvent.ValueBytes[CurrentOffset].ToString("X2"),
                    new CEventNodeType(CEventNodeType.EEventNodeTypeBase.DATA), 1);
                CurrentOffset++;
            }

            return newEvent;

				}

        /// <summary>
        /// <para>Decode all status Flag 2 for several command response</para>
        /// <para>Send the formated node with the statusFlag 2</para>
        /// </summary>
        /// <param name="eventNode">The node where the statusFlag2 has to be added</param>
        /// <param name="statusFlag2">Flag to decode</param>
        /// <returns>a decoded node eventNode</returns>
        protected CEventNode DecodeStatusFlag2(CEventNode eventNode, byte statusFlag2)
        {
            // For 00 the ": " stays with nothing after it, giving "Status Flag 2: 00 Success: ".
            string statusFlag2Error = ": ";
            switch (statusFlag2)
            {
                case 0x00:
                    break;
                case 0x01:
                    statusFlag2Error += "Purse Error";
                    break;
                case 0x02:
                    statusFlag2Error += "Cash Back Error";
                    break;
                case 0x70:
                    statusFlag2Error += "Memory Error";
                    break;
                case 0x71:
                    statusFlag2Error += "Excessive Writes";
                    break;
                case 0xA1:
                    statusFlag2Error += "Incorrect Service Number";
                    break;
                case 0xA2:
                    statusFlag2Error += "Incorrect Block Number";
                    break;
                case 0xA3:
                    statusFlag2Error += "Incorrect Service Assignment";
                    break;
                case 0xA4:
                    statusFlag2Error += "Incorrect Service Type";
                    break;
                case 0xA5:
                    statusFlag2Error += "Incorrect Access";
                    break;
                case 0xA6:
                    statusFlag2Error += "Incorrect Service Code";
                    break;
                case 0xA7:
                    statusFlag2Error += "Incorrect Access Mode";
                    break;
                case 0xA8:
                    statusFlag2Error += "Incorrect Record Number";
                    break;
                case 0xA9:
                    statusFlag2Error += "Change System Failure";
                    break;
                case 0xAA:
                    statusFlag2Error += "Key Change Failure";
                    break;
                case 0xAB:
                    statusFlag2Error += "Incorrectr Package Parity";
                    break;
                case 0xAC:
                    statusFlag2Error += "Incorrect Paramater";
                    break;
                case 0xAD:
                    statusFlag2Error += "Duplicate Registration";
                    break;
                case 0xAE:
                    statusFlag2Error += "Incorrect System Code";
                    break;
                case 0xAF:
                    statusFlag2Error += "Too Many Silmutaneous Cyclic Writes";
                    break;
                default:
                    statusFlag2Error += "Unknown Error";
                    break;
            }
            // Any value other than 00 is reported as failure, whether it is listed above or not.
            eventNode.AddChild("Status Flag 2: " + statusFlag2.ToString("X2") +
                (statusFlag2 == 0x00 ? " Success" : " Failure") +
                statusFlag2Error, 1);
            return eventNode;
        }

        /// <summary>
        /// <para>Add the IDm as a node</para>
        /// </summary>
        /// <param name="parentNode">DD the idm in a child of this Node</param>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        protected void AddIDmNode(CEventNode parentNode, CEvent newEvent)
        {
            AddBlockListNode(parentNode, newEvent, 1, NB_BYTES_MANUFACTURE_IDm, "IDm: ");
        }

        /// <summary>
        /// <para>Add the PMm as a node</para>
        /// </summary>
        /// <param name="parentNode">DD the pmm in a child of this Node</param>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        protected void AddPMmNode(CEventNode parentNode, CEvent newEvent)
        {
            AddBlockListNode(parentNode, newEvent, 1, NB_BYTES_MANUFACTURE_PMm, "PMm: ");
        }

        /// <summary>
        /// <para>Add the IDtc as a node</para>
        /// </summary>
        /// <param name="parentNode">DD the idtc in a child of this Node</param>
        /// <param name="newEvent">Transmission Event to try to decode</param>
        protected void AddIDtcNode(CEventNode parentNode, CEvent newEvent)
        {
            AddBlockListNode(parentNode, newEvent, 1, NB_BYTES_MANUFACTURE_IDm, "IDtc: ");
        }

        /// <summary>
        /// <para>Decode all blocks from the new event and gives them as a node</para>
        /// <para>All nodes are set with CurrentOffset value.</para>
        /// <para>A block element is 2 bytes long when bit 7 of its first byte is set, 3 bytes otherwise</para>
        /// </summary>
        protected void Add2Or3BlockListNode(CEventNode parentNode, CEvent newEvent, int nbBlocks)
        {
            // The element size is taken from the byte under the cursor without consuming it, and
            // AddBlockListNode then reads the whole element. For example, 80 01 is 2 bytes and 00
            // 01 02 is 3.
            for (int i = 0; i < nbBlocks; i++)
            {
                byte blockDescriptor = newEvent.ValueBytes[CurrentOffset];
                int nbBytesPerBlock = ((blockDescriptor & 0x80) == 0x80) ? 2 : 3;

                // Decode single block
                AddBlockListNode(parentNode, newEvent, 1, nbBytesPerBlock);
            }
        }

        /// <summary>
        /// <para>Decode all services from the new event and gives them as a node</para>
        /// </summary>
        protected virtual void AddServiceListNode(CEventNode parentNode, CEvent newEvent, int nbBlocks)
        {
            AddBlockListNode(parentNode, newEvent, nbBlocks, 2, "Service: ");
        }

        /// <summary>
        /// <para>Decode all area code from the new event and gives them as a node</para>
        /// </summary>
        protected void AddAreaCodeListNode(CEventNode parentNode, CEvent newEvent, int nbBlocks)
        {
            AddBlockListNode(parentNode, newEvent, nbBlocks, 2, "Area Code: ");
        }

        /// <summary>
        /// <para>Decode all Area and Service from the new event and gives them as a node</para>
        /// </summary>
        protected void AddAreaServiceListNode(CEventNode parentNode, CEvent newEvent, int nbBlocks)
        {
            AddBlockListNode(parentNode, newEvent, nbBlocks, 2, "Area/Service: ");
        }

        /// <summary>
        /// <para>Decode all system codes from the new event and gives them as a node</para>
        /// </summary>
        protected void AddSystemCodeListNode(CEventNode parentNode, CEvent newEvent, int nbBlocks)
        {
            AddBlockListNode(parentNode, newEvent, nbBlocks, 2, "System Code: ");
        }
        /// <summary>
        /// <para>Decode all blocks from the new event and gives them as a node</para>
        /// <para>All nodes are set with CurrentOffset value.</para>
        /// </summary>
        protected void AddBlockListNode(CEventNode parentNode, CEvent newEvent, int nbBlocks, int nbBytesPerBlock, string nodeText = "")
        {
            // This is the cursor shared by all decoders: each block reads nbBytesPerBlock bytes
            // from CurrentOffset and moves it on. Bytes past NBBytes are skipped, so a short frame
            // gives a shorter value while the node's NBBytes still states the full width. The
            // bound is the frame end, not the CRC start, so a short payload can read into the CRC
            // bytes.
            for (int i = 0; i < nbBlocks; i++)
            {
                CEventNode blockNode = parentNode.AddChild(nodeText, 0);
                blockNode.NBBytes = nbBytesPerBlock;
                string value = "";
                for (int j = 0; j < nbBytesPerBlock - 1; j++)
                {
                    if (CurrentOffset < newEvent.NBBytes)
                        value += newEvent.ValueBytes[CurrentOffset++].ToString("X2") + " ";
                }
                if (CurrentOffset < newEvent.NBBytes)
                    value += newEvent.ValueBytes[CurrentOffset++].ToString("X2");
                // The value is appended to the node text, so a label such as "IDm: " ends up in
                // front, as in "IDm: 01 02". Bytes are separated by single spaces, with none after
                // the last.
                blockNode.Value += value;
            }
        }

        protected bool CheckTypeFelica(CEventType cEventType,
            CFelicaType.EFelicaType eFelicaEventType)
        {
            // Compares labels, not enum values.
            return (cEventType.EventType == CFelicaType.GetFelicaTypeLabel(eFelicaEventType));
        }

        public override List<string> GetReaderFrames()
        {
            return CFelicaType.GetReaderFelicaTypeLabel();
        }

        public override List<string> GetCardFrames()
        {
            return CFelicaType.GetCardFelicaTypeLabel();
        }

        #endregion
    }
}
