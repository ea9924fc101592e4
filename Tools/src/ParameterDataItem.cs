/*
 * Holds a byte buffer for one address, together with flags that track whether it has changed, been
 * requested, is read only once, or has a running timeout. Values are read and written through
 * GetBytes and SetBytes, which can swap byte pairs and 16-bit halves so multi-byte values can be
 * moved between byte orders. The SetBytes overload that takes those flags records whether any byte
 * actually differs. Clone copies the buffer and carries over the timer and request state.
 */
using System;

namespace Tools
{
    public class ParameterDataItem
    {
        byte[] m_data;
        /// <summary>
        /// Arbitrary object attached to the item; Clone copies the reference, not the object.
        /// </summary>
        object m_obj;
        private int m_address;
        /// <summary>
        /// Deadline in Environment.TickCount milliseconds, or 0 when no timer runs. It is held as a
        /// long, so adding the timeout to the tick count is done in 64-bit arithmetic.
        /// </summary>
        private long m_timeOut;
        private bool m_timerRunning;
        /// <summary>
        /// Set by SetBytes and cleared only through the Changed property.
        /// </summary>
        private bool m_changed;
        private bool m_requested;
        private bool m_disableRefresh;
        private bool m_staticVar;

        public bool Changed
        {
            get { return m_changed; }
            set { m_changed = value; }
        }

        public ParameterDataItem Clone()
        {
            // A zero timeout keeps the constructor from starting a new timer, so the original
            // deadline and timer flag are copied afterwards instead. Changed and IsRefreshDisabled
            // are not set here, so the copy starts with both false.
            ParameterDataItem persist = new ParameterDataItem((byte[])m_data.Clone(), 0, m_address);
            persist.TimeOut = m_timeOut;
            persist.IsRequested = this.IsRequested;
            persist.Object = this.Object;
            persist.IsTimerRunning = m_timerRunning;
            persist.IsStatic = m_staticVar;
            return persist;
        }

        public bool IsEqual(byte[] data)
        {
            if (data.Length != m_data.Length)
                return false;

            bool result = true;
            for (int i = 0; i < m_data.Length; i++)
            {
                if (m_data[i] != data[i])
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        public ParameterDataItem(byte[] items, long timeOutSeconds, int address)
        {
            // The array is kept by reference, unlike the Data setter, which copies it.
            m_data = items;
            m_address = address;
            // Example: with TickCount at 10,000 and a 5-second timeout, the deadline becomes
            // 15,000. A zero timeout leaves the timer off and the deadline at 0.
            m_timerRunning = timeOutSeconds == 0 ? false : true;
            m_timeOut = m_timerRunning ? Environment.TickCount + timeOutSeconds * 1000 : 0;
        }

        /// <summary>
        /// when true, the value for this address will only be read once.
        /// </summary>
        public bool IsStatic
        {
            get {
                // IsStatic and the three flags below lock on the instance, while the other fields
                // are read and written without a lock.
                lock (this)
                {
                    return m_staticVar;
                }
            }
            set {
                lock (this)
                {
                    m_staticVar = value;
                }
            }
        }

        public bool IsTimerRunning
        {
            get { lock (this) { return m_timerRunning; } }
            set { lock (this) { m_timerRunning = value; } }
        }

        public bool IsRequested
        {
            get { lock (this) { return m_requested; } }
            set { lock (this) { m_requested = value; } }
        }

        public bool IsRefreshDisabled
        {
            get { lock (this) { return m_disableRefresh; } }
            set { lock (this) { m_disableRefresh = value; } }
        }

        public bool IsTimeOut()
        {
            if (!m_timerRunning)
                return false;
            // Environment.TickCount is an int that wraps from positive to negative, so a plain
            // comparison is used only when the deadline and the current tick have the same sign.
            // When the signs differ, the item counts as timed out only while the tick is negative,
            // as when a positive deadline was set before the counter wrapped.
            if ((m_timeOut < 0 && Environment.TickCount < 0)
                || (m_timeOut >= 0 && Environment.TickCount >= 0))
                return (m_timeOut <= Environment.TickCount);
            else
                return (Environment.TickCount < 0);
        }

        /// <summary>
        /// requested/current port address information
        /// </summary>
        public int Address
        {
            get { return m_address; }
            set { m_address = value; }
        }

        public long TimeOut
        {
            get { return m_timeOut; }
            set { m_timeOut = value; }
        }


        public byte[] Data
        {
            get { return m_data; }
            set{
                m_data = new byte[value.Length];
                Array.Copy(value, m_data, value.Length);
            }
        }

        public int Length
        {
            get { return m_data.Length; }
        }

        public byte[] GetBytes(int arrayIndex, int count, bool reverse, bool wordSwap)
        {
            // Reverse swaps each pair of adjacent bytes and leaves an odd last byte in place; word
            // swap then exchanges the two 16-bit halves of each full 4-byte group. Example: source
            // bytes 01 02 03 04 with both flags become 02 01 04 03 after the pair swap, then 04 03
            // 02 01 after the word swap.
            byte[] data = new byte[count];
            byte[] stream = m_data;
            if (reverse)
            {
                int i = 0;
                // A single byte is copied directly, and the pair loop below then does nothing.
                if (count == 1)
                    data[i++] = stream[arrayIndex];
                for (; i < count - 1; i += 2)
                {
                    data[i + 1] = stream[arrayIndex + i];
                    data[i] = stream[arrayIndex + i + 1];
                }
                if (i < count)
                    data[i] = stream[arrayIndex + i];
            }
            else
                Array.Copy(stream, arrayIndex, data, 0, count);

            if (wordSwap)
            {
                int len = count;
                int p = 0;
                // Trailing bytes that do not fill a 4-byte group are left as they are.
                while (len >= 4)
                {
                    byte temp = data[p];
                    byte temp2 = data[p + 1];
                    data[p] = data[p + 2];
                    data[p + 1] = data[p + 3];
                    data[p + 2] = temp;
                    data[p + 3] = temp2;
                    p += 4;
                    len -= 4;
                }
            }

            return data;
        }

        public void SetBytes(int arrayIndex, byte[] data, bool reverse, bool wordSwap)
        {
            // Writes into a copy first, so the result can be compared with the current buffer
            // before that buffer is overwritten.
            byte[] stream = new byte[m_data.Length];
            Array.Copy(m_data, stream, m_data.Length);
            // The steps run in the opposite order to GetBytes, word swap first and pair swap
            // second, so bytes read with given flags are written back in the same layout. The word
            // swap rearranges the caller's array in place.
            if (wordSwap)
            {
                int len = data.Length;
                int p = 0;
                while (len >= 4)
                {
                    byte temp = data[p];
                    byte temp2 = data[p + 1];
                    data[p] = data[p + 2];
                    data[p + 1] = data[p + 3];
                    data[p + 2] = temp;
                    data[p + 3] = temp2;
                    p += 4;
                    len -= 4;
                }
            }
            if (reverse)
            {
                int i = 0;
                if (data.Length == 1)
                    stream[arrayIndex] = data[i++];
                for (; i < data.Length - 1;  i += 2)
                {
                    stream[arrayIndex + i] = data[i + 1];
                    stream[arrayIndex + i + 1] = data[i];
                }
                if (i < data.Length)
                    stream[arrayIndex + i] = data[i];
            }
            else
                Array.Copy(data, 0, stream, arrayIndex, data.Length);

            // Changed is raised only when at least one byte in the written range differs, so
            // rewriting identical values leaves it as it was.
            for (int i = 0; i < data.Length; i++)
            {
                if (stream[arrayIndex + i] != m_data[arrayIndex + i])
                {
                    m_changed = true;
                    break;
                }
            }
            Array.Copy(stream, 0, m_data, 0, stream.Length);
        }

        public void SetBytes(int arrayIndex, byte[] data)
        {
            // An index past the end writes nothing; otherwise the copy is cut at the end of the
            // buffer. Example: an 8-byte buffer, index 6 and 4 input bytes copy only 2 bytes.
            // Changed is set whenever anything is copied, without comparing bytes.
            if (arrayIndex < m_data.Length)
            {
                int length = data.Length + arrayIndex > m_data.Length ? m_data.Length - arrayIndex : data.Length;
                Array.Copy(data, 0, m_data, arrayIndex, length);
                m_changed = true;
            }
        }

        public object Object
        {
            get { return m_obj; }
            set { m_obj = value; }
        }
    }

}
