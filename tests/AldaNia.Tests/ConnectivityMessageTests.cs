/*
 * Checks the wire format of a device-to-cloud parameter request and parses the hub's answer to it.
 * Both tests build the request with DebugLevelRequest. The first test reads the serialized bytes
 * back field by field. The second test sends the bytes through a DeviceClient and parses the reply
 * with c2dMsg.FromByteArrayEx.
 */
using System;
using System.IO;
using AldaNia.ConnectivityModel;
using Microsoft.Azure.Devices.Client;
using Xunit;

namespace AldaNia.Tests
{
    public class ConnectivityMessageTests
    {
        private static d2cMsg DebugLevelRequest(string uniqueId)
        {
            // Built as the Cloud Connection Test's SendDebugMessage builds it.
            var d2CMsg = new d2cMsg();
            // The 16 hex digits become the 64-bit id. For example, "00A1B2C3D4E5F607" gives
            // 0x00A1B2C3D4E5F607, which is positive because its top byte is 00.
            d2CMsg.hdr.uniqueID = long.Parse(uniqueId, System.Globalization.NumberStyles.HexNumber);
            d2CMsg.hdr.version = 1;
            d2CMsg.hdr.type = D2CMSGTYPE.D2CMSG_PARAM_GET;
            var getDebugInfo = new d2cMsg_Param_Get { param = PARAMTYPES.WAVE2_PARAMTYPE_DEBUG_LOGLEVEL, optarg1 = "00", optarg2 = "00", optarg3 = "00" };
            d2CMsg.payload = getDebugInfo.ToByteArray();
            // Set after the payload is built, so that the header's size matches the payload's real
            // length.
            d2CMsg.hdr.payloadSize = (uint)d2CMsg.payload.Length;
            return d2CMsg;
        }

        [Fact]
        public void D2cMsgBytes_CarryHeaderThenPayloadOfPayloadSize()
        {
            var bytes = DebugLevelRequest("00A1B2C3D4E5F607").ToByteArray();

            var reader = new BinaryReader(new MemoryStream(bytes));
            // BinaryReader reads little-endian, so the fields are checked in their serialized
            // order: an 8-byte id, a version byte, a type byte and a 4-byte size.
            Assert.Equal(0x00A1B2C3D4E5F607L, reader.ReadInt64());
            Assert.Equal(1, reader.ReadByte());
            Assert.Equal((byte)D2CMSGTYPE.D2CMSG_PARAM_GET, reader.ReadByte());
            uint payloadSize = reader.ReadUInt32();
            // param uint32, then three strings of a uint16 length and "00".
            Assert.Equal(4u + 3 * 4, payloadSize);
            // The header is 8 + 1 + 1 + 4 = 14 bytes and the payload is 16 bytes, so the whole
            // message is 30 bytes.
            Assert.Equal(14 + payloadSize, (uint)bytes.Length);
            Assert.Equal((uint)PARAMTYPES.WAVE2_PARAMTYPE_DEBUG_LOGLEVEL, reader.ReadUInt32());
            // Only the first string is checked: its length 2 as a little-endian uint16 (bytes 2,
            // 0), then the ASCII bytes of "00".
            Assert.Equal(new byte[] { 2, 0, (byte)'0', (byte)'0' }, reader.ReadBytes(4));
        }

        [Fact]
        public void FromByteArrayEx_ParsesTheHubsParamGetResponse()
        {
            const string uniqueId = "00C0FFEE00000012";
            using (var client = DeviceClient.Create("hub.connectivity-tests.local", new DeviceAuthenticationWithRegistrySymmetricKey(uniqueId, "key"), TransportType.Mqtt))
            {
                // GetAwaiter().GetResult() blocks until the call finishes and rethrows its
                // exception without wrapping it in AggregateException.
                client.SendEventAsync(new Message(DebugLevelRequest(uniqueId).ToByteArray())).GetAwaiter().GetResult();
                var message = client.ReceiveAsync(TimeSpan.FromSeconds(5)).GetAwaiter().GetResult();

                // The reply type and the parsed payload come back through the out parameters as
                // well as in the returned message.
                var response = c2dMsg.FromByteArrayEx(new BinaryReader(message.BodyStream), out C2DMSGTYPE msgType, out object parseResult);

                Assert.Equal(C2DMSGTYPE.C2DMSG_PARAM_GET_RSP, msgType);
                Assert.Equal(C2DMSGTYPE.C2DMSG_PARAM_GET_RSP, response.hdr.type);
                // "X16" pads to 16 upper-case hex digits, so the id's leading zeros come back and
                // the text equals uniqueId.
                Assert.Equal(uniqueId, string.Format("{0:X16}", response.hdr.uniqueID));
                // The parse result is the four bytes of the requested parameter id, as
                // BitConverter lays them out on this machine.
                Assert.Equal(BitConverter.GetBytes((uint)PARAMTYPES.WAVE2_PARAMTYPE_DEBUG_LOGLEVEL), (byte[])parseResult);
            }
        }
    }
}
