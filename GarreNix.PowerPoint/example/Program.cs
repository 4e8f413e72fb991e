/*
 * Command-line sample that opens the first argument's deck read-only, exports slide images into
 * the second argument's folder, then prints for each slide its index, hidden flag, image entry,
 * notes and animation steps.
 */
using System;
using System.IO;
using GarreNix.PowerPoint;

namespace GarreNix.PowerPoint.Example
{
    /// <summary>
    /// Opens a deck read-only, exports its slide images into a folder and prints each slide's
    /// number, hidden flag, notes and animation steps.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example.exe <deck.pptx> <image folder>");
                return 1;
            }

            using (var app = new PowerPointApplication())
            using (var presentation = app.OpenAsReadonly(Path.GetFullPath(args[0])))
            {
                // The name callback turns index i into i + 1, so index 0 gives 1.jpg.
                var images = presentation.SaveSlideImagesAsJpg(new DirectoryInfo(args[1]), false, (name, i) => $"{i + 1}.jpg");
                foreach (var slide in presentation.GetSlides())
                {
                    // SlideIndex counts from 1, so slide 1 reads images[0]; a null entry prints as
                    // "-".
                    Console.WriteLine($"slide {slide.SlideIndex}: hidden={slide.IsHidden()} image={images[slide.SlideIndex - 1] ?? "-"}");
                    // Carriage returns in the notes become " / ", so each slide's notes fit on one
                    // line.
                    Console.WriteLine($"  notes: {slide.GetNotes()?.Replace("\r", " / ")}");
                    foreach (var step in slide.GetDividableAnimations())
                    {
                        Console.WriteLine($"  step: {step}");
                    }
                }
            }
            return 0;
        }
    }
}
