/*
 * Converts dictionaries and lists of primitive values to and from a compact tagged binary format,
 * and provides stable array sorts that break ties by original index. Writer builds a byte list
 * that starts with an eight-byte tag and a version string. The BinaryEncode extensions then write
 * a 16-bit count and, for each item, a type byte followed by its payload, recursing into nested
 * lists and dictionaries. Reader checks the same tag and version in Begin, after which the
 * BinaryDecode extensions rebuild List<object> and Dictionary<string, object> trees in the same
 * order. DecodeThread and DictionaryDecodeThread run their work as a sysThreadManager job when a
 * manager instance exists, or synchronously otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//------------------------------------------------------------
// Util Script
//------------------------------------------------------------
public static class ArrayUtil
{
    /// <summary>
    /// Written right after the tag by Writer.Begin and compared exactly by Reader.Begin, so data
    /// written with another version string is rejected as a whole.
    /// </summary>
    private const string BINARY_VERSION = "1.0.0";

    /// <summary>
    /// Type bytes that precede every value in the format; decoding picks the read method from them,
    /// so changing a value makes existing binaries read the wrong payloads.
    /// </summary>
    private const byte BINARY_TYPE_BOOL = 1;
    private const byte BINARY_TYPE_INT = 2;
    private const byte BINARY_TYPE_LONG = 3;
    private const byte BINARY_TYPE_FLOAT = 4;
    private const byte BINARY_TYPE_DOUBLE = 5;
    private const byte BINARY_TYPE_STRING = 6;
    private const byte BINARY_TYPE_LIST = 7;
    private const byte BINARY_TYPE_DICTIONARY = 8;

    /// <summary>
    /// First eight bytes of every stream, written by Writer.Begin with WriteInt64 and checked by
    /// Reader.Begin before anything else is read.
    /// </summary>
    public static long TAG_ARRAYBIN = 4706915001179457870L;

    //============================================================
    // Sort
    //============================================================
    /// <summary>
    /// Array Stable Sort
    /// </summary>
    public static void StableSort<T>(T[] list, Comparison<T> comparison)
    {
        // Pairs each element with its original index so ties can be broken by position, because
        // List.Sort on its own does not keep equal elements in order.
        var indexed = new List<KeyValuePair<int, T>>(list.Length);
        for (int i = 0; i < list.Length; i++)
            indexed.Add(new KeyValuePair<int, T>(i, list[i]));

        // Tie-break example: sorting [A:1, B:0, C:1] by number gives B, A, C, since A and C
        // compare equal and A's index 0 precedes C's index 2.
        indexed.Sort((x, y) =>
        {
            int cmp = comparison(x.Value, y.Value);
            // Indexes are unique, so the comparer never returns 0 for two distinct entries and the
            // final order is fully determined.
            if (cmp == 0)
                cmp = x.Key.CompareTo(y.Key);
            return cmp;
        });

        // Copies back in place, so the caller's array is reordered and no new array is returned.
        for (int i = 0; i < list.Length; i++)
            list[i] = indexed[i].Value;
    }

    /// <summary>
    /// Array Stable Sort Reverse
    /// </summary>
    public static void StableSortReverse<T>(T[] list, Comparison<T> comparison)
    {
        var indexed = new List<KeyValuePair<int, T>>(list.Length);
        for (int i = 0; i < list.Length; i++)
            indexed.Add(new KeyValuePair<int, T>(i, list[i]));

        indexed.Sort((x, y) =>
        {
            // The arguments are swapped to give descending order, while the index tie-break below
            // stays ascending, so equal elements still keep their original order: [x:1, y:2, z:1]
            // becomes y, x, z.
            int cmp = comparison(y.Value, x.Value);
            if (cmp == 0)
                cmp = x.Key.CompareTo(y.Key);
            return cmp;
        });

        for (int i = 0; i < list.Length; i++)
            list[i] = indexed[i].Value;
    }

    //============================================================
    // Decode
    //============================================================
    /// <summary>
    /// decode byte thread
    /// </summary>
    public static sysThreadManager.Job DecodeThread(string name, byte[] bytes, Func<byte[], string> action)
    {
        // Without an action there is nothing to run, so no job is created and the caller gets
        // null.
        if (action == null)
            return null;

        // The ThreadObject carries the input bytes and the callback to ThreadWork_Decode through
        // the job's work field.
        var thread = new ThreadObject();
        thread.bytes = bytes;
        thread.result = null;
        thread.action = action;

        // With a manager, the work is queued through AddJob and the returned job is handed back.
        // Without one, it runs immediately on the calling thread and the job is marked ended
        // before returning, so callers can handle both paths through the same Job.
        if (sysThreadManager.HasInstance())
        {
            return sysThreadManager.instance.AddJob("byte[" + name + "]", ThreadWork_Decode, thread);
        }
        else
        {
            var job = new sysThreadManager.Job("byte[" + name + "]", null, thread);
            ThreadWork_Decode(job);
            job.isEnd = true;
            return job;
        }
    }
    /// <summary>
    /// Runs either on the manager's worker or inline; a work object that is not a ThreadObject
    /// leaves the job untouched.
    /// </summary>
    private static void ThreadWork_Decode(sysThreadManager.Job job)
    {
        var thread = job.work as ThreadObject;
        if (thread != null)
        {
            // The callback's returned string becomes the job's error field; the result field is
            // not touched on this path.
            job.error = thread.action(thread.bytes);
        }
    }

    /// <summary>
    /// decode byte thread
    /// </summary>
    public static sysThreadManager.Job DictionaryDecodeThread(string name, byte[] bytes)
    {
        // There is no callback here; the decoded dictionary is left in this ThreadObject's result
        // field for the caller to read.
        var thread = new ThreadObject();
        thread.bytes = bytes;
        thread.result = null;
        thread.action = null;

        // Makes the same queued-or-inline choice as DecodeThread.
        if (sysThreadManager.HasInstance())
        {
            return sysThreadManager.instance.AddJob("byte[" + name + "]", ThreadWork_DictionaryBinaryDecode, thread);
        }
        else
        {
            var job = new sysThreadManager.Job("byte[" + name + "]", null, thread);
            ThreadWork_DictionaryBinaryDecode(job);
            job.isEnd = true;
            return job;
        }
    }
    private static void ThreadWork_DictionaryBinaryDecode(sysThreadManager.Job job)
    {
        var thread = job.work as ThreadObject;
        if (thread != null)
        {
            // Each failure case leaves result null and sets an error string: null bytes, a tag or
            // version mismatch in Begin, or an exception while decoding.
            if (thread.bytes != null)
            {
                var reader = new Reader();
                // Begin consumes the tag and version header, leaving the read position at the
                // top-level dictionary count.
                if (reader.Begin(BINARY_VERSION, thread.bytes) == true)
                {
                    try
                    {
                        // Any exception thrown while decoding, such as Dictionary.Add rejecting a
                        // repeated key, is caught and reported as a decode error instead of
                        // escaping the job.
                        IDictionary dict = new Dictionary<string, object>();
                        dict.BinaryDecode(reader);
                        thread.result = dict;
                    }
                    catch (Exception e)
                    {
                        job.error = "decode error! > " + e.ToString();
                    }
                    // End runs on both the success path and the caught-exception path, releasing
                    // the reader's reference to the byte array.
                    reader.End();
                }
                else
                {
                    job.error = "decode error! > unknown tag";
                }
            }
            else
            {
                job.error = "decode error! > byte empty";
            }
        }
    }

    //============================================================
    // List-Binary
    //============================================================
    /// <summary>
    /// list to binary
    /// </summary>
    public static void BinaryEncode(this IList list, Writer writer)
    {
        // The count goes out first as 16 bits, so the list layout is: count, then for each element
        // one type byte and its payload.
        writer.WriteInt16(list.Count);

        for (int i = 0; i < list.Count; i++)
        {
            // Uses exact Type equality against the sysUtil constants, so an element is matched
            // only when its runtime type is precisely the type held in one of them.
            var type = list[i].GetType();
            if (type == sysUtil.TYPE_BOOL)
            {
                writer.WriteByte(BINARY_TYPE_BOOL);
                writer.WriteBool((bool)list[i]);
            }
            else if (type == sysUtil.TYPE_INT)
            {
                writer.WriteByte(BINARY_TYPE_INT);
                writer.WriteInt32((int)list[i]);
            }
            else if (type == sysUtil.TYPE_LONG)
            {
                writer.WriteByte(BINARY_TYPE_LONG);
                writer.WriteInt64((long)list[i]);
            }
            else if (type == sysUtil.TYPE_FLOAT)
            {
                writer.WriteByte(BINARY_TYPE_FLOAT);
                writer.WriteSingle((float)list[i]);
            }
            else if (type == sysUtil.TYPE_DOUBLE)
            {
                writer.WriteByte(BINARY_TYPE_DOUBLE);
                writer.WriteDouble((double)list[i]);
            }
            else if (type == sysUtil.TYPE_STRING)
            {
                writer.WriteByte(BINARY_TYPE_STRING);
                writer.WriteString((string)list[i]);
            }
            else if (type == sysUtil.TYPE_LIST)
            {
                writer.WriteByte(BINARY_TYPE_LIST);
                // Nested lists and dictionaries are written inline with their own count and no
                // extra header, recursing through these same extension methods.
                IList list2 = (IList)list[i];
                list2.BinaryEncode(writer);
            }
            else if (type == sysUtil.TYPE_DICTIONARY)
            {
                writer.WriteByte(BINARY_TYPE_DICTIONARY);
                IDictionary dict = (IDictionary)list[i];
                dict.BinaryEncode(writer);
            }
        }
    }

    /// <summary>
    /// binary to list
    /// </summary>
    public static void BinaryDecode(this IList list, Reader reader)
    {
        // A count of zero or below adds nothing. The list is appended to, not cleared, so entries
        // already present stay in front of the decoded ones.
        int count = reader.ReadInt16();
        if (count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                // Each type byte selects both the read method and the boxed type that is added:
                // ints come back as int, longs as long, and so on, so values round-trip with the
                // type they were written with.
                var type = reader.ReadByte();
                switch (type)
                {
                    case BINARY_TYPE_BOOL:
                        list.Add(reader.ReadBool());
                        break;
                    case BINARY_TYPE_INT:
                        list.Add(reader.ReadInt32());
                        break;
                    case BINARY_TYPE_LONG:
                        list.Add(reader.ReadInt64());
                        break;
                    case BINARY_TYPE_FLOAT:
                        list.Add(reader.ReadSingle());
                        break;
                    case BINARY_TYPE_DOUBLE:
                        list.Add(reader.ReadDouble());
                        break;
                    case BINARY_TYPE_STRING:
                        list.Add(reader.ReadString());
                        break;
                    case BINARY_TYPE_LIST:
                        // Nested containers always decode as List<object> or Dictionary<string,
                        // object>, whatever concrete type was encoded.
                        var list2 = new List<object>();
                        list2.BinaryDecode(reader);
                        list.Add(list2);
                        break;
                    case BINARY_TYPE_DICTIONARY:
                        var dict2 = new Dictionary<string, object>();
                        dict2.BinaryDecode(reader);
                        list.Add(dict2);
                        break;
                }
            }
        }
    }

    //============================================================
    // Dictionary-Binary
    //============================================================
    /// <summary>
    /// dictionary to binary
    /// </summary>
    public static void BinaryEncode(this IDictionary dict, Writer writer)
    {
        // Dictionary layout: a 16-bit entry count, then for each entry a key string, a type byte
        // and the payload, written in the dictionary's enumeration order.
        writer.WriteInt16(dict.Count);

        IDictionaryEnumerator enumerator = dict.GetEnumerator();
        while (enumerator.MoveNext())
        {
            // Keys are cast to string, so only string-keyed dictionaries are encoded here; an
            // empty key is written as length zero.
            writer.WriteString((string)enumerator.Key);

            Type type = enumerator.Value.GetType();
            if (type == sysUtil.TYPE_BOOL)
            {
                writer.WriteByte(BINARY_TYPE_BOOL);
                writer.WriteBool((bool)enumerator.Value);
            }
            else if (type == sysUtil.TYPE_INT)
            {
                writer.WriteByte(BINARY_TYPE_INT);
                writer.WriteInt32((int)enumerator.Value);
            }
            else if (type == sysUtil.TYPE_LONG)
            {
                writer.WriteByte(BINARY_TYPE_LONG);
                writer.WriteInt64((long)enumerator.Value);
            }
            else if (type == sysUtil.TYPE_FLOAT)
            {
                writer.WriteByte(BINARY_TYPE_FLOAT);
                writer.WriteSingle((float)enumerator.Value);
            }
            else if (type == sysUtil.TYPE_DOUBLE)
            {
                writer.WriteByte(BINARY_TYPE_DOUBLE);
                writer.WriteDouble((double)enumerator.Value);
            }
            else if (type == sysUtil.TYPE_STRING)
            {
                writer.WriteByte(BINARY_TYPE_STRING);
                writer.WriteString((string)enumerator.Value);
            }
            else if (type == sysUtil.TYPE_LIST)
            {
                writer.WriteByte(BINARY_TYPE_LIST);
                IList list = (IList)enumerator.Value;
                list.BinaryEncode(writer);
            }
            else if (type == sysUtil.TYPE_DICTIONARY)
            {
                writer.WriteByte(BINARY_TYPE_DICTIONARY);
                IDictionary dict2 = (IDictionary)enumerator.Value;
                dict2.BinaryEncode(writer);
            }
        }
    }

    /// <summary>
    /// binary to dictionary
    /// </summary>
    public static void BinaryDecode(this IDictionary dict, Reader reader)
    {
        // Mirrors the dictionary encoder, reading the key before the type byte in the order they
        // were written.
        int count = reader.ReadInt16();
        if (count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                var key = reader.ReadString();
                var type = reader.ReadByte();
                switch (type)
                {
                    case BINARY_TYPE_BOOL:
                        // On the Dictionary<string, object> instances built in this file, Add
                        // throws when a key is already present, so a stream holding the same key
                        // twice fails the decode.
                        dict.Add(key, reader.ReadBool());
                        break;
                    case BINARY_TYPE_INT:
                        dict.Add(key, reader.ReadInt32());
                        break;
                    case BINARY_TYPE_LONG:
                        dict.Add(key, reader.ReadInt64());
                        break;
                    case BINARY_TYPE_FLOAT:
                        dict.Add(key, reader.ReadSingle());
                        break;
                    case BINARY_TYPE_DOUBLE:
                        dict.Add(key, reader.ReadDouble());
                        break;
                    case BINARY_TYPE_STRING:
                        dict.Add(key, reader.ReadString());
                        break;
                    case BINARY_TYPE_LIST:
                        var list = new List<object>();
                        list.BinaryDecode(reader);
                        dict.Add(key, list);
                        break;
                    case BINARY_TYPE_DICTIONARY:
                        var dict2 = new Dictionary<string, object>();
                        dict2.BinaryDecode(reader);
                        dict.Add(key, dict2);
                        break;
                }
            }
        }
    }

    //============================================================
    // Class
    //============================================================
    public class ThreadObject
    {
        public byte[] bytes;
        /// <summary>
        /// Holds the decoded dictionary set by ThreadWork_DictionaryBinaryDecode; it stays null on
        /// failure and on the DecodeThread path.
        /// </summary>
        public object result;
        /// <summary>
        /// Holds the callback used by DecodeThread; it is null for DictionaryDecodeThread.
        /// </summary>
        public Func<byte[], string> action;
    }

    /// <summary>
    /// Reads values sequentially from a byte array using a single cursor. Every read must follow
    /// the order of the matching Writer calls, since nothing in the data records where a field
    /// starts.
    /// </summary>
    public class Reader
    {
        /// <summary>
        /// Null before Begin and after End; every read method then returns its type's default
        /// without moving the cursor.
        /// </summary>
        private byte[] m_Stream;
        /// <summary>
        /// Byte offset of the next read, advanced by each value's fixed width or, for strings, by 2
        /// plus the byte length.
        /// </summary>
        private int m_Seek;

        public Reader()
        {
        }
        /// <summary>
        /// On success the cursor sits just after the tag and version. On either mismatch, End
        /// clears the stream, so any reads that follow return defaults.
        /// </summary>
        public bool Begin(string version, byte[] array)
        {
            this.m_Stream = array;
            this.m_Seek = 0;

            // BitConverter reads in the platform's byte order, the same order Writer uses through
            // BitConverter.GetBytes, so data matches between platforms of equal endianness.
            var TAG = BitConverter.ToInt64(this.m_Stream, this.m_Seek);
            this.m_Seek += 8;
            if (TAG != TAG_ARRAYBIN)
            {
                End();
                return false;
            }

            var key = ReadString();
            if (key != version)
            {
                End();
                return false;
            }
            return true;
        }
        public void End()
        {
            this.m_Stream = null;
            this.m_Seek = 0;
        }
        public bool ReadBool()
        {
            if (this.m_Stream != null)
            {
                // Any nonzero byte reads as true; Writer only ever emits 0 or 1.
                bool result = BitConverter.ToBoolean(this.m_Stream, this.m_Seek);
                this.m_Seek++;
                return result;
            }
            return false;
        }
        public byte ReadByte()
        {
            if (this.m_Stream != null)
            {
                byte result = this.m_Stream[this.m_Seek];
                this.m_Seek++;
                return result;
            }
            return 0;
        }
        public short ReadInt16()
        {
            if (this.m_Stream != null)
            {
                short result = BitConverter.ToInt16(this.m_Stream, this.m_Seek);
                this.m_Seek += 2;
                return result;
            }
            return 0;
        }
        public int ReadInt32()
        {
            if (this.m_Stream != null)
            {
                int result = BitConverter.ToInt32(this.m_Stream, this.m_Seek);
                this.m_Seek += 4;
                return result;
            }
            return 0;
        }
        public long ReadInt64()
        {
            if (this.m_Stream != null)
            {
                long result = BitConverter.ToInt64(this.m_Stream, this.m_Seek);
                this.m_Seek += 8;
                return result;
            }
            return 0;
        }
        public float ReadSingle()
        {
            if (this.m_Stream != null)
            {
                float result = BitConverter.ToSingle(this.m_Stream, this.m_Seek);
                this.m_Seek += 4;
                return result;
            }
            return 0f;
        }
        public double ReadDouble()
        {
            if (this.m_Stream != null)
            {
                double result = BitConverter.ToDouble(this.m_Stream, this.m_Seek);
                this.m_Seek += 8;
                return result;
            }
            return 0d;
        }
        /// <summary>
        /// Reads x then y at four bytes each, eight bytes in total, matching WriteVector2.
        /// </summary>
        public Vector2 ReadVector2()
        {
            if (this.m_Stream != null)
            {
                var result = Vector2.zero;
                result.x = ReadSingle();
                result.y = ReadSingle();
                return result;
            }
            return Vector2.zero;
        }
        /// <summary>
        /// Reads x, y and z at four bytes each, twelve bytes in total, matching WriteVector3.
        /// </summary>
        public Vector3 ReadVector3()
        {
            if (this.m_Stream != null)
            {
                var result = Vector3.zero;
                result.x = ReadSingle();
                result.y = ReadSingle();
                result.z = ReadSingle();
                return result;
            }
            return Vector3.zero;
        }
        /// <summary>
        /// The length prefix is a 16-bit byte count, not a character count. A length of zero or
        /// less returns string.Empty after consuming only the two prefix bytes, so null and empty
        /// strings written by Writer both read back as string.Empty. For example, on a
        /// little-endian platform "abc" is stored as 03 00 61 62 63 and moves the cursor by five.
        /// </summary>
        public string ReadString()
        {
            if (this.m_Stream != null)
            {
                int len = BitConverter.ToInt16(this.m_Stream, this.m_Seek);
                this.m_Seek += 2;
                if (len > 0)
                {
                    string buffer = System.Text.Encoding.UTF8.GetString(this.m_Stream, this.m_Seek, len);
                    this.m_Seek += len;

                    return buffer;
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Collects bytes in a growable list between Begin and End, with each write appending in order;
    /// writes outside that span are ignored.
    /// </summary>
    public class Writer
    {
        private List<byte> m_Stream;

        public Writer()
        {
        }
        /// <summary>
        /// Size is only the list's starting capacity, not a limit. The header (tag, then version
        /// string) is written here, so Begin must precede any value for Reader.Begin to accept the
        /// result.
        /// </summary>
        public void Begin(string version, int size)
        {
            this.m_Stream = new List<byte>(size);

            WriteInt64(TAG_ARRAYBIN);
            WriteString(version);
        }
        /// <summary>
        /// Returns the collected bytes and drops the list, so a second End returns null and later
        /// writes do nothing until Begin is called again.
        /// </summary>
        public byte[] End()
        {
            byte[] array = null;
            if (this.m_Stream != null)
            {
                array = this.m_Stream.ToArray();
                this.m_Stream = null;
            }
            return array;
        }
        public void WriteBool(bool value)
        {
            if (this.m_Stream != null)
            {
                this.m_Stream.Add(value == true ? (byte)1 : (byte)0);
            }
        }
        public void WriteByte(byte value)
        {
            if (this.m_Stream != null)
            {
                this.m_Stream.Add(value);
            }
        }
        /// <summary>
        /// The cast keeps only the low eight bits, so 300 is written as 44.
        /// </summary>
        public void WriteByte(int value)
        {
            if (this.m_Stream != null)
            {
                this.m_Stream.Add((byte)value);
            }
        }
        public void WriteInt16(short value)
        {
            if (this.m_Stream != null)
            {
                // BitConverter.GetBytes for a short yields two bytes. The padding branch keeps the
                // field at exactly two bytes either way, which the fixed cursor steps in Reader
                // rely on.
                var array = BitConverter.GetBytes(value);
                if (array.Length == 2)
                {
                    this.m_Stream.AddRange(array);
                }
                else
                {
                    for (int i = 0; i < 2; ++i)
                    {
                        if (i < array.Length)
                            this.m_Stream.Add(array[i]);
                        else
                            this.m_Stream.Add((byte)0);
                    }
                }
            }
        }
        /// <summary>
        /// Only the low 16 bits survive the cast: 70000 is written as 4464, and 40000 reads back as
        /// -25536. The counts in BinaryEncode and the string length prefixes go through this
        /// overload.
        /// </summary>
        public void WriteInt16(int value)
        {
            WriteInt16((short)value);
        }
        public void WriteInt32(int value)
        {
            if (this.m_Stream != null)
            {
                var array = BitConverter.GetBytes(value);
                if (array.Length == 4)
                {
                    this.m_Stream.AddRange(array);
                }
                else
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        if (i < array.Length)
                            this.m_Stream.Add(array[i]);
                        else
                            this.m_Stream.Add((byte)0);
                    }
                }
            }
        }
        /// <summary>
        /// The cast keeps the low 32 bits, so 4294967297 is written as 1.
        /// </summary>
        public void WriteInt32(long value)
        {
            WriteInt32((int)value);
        }
        public void WriteInt64(long value)
        {
            if (this.m_Stream != null)
            {
                var array = BitConverter.GetBytes(value);
                if (array.Length == 8)
                {
                    this.m_Stream.AddRange(array);
                }
                else
                {
                    for (int i = 0; i < 8; ++i)
                    {
                        if (i < array.Length)
                            this.m_Stream.Add(array[i]);
                        else
                            this.m_Stream.Add((byte)0);
                    }
                }
            }
        }
        /// <summary>
        /// Widened without loss and written as eight bytes.
        /// </summary>
        public void WriteInt64(int value)
        {
            WriteInt64((long)value);
        }
        public void WriteSingle(float value)
        {
            if (this.m_Stream != null)
            {
                var array = BitConverter.GetBytes(value);
                if (array.Length == 4)
                {
                    this.m_Stream.AddRange(array);
                }
                else
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        if (i < array.Length)
                            this.m_Stream.Add(array[i]);
                        else
                            this.m_Stream.Add((byte)0);
                    }
                }
            }
        }
        /// <summary>
        /// Converted to float, so integers above 2^24 may lose precision: 16777217 is written as
        /// 16777216.
        /// </summary>
        public void WriteSingle(int value)
        {
            WriteSingle((float)value);
        }
        public void WriteDouble(double value)
        {
            if (this.m_Stream != null)
            {
                var array = BitConverter.GetBytes(value);
                if (array.Length == 8)
                {
                    this.m_Stream.AddRange(array);
                }
                else
                {
                    for (int i = 0; i < 8; ++i)
                    {
                        if (i < array.Length)
                            this.m_Stream.Add(array[i]);
                        else
                            this.m_Stream.Add((byte)0);
                    }
                }
            }
        }
        /// <summary>
        /// Writes the same layout ReadVector2 expects, x then y.
        /// </summary>
        public void WriteVector2(Vector2 value)
        {
            if (this.m_Stream != null)
            {
                WriteSingle(value.x);
                WriteSingle(value.y);
            }
        }
        public void WriteVector3(Vector3 value)
        {
            if (this.m_Stream != null)
            {
                WriteSingle(value.x);
                WriteSingle(value.y);
                WriteSingle(value.z);
            }
        }
        /// <summary>
        /// Null and empty strings both write a zero length with no bytes after it. Otherwise the
        /// UTF-8 byte length goes first, so "é" takes a length of 2 followed by two bytes.
        /// </summary>
        public void WriteString(string value)
        {
            if (this.m_Stream != null)
            {
                if (string.IsNullOrEmpty(value) == false)
                {
                    var array = System.Text.Encoding.UTF8.GetBytes(value);
                    WriteInt16(array.Length);
                    this.m_Stream.AddRange(array);
                }
                else
                {
                    WriteInt16(0);
                }
            }
        }
    }

    /// <summary>
    /// Parses JSON text with MiniJSON, encodes the resulting dictionary after a tag-and-version
    /// header, and returns the bytes; it returns null when parsing yields null. The 1024 is only
    /// the initial buffer capacity.
    /// </summary>
    public static byte[] DictionaryBynaryEncode(string text)
    {
        IDictionary dict = (IDictionary)MiniJSON.Json.Deserialize(text);
        if (dict != null)
        {
            var writer = new Writer();
            writer.Begin(BINARY_VERSION, 1024);
            dict.BinaryEncode(writer);
            return writer.End();
        }
        return null;
    }
}
