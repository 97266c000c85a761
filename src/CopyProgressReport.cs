using System;

namespace Melratra
{
    /// <summary>
    /// Information about a file that was problematic in one way or other
    /// </summary>
    public class cProblemFile
    {
        private string _file;
        private string _problem;

        public string file { get => _file; set => _file = value; }
        public string problem { get => _problem; set => _problem = value; }

        /// <summary>
        /// Pairs a file path with a text describing what went wrong with it.
        /// </summary>
        public cProblemFile(string f, string p)
        {
            file = f;
            problem = p;
        }
    }

    /// <summary>
    /// Progress for current copy process (across all target folders)
    /// </summary>
    public class CopyProgressReport
    {
        // total files we have to copy
        private int totalFileCount;

        // current file position during copy / move
        private int currentFileCount;

        // number of files that errored during dir copy
        private int errorFileCount;

        // current percentage of all files
        private double percentTotal;

        // current percentage of current file 1-100
        private int percentSingle;

        // transferrate
        private double transferRate;

        // total to transfere in bytes
        private long sizeTotal;

        // size transfered so far in bytes
        private long sizeTransfered;

        // how long left until copy is complete in seconds
        private long eta;

        /// <summary>
        /// file info where error occured for display
        /// </summary>
        private cListEntry currentItem;

        /// <summary>
        /// total to copy
        /// </summary>
        public int Total { get => totalFileCount; set => totalFileCount = value; }

        /// <summary>
        /// current number of copy or move process
        /// </summary>
        public int Current { get => currentFileCount; set => currentFileCount = value; }

        /// <summary>
        /// number of files that errored during dir copy so far
        /// </summary>
        public int Errors { get => errorFileCount; set => errorFileCount = value; }

        /// <summary>
        /// percentage of all files we have copied
        /// </summary>
        public double PercentTotal { get => percentTotal; set => percentTotal = value; }

        /// <summary>
        /// percentage of current file
        /// </summary>
        public int PercentSingle { get => percentSingle; set => percentSingle = value; }

        /// <summary>
        /// current transfer speed
        /// </summary>
        public double TransferRate { get => transferRate; set => transferRate = value; }

        /// <summary>
        /// total number of bytes we should have to copy
        /// </summary>
        public long SizeTotal { get => sizeTotal; set => sizeTotal = value; }

        /// <summary>
        /// so far copied bytes
        /// </summary>
        public long SizeTransfered { get => sizeTransfered; set => sizeTransfered = value; }

        /// <summary>
        /// estimated time to finish in seconds
        /// </summary>
        public long ETA { get => eta; set => eta = value; }

        /// <summary>
        /// progress of object currently being copied or problem file
        /// </summary>
        public cListEntry CurrentItem { get => currentItem; set => currentItem = value; }
    }
}
