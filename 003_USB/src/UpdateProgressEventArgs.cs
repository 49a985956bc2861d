/*
 * Carries the progress of an image update to event handlers: an overall progress value, the index
 * and total of images, the image being sent, its status and byte counters. The parameterless
 * constructor starts every value at zero with status NOT_STARTED; the other constructor leaves the
 * byte counters at zero for the sender to fill.
 */
using System;

namespace USB
{
    public class UpdateProgressEventArgs : EventArgs
    {
        public double Progress { get; set;}

        public int CurrentCount { get; set; }

        public int TotalCount { get; set; }

        public USBImage CurrentImage { get; set; }

        public UpdateStatus Status { get; set; }

        public long CurrentBytes { get; set; }

        public long TotalBytes { get; set; } 

        public long TransferedBytes { get; set; }

        public UpdateProgressEventArgs(double progress, int current_cnt, int total_cnt, USBImage current_image, UpdateStatus status)
        {
            Progress = progress;
            CurrentCount = current_cnt;
            TotalCount = total_cnt;
            CurrentImage = current_image;
            Status = status;
        }

        public UpdateProgressEventArgs()
        {
            Progress = 0;
            CurrentCount = 0;
            TotalCount = 0;
            CurrentImage = null;
            Status = UpdateStatus.NOT_STARTED;
            CurrentBytes = 0;
            TransferedBytes = 0;
            TotalBytes = 0;
        }
    }
}
