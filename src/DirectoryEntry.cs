/*
 * Holds local copies of two service-side directory records: DirectoryEntry carries ten fields, and
 * DirectoryEntry2 carries the same ten plus a file count and a second tick value. Each class
 * copies its WasabiWS counterpart field by field in a constructor. CopyArray applies that
 * constructor to each element in turn, so the output array keeps the input's length and order.
 */
using System;
using System.Collections.Generic;

namespace MeldaRix.Services
{
    public class DirectoryEntry
    {
        public String Type;
        public String ID;
        public String ParentID;
        public String RelPath;
        public String FileName;
        public String Name;
        public Int64 SizeBytes;
        public Int64 UploadedDateUtcTicks;
        public String InternalFilePath;
        public String Hash;
        /// <summary>
        /// Copies values only, so the strings are shared references; a null argument throws on the
        /// first field read.
        /// </summary>
        public DirectoryEntry(MeldaRix.Services.WasabiWS.DirectoryEntry de)
        {
            this.Type = de.Type;
            this.ID = de.ID;
            this.ParentID = de.ParentID;
            this.RelPath = de.RelPath;
            this.FileName = de.FileName;
            this.Name = de.Name;
            this.SizeBytes = de.SizeBytes;
            this.UploadedDateUtcTicks = de.UploadedDateUtcTicks;
            this.InternalFilePath = de.InternalFilePath;
            this.Hash = de.Hash;
        }
        /// <summary>
        /// Leaves every string null and both Int64 fields zero.
        /// </summary>
        public DirectoryEntry() { }
        public static DirectoryEntry[] CopyArray(MeldaRix.Services.WasabiWS.DirectoryEntry[] input)
        {
            // Null input yields null, not an empty array, so callers must check before indexing.
            if (input == null)
                return null;
            List<DirectoryEntry> list = new List<DirectoryEntry>();

            foreach (MeldaRix.Services.WasabiWS.DirectoryEntry de in input)
            {
                list.Add(new DirectoryEntry(de));
            }
            return list.ToArray();
        }
    }
    public class DirectoryEntry2
    {
        public String Type;
        public String ID;
        public String ParentID;
        public String RelPath;
        public String FileName;
        public String Name;
        public Int64 SizeBytes;
        public Int64 UploadedDateUtcTicks;
        public String InternalFilePath;
        public String Hash;
        public Int32 FileCount;
        public Int64 ProgenyEditDateUtcTicks;

        /// <summary>
        /// Copies the ten fields shared with DirectoryEntry plus FileCount and
        /// ProgenyEditDateUtcTicks.
        /// </summary>
        public DirectoryEntry2(MeldaRix.Services.WasabiWS.DirectoryEntry2 de)
        {
            this.Type = de.Type;
            this.ID = de.ID;
            this.ParentID = de.ParentID;
            this.RelPath = de.RelPath;
            this.FileName = de.FileName;
            this.Name = de.Name;
            this.SizeBytes = de.SizeBytes;
            this.UploadedDateUtcTicks = de.UploadedDateUtcTicks;
            this.InternalFilePath = de.InternalFilePath;
            this.Hash = de.Hash;
            this.FileCount = de.FileCount;
            this.ProgenyEditDateUtcTicks = de.ProgenyEditDateUtcTicks;
        }
        public DirectoryEntry2() { }
        public static DirectoryEntry2[] CopyArray(MeldaRix.Services.WasabiWS.DirectoryEntry2[] input)
        {
            // As in DirectoryEntry.CopyArray, null passes through as null and each element is
            // copied in input order.
            if (input == null)
                return null;
            List<DirectoryEntry2> list = new List<DirectoryEntry2>();

            foreach (MeldaRix.Services.WasabiWS.DirectoryEntry2 de in input)
            {
                list.Add(new DirectoryEntry2(de));
            }
            return list.ToArray();
        }
    }
}
