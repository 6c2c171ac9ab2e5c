/*
 * Reads and writes a byte range of an open FileStream in 200000-byte chunks. Full chunks go
 * through one reusable buffer, and any remainder goes through a smaller final buffer. Each method
 * checks its arguments, moves the stream position to the offset and runs the chunk loop. It
 * returns true only when the loop ends without an exception; an exception is traced and turned
 * into false.
 */
using System;
using System.IO;

using TSLogAdapter;

namespace ProfileManagement
{
    public class FileStreamUtilities
    {
        private TSLogNet m_objLogger;

        public FileStreamUtilities()
        {
            // If the logger cannot be created, the failure is swallowed and m_objLogger stays
            // null.
            try
            {
                m_objLogger = new TSLogNet("ProfileManagement");
            }
            catch
            {
            }
        }

        /// <summary> This method reads count bytes from the stream, starting at offset,
        /// into the given array in chunks.
        /// </summary>
        /// <returns>True if read successfully, false otherwise.</returns>
        public Boolean ReadFromFileStream(FileStream fs, Int64 offset, Byte[] array, Int64 count)
        {
            Boolean bIsSuccess = false;
            try
            {
                m_objLogger.Trace("Entering FileStreamUtilities::ReadFromFileStream()");
                // Rejects an empty stream, a missing or empty array, a negative offset, a zero or
                // negative count, and a range running past the stream's end; in those cases
                // nothing is read and false is returned.
                if ((fs != null) && (fs.Length > 0) && (array != null) && (array.LongLength > 0) && (offset >= 0) && (count > 0) && (fs.Length >= offset + count))
                {
                    Int64 lChunkSize = 200000;
                    Int32 iBytesRead = 0;
                    Byte[] byBuffer = new Byte[lChunkSize];
                    // For count 450000 this gives 2 full chunks and a remainder of 50000, so the
                    // loop runs three times: it reads at array offsets 0 and 200000, then reads
                    // the 50000-byte tail at 400000. With count 400000 the third pass has no
                    // remainder and reads nothing.
                    Int64 lRemainder = count % lChunkSize;
                    Int64 lChunks = count / lChunkSize;
                    Int64 lIndex = 0;

                    fs.Position = offset;
                    // lChunks counts down to -1, so the body runs lChunks + 1 times, and the last
                    // pass handles the remainder.
                    do
                    {
                        iBytesRead = 0;
                        if (lChunks > 0)
                        {
                            // Only the bytes Read actually returned are copied, placed at this
                            // chunk index times the chunk size.
                            iBytesRead = fs.Read(byBuffer, 0, (Int32)lChunkSize);
                        }
                        else if (lRemainder != 0)
                        {
                            byBuffer = new Byte[lRemainder];
                            iBytesRead = fs.Read(byBuffer, 0, (Int32)lRemainder);
                        }
                        if (iBytesRead > 0)
                        {
                            Array.Copy(byBuffer, 0, array, lIndex * lChunkSize, iBytesRead);
                        }
                        lIndex++;
                        lChunks--;
                    } while (lChunks > -1);

                    bIsSuccess = true;
                }
            }
            catch (Exception objException)
            {
                m_objLogger.Trace("Exception Occured in FileStreamUtilities::ReadFromFileStream():", objException.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting FileStreamUtilities::ReadFromFileStream() With bRet =", bIsSuccess.ToString());
            }
            return bIsSuccess;
        }

        /// <summary> This method writes the given array to the stream, starting at offset,
        /// in chunks.
        /// </summary>
        /// <returns>True if written successfully, false otherwise.</returns>
        public Boolean WriteToFileStream(FileStream fs, Int64 offset, Byte[] array)
        {
            Boolean bIsSuccess = false;
            try
            {
                m_objLogger.Trace("Entering FileStreamUtilities::WriteToFileStream()");
                // Unlike reading, this accepts an empty stream and an offset equal to the stream
                // length, which puts the write at the end of the stream.
                if ((fs != null) && (fs.Length >= 0) && (array != null) && (array.LongLength > 0) && (offset >= 0) && (fs.Length >= offset))
                {
                    Int64 lChunkSize = 200000;
                    Byte[] byBuffer = new Byte[lChunkSize];
                    // A 250000-byte array gives 1 full chunk and a 50000 remainder: the first pass
                    // writes bytes 0 to 199999, and the second copies the last 50000 into a tail
                    // buffer and writes them.
                    Int64 lRemainder = array.LongLength % lChunkSize;
                    Int64 lChunks = array.LongLength / lChunkSize;
                    Int64 lIndex = 0;

                    fs.Position = offset;
                    do
                    {
                        if (lChunks > 0)
                        {
                            Array.Copy(array, lIndex * lChunkSize, byBuffer, 0, lChunkSize);
                            fs.Write(byBuffer, 0, (Int32)lChunkSize);
                        }
                        else if (lRemainder != 0)
                        {
                            byBuffer = new Byte[lRemainder];
                            Array.Copy(array, lIndex * lChunkSize, byBuffer, 0, lRemainder);
                            fs.Write(byBuffer, 0, (Int32)lRemainder);
                        }
                        lIndex++;
                        lChunks--;
                    } while (lChunks > -1);

                    bIsSuccess = true;
                }
            }
            catch (Exception objException)
            {
                m_objLogger.Trace("Exception Occured in FileStreamUtilities::WriteToFileStream():", objException.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting FileStreamUtilities::WriteToFileStream() With bRet =", bIsSuccess.ToString());
            }
            return bIsSuccess;
        }
    }
}
