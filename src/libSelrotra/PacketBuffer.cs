/*
 * A byte buffer with a fixed capacity, a cursor and a logical length, used to build and parse
 * packets byte by byte. Writes go through poke and reads through peek, and both move the cursor
 * through seek, which also grows the length. An AutoResetEvent lets one thread wait until another
 * signals.
 */
using System;
using System.Threading;

namespace libSelrotra
{
    public class PacketBuffer
    {
        public PacketBuffer()
        {
            setCapacity(0);
        }

        public PacketBuffer(int nBytes)
        {
            setCapacity(nBytes);
        }

        public PacketBuffer(byte[] source)
        {
            setCapacity(source.Length);
            for (int i = 0; i < source.Length; ++i)
            {
                writeByte(source[i]);
            }
            // Writing left the cursor at the end, so it is moved back to let reads start at byte
            // 0.
            rewind();
        }

        public void setCapacity(int nBytes)
        {
            _data = new byte[nBytes];
            _len = _pos = 0;
            while (_pos < nBytes)
            {
                _data[_pos] = 0;
                _pos++;
            }
            // The zeroing loop leaves _pos at nBytes, so rewinding returns the cursor to 0 with
            // length 0.
            rewind();
        }

        public void rewind()
        {
            seek(0);
        }
        public void seek(int iPos)
        {
            // The cursor is held within 0 to capacity-1, and moving it past the length extends the
            // length, so bytes skipped over count as data and read as zero unless written.
            if (iPos >= _capacity)
                iPos = _capacity - 1;
            if (iPos < 0)
                iPos = 0;
            
            _pos = iPos;
            if (_len < iPos)
                _len = iPos;
        }
        public void skip(int nSkip)
        {
            seek(_pos + nSkip);
        }
        public int tell()
        {
            return _pos;
        }
        public int size()
        {
            return _len;
        }

        public byte readByte()
        {
            byte val = peek(_pos);
            skip(1);
            return val;
        }
        public void writeByte(int b)
        {
            poke(_pos, (byte)b);
            skip(1);
        }

        /// <summary>
        /// Low byte first: 0x1234 is written as 0x34 then 0x12.
        /// </summary>
        public void writeWordLittleEndian(int w)
        {
            writeByte((Int16)w & 0xFF);
            writeByte((Int16)(w >> 8) & 0xFF);
        }
        public int writeWordLittleEndian()
        {
            int LB = readByte();
            int HB = readByte();
            return (HB << 8) | (LB);
        }

        /// <summary>
        /// High byte first over three bytes: 0x012345 is written as 0x01, 0x23, 0x45, and
        /// readTriple rebuilds it in the same order.
        /// </summary>
        public void writeTriple(int b3)
        {
            writeByte((b3 >> 16) & 0xFF);
            writeByte((b3 >> 8) & 0xFF);
            writeByte((b3) & 0xFF);
        }

        public int readTriple()
        {
            int b1 = readByte();
            int b2 = readByte();
            int b3 = readByte();
            return (b1 << 16) | (b2 << 8) | (b3);
        }

        public byte peek(int iPos)
        {
            // Positions at or past the length read as 0 instead of throwing.
            if (iPos >= _len)
                return 0;

            return _data[iPos];
        }

        public void poke(int iPos, byte b)
        {
            // A write at or past capacity is dropped silently; otherwise the length grows to cover
            // the written byte.
            if (iPos < _capacity)
            {
                _data[iPos] = b;
                if (_len < iPos + 1)
                    _len = iPos + 1;
            }
        }
        public byte[] readBytes(int nRead)
        {
            // The request is cut to what lies between the cursor and the length: with length 10
            // and cursor 7, asking for 5 returns 3 bytes.
            int nLeft = _len - _pos;
            if (nRead > nLeft)
                nRead = nLeft;

            byte[] buf = new byte[nRead];
            for (int i = 0, n = nRead; i < n; i++)
                buf[i] = readByte();

            return buf;
        }

        public void writeBytes(byte[] source)
        {
            int i = 0;
            while (i < source.Length)
                writeByte(source[i++]);
        }

        public byte[] dupBytes()
        {
            int i = 0, n = size();
            byte[] data = new byte[n];
            for (i = 0; i < n; i++)
                data[i] = peek(i);
            return data;
        }

        #region Event Handlers
        public bool Reset()
        {
            return _event.Reset();
        }
        public bool Set()
        {
            return _event.Set();
        }
        public bool WaitOne(int msWaitTimeout)
        {
            return _event.WaitOne(msWaitTimeout);
        }
        #endregion Event Handlers

        #region "YEWT packet data management"
        protected int _capacity
        {
            get { return _data.Length; }
        }
        #endregion

        protected int _pos = 0;
        protected int _len = 0;
        /// <summary>
        /// Starts signaled, so the first WaitOne returns at once, and each successful wait resets
        /// it until Set is called again.
        /// </summary>
        protected AutoResetEvent _event = new AutoResetEvent(true);
        protected byte[] _data = new byte[0];
    }

}
