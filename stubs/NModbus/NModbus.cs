// Stand-in for the NModbus library (not served here): only the members TurntableControl.RD300 and DeviceDiscovery
// call. A Modbus TCP master: MBAP header, function codes 03, 06 and 16, exception replies
// raised as SlaveException.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using NModbus.IO;

namespace NModbus
{
    public interface IModbusMaster : IDisposable
    {
        IModbusTransport Transport { get; }

        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        Task WriteSingleRegisterAsync(byte slaveAddress, ushort registerAddress, ushort value);

        Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    public interface IModbusTransport : IDisposable
    {
        /// <summary>How many times a request is sent again after an I/O error or timeout.</summary>
        int Retries { get; set; }

        IStreamResource StreamResource { get; }
    }

    public class ModbusFactory
    {
        public IModbusMaster CreateMaster(TcpClient client) => new ModbusTcpMaster(new ModbusTcpTransport(new TcpClientAdapter(client)));
    }

    /// <summary>The slave answered with an exception reply (function code | 0x80).</summary>
    public class SlaveException : Exception
    {
        public SlaveException(byte functionCode, byte slaveExceptionCode)
            : base($"Modbus slave exception {slaveExceptionCode} for function {functionCode}.")
        {
            FunctionCode = functionCode;
            SlaveExceptionCode = slaveExceptionCode;
        }

        public byte FunctionCode { get; }

        public byte SlaveExceptionCode { get; }
    }

    internal sealed class ModbusTcpMaster : IModbusMaster
    {
        private readonly ModbusTcpTransport _transport;

        public ModbusTcpMaster(ModbusTcpTransport transport) => _transport = transport;

        public IModbusTransport Transport => _transport;

        /// <summary>
        /// The count of registers is not checked here. NModbus refuses a count outside 1 to 125
        /// with an ArgumentException before anything is sent; this stub sends whatever it is given.
        /// </summary>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] reply = _transport.Send(slaveAddress, 3, Words(startAddress, numberOfPoints));
            if (reply.Length < 1 || reply[0] != reply.Length - 1 || reply[0] % 2 != 0)
                throw new IOException("Malformed read reply.");
            var values = new ushort[reply[0] / 2];
            for (int i = 0; i < values.Length; i++)
                values[i] = (ushort)(reply[1 + 2 * i] << 8 | reply[2 + 2 * i]);
            return values;
        }

        public Task WriteSingleRegisterAsync(byte slaveAddress, ushort registerAddress, ushort value) =>
            Task.Run(() => _transport.Send(slaveAddress, 6, Words(registerAddress, value)));

        /// <summary>
        /// The length of data is not checked here. NModbus refuses more than 123 registers, or
        /// none, with an ArgumentException before sending. In this stub, a longer array overflows
        /// the byte count in pdu[4] and the word count instead.
        /// </summary>
        public Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            var pdu = new byte[5 + data.Length * 2];
            Words(startAddress, (ushort)data.Length).CopyTo(pdu, 0);
            pdu[4] = (byte)(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
                Words(data[i]).CopyTo(pdu, 5 + 2 * i);
            return Task.Run(() => _transport.Send(slaveAddress, 16, pdu));
        }

        public void Dispose() => _transport.Dispose();

        private static byte[] Words(params ushort[] words)
        {
            var bytes = new byte[words.Length * 2];
            for (int i = 0; i < words.Length; i++)
            {
                bytes[2 * i] = (byte)(words[i] >> 8);
                bytes[2 * i + 1] = (byte)words[i];
            }
            return bytes;
        }
    }

    internal sealed class ModbusTcpTransport : IModbusTransport
    {
        private readonly object _lock = new object();
        private ushort _transactionId;

        public ModbusTcpTransport(IStreamResource streamResource) => StreamResource = streamResource;

        public int Retries { get; set; } = 3;

        public IStreamResource StreamResource { get; }

        /// <summary>Sends one request and returns the reply's data after the function code.</summary>
        public byte[] Send(byte unitId, byte functionCode, byte[] data)
        {
            lock (_lock)
            {
                for (int attempt = 0; ; attempt++)
                {
                    ushort id = ++_transactionId;
                    try
                    {
                        return SendOnce(id, unitId, functionCode, data);
                    }
                    catch (Exception e) when (e is IOException or TimeoutException && attempt < Retries)
                    {
                    }
                }
            }
        }

        private byte[] SendOnce(ushort id, byte unitId, byte functionCode, byte[] data)
        {
            // MBAP: transaction id, protocol id 0, length of unit id + PDU, unit id.
            var frame = new byte[8 + data.Length];
            frame[0] = (byte)(id >> 8);
            frame[1] = (byte)id;
            frame[4] = (byte)((data.Length + 2) >> 8);
            frame[5] = (byte)(data.Length + 2);
            frame[6] = unitId;
            frame[7] = functionCode;
            data.CopyTo(frame, 8);
            StreamResource.Write(frame, 0, frame.Length);

            while (true)
            {
                byte[] header = ReadExactly(7);
                int length = header[4] << 8 | header[5];
                if (length < 2)
                    throw new IOException("Malformed MBAP header.");
                byte[] pdu = ReadExactly(length - 1);
                // A late reply to an earlier, timed-out request is skipped.
                if ((header[0] << 8 | header[1]) != id)
                    continue;
                if (pdu[0] == (functionCode | 0x80))
                    throw new SlaveException(functionCode, pdu.Length > 1 ? pdu[1] : (byte)0);
                if (pdu[0] != functionCode)
                    throw new IOException($"Reply has function code {pdu[0]}, expected {functionCode}.");
                return pdu.AsSpan(1).ToArray();
            }
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = StreamResource.Read(buffer, read, count - read);
                if (n == 0)
                    throw new IOException("Connection closed by the slave.");
                read += n;
            }
            return buffer;
        }

        public void Dispose() => StreamResource.Dispose();
    }
}

namespace NModbus.IO
{
    public interface IStreamResource : IDisposable
    {
        int Read(byte[] buffer, int offset, int count);

        void Write(byte[] buffer, int offset, int count);
    }

    /// <summary>The TcpClient is kept in the private field <c>_tcpClient</c>, where TurntableControl.RD300 reads it for its connection text.</summary>
    public class TcpClientAdapter : IStreamResource
    {
        private readonly TcpClient _tcpClient;

        public TcpClientAdapter(TcpClient tcpClient) => _tcpClient = tcpClient;

        public int Read(byte[] buffer, int offset, int count) => _tcpClient.GetStream().Read(buffer, offset, count);

        public void Write(byte[] buffer, int offset, int count) => _tcpClient.GetStream().Write(buffer, offset, count);

        public void Dispose() => _tcpClient.Dispose();
    }
}
