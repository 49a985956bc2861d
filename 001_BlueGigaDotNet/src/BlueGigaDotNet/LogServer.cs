/*
 * Keeps an in-memory list of timestamped log entries and serves them one at a time through a read
 * window. The LogReadStartTime and LogReadEndTime setters snap the times written to them onto
 * stamps that exist in the list. The start setter also moves NextLogIndex, which ReadLogEntry
 * reads from and then advances. Each read pushes the start time forward, and AutoDumpEnabled is
 * turned off once the start reaches the end time. GenerateRandomLog fills the list with test
 * entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BlueGigaDotNet
{
    public class LogServer
    {
        public byte[] LogControl { get; set; } // 4 bytes, configuration flags
        public uint LogEntryCount { get { return (uint)Logs.Count; } }
        /// <summary>
        /// Maps AutoDumpEnabled to and from its register form: a read gives MaskAutoDump or 0, and
        /// a write enables auto-dump only when every bit of MaskAutoDump is set in the value.
        /// </summary>
        public uint LogReadControl { get { return AutoDumpEnabled ? Register.MaskAutoDump : 0; } set { AutoDumpEnabled = ((value & Register.MaskAutoDump) == Register.MaskAutoDump); } }

        private EpochTime endTime;
        public EpochTime LogReadStartTime {
            get { return startTime; }
            set
            {
                //save to range to available data
                if (Logs.Count > 0)
                {
                    // Example with entries at 10 s, 11 s and 12 s: writing 5 s gives 10 s, writing
                    // 11.5 s gives 12 s, and writing 20 s finds no later entry and falls back to
                    // 12 s.
                    if (Logs.First().TimeStamp > value)
                    {
                        startTime = Logs.First().TimeStamp;
                    }
                    else
                    {
                        startTime = (Logs.FirstOrDefault(x => x.TimeStamp >= value) ?? Logs.Last()).TimeStamp;
                    }
                    // startTime is now a stamp that exists in Logs, so FindTimeIndex finds an
                    // exact match and the next read starts at that entry.
                    NextLogIndex = FindTimeIndex(startTime);
                }
                else
                {
                    // With no entries, the value is kept as given and NextLogIndex is left
                    // unchanged.
                    startTime = value;
                }
            }
        }

        private EpochTime startTime;
        public EpochTime LogReadEndTime
        {
            get { return endTime; }
            set
            {
                //save to range to available data
                if (Logs.Count > 0)
                {
                    if (Logs.Last().TimeStamp < value)
                    {
                        endTime = Logs.Last().TimeStamp;
                    }
                    else
                    {
                        // This mirrors the start setter: with entries at 10 s, 11 s and 12 s,
                        // writing 20 s gives 12 s, writing 11.5 s gives 11 s, and writing 5 s
                        // falls back to 10 s.
                        endTime = (Logs.LastOrDefault(x => x.TimeStamp <= value) ?? Logs.First()).TimeStamp;
                    }
                }
                else
                {
                    endTime = value;
                }
            }
        }

        private EpochTime incrementTime;
        public EpochTime LogReadIncrementTime
        {
            get { return incrementTime; }
            set
            {
                if (value.Seconds > 60)
                {
                    value.Seconds = 60;
                }
                value.Milliseconds = 0;
                incrementTime = value;
            }
        }

        /// <summary>
        /// Index of the entry that ReadLogEntry returns next; the start setter keeps it in step
        /// with startTime.
        /// </summary>
        private int NextLogIndex;

        public bool AutoDumpEnabled;

        private List<LogEntry> Logs = new List<LogEntry>();
        private FileInfo SampleFile;

        public RegisterServer Server;

        /// <summary>
        /// All three times go through their setters while Logs is still empty, so they are stored
        /// without clamping.
        /// </summary>
        public LogServer()
        {
            LogControl = new byte[4];
            LogReadStartTime = new EpochTime(DateTime.UtcNow);
            LogReadEndTime = new EpochTime(DateTime.UtcNow);
            LogReadIncrementTime = new EpochTime(1, 00);
        }

        public LogServer(string filename)
        {
            FileInfo file = new FileInfo(filename);
            // The extension test is case-sensitive, so a file ending in .CSV or .LOG is reported
            // as unsupported.
            if(file.Extension == ".csv")
            {
                LoadCSV(file);
            }
            else if (file.Extension == ".log")
            {
                LoadBinary(file);
            }
            else
            {
                ColorConsole.WriteLine("Unsupported file type, no data loaded.", ConsoleColor.Red);
            }
        }


        public void LoadCSV(FileInfo infile)
        {
            using (StreamReader sr = infile.OpenText())
            {
                string s = "";
                // Skips lines until one contains Log Data. SampleFile is set only when that line
                // is found and is not the last line of the file; an empty file returns at once.
                while (!s.Contains("Log Data") && !sr.EndOfStream)
                {
                    s = sr.ReadLine();
                }
                if (sr.EndOfStream) return;
            }
            SampleFile = infile;
        }

        public void LoadBinary(FileInfo infile)
        {
            // SampleFile is set before the file is opened, so it is kept even if opening throws.
            SampleFile = infile;
            using (BinaryReader br = new BinaryReader(infile.OpenRead()))
            {
            }
        }

        public void GenerateRandomLog(int flights = 5, int seed = 21309)
        {
            // The fixed default seed makes every call with the same arguments produce the same
            // log.
            Random random = new Random(seed);
            int[] flightTimes = new int[flights];
            int sum = 0;
            for(int i = 0; i < flights; i++)
            {
                // Each flight lasts 150 to 599 one-second entries, because Random.Next excludes
                // its upper bound. flights must be at least 1, or Logs[0] below throws.
                flightTimes[i] = random.Next(150, 600);
                sum += flightTimes[i];
            }
            int span = random.Next(30, 600);
            DateTime dt = new DateTime(2018, 7, 5, 12, 0, 0);
            EpochTime time = EpochTime.ConvertToEpoch(dt);
            // ~n equals -(n + 1), so this passes -(sum + span + 1) seconds; for example, sum 1000
            // and span 100 pass -1101.
            time.AddSeconds(~(sum + span));
            Logs.Clear();
            for (int i = 0; i < flightTimes.Length; i++)
            {
                //Add Flight Entires
                for(int j = 0; j < flightTimes[i]; j++)
                {
                    time.AddSeconds(1);
                    // Each entry gets its own EpochTime built from the current value of the
                    // running time, which keeps advancing by one second per entry.
                    Logs.Add(new LogEntry() { TimeStamp = new EpochTime(time) });
                    Logs.Last().SetTestValues();
                }
                
                //add spacing
                int rand = random.Next(1, Math.Max(1, span/2));
                // The gap drawn above is 1 up to span/2 - 1 seconds of the remaining span. It is 1
                // once span/2 is 1 or less, because Next(1, 1) returns 1.
                time.AddSeconds(rand);
                span -= rand;
            }

            // Opening the read window over the whole log also sets NextLogIndex to 0 through the
            // start setter.
            LogReadStartTime = Logs[0].TimeStamp;
            LogReadEndTime = Logs.Last().TimeStamp;
        }

        public byte[] ReadLogEntry()
        {
            // Logs must hold at least one entry, or this index throws.
            var temp = Logs[NextLogIndex].GetBytes();
            // try to increment the index
            if(NextLogIndex < Logs.Count - 1)
            {
                // At the last entry the index stays where it is, so further calls keep returning
                // that entry.
                NextLogIndex++;
            }

            //set the next log time
            LogReadStartTime = Logs[NextLogIndex].TimeStamp;

            //try to disable the log dumping
            if(LogReadStartTime >= LogReadEndTime)
            {
                // Example: with the end time set to the second entry's stamp, the first call
                // returns entry 0, moves the start to entry 1 and already switches auto-dump off.
                AutoDumpEnabled = false;
            }
            return temp;
        }

        /// <summary>
        /// Attempts to find a log entry that corresponds the specified time.
        /// If the time is before the first entry, 0 is returned.
        /// If the time is after the last entry, Logs.Count - 1 is returned.
        /// If the time doesn't match an entry exactly, -1 is returned.
        /// </summary>
        /// <param name="epochTime">The time to match</param>
        /// <param name="first">Not used.</param>
        /// <returns>The index of the matching entry.</returns>
        public int FindTimeIndex(EpochTime epochTime, bool first = true)
        {
            int result = 0;
            // Logs[0] throws on an empty list; the start setter checks Logs.Count before it calls
            // this method.
            if(epochTime < Logs[0].TimeStamp)
            {
                result = 0;
            }
            else if(epochTime > Logs.Last().TimeStamp)
            {
                result = Logs.Count - 1;
            }
            else
            {
                // FindIndex gives the earliest entry with an equal stamp, or -1 when none match.
                // Stamps passed from the start setter always come from Logs, so they always match.
                result = Logs.FindIndex(x => x.TimeStamp == epochTime);
            }


            return result;
        }
    }
}
