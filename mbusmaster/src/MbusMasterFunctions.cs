using System;
using System.Runtime.InteropServices;

namespace mbusmaster
{
    /// <summary>
    /// Base class holding the driver handle and exposing each driver function; every public call
    /// passes mbusHdl straight through, so the derived class must set mbusHdl before any protocol
    /// call is made.
    /// </summary>
    public abstract class MbusMasterFunctions
    {
        #region "Private members"

        /// <summary>
        /// Flag to enable byte-swapping of 32-bit integers
        /// </summary>
        private bool fSwapInts;

        /// <summary>
        /// Flag to enable byte-swapping of 32-bit floating-point values
        /// </summary>
        private bool fSwapFloats;

        #endregion

        #region "Protected members"

        /// <summary>
        /// Opaque simply hovering around to retain access to the internal C++ handle.
        /// </summary>
        protected IntPtr mbusHdl;

        #endregion

        #region "Private methods"

        #region "C external library calls"

        /// <summary>
        /// All driver entry points bind to this library name; renaming or moving it breaks every
        /// call at its first use.
        /// </summary>
        [DllImport("libmbusmaster.dll")]
        static extern private void mbusMaster_destroyProtocol(IntPtr mbusHdl);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_writeMultipleRegisters(IntPtr mbusHdl, int slaveAddr, int startRef, Int16[] refArrPtr, int refCnt);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_writeMultipleLongInts(IntPtr mbusHdl, int slaveAddr, int startRef, int[] refArrPtr, int refCnt);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_writeMultipleMod10000(IntPtr mbusHdl, int slaveAddr, int startRef, int[] refArrPtr, int refCnt);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_writeMultipleFloats(IntPtr mbusHdl, int slaveAddr, int startRef, float[] refArrPtr, int refCnt);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_readMultipleRegisters(IntPtr mbusHdl, int slaveAddr, Int32 startRef, Int16[] refArrPtr, Int32 refCnt);
        
        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_readMultipleLongInts(IntPtr mbusHdl, Int32 slaveAddr, Int32 startRef, int[] refArrPtr, Int32 refCnt);
        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_readMultipleMod10000(IntPtr mbusHdl, Int32 slaveAddr, Int32 startRef, int[] refArrPtr, Int32 refCnt);
        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_readMultipleFloats(IntPtr mbusHdl, int slaveAddr, int startRef, float[] refArrPtr, int refCnt);
        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_readCoils(IntPtr mbusHdl, int slaveAddr, int startRef, int[] refArrPtr, int refCnt);
        
        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_readInputDiscretes(IntPtr mbusHdl, int slaveAddr, Int32 startRef, int[] refArrPtr, Int32 refCnt);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_readInputRegisters(IntPtr mbusHdl, int slaveAddr, Int32 startRef, Int16[] refArrPtr, Int32 refCnt);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_readInputLongInts(IntPtr mbusHdl, Int32 slaveAddr, Int32 startRef, int[] refArrPtr, Int32 refCnt);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_readInputMod10000(IntPtr mbusHdl, Int32 slaveAddr, Int32 startRef, int[] refArrPtr, Int32 refCnt);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_readInputFloats(IntPtr mbusHdl, Int32 slaveAddr, Int32 startRef, float[] refArrPtr, Int32 refCnt);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_writeCoil(IntPtr mbusHdl, Int32 slaveAddr, Int32 bit, Int32 bitVal);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_writeSingleRegister(IntPtr mbusHdl, Int32 slaveAddr, Int32 reg, Int16 regVal);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_readFileRecord(IntPtr mbusHdl, Int32 slaveAddr, Int32 referenceType, 
                                                            Int32 fileNumber, Int32 startRef, Int16[] regArr, Int32 numRegs);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_writeFileRecord(IntPtr mbusHdl, Int32 slaveAddr, Int32 referenceType,
                                                             Int32 fileNumber, Int32 startRef, Int16[] regArr, Int32 numRegs);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_readDeviceIdentification(IntPtr mbusHdl, Int32 slaveAddr, 
                                        Int32 readDeviceIDcode, Int32 objectId, byte[] byteArr);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_readExceptionStatus(IntPtr mbusHdl, Int32 slaveAddr, ref byte statusByte);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_forceMultipleCoils(IntPtr mbusHdl, Int32 slaveAddr, Int32 startRef, int[] refArr, Int32 refCnt);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_maskWriteRegister(IntPtr mbusHdl, Int32 slaveAddr, Int32 reg, 
                                                                UInt16 andMask, UInt16 orMask);
        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_readWriteRegisters(IntPtr mbusHdl, Int32 slaveAddr, Int32 readRef,
                                                                Int16[] readArr, Int32 readCnt, Int32 writeRef, Int16[] writeArr, Int32 writeCnt);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_getRetryCnt(IntPtr mbusHdl);
        [DllImport("libmbusmaster.dll")]
        static extern private uint mbusMaster_getTotalCounter(IntPtr mbusHdl);
        [DllImport("libmbusmaster.dll")]
        static extern private void mbusMaster_resetTotalCounter(IntPtr mbusHdl);
        [DllImport("libmbusmaster.dll")]
        static extern private uint mbusMaster_getSuccessCounter(IntPtr mbusHdl);
        [DllImport("libmbusmaster.dll")]
        static extern private void mbusMaster_resetSuccessCounter(IntPtr mbusHdl);

        [DllImport("libmbusmaster.dll")]
        static extern private void mbusMaster_configureBigEndianInts(IntPtr mbusHdl);
        [DllImport("libmbusmaster.dll")]
        static extern private void mbusMaster_configureSwappedFloats(IntPtr mbusHdl);
        [DllImport("libmbusmaster.dll")]
        static extern private void mbusMaster_configureLittleEndianInts(IntPtr mbusHdl);
        [DllImport("libmbusmaster.dll")]
        static extern private void mbusMaster_configureIeeeFloats(IntPtr mbusHdl);

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_isOpen(IntPtr mbusHdl);
        [DllImport("libmbusmaster.dll")]
        static extern private void mbusMaster_closeProtocol(IntPtr mbusHdl);
        /// <summary>
        /// The return value is marshaled to a managed string by the interop layer.
        /// </summary>
        [DllImport("libmbusmaster.dll")]
        static extern private string mbusMaster_getPackageVersion();

        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_getTimeout(IntPtr mbusHdl);
        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_setPollDelay(IntPtr mbusHdl, int pollDelay);
        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_getPollDelay(IntPtr mbusHdl);
        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_setTimeout(IntPtr mbusHdl, int timeOut);
        [DllImport("libmbusmaster.dll")]
        static extern private int mbusMaster_setRetryCnt(IntPtr mbusHdl, int retryCnt);

        #endregion

        #endregion

        #region "Public properties"

        /// <summary>
        /// Response timeout for queries (in milliseconds)
        /// </summary>
        public Int32 timeout
        {
            // Each read goes to the driver rather than a cached field, so the value reflects
            // whatever the driver last accepted.
            get { return getTimeout(); }
            set { setTimeout(value); }
        }

        /// <summary>
        /// Communication poll delay (in milliseconds)
        /// </summary>
        public Int32 pollDelay
        {
            get { return getPollDelay(); }
            // The setter discards setPollDelay's result, which is always 0 anyway.
            set { setPollDelay(value); }
        }

        /// <summary>
        /// Flag to automatically re-poll the slave whenever it doesn't
        /// respond within the response timeout
        /// </summary>
        /// <remarks>
        /// numRetries=0 - no retries are issued.
        /// numRetries=1 - a single retry is issued.
        /// numRetries>1 - numRetries retries are issued.
        /// </remarks>
        public Int32 retryCnt
        {
            get { return getRetryCnt(); }
            // The setter discards the driver's status, so a rejected retry count fails silently
            // here.
            set { setRetryCnt(value); }
        }

        /// <summary>
        /// Flag to use big endian convention for 32-bit integers
        /// </summary>
        public bool bigEndianInts
        {
            // Returns the cached flag, not the driver's state; calling configureBigEndianInts or
            // configureLittleEndianInts directly changes the driver without updating this flag.
            get { return fSwapInts; }
            set { setBigEndianInts(value); }
        }

        /// <summary>
        /// Flag to use swapped convention for floating-point values
        /// </summary>
        public bool swappedFloats
        {
            // Returns the cached flag; calling configureSwappedFloats or configureIeeeFloats
            // directly bypasses it, so the two can disagree.
            get { return fSwapFloats; }
            set { setSwappedFloats(value); }
        }

        #endregion
        
        #region "Constructor"
       
        /// <summary>
        /// Default constructor
        /// </summary>
        protected MbusMasterFunctions()
        {
            // These setters run from the base constructor, before any derived constructor body has
            // assigned mbusHdl, so each native call here receives whatever mbusHdl holds at that
            // moment (IntPtr.Zero unless a field initializer set it). The swap flags are still
            // cached as false even if the driver ignores the call.
            timeout = 1000;
            retryCnt = 0;
            pollDelay = 0;
            // Going through the properties rather than the fields keeps fSwapFloats and fSwapInts
            // in step with the configure calls made to the driver.
            swappedFloats = false;
            bigEndianInts = false;
        }

        #endregion
        
        #region "Protocol functions"

        #region "Write register functions"
        /// <summary>
        /// Write a block of holding registers to the slave device.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="regArr">Holding registers to write</param>
        /// <returns>The number of bytes written, or -1 if a failure occurred</returns>
        public int writeMultipleRegisters(int slaveAddr, int startRef, Int16[] regArr)
        {
            // The count is the array length (upper bound plus one), so the whole array is written;
            // a null array throws before the driver is reached, and an empty array passes a count
            // of 0.
            return mbusMaster_writeMultipleRegisters(mbusHdl, slaveAddr, startRef, regArr, regArr.GetUpperBound(0) + 1);
        }

        /// <summary>
        /// Write a block of holding registers to the slave device.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="regArr">Holding registers to write</param>
        /// <param name="numRegs">Number of holding registers to write</param>
        /// <returns>The number of bytes written, or -1 if a failure occurred</returns>
        public int writeMultipleRegisters(int slaveAddr, int startRef, Int16[] regArr, int numRegs)
        {
            // verify that numRegs <= requested registers
            if (numRegs > regArr.GetUpperBound(0) + 1)
            {
                // A numRegs larger than the array is cut down to the array length so the driver
                // never reads past the end of regArr; for example numRegs 12 with 10 elements
                // writes 10. Smaller or negative values are passed through unchanged.
                return mbusMaster_writeMultipleRegisters(mbusHdl, slaveAddr, startRef, regArr, regArr.GetUpperBound(0) + 1);
            }
            else
                return mbusMaster_writeMultipleRegisters(mbusHdl, slaveAddr, startRef, regArr, numRegs);
        }

        /// <summary>
        /// Write a block of holding registers to the slave device
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="int32Arr">Holding registers to write</param>
        /// <returns>The number of bytes written, or -1 if a failure occurred</returns>
        public int writeMultipleLongInts(int slaveAddr, int startRef, System.Int32[] int32Arr)
        {
            return mbusMaster_writeMultipleLongInts(mbusHdl, slaveAddr, startRef, int32Arr, int32Arr.GetUpperBound(0) + 1);
        }

        /// <summary>
        /// Write a block of holding registers to the slave device.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="int32Arr">Holding registers to write</param>
        /// <param name="numRegs">The number of holding registers to write</param>
        /// <returns>The number of bytes written, or -1 if a failure occurred</returns>
        public int writeMultipleLongInts(int slaveAddr, int startRef, System.Int32[] int32Arr, int numRegs)
        {
            // Same clamp as writeMultipleRegisters; the count here is in 32-bit elements of
            // int32Arr, so the driver reads at most the array length of ints.
            if (numRegs > int32Arr.GetUpperBound(0) + 1)
            {
                return mbusMaster_writeMultipleLongInts(mbusHdl, slaveAddr, startRef, int32Arr, int32Arr.GetUpperBound(0) + 1);
            }
            else
                return mbusMaster_writeMultipleLongInts(mbusHdl, slaveAddr, startRef, int32Arr, numRegs);
        }

        /// <summary>
        /// Write a block of holding registers to the slave device.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="int32Arr">Holding registers to write</param>
        /// <returns>The number of bytes written, or -1 if a failure occurred</returns>
        public int writeMultipleMod10000(int slaveAddr, int startRef, int[] int32Arr)
        {
            return mbusMaster_writeMultipleMod10000(mbusHdl, slaveAddr, startRef, int32Arr, int32Arr.GetUpperBound(0) + 1);
        }

        /// <summary>
        /// Write a block of holding registers to the slave device.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="int32Arr">Holding registers to write</param>
        /// <param name="numRegs">The number of holding registers to write</param>
        /// <returns>The number of bytes written, or -1 if a failure occurred</returns>
        public int writeMultipleMod10000(int slaveAddr, int startRef, int[] int32Arr, int numRegs)
        {
            // Clamps to the array length so the driver reads no more ints than int32Arr holds.
            if (numRegs > int32Arr.GetUpperBound(0) + 1)
                return mbusMaster_writeMultipleMod10000(mbusHdl, slaveAddr, startRef, int32Arr, int32Arr.GetUpperBound(0) + 1);
            else
                return mbusMaster_writeMultipleMod10000(mbusHdl, slaveAddr, startRef, int32Arr, numRegs);
        }

        /// <summary>
        /// Write a block of holding registers to the slave device.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="float32Arr">Holding registers to write</param>
        /// <returns>The number of bytes written, or -1 if a failure occurred</returns>
        public int writeMultipleFloats(int slaveAddr, int startRef, float[] float32Arr)
        {
            // The count passed is the number of floats in the array, not the number of 16-bit
            // registers they occupy.
            return mbusMaster_writeMultipleFloats(mbusHdl, slaveAddr, startRef, float32Arr, float32Arr.GetUpperBound(0) + 1);
        }

        /// <summary>
        /// Write a block of holding registers to the slave device.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="float32Arr">Holding registers to write</param>
        /// <param name="numRegs">The number of holding registers to write</param>
        /// <returns>The number of bytes written, or -1 if a failure occurred</returns>
        public int writeMultipleFloats(int slaveAddr, int startRef, float[] float32Arr, int numRegs)
        {
            // verify that numRegs <= requested registers
            if (numRegs > float32Arr.GetUpperBound(0) + 1)
                return mbusMaster_writeMultipleFloats(mbusHdl, slaveAddr, startRef, float32Arr, float32Arr.GetUpperBound(0) + 1);
            else
                return mbusMaster_writeMultipleFloats(mbusHdl, slaveAddr, startRef, float32Arr, numRegs);
        }
        #endregion
                
        #region "Read register functions"
        /// <summary>
        /// Read a block of holding registers from the slave device.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="regArr">Array to be populated from the slave</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readMultipleRegisters(int slaveAddr, int startRef, Int16[] regArr)
        {
            // regArr is filled in place by the driver; the count is the full array length, so the
            // array size decides how many registers are requested.
            return mbusMaster_readMultipleRegisters(mbusHdl, slaveAddr, startRef, regArr, regArr.GetUpperBound(0) + 1);
        }

        /// <summary>
        /// Read a block of holding registers from the slave device.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="regArr">Array to be populated from the slave</param>
        /// <param name="numRegs">The number of registers to read</param>
        /// <returns>The number of bytes read, or -1 if a failure occurred</returns>
        /// <remarks>If 'numRegs' is larger than 'regArr', only as many registers as 'regArr' holds will be read</remarks>
        public int readMultipleRegisters(int slaveAddr, int startRef, Int16[] regArr, int numRegs)
        {
            // Caps the count at the array length so the driver cannot write past the end of
            // regArr; for example numRegs 20 with a 16-element array reads 16.
            if (numRegs > regArr.GetUpperBound(0) + 1)
                return mbusMaster_readMultipleRegisters(mbusHdl, slaveAddr, startRef, regArr, regArr.GetUpperBound(0) + 1);
            else
                return mbusMaster_readMultipleRegisters(mbusHdl, slaveAddr, startRef, regArr, numRegs);
        }

        /// <summary>
        /// Read a block of holding registers from the slave device.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="int32Arr">Array to be populated from the slave</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readMultipleLongInts(int slaveAddr, int startRef, System.Int32[] int32Arr)
        {
            return mbusMaster_readMultipleLongInts(mbusHdl, slaveAddr, startRef, int32Arr, int32Arr.GetUpperBound(0) + 1);
        }

        /// <summary>
        /// Read a block of holding registers from the slave device.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="int32Arr">Array to be populated from the slave</param>
        /// <param name="numRegs">Number of registers to read</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readMultipleLongInts(int slaveAddr, int startRef, System.Int32[] int32Arr, int numRegs)
        {
            // Caps the count at the array length, counted in 32-bit elements, so the driver stays
            // inside int32Arr.
            if (numRegs > int32Arr.GetUpperBound(0) + 1)
                return mbusMaster_readMultipleLongInts(mbusHdl, slaveAddr, startRef, int32Arr, int32Arr.GetUpperBound(0) + 1);
            else
                return mbusMaster_readMultipleLongInts(mbusHdl, slaveAddr, startRef, int32Arr, numRegs);
        }
        
        /// <summary>
        /// Read a block of holding registers from the slave device.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="int32Arr">Array to be populated from the slave</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readMultipleMod10000(int slaveAddr, int startRef, System.Int32[] int32Arr)
        {
            return mbusMaster_readMultipleMod10000(mbusHdl, slaveAddr, startRef, int32Arr, int32Arr.GetUpperBound(0) + 1);
        }

        /// <summary>
        /// Read a block of holding registers from the slave device.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="int32Arr">Array to be populated from the slave</param>
        /// <param name="numRegs">Number of registers to read</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readMultipleMod10000(int slaveAddr, int startRef, System.Int32[] int32Arr, int numRegs)
        {
            // Caps the count at the array length so the driver stays inside int32Arr.
            if (numRegs > int32Arr.GetUpperBound(0) + 1)
                return mbusMaster_readMultipleMod10000(mbusHdl, slaveAddr, startRef, int32Arr, int32Arr.GetUpperBound(0) + 1);
            else
                return mbusMaster_readMultipleMod10000(mbusHdl, slaveAddr, startRef, int32Arr, numRegs);
        }

        /// <summary>
        /// Read a block of holding registers from the slave device.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="float32Arr">Array to be populated from the slave</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readMultipleFloats(int slaveAddr, int startRef, float[] float32Arr)
        {
            return mbusMaster_readMultipleFloats(mbusHdl, slaveAddr, startRef, float32Arr, float32Arr.GetUpperBound(0) + 1);
        }

        /// <summary>
        /// Read a block of holding registers from the slave device.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="float32Arr">Array to be populated from the slave</param>
        /// <param name="numRegs">Number of registers to read</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readMultipleFloats(int slaveAddr, int startRef, float[] float32Arr, int numRegs)
        {
            // Caps the count at the number of floats the array holds.
            if (numRegs > float32Arr.GetUpperBound(0) + 1)
                return mbusMaster_readMultipleFloats(mbusHdl, slaveAddr, startRef, float32Arr, float32Arr.GetUpperBound(0) + 1);
            else
                return mbusMaster_readMultipleFloats(mbusHdl, slaveAddr, startRef, float32Arr, numRegs);
        }
        
        /// <summary>
        /// Read a block of coils from a slave.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first bit</param>
        /// <param name="bitArr">Array to be populated from the slave</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readCoils(int slaveAddr, int startRef, bool[] bitArr)
        {
            int i;
            // The native call fills an int per coil, so a scratch int array of the same length
            // stands in for the bool array, which cannot be passed with that layout.
            int[] tmpBitArr = new int[bitArr.GetUpperBound(0) + 1];
            int stat =  mbusMaster_readCoils(mbusHdl, slaveAddr, startRef, tmpBitArr, bitArr.GetUpperBound(0) + 1);
            // The copy runs whatever stat says, so after a failure bitArr is overwritten with
            // false for every element.
            for (i = 0; i <= bitArr.GetUpperBound(0); i++)
            {
                // Only an exact 1 maps to true; any other value the driver leaves, including the
                // zero a failed read leaves untouched, becomes false.
                bitArr[i] = (tmpBitArr[i] == 1);
            }

            return stat;
        }

        /// <summary>
        /// Read a block of coils from a slave.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first bit</param>
        /// <param name="bitArr">Array to be populated from the slave</param>
        /// <param name="numCoils">Number of coils to read</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readCoils(int slaveAddr, int startRef, bool[] bitArr, int numCoils)
        {
            int i;
            // Sized to the whole bool array, not to numCoils, so it can always hold the clamped
            // count.
            int[] tmpBitArr = new int[bitArr.GetUpperBound(0) + 1];
            int numBitsToRead = numCoils;
            int stat;

            // Clamps the request to the array length so the driver never writes past the end of
            // the scratch array; for example numCoils 20 with a 16-element array reads 16 coils. A
            // zero or negative count is passed through unchanged and the copy loop then runs no
            // iterations.
            if (numBitsToRead > (bitArr.GetUpperBound(0) + 1))
                numBitsToRead = bitArr.GetUpperBound(0) + 1;

            stat = mbusMaster_readCoils(mbusHdl, slaveAddr, startRef, tmpBitArr, numBitsToRead);
            // Only the first numBitsToRead elements are copied back; elements of bitArr beyond
            // that keep their previous values.
            for (i = 0; i <= (numBitsToRead - 1); i++)
            {
                bitArr[i] = (tmpBitArr[i] == 1);
            }

            return stat;
        }

        /// <summary>
        /// Read a block of discretes from a slave.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first discrete</param>
        /// <param name="bitArr">Array to be populated from the slave</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readInputDiscretes(int slaveAddr, int startRef, bool[] bitArr)
        {
            int i;
            // Same int-per-bit scratch array as readCoils, since the driver fills ints rather than
            // bools.
            int[] tmpBitArr = new int[bitArr.GetUpperBound(0) + 1];
            int stat = mbusMaster_readInputDiscretes(mbusHdl, slaveAddr, startRef, tmpBitArr, bitArr.GetUpperBound(0) + 1);
            for (i = 0; i <= bitArr.GetUpperBound(0); i++)
            {
                bitArr[i] = (tmpBitArr[i] == 1);
            }

            return stat;
        }

        /// <summary>
        /// Read a block of discretes from a slave.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first discrete</param>
        /// <param name="bitArr">Array to be populated from the slave</param>
        /// <param name="numDiscretes">Number of discretes to read</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readInputDiscretes(int slaveAddr, int startRef, bool[] bitArr, int numDiscretes)
        {
            int i;
            int[] tmpBitArr = new int[bitArr.GetUpperBound(0) + 1];
            int numBitsToRead = numDiscretes;
            int stat;
          
            // Clamps to the array length, as in readCoils, so the driver cannot overrun the
            // scratch array; a smaller count leaves the tail of bitArr unchanged.
            if (numBitsToRead > (bitArr.GetUpperBound(0) + 1)) 
                numBitsToRead = bitArr.GetUpperBound(0) + 1;

            stat = mbusMaster_readInputDiscretes(mbusHdl, slaveAddr, startRef, tmpBitArr, numBitsToRead);
            for (i = 0; i <= (numBitsToRead - 1); i++)
            {
                bitArr[i] = (tmpBitArr[i] == 1);
            }

            return stat;
        }

        /// <summary>
        /// Read a block of registers from a slave.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="regArr">Array to be populated from the slave</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readInputRegisters(int slaveAddr, int startRef, Int16[] regArr)
        {
            return mbusMaster_readInputRegisters(mbusHdl, slaveAddr, startRef, regArr, regArr.GetUpperBound(0) + 1);
        }

        /// <summary>
        /// Read a block of registers from a slave.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="regArr">Array to be populated from the slave</param>
        /// <param name="numRegs">Number of registers to read</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readInputRegisters(int slaveAddr, int startRef, Int16[] regArr, int numRegs)
        {
            // Caps the count at the array length so the driver stays inside regArr.
            if (numRegs > regArr.GetUpperBound(0) + 1)
                return mbusMaster_readInputRegisters(mbusHdl, slaveAddr, startRef, regArr, regArr.GetUpperBound(0) + 1);
            else
                return mbusMaster_readInputRegisters(mbusHdl, slaveAddr, startRef, regArr, numRegs);
        }

        /// <summary>
        /// Perform a file record read access (Function code 20) of multiple register memory addresses.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="referenceType">The reference type of the initial object (should be 1 in most cases)</param>
        /// <param name="fileNumber">The file number</param>
        /// <param name="startRef">The initial (relative) reference number from the initial register</param>
        /// <param name="regArr">Array to be populated from the slave</param>
        /// <returns>Slave exception code if the operation failed, or 1 otherwise</returns>
        public int readFileRecord(int slaveAddr, int referenceType, int fileNumber, int startRef, Int16[] regArr)
        {
            return mbusMaster_readFileRecord(mbusHdl, slaveAddr, referenceType, fileNumber, startRef, regArr, regArr.GetUpperBound(0) + 1);
        }

        /// <summary>
        /// Perform a file record read access (Function code 20) of multiple register memory addresses.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="referenceType">The reference type of the initial object (should be 1 in most cases)</param>
        /// <param name="fileNumber">The file number</param>
        /// <param name="startRef">The initial (relative) reference number from the initial register</param>
        /// <param name="regArr">Array to be populated from the slave</param>
        /// <param name="numRegs">The total number of registers to be read</param>
        /// <returns>Slave exception code if the operation failed, or 1 otherwise</returns>
        public int readFileRecord(int slaveAddr, int referenceType, int fileNumber, 
                                    int startRef, Int16[] regArr, int numRegs)
        {
            // Caps numRegs at the array length so the driver's fill stays within regArr;
            // referenceType and fileNumber pass through unchecked.
            if (numRegs > regArr.GetUpperBound(0) + 1)
                return mbusMaster_readFileRecord(mbusHdl, slaveAddr, referenceType, fileNumber,
                startRef, regArr, regArr.GetUpperBound(0) + 1);
            else
                return mbusMaster_readFileRecord(mbusHdl, slaveAddr, referenceType, fileNumber,
                startRef, regArr, numRegs);
        }

        /// <summary>
        /// Perform a file record write access (Function code 21) of multiple register memory addresses.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="referenceType">The reference type of the initial object (should be 1 in most cases)</param>
        /// <param name="fileNumber">The file number</param>
        /// <param name="startRef">The initial (relative) reference number from the initial register</param>
        /// <param name="regArr">Array of register values to be written</param>
        /// <returns>Slave exception code if the operation failed, or 1 otherwise</returns>
        public int writeFileRecord(int slaveAddr, int referenceType, int fileNumber,
                                        int startRef, Int16[] regArr)
        {
            return mbusMaster_writeFileRecord(mbusHdl, slaveAddr, referenceType, fileNumber, startRef, regArr, regArr.GetUpperBound(0) + 1);
        }

        /// <summary>
        /// Perform a file record write access (Function code 21) of multiple register memory addresses.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="referenceType">The reference type of the initial object (should be 1 in most cases)</param>
        /// <param name="fileNumber">The file number</param>
        /// <param name="startRef">The initial (relative) reference number from the initial register</param>
        /// <param name="regArr">Array of register values to be written</param>
        /// <param name="numRegs">The total number of registers to be written</param>
        /// <returns>Slave exception code if the operation failed, or 1 otherwise</returns>
        public int writeFileRecord(int slaveAddr, int referenceType, int fileNumber,
                                    int startRef, Int16[] regArr, int numRegs)
        {
            // Caps numRegs at the array length so the driver reads no more values than regArr
            // holds.
            if (numRegs > regArr.GetUpperBound(0) + 1)
                return mbusMaster_writeFileRecord(mbusHdl, slaveAddr, referenceType, fileNumber,
                    startRef, regArr, regArr.GetUpperBound(0) + 1);
            else
                return mbusMaster_writeFileRecord(mbusHdl, slaveAddr, referenceType, fileNumber,
                    startRef, regArr, numRegs);
        }

        /// <summary>
        /// Perform an Encapsulated Interface Transport query (Function code - '43 dec', '17 dec')
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="readDeviceIDcode">See MEI Type enumeration</param>
        /// <param name="objectId">Single byte object id for identification</param>
        /// <param name="byteArr">Byte array of length 245 max used to package the MEI response</param>
        /// <returns>Number of bytes filled in 'byteArr' if the operation was successful, or an error code otherwise</returns>
        public int readDeviceIdentification(int slaveAddr, int readDeviceIDcode, int objectId, byte[] byteArr)
        {
            // No length is passed with byteArr, so the driver relies on the caller's array being
            // large enough for the response; the summary gives 245 bytes as the maximum.
            return mbusMaster_readDeviceIdentification(mbusHdl, slaveAddr, readDeviceIDcode, objectId, byteArr);
        }

        /// <summary>
        /// Read a block of registers from a slave.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="int32Arr">Array to be populated from the slave</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readInputLongInts(int slaveAddr, int startRef, System.Int32[] int32Arr)
        {
            return mbusMaster_readInputLongInts(mbusHdl, slaveAddr, startRef, int32Arr, int32Arr.GetUpperBound(0) + 1);
        }

        /// <summary>
        /// Read a block of registers from a slave.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="int32Arr">Array to be populated from the slave</param>
        /// <param name="numRegs">Number of registers to read</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readInputLongInts(int slaveAddr, int startRef, Int32[] int32Arr, int numRegs)
        {
            // Caps the count at the array length so the driver stays inside int32Arr.
            if (numRegs > int32Arr.GetUpperBound(0) + 1)
                return mbusMaster_readInputLongInts(mbusHdl, slaveAddr, startRef, int32Arr, int32Arr.GetUpperBound(0) + 1);
            else
                return mbusMaster_readInputLongInts(mbusHdl, slaveAddr, startRef, int32Arr, numRegs);
        }

        /// <summary>
        /// Read a block of registers from a slave.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="int32Arr">Array to be populated from the slave</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readInputMod10000(int slaveAddr, int startRef, Int32[] int32Arr)
        {
            return mbusMaster_readInputMod10000(mbusHdl, slaveAddr, startRef, int32Arr, int32Arr.GetUpperBound(0) + 1);
        }

        /// <summary>
        /// Read a block of registers from a slave.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="int32Arr">Array to be populated from the slave</param>
        /// <param name="numRegs">Number of registers to read</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readInputMod10000(int slaveAddr, int startRef, Int32[] int32Arr, int numRegs)
        {
            // Caps the count at the array length so the driver stays inside int32Arr.
            if (numRegs > int32Arr.GetUpperBound(0) + 1)
                return mbusMaster_readInputMod10000(mbusHdl, slaveAddr, startRef, int32Arr, int32Arr.GetUpperBound(0) + 1);
            else
                return mbusMaster_readInputMod10000(mbusHdl, slaveAddr, startRef, int32Arr, numRegs);
        }

        /// <summary>
        /// Read a block of registers from a slave.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="float32Arr">Array to be populated from the slave</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readInputFloats(int slaveAddr, int startRef, System.Single[] float32Arr)
        {
            return mbusMaster_readInputFloats(mbusHdl, slaveAddr, startRef, float32Arr, float32Arr.GetUpperBound(0) + 1);
        }

        /// <summary>
        /// Read a block of registers from a slave.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first register</param>
        /// <param name="float32Arr">Array to be populated from the slave</param>
        /// <param name="numRegs">Number of registers to read</param>
        /// <returns>1 if the operation was successful, or 0 otherwise</returns>
        public int readInputFloats(int slaveAddr, int startRef, float[] float32Arr, int numRegs)
        {
            // Caps the count at the number of floats the array holds.
            if (numRegs > float32Arr.GetUpperBound(0) + 1)
                return mbusMaster_readInputFloats(mbusHdl, slaveAddr, startRef, float32Arr, float32Arr.GetUpperBound(0) + 1);
            else
                return mbusMaster_readInputFloats(mbusHdl, slaveAddr, startRef, float32Arr, numRegs);
        }
        #endregion
        
        #region "Write single register functions"
        /// <summary>
        /// Write to a coil
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="bitAddr">Address of coil to set</param>
        /// <param name="bitVal">Value to set</param>
        /// <returns>The number of written bytes, or -1 if a failure occurred</returns>
        public int writeCoil(int slaveAddr, int bitAddr, bool bitVal)
        {
            // The driver takes the coil value as an int, so the bool is mapped to exactly 1 or 0.
            int intBitVal;
            if (bitVal)
                intBitVal = 1;
            else
                intBitVal = 0;
            return mbusMaster_writeCoil(mbusHdl, slaveAddr, bitAddr, intBitVal);
        }

        /// <summary>
        /// Write to a single holding register
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="regAddr">Address of holding register to write to</param>
        /// <param name="regVal">16-bit value to write into the slave holding register</param>
        /// <returns>A value identifying the status of the transaction</returns>
        public int writeSingleRegister(int slaveAddr, int regAddr, short regVal)
        {
            return mbusMaster_writeSingleRegister(mbusHdl, slaveAddr, regAddr, regVal);
        }
        #endregion
        
        #region "Diagnostics"
        public int readExceptionStatus(int slaveAddr, ref byte statusByte)
        {
            // statusByte is passed by reference so the driver can write the slave's status into
            // the caller's variable.
            return mbusMaster_readExceptionStatus(mbusHdl, slaveAddr, ref statusByte);
        }
        #endregion
        
        #region "Write multiple coils functions"
        /// <summary>
        /// Write a block of coils to a slave.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first bit</param>
        /// <param name="bitArr">Array holding the coils to write</param>
        /// <returns>The number of coils written, or -1 if a failure occurred</returns>
        public int forceMultipleCoils(int slaveAddr, int startRef, bool[] bitArr)
        {
            int i;
            // The driver expects one int per coil, 1 for on and 0 for off, so the bools are
            // expanded into this array before the call.
            int[] tmpBitArr = new int[bitArr.GetUpperBound(0) + 1];

            for (i = 0; i <= bitArr.GetUpperBound(0); i++)
            {
                if (bitArr[i])
                    tmpBitArr[i] = 1;
                else
                    tmpBitArr[i] = 0;
            }

            return mbusMaster_forceMultipleCoils(mbusHdl, slaveAddr, startRef, tmpBitArr, bitArr.GetUpperBound(0) + 1);
        }

        /// <summary>
        /// Write a block of coils to a slave.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="startRef">Reference number of the first bit</param>
        /// <param name="bitArr">Array holding the coils to write</param>
        /// <param name="numCoils">Number of coils to write</param>
        /// <returns>The number of coils written, or -1 if a failure occurred</returns>
        public int forceMultipleCoils(int slaveAddr, int startRef, bool[] bitArr, int numCoils)
        {
            int i;
            // Sized to the full bool array; elements past numBitsToWrite stay 0 but are not sent,
            // because only numBitsToWrite is passed as the count.
            int[] tmpBitArr = new int[bitArr.GetUpperBound(0) + 1];
            int numBitsToWrite = numCoils;

            // Clamps to the array length so the loop below and the driver both stay inside bitArr;
            // for example numCoils 10 with 8 elements writes 8 coils.
            if (numBitsToWrite > (bitArr.GetUpperBound(0) + 1))
                numBitsToWrite = bitArr.GetUpperBound(0) + 1;

            for (i = 0; i <= (numBitsToWrite - 1); i++)
            {
                if (bitArr[i])
                    tmpBitArr[i] = 1;
                else
                    tmpBitArr[i] = 0;
            }

            return mbusMaster_forceMultipleCoils(mbusHdl, slaveAddr, startRef, tmpBitArr, numBitsToWrite);
        }
        #endregion
        
        #region "Mask write, and read/write holding register functions"
        /// <summary>
        /// Mask write access of a holding register
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="regAddr">Address of holding register to write to</param>
        /// <param name="andMask">AND mask applied to the current value of the holding register</param>
        /// <param name="orMask">OR mask applied to the current value of the holding register</param>
        /// <returns>A value identifying the status of the transaction</returns>
        public int maskWriteRegister(int slaveAddr, int regAddr, ushort andMask, ushort orMask)
        {
            // The masks are passed as unsigned 16-bit values so that bit patterns with the top bit
            // set, such as 0xFF00, need no cast to a negative short.
            return mbusMaster_maskWriteRegister(mbusHdl, slaveAddr, regAddr, andMask, orMask);
        }

        /// <summary>
        /// Combined read/write access of multiple holding registers.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="readRef">Reference number of the first holding register to read</param>
        /// <param name="readArr">Array to be populated with holding register responses from the slave</param>
        /// <param name="writeRef">Reference number of the first holding register to write</param>
        /// <param name="writeArr">Array of holding registers to write</param>
        /// <returns>Positive value upon a successful read operation, or -1 upon failure</returns>
        public int readWriteRegisters(int slaveAddr, int readRef, Int16[] readArr, int writeRef, Int16[] writeArr)
        {
            return mbusMaster_readWriteRegisters(mbusHdl, slaveAddr, readRef, readArr, readArr.GetUpperBound(0) + 1,
                writeRef, writeArr, writeArr.GetUpperBound(0) + 1);
        }

        /// <summary>
        /// Combined read/write access of multiple holding registers.
        /// </summary>
        /// <param name="slaveAddr">Slave station address</param>
        /// <param name="readRef">Reference number of the first holding register to read</param>
        /// <param name="readArr">Array to be populated with holding register responses from the slave</param>
        /// <param name="readCnt">Number of holding registers to initially read</param>
        /// <param name="writeRef">Reference number of the first holding register to write</param>
        /// <param name="writeArr">Array of holding registers to write</param>
        /// <param name="writeCnt">Number holding registers to write</param>
        /// <returns>Positive value upon a successful read operation, or -1 upon failure</returns>
        public int readWriteRegisters(int slaveAddr, int readRef, Int16[] readArr, int readCnt, int writeRef, Int16[] writeArr, int writeCnt)
        {
            // Each count is clamped independently to its own array, so an oversized readCnt does
            // not affect writeCnt and vice versa; for example readCnt 50 with a 10-element readArr
            // sends 10.
            int actualReadCnt, actualWriteCnt;

            // limit the counters to the actual number of refs
            if (readCnt > (readArr.GetUpperBound(0) + 1))
                actualReadCnt = readArr.GetUpperBound(0) + 1;
            else
                actualReadCnt = readCnt;
            if (writeCnt > (writeArr.GetUpperBound(0) + 1))
                actualWriteCnt = writeArr.GetUpperBound(0) + 1;
            else
                actualWriteCnt = writeCnt;

            // The read and write ranges go out in one transaction; readArr is filled by the driver
            // in place.
            return mbusMaster_readWriteRegisters(mbusHdl, slaveAddr, readRef, readArr, actualReadCnt, 
                writeRef, writeArr, actualWriteCnt);
        }

        #endregion

        #region "C-wrapped protocol functions"
       
        /// <summary>
        /// Set timeout for queries.
        /// </summary>
        /// <param name="timeOut">Timeout for queries (in milliseconds)</param>
        /// <returns>The status returned by the native library</returns>
        public int setTimeout(int timeOut)
        {
            return mbusMaster_setTimeout(mbusHdl, timeOut);
        }

        /// <summary>
        /// Get response timeout for queries
        /// </summary>
        /// <returns>The response timeout in milliseconds</returns>
        public int getTimeout()
        {
            return mbusMaster_getTimeout(mbusHdl);
        }

        /// <summary>
        /// Set communication poll delay.
        /// </summary>
        /// <param name="pollDelay">Polling delay (in milliseconds).</param>
        /// <returns>Always 0</returns>
        public int setPollDelay(int pollDelay)
        {
            // The driver's return value is discarded and 0 is always returned, so a rejected delay
            // cannot be detected through this method.
            mbusMaster_setPollDelay(mbusHdl, pollDelay);
            return 0;
        }

        /// <summary>
        /// Get communication poll delay between discrete transaction attempts
        /// </summary>
        /// <returns>The communication delay in milliseconds, or the status 
        /// [E_CONTROLLER_NOT_CONFIGURED] if a NULL (or improper) 
        /// [mbusMaster_handle] was passed in</returns>
        public int getPollDelay()
        {
            // The same int carries either the delay or a driver status code, so a caller cannot
            // tell them apart from the value alone.
            return mbusMaster_getPollDelay(mbusHdl);
        }

        /// <summary>
        /// Set retries to try requests upon a response timeout
        /// </summary>
        /// <param name="retryCnt">Retries for requests upon a response timeout</param>
        /// <returns>The status returned by the native library</returns>
        /// <remarks>
        /// numRetries=0 - no retries are issued.
        /// numRetries=1 - a single retry is issued.
        /// numRetries>1 - numRetries retries are issued.
        /// </remarks>
        public int setRetryCnt(int retryCnt)
        {
            return mbusMaster_setRetryCnt(mbusHdl, retryCnt);
        }

        /// <summary>
        /// Get the number of retries from a polling attempt
        /// </summary>
        /// <returns>The status E_CONTROLLER_NOT_CONFIGURED if a [NULL] or improper
        /// [mbusMaster_handle] object is passed in, or the configured
        /// [mbusMaster_handle] retry count, o/w</returns>
        public int getRetryCnt()
        {
            // As with getPollDelay, the result is either the retry count or a driver status code
            // in the same int.
            return mbusMaster_getRetryCnt(mbusHdl);
        }

        /// <summary>
        /// Get total transaction count of the handle
        /// </summary>
        /// <returns>Total transaction count</returns>
        public uint getTotalCounter()
        {
            // The count is unsigned to match the driver's return type, so it wraps to 0 rather
            // than going negative.
            return mbusMaster_getTotalCounter(mbusHdl);
        }

        /// <summary>
        /// Reset the transaction counter
        /// </summary>
        public void resetTotalCounter()
        {
            mbusMaster_resetTotalCounter(mbusHdl);
        }

        /// <summary>
        /// Get successful transaction count of the handle
        /// </summary>
        /// <returns>Successful transaction count</returns>
        public uint getSuccessCounter()
        {
            return mbusMaster_getSuccessCounter(mbusHdl);
        }

        /// <summary>
        /// Reset the successful transaction counter
        /// </summary>
        public void resetSuccessCounter()
        {
            mbusMaster_resetSuccessCounter(mbusHdl);
        }

        /// <summary>
        /// Configure 32-bit multiple-register integer values to use big-endian format, when reading and
        /// writing.
        /// </summary>
        public void configureBigEndianInts()
        {
            mbusMaster_configureBigEndianInts(mbusHdl);
        }

        /// <summary>
        /// Configure multiple-register floating-point values to use swapped format, when reading and
        /// writing.
        /// </summary>
        public void configureSwappedFloats()
        {
            mbusMaster_configureSwappedFloats(mbusHdl);
        }

        /// <summary>
        /// Configure 32-bit integer values to use native little endian, when reading and
        /// writing.
        /// </summary>
        public void configureLittleEndianInts()
        {
            mbusMaster_configureLittleEndianInts(mbusHdl);
        }

        /// <summary>
        /// Configure multiple-register floating-point values to use IEEE native format, when reading and
        /// writing.
        /// </summary>
        public void configureIeeeFloats()
        {
            mbusMaster_configureIeeeFloats(mbusHdl);
        }

        #endregion

        #endregion
                
        #region "Private convenience methods"
        /// <summary>
        /// Caches the flag before calling native, so bigEndianInts reads back this cached value
        /// rather than querying the driver; the two configure calls are exclusive, true selecting
        /// big-endian and false little-endian.
        /// </summary>
        private void setBigEndianInts(bool val)
        {
            fSwapInts = val;
            if (val)
                configureBigEndianInts();
            else
                configureLittleEndianInts();
        }

        /// <summary>
        /// Caches the flag before calling native, so swappedFloats reads back this cached value
        /// rather than querying the driver; if the native call throws, the flag already reports the
        /// new value.
        /// </summary>
        private void setSwappedFloats(bool value)
        {
            fSwapFloats = value;
            if (value)
                configureSwappedFloats();
            else
                configureIeeeFloats();
        }

        #endregion
        #region "Public convenience methods"

        /// <summary>
        /// Check whether the handle is open
        /// </summary>
        /// <returns>Targeted device is open (True,  1),
        /// Targeted device is closed (False, 0)</returns>
        public bool isOpen()
        {
            // Only a result of exactly 1 counts as open; any other value, including an error
            // status, reads as closed.
            return ( mbusMaster_isOpen(mbusHdl) == 1);
        }

        /// <summary>
        /// Close a handle
        /// </summary>
        public void closeProtocol()
        {
            // Closes through the driver but leaves mbusHdl unchanged, so later calls still pass
            // the same handle.
            mbusMaster_closeProtocol(mbusHdl);
        }

        /// <summary>
        /// Get the package version of the native library
        /// </summary>
        /// <returns>A string containing the version</returns>
        public static string getPackageVersion()
        {
            // Static because it needs no handle; the string is marshaled from the driver's return
            // value.
            return mbusMaster_getPackageVersion();
        }
        #endregion
}
}
