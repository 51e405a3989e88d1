using System;
using System.IO;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    /// <summary>
    /// UDF transport that exchanges framed <see cref="Message"/>s over a pair of streams.
    /// Each frame starts with its length as a four-byte little-endian integer.
    /// </summary>
    public class Transmitter
    {
        #region private fields
        private readonly Stream _input;
        private readonly Stream _output;
        private readonly object _writeLock = new object();
        #endregion
        #region constructor
        /// <summary>
        /// Initializes an instance of the <see cref="Transmitter"/> class.
        /// </summary>
        /// <param name="input">Stream the frames are received from</param>
        /// <param name="output">Stream the frames are sent to</param>
        public Transmitter(Stream input, Stream output)
        {
            _input = input;
            _output = output;
        }
        #endregion
        #region public methods
        /// <summary>
        /// Sends one message; devices answer from parallel tasks, so one writer at a time.
        /// </summary>
        public void SendMessage(Message message)
        {
            byte[] bytes = Message.Serialize(message);
            // Serialization happens outside the lock, so writers only wait for the write and
            // flush. Each frame is flushed whole before the next writer starts.
            lock (_writeLock)
            {
                _output.Write(bytes, 0, bytes.Length);
                _output.Flush();
            }
        }
        /// <summary>
        /// Receives the bytes of one whole frame.
        /// </summary>
        /// <returns>The frame, length included, or <c>null</c> at the end of the stream</returns>
        public byte[] ReceiveFrame()
        {
            var length = new byte[4];
            // A stream that ends before all four length bytes arrive yields null, the same as a
            // clean end.
            if (!ReadFully(length, 0, 4))
            {
                return null;
            }
            // The little-endian length counts the four length bytes themselves. For example, bytes
            // 10 00 00 00 give a 10-byte frame with 6 bytes after the header.
            var frame = new byte[length[0] | (length[1] << 8) | (length[2] << 16) | (length[3] << 24)];
            Buffer.BlockCopy(length, 0, frame, 0, 4);
            // A stream that ends partway through the frame also yields null, and the partial bytes
            // are dropped.
            return ReadFully(frame, 4, frame.Length - 4) ? frame : null;
        }
        #endregion
        #region private methods
        private bool ReadFully(byte[] buffer, int offset, int count)
        {
            // Stream.Read may return fewer bytes than requested, so the loop continues until count
            // is met. A return of 0 means the stream has ended.
            while (count > 0)
            {
                int read = _input.Read(buffer, offset, count);
                if (read <= 0)
                {
                    return false;
                }
                offset += read;
                count -= read;
            }
            return true;
        }
        #endregion
    }
}
