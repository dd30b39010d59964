// Stand-in for the ThreeDML library, which builds a 3DML mesh from 3D-model feature data and can't be had.
// It builds no mesh: ExecuteAsync packs the sources into the target file instead, a header with the
// project name, the description and the projection, then each source's name, length and data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ThreeDML
{
    /// <summary>
    /// Reads each listed source on a thread-pool task and appends it to TargetFile, adding every
    /// chunk's byte count to the token's progress status. Setting CancelationRequested stops the
    /// reading between 64 KB chunks. The target file is deleted when the run is cancelled or
    /// throws, because the written flag is set only after every source has been appended.
    /// </summary>
    public class Projection
    {
        public Projection(string wkt)
        {
            Wkt = wkt;
        }

        public string Wkt { get; }
    }

    public class DataSourceModels
    {
        public string Name { get; set; }
        public string FilePath { get; set; }
    }

    public class BuildProgressStatus
    {
        private long done, total;

        public DateTime StartTime { get; private set; } = DateTime.MinValue;

        internal void Start(long totalBytes)
        {
            total = totalBytes;
            StartTime = DateTime.Now;
        }

        internal void Add(long bytes)
        {
            Interlocked.Add(ref done, bytes);
        }

        // the elapsed time times the bytes left over the bytes done
        public TimeSpan GetEstimatedTimeLeft()
        {
            long bytesDone = Interlocked.Read(ref done);
            if (bytesDone == 0 || StartTime == DateTime.MinValue) return TimeSpan.MaxValue;
            return TimeSpan.FromTicks((long)((DateTime.Now - StartTime).Ticks * (double)Math.Max(0, total - bytesDone) / bytesDone));
        }
    }

    public class SynchronizationToken
    {
        private volatile bool cancelationRequested;

        public bool CancelationRequested
        {
            get { return cancelationRequested; }
            set { cancelationRequested = value; }
        }

        public BuildProgressStatus BuildProgressStatus { get; } = new BuildProgressStatus();
    }

    public class Create3DML
    {
        public string Description { get; set; }
        public string ProjectName { get; set; }
        public Projection Projection { get; set; }
        public string TargetFile { get; set; }
        public List<DataSourceModels> ModelsLayersSources { get; } = new List<DataSourceModels>();
        public SynchronizationToken SynchronizationToken { get; } = new SynchronizationToken();

        public Task ExecuteAsync()
        {
            return Task.Run(() => Execute(TargetFile));
        }

        private void Execute(string target)
        {
            var progress = SynchronizationToken.BuildProgressStatus;
            progress.Start(ModelsLayersSources.Sum(source => new FileInfo(source.FilePath).Length));
            bool written = false;
            try
            {
                using (var output = File.Create(target))
                {
                    Write(output, "3DML stand-in: packed sources, no mesh\nProject: " + ProjectName + "\nDescription: " + Description + "\nProjection: " + Projection.Wkt + "\n");
                    foreach (var source in ModelsLayersSources)
                    {
                        var data = new MemoryStream();
                        using (var input = File.OpenRead(source.FilePath))
                        {
                            var buffer = new byte[65536];
                            int read;
                            while (!SynchronizationToken.CancelationRequested && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                data.Write(buffer, 0, read);
                                progress.Add(read);
                            }
                        }
                        if (SynchronizationToken.CancelationRequested) return;
                        Write(output, "Source: " + source.Name + "\nLength: " + data.Length + "\n");
                        data.WriteTo(output);
                    }
                }
                written = true;
            }
            finally
            {
                if (!written) File.Delete(target);
            }
        }

        private static void Write(Stream output, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            output.Write(bytes, 0, bytes.Length);
        }
    }
}
