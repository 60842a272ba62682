// Stand-in for the analyzer's decoding framework (assembly DecodeUtils): the analyzer cannot be had,
// so this holds just the members that the FeliCa decoder calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using DecodeUtils.Enums;
using DecodeUtils.Events;

namespace DecodeUtils
{
    /// <summary>
    /// Type of a decoded event: its label.
    /// </summary>
    [Serializable]
    public class CEventType
    {
        /// <summary>
        /// Base types, shared by every protocol.
        /// </summary>
        public enum EEventTypeBase
        {
            /// <summary>
            /// No known type.
            /// </summary>
            No
        }

        public CEventType()
        {
            EventType = GetTypeBaseLabel(EEventTypeBase.No);
        }

        /// <summary>
        /// Label of the type.
        /// </summary>
        public string EventType { get; set; }

        /// <summary>
        /// Label of a base type.
        /// </summary>
        public static string GetTypeBaseLabel(EEventTypeBase type)
        {
            return type == EEventTypeBase.No ? "Unknown" : type.ToString();
        }
    }

    /// <summary>
    /// Kinds of capture device.
    /// </summary>
    public enum EMimeviaDeviceType
    {
        ZERO,
        ACR122
    }

    /// <summary>
    /// The capture device that saw the events.
    /// </summary>
    public class CMimeviaDevice
    {
        public CMimeviaDevice(EMimeviaDeviceType type)
        {
            MimeviaDeviceType = type;
        }

        public EMimeviaDeviceType MimeviaDeviceType { get; set; }
    }

    /// <summary>
    /// CRC checks of the frames.
    /// </summary>
    public static class CCRCTools
    {
        public enum ECrcType
        {
            /// <summary>
            /// CRC-16, polynomial 0x1021, initial value 0, over the frame after its sync code, high byte first.
            /// </summary>
            CRC_FELICA
        }

        /// <summary>
        /// Checks the CRC that ends the frame and adds its node; a wrong CRC sets the node's and the event's status.
        /// </summary>
        public static void AddCrc(CEvent frame, ECrcType crcType, int nbBytesCrc, int crcOffset)
        {
            const int syncCodeLength = 2;
            int expected = 0;
            for (int i = syncCodeLength; i < crcOffset; i++)
            {
                expected ^= frame.ValueBytes[i] << 8;
                for (int bit = 0; bit < 8; bit++)
                {
                    expected = ((expected & 0x8000) != 0 ? (expected << 1) ^ 0x1021 : expected << 1) & 0xFFFF;
                }
            }
            byte[] expectedBytes = { (byte)(expected >> 8), (byte)expected };
            byte[] crc = frame.ValueBytes.Skip(crcOffset).Take(nbBytesCrc).ToArray();
            CEventNode crcNode = frame.ValueNode.AddChild("CRC: " + BitConverter.ToString(crc).Replace("-", " "), nbBytesCrc);
            if (!crc.SequenceEqual(expectedBytes))
            {
                crcNode.EventNodeStatus = new CEventNodeStatus(CEventNodeStatus.ENodeStatusBase.CommonError);
                crcNode.EventNodeStatus.StatusDescription = "CRC expected: " + BitConverter.ToString(expectedBytes).Replace("-", " ");
                frame.Status = EErrorCode.CRC_ERROR;
            }
        }
    }

    /// <summary>
    /// Configuration of the analyzer.
    /// </summary>
    public class CConfigurationFlags
    {
        /// <summary>
        /// Unit of the events' dates. Default: dates in nanoseconds, timings measured against the carrier frequency.
        /// </summary>
        public enum EEventDateUnit
        {
            Default,
            NanoSecond
        }
    }

    /// <summary>
    /// A node of a decoded event's tree.
    /// </summary>
    public class CEventNode
    {
        public CEventNode(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        public int NBBytes { get; set; }

        /// <summary>
        /// Status of the node, null when it holds no error.
        /// </summary>
        public CEventNodeStatus EventNodeStatus { get; set; }

        public List<CEventNode> Children { get; } = new List<CEventNode>();

        public CEventNode AddChild(string value, int nbBytes)
        {
            return AddChild(new CEventNode(value) { NBBytes = nbBytes });
        }

        public CEventNode AddChild(string value, CEventNodeType nodeType, int nbBytes)
        {
            return AddChild(value, nbBytes);
        }

        public CEventNode AddChild(CEventNode child)
        {
            Children.Add(child);
            return child;
        }
    }

    /// <summary>
    /// Type of a node.
    /// </summary>
    public class CEventNodeType
    {
        public enum EEventNodeTypeBase
        {
            DATA
        }

        public CEventNodeType(EEventNodeTypeBase type)
        {
        }
    }

    /// <summary>
    /// Error status of a node.
    /// </summary>
    public class CEventNodeStatus
    {
        public enum ENodeStatusBase
        {
            CommonError
        }

        public CEventNodeStatus(ENodeStatusBase status)
        {
            StatusDescription = string.Empty;
        }

        public string StatusDescription { get; set; }
    }

    /// <summary>
    /// The timings measured on an event, by name.
    /// </summary>
    public class CEventTiming
    {
        public CEventTiming(CConfigurationFlags.EEventDateUnit dateUnit)
        {
            DateUnit = dateUnit;
        }

        public CConfigurationFlags.EEventDateUnit DateUnit { get; }

        public Dictionary<string, CEventTimingDetail> TimingsDetails { get; } = new Dictionary<string, CEventTimingDetail>();

        public CEventTiming Clone()
        {
            var clone = new CEventTiming(DateUnit);
            foreach (CEventTimingDetail detail in TimingsDetails.Values)
            {
                clone.TimingsDetails.Add(detail.TimingName, new CEventTimingDetail(detail.TimingName)
                {
                    TimingStartValue = detail.TimingStartValue,
                    TimingEndValue = detail.TimingEndValue
                });
            }
            return clone;
        }

        /// <summary>
        /// Ends the measure: drops the timings that never got their end.
        /// </summary>
        public void Finalyse()
        {
            foreach (var name in TimingsDetails.Where(detail => detail.Value.TimingEndValue <= 0 ||
                detail.Value.TimingEndValue < detail.Value.TimingStartValue).Select(detail => detail.Key).ToList())
            {
                TimingsDetails.Remove(name);
            }
        }
    }

    /// <summary>
    /// One timing: its name, start and end dates.
    /// </summary>
    public class CEventTimingDetail
    {
        public CEventTimingDetail(string name)
        {
            TimingName = name;
        }

        public string TimingName { get; set; }

        public double TimingStartValue { get; set; }

        public double TimingEndValue { get; set; }
    }
}
