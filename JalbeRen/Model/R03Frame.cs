/*
 * Builds, serializes and parses text frames laid out as: type byte, two hex address digits,
 * tab-terminated fields, a two-digit hex XOR checksum, then CR LF. The byte constructor throws on
 * a short frame or a bad checksum. Detect finds the last frame in a buffer and returns null
 * instead of throwing. The factories add Base64 or ToString conversion of fields.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace JalbeRen.Model
{
    public class R03Frame
    {
        public static Logger log = LogManager.GetCurrentClassLogger();
        
        public R03Frame(Direction type, byte address, params string[] fields)
        {
            Type = type;
            Address = address;
            Fields.AddRange(fields);
        }

        /// <summary>
        /// For example, the bytes 06 '0' '1' 'A' TAB '4' 'F' CR LF parse to Request, address 1,
        /// field "A", since 0x06^0x30^0x31^0x41^0x09 = 0x4F.
        /// </summary>
        public R03Frame(byte[] frame)
        {
            try
            {
                int size = frame.Length;
                while (size > 1 && frame[size - 1] != 10 && !(frame[size - 2] == 13))
                    size--;

                // Seven bytes is a frame with no fields: type, two address digits, two checksum
                // digits, CR and LF.
                if (size < 7)
                    throw new Exception();

                Fields.Clear();

                Type = (Direction)frame[0];
                Address = byte.Parse(Encoding.UTF8.GetString(frame.Skip(1).Take(2).ToArray()), NumberStyles.HexNumber);
                // A tab just before the checksum ends the last field and is left out before
                // splitting, so the example yields one field rather than a trailing empty one.
                if (frame.Length > 7)
                    if (frame[size - 5] == 9)
                        Fields.AddRange(Encoding.UTF8.GetString(frame.Skip(3).Take(size - 8).ToArray()).Split('\t'));
                    else
                        Fields.AddRange(Encoding.UTF8.GetString(frame.Skip(3).Take(size - 7).ToArray()).Split('\t'));

                var crc = byte.Parse(Encoding.UTF8.GetString(frame.Skip(size - 4).Take(2).ToArray()), NumberStyles.HexNumber);
                int ccrc = 0;
                // Covers every byte ahead of the two checksum digits, including the last tab.
                for (int i = 0; i < size - 4; i++) ccrc ^= frame[i];
                if (crc != ccrc)
                    throw new Exception();
            }
            catch (Exception ex)
            {
                // Any failure, including a FormatException from non-hex digits, is traced and
                // rethrown.
                log.Trace(ex);
                throw;
            }
        }

        public List<string> Fields = new List<string>();

        public enum Direction : byte
        {
            Request = 6, Response = 7
        }

        public Direction Type { get; set; }
        public byte Address { get; set; }
        public override string ToString()
        {
            return Text;
        }

        /// <summary>
        /// Rebuilt from Type, Address and Fields on every read, so changes to Fields appear in the
        /// next Bytes or Text.
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                var bytes = new List<byte> { (byte)Type };
                bytes.AddRange(Encoding.UTF8.GetBytes(Address.ToString("X2")));
                foreach(string field in Fields)
                    bytes.AddRange(Encoding.UTF8.GetBytes(field + '\t'));

                byte crc = 0;
                foreach (byte b in bytes) crc ^= b;

                bytes.AddRange(Encoding.UTF8.GetBytes(crc.ToString("X2")));

                bytes.AddRange(Encoding.UTF8.GetBytes("\r\n"));

                return bytes.ToArray();
            }
        }

        public string Text { get { return Encoding.UTF8.GetString(Bytes); } }

        public static R03Frame New(Direction type, byte address, params string[] fields)
        {
            return new R03Frame(type, address, fields);
        }

        public static R03Frame New(byte[] frame)
        {
            return new R03Frame(frame);
        }

        public static R03Frame New64(byte[] frame)
        {
            var r03 = New(frame);
            // A field that is not valid Base64 makes Convert.FromBase64String throw a
            // FormatException.
            return new R03Frame(r03.Type, r03.Address, r03.Fields.Select(x => Encoding.UTF8.GetString(Convert.FromBase64String(x))).ToArray());
        }

        /// <summary>
        /// Fixes Request and address 1; New64(params string[]) and both NewFromObjects overloads
        /// end up here.
        /// </summary>
        public static R03Frame New(params string[] fields)
        {
            return new R03Frame(Direction.Request, 1, fields);
        }

        public static R03Frame New64(params string[] fields)
        {
            return New(fields.Select(x => Convert.ToBase64String(Encoding.UTF8.GetBytes(x))).ToArray());
        }

        public static R03Frame NewFromObjects(params object[] fields)
        {
            return New(fields.Select(x => x.ToString()).ToArray());
        }

        public static R03Frame NewFromObjects64(params object[] fields)
        {
            return New64(fields.Select(x => x.ToString()).ToArray());
        }

        /// <summary>
        /// Moves e back from start + count - 1 until a byte is LF or follows CR. Then s moves back
        /// from e - 2 to the nearest byte 6 or 7, and that span is parsed. A count of 0 means to
        /// the end of the buffer. An out-of-range start, a missing type byte or a rejected span
        /// returns null.
        /// </summary>
        public static R03Frame Detect(IEnumerable<byte> buffer, int start = 0, int count = 0)
        {
            if (start < 0 || start > buffer.Count() - 1)
                return null;

            if (count == 0)
                count = buffer.Count() - start;

            if (start + count > buffer.Count())
                count = buffer.Count() - start;

            try
            {
                int e = start + count - 1;
                while (e > start + 1 && buffer.ElementAt(e - 1) != 13 && !(buffer.ElementAt(e) == 10))
                    e--;

                int s = e - 2;
                while (s >= start && buffer.ElementAt(s) != (byte)Direction.Request && !(buffer.ElementAt(s) == (byte)Direction.Response))
                    s--;

                if (s < start)
                    return null;

                return new R03Frame(buffer.Skip(s).Take(e - s + 1).ToArray());
            }
            catch
            {
                return null;
            }
        }
    }
}
