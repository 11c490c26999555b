namespace bravelia.Comm
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Base of the process-wide frame logs; drivers' receive threads add to it concurrently.
    /// </summary>
    public abstract class FrameQueue<T> where T : Frame
    {
        private readonly List<T> mFrames = new List<T>();

        /// <summary>Gets the name of the log file.</summary>
        public abstract string LogFileName { get; }

        /// <summary>Gets the LOG file CSV header.</summary>
        public abstract string LogFileCSVHeader { get; }

        /// <summary>Gets a snapshot of the frames logged so far.</summary>
        public T[] Frames
        {
            get
            {
                lock (mFrames)
                    return mFrames.ToArray();
            }
        }

        /// <summary>Adds the frame to the log.</summary>
        public void addFrame(T frame)
        {
            lock (mFrames)
                mFrames.Add(frame);
        }

        /// <summary>Removes all logged frames.</summary>
        public virtual void clear()
        {
            lock (mFrames)
                mFrames.Clear();
        }

        /// <summary>
        /// Writes LogFileCSVHeader and one CSV line a frame to LogFileName in the given folder.
        /// </summary>
        /// <returns>Returns the path of the written file</returns>
        public string writeLogFile(string folder)
        {
            string path = Path.Combine(folder, LogFileName);
            var lines = new List<string> { LogFileCSVHeader };
            foreach (var frame in Frames)
                lines.Add(frame.toCSV());
            File.WriteAllLines(path, lines);
            return path;
        }
    }
}
