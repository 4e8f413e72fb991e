/*
 * Progress report with a stage and counts; a negative Current or non-positive Maximum makes it
 * indeterminate, so percentage code never divides by zero.
 */
namespace PowerPointConverter4Quamefen
{
    public class ProgressInfo
    {
        public enum ProgressStatus
        {
            None, ImageGenerating, SlideInfoCreating, Uploading
        }

        public ProgressStatus Status { get; set; }

        public bool IsIndeterminate => Current < 0 || Maximum <= 0;
        public int Current { get; set; }
        public int Maximum { get; set; }
    }
}
