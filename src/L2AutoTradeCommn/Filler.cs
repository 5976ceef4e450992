using System;
using System.Collections.Generic;
using System.IO;

namespace L2AutoTradeCommn
{
    /// <summary>
    /// This class helps introduce a 'packet' layer for supporting reassembly
    /// broken packets. All incoming messages should get piped though an instance of
    /// this class to take advantage of the functionality. Assumption is there will be
    /// one filler per stream.
    /// </summary>
    public class Filler
    {
        /// <summary>
        /// Size of the length prefix. The prefix is read with BitConverter, so it uses the machine
        /// byte order, little-endian on Windows.
        /// </summary>
        private const int HEADER_OFS = 4;
        private int m_currentLen = 0;
        private List<byte[]> m_pieces = new List<byte[]>();      

        /// <summary>
        /// -1 means the header of the current message has not been read yet; otherwise this holds
        /// the body length taken from that header.
        /// </summary>
        private int m_targetDataLen = -1; //its a 32 bit.        
        
        /// <summary>
        /// Reads and concatenates all bytes in an input IEnumerable <byte[]&gt;.
        /// </summary>
        /// <param name="arrays"></param>
        /// <returns></returns>
        private static byte[] ConcatArrays(IEnumerable<byte[]> arrays)
        {
            int count = 0;
            foreach (byte[] array in arrays)
            {
                count += array.Length;
            }
            byte[] retarr = new byte[count];
            int ofs = 0;
            foreach (byte[] array in arrays)
            {
                Array.Copy(array, 0, retarr, ofs, array.Length);
                ofs += array.Length;
            }

            return retarr;
        }

        /// <summary>
        /// Takes a 'piece' of a Serialized object. If the piece is the last missing pieces,
        /// the method returns 1 complete object in the form of a byte array; 
        /// else it returns no objects.
        /// </summary>
        /// <param name="piece"></param>
        /// <returns></returns>
        public IEnumerable<byte[]> Add(byte[] piece)
        {            
            if(piece == null)
            {
                throw new ArgumentNullException("piece");
            }
            //expecting to get the 4 byte header.
            m_pieces.Add(piece);
            m_currentLen += piece.Length;
            //If we have the first 4 bytes, check if we have the rest of the piece.
            while (true)
            {
                byte[] merged;
                if (m_targetDataLen < 0)
                {
                    if (m_currentLen >= HEADER_OFS)
                    {
                        // Merges the buffered pieces into one array so the 4 header bytes can be
                        // read even when they came in different pieces.
                        merged = ConcatArrays(m_pieces);
                        m_pieces = new List<byte[]>();
                        m_pieces.Add(merged);
                        byte[] lenbyte = new byte[HEADER_OFS];
                        Array.Copy(m_pieces[0], lenbyte, HEADER_OFS);
                        int targetDataLen = BitConverter.ToInt32(lenbyte, 0);
                        // Rejects a negative length and any length that would overflow once the 4
                        // header bytes are added to it in the check below.
                        if (targetDataLen < 0 || targetDataLen > int.MaxValue - HEADER_OFS)
                        {
                            throw new InvalidDataException(string.Format("Invalid packet length {0}", targetDataLen));
                        }
                        m_targetDataLen = targetDataLen;
                    }
                    else
                    {
                        //still don't have the 4 byte header.
                        break;
                    }
                }
                // A message is complete once the header plus body are buffered. Example: header 10
                // needs 14 bytes; with 20 buffered, one message is yielded and 6 bytes stay for
                // the next pass.
                if (m_currentLen >= m_targetDataLen + HEADER_OFS)
                {                    
                    byte[] totalBytes = ConcatArrays(m_pieces);
                    byte[] serializedData = new byte[m_targetDataLen];                    
                    Array.Copy(totalBytes, HEADER_OFS, serializedData, 0, m_targetDataLen);

                    // Leftover bytes after this message are kept as the start of the next one; the
                    // loop then tries to read another header from them.
                    int remainingLen = m_currentLen - m_targetDataLen - HEADER_OFS;
                    byte[] remainingBytes = new byte[remainingLen];
                    Array.Copy(totalBytes, HEADER_OFS + m_targetDataLen, remainingBytes, 0, remainingLen);
                    m_pieces.Clear();
                    m_pieces.Add(remainingBytes);
                    m_currentLen = remainingBytes.Length;
                    // Reset before yield so that, when enumeration resumes, the loop reads the
                    // next header from the leftover bytes.
                    m_targetDataLen = -1;
                    yield return serializedData;
                    
                }
                else
                {
                    break;
                }
            }
        }
    }
}
