/*
 * Extension methods over the PowerPoint interop types for opening decks read-only, exporting
 * video, hiding and showing slides, reading and copying notes, and cloning slides. Clone inserts a
 * slide after its source and calls Slide.CopyFrom, which uses the SlideRange, SlideShowTransition
 * and SoundEffect overloads and the shape helpers in a fixed order. GetDividableAnimations walks a
 * slide's main animation sequence and folds its effects into Animation steps, one per page click,
 * each with a start position and a duration that GetSlideTime sums. The DebugPrint overloads carry
 * Conditional("DEBUG"), so calls to them run only in DEBUG builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GarreNix.Extensions;
using MOffice = Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using PowerPointApp = Microsoft.Office.Interop.PowerPoint.Application;
using Trace = System.Diagnostics.Trace;

namespace GarreNix.PowerPoint
{
    using PowerPoint = Microsoft.Office.Interop.PowerPoint;

    public static class PowerPointExtensions
    {
        /// <summary>
        /// One step of a slide's animation: the effects that run from one trigger onward. Position
        /// is the step's start time on the slide and Duration its length, in the same units as the
        /// effects' Timing values.
        /// </summary>
        public class Animation
        {
            private readonly IList<Effect> _effects = new List<Effect>();
            public float Position { get; set; }
            public float Duration { get; set; }

            /// <summary>
            /// The setter appends instead of replacing, so an initializer such as Effect = e seeds
            /// the list. The getter returns the first effect, or null when there is none.
            /// </summary>
            public Effect Effect
            {
                get { return _effects.Count > 0 ? _effects[0] : null; }
                set { _effects.Add(value); }
            }

            public IList<Effect> Effects => _effects;
            public override string ToString() => $"startPos={Position},duration={Duration},effectCount={_effects.Count}";
        }

        /// <summary>
        /// Defaults for CreateWmvFile, passed to CreateVideo in this order: timings flag, vertical
        /// resolution, frames per second and quality.
        /// </summary>
        private const bool DefaultWmvUseTimingsAndNarrations = false;
        private const int DefaultWmvVertResolution = 1024;
        private const int DefaultWmvFps = 30;
        private const int DefaultWmvQuality = 100;

        /// <summary>
        /// Opens read-only, not untitled, and with a window only when withWindow is set. Any
        /// failure is rethrown as an Exception naming the path, with the original exception as
        /// InnerException.
        /// </summary>
        public static PowerPoint.Presentation OpenAsReadonly(this Presentations self, string filePath, bool withWindow = false)
        {
            try
            {
                return self.Open(filePath, MOffice.MsoTriState.msoTrue, MOffice.MsoTriState.msoFalse,
                    withWindow ? MOffice.MsoTriState.msoTrue : MOffice.MsoTriState.msoFalse);
            }
            catch (Exception ex)
            {
                throw new Exception($"Can't open '{filePath}'", ex);
            }
        }

        public static void CreateWmvFile(this PowerPoint.Presentation pres, string wmvPath,
            int defaultSlideDuration,
            bool useTimingsAndNarrations = DefaultWmvUseTimingsAndNarrations,
            int vertResolution = DefaultWmvVertResolution,
            int framesPerSecond = DefaultWmvFps,
            int quality = DefaultWmvQuality,
            Func<bool> hasCancelRequest = null)
        {
            // CreateVideo only queues rendering; the loop below polls status until it leaves the
            // queued and in-progress states.
            pres.CreateVideo(wmvPath, useTimingsAndNarrations, defaultSlideDuration, vertResolution, framesPerSecond,
                quality);
            // A missing callback is replaced by one that never asks to cancel, so the loop below
            // needs no null check.
            if (hasCancelRequest == null) hasCancelRequest = () => false;

            const int pollingPeriod = 100;
            PpMediaTaskStatus status;
            while ((status = pres.CreateVideoStatus) == PpMediaTaskStatus.ppMediaTaskStatusQueued
                   || status == PpMediaTaskStatus.ppMediaTaskStatusInProgress)
            {
                Thread.Sleep(pollingPeriod);
                // Checked after each sleep. A cancel only ends the wait; nothing here stops the
                // render that CreateVideo queued.
                if (hasCancelRequest()) break;
            }
        }

        /// <summary>
        /// Lazy: slides are hidden only as the result is enumerated, and again on every
        /// enumeration. Each element is true when that slide was already hidden, because Hide
        /// returns the previous state.
        /// </summary>
        public static IEnumerable<bool> HideAllSlides(this PowerPoint.Presentation pres)
        {
            return pres.Slides.Cast<Slide>()
                .Select(o => o.Hide() == MOffice.MsoTriState.msoTrue);
        }

        /// <summary>
        /// Looks at the first effect only; an Animation with no effects has a null Effect, and this
        /// throws.
        /// </summary>
        public static bool IsPageClickTrigger(this Animation anim)
            => anim.Effect.Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerOnPageClick;

        /// <summary>
        /// Sums the step durations starting from zero, so an empty array gives 0. Example: steps of
        /// 1.5 and 2 give 3.5.
        /// </summary>
        public static float GetSlideTime(this Animation[] arr)
            => arr.Aggregate(0f, (a, o) => a + o.Duration);

        public static bool IsHidden(this SlideShowTransition self)
            => self.Hidden == MOffice.MsoTriState.msoTrue;

        public static bool HasEntryEffect(this SlideShowTransition self)
            => self.EntryEffect != PpEntryEffect.ppEffectNone;

        public static bool IsAdvanceOnTime(this SlideShowTransition self)
            => self.AdvanceOnTime == MOffice.MsoTriState.msoTrue;

        public static bool IsAdvanceOnClick(this SlideShowTransition self)
            => self.AdvanceOnClick == MOffice.MsoTriState.msoTrue;

        public static IEnumerable<Slide> ToEnumerable(this Slides self)
        {
            return self.Cast<Slide>();
        }

        public static bool IsHidden(this Slide self)
            => self.SlideShowTransition.IsHidden();

        /// <summary>
        /// Returns the previous Hidden value, so a caller can restore it with Show or by assigning
        /// it back.
        /// </summary>
        public static MOffice.MsoTriState Hide(this Slide slide)
        {
            var previousHidden = slide.SlideShowTransition.Hidden;
            slide.SlideShowTransition.Hidden = MOffice.MsoTriState.msoTrue;
            return previousHidden;
        }

        public static MOffice.MsoTriState Show(this Slide slide)
        {
            var previousHidden = slide.SlideShowTransition.Hidden;
            slide.SlideShowTransition.Hidden = MOffice.MsoTriState.msoFalse;
            return previousHidden;
        }

        /// <summary>
        /// Returns the text of the first body placeholder on the notes page. It returns null when
        /// the slide has no notes page or the page has no body placeholder.
        /// </summary>
        public static string GetNotes(this Slide self)
        {
            if (self.HasNotesPage == MOffice.MsoTriState.msoTrue)
            {
                foreach (Shape shape in self.NotesPage.Shapes)
                {
                    if (shape.Type == MOffice.MsoShapeType.msoPlaceholder &&
                        shape.PlaceholderFormat.Type == PpPlaceholderType.ppPlaceholderBody)
                    {
                        return shape.TextFrame.TextRange.Text;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Splits the main sequence into steps, each opened by a page click, and folds
        /// AfterPrevious and WithPrevious effects into the step before them; an empty sequence
        /// gives an empty array. Example: click 1 s, with-previous 3 s, after-previous 2 s, click 1
        /// s gives one step at 0 lasting 5 (1, raised to 3, plus 2) and one step at 5 lasting 1.
        /// </summary>
        public static Animation[] GetDividableAnimations(this Slide slide)
        {
            var dividableAnimations = new List<Animation>();
            if (slide.TimeLine.MainSequence.Count == 0)
                return dividableAnimations.ToArray();

            // slideTime is where the next step starts. prevTime is the time of the effect that
            // last set it, not of the whole step, and a WithPrevious effect is measured against
            // it.
            var slideTime = 0f;
            var prevTime = 0f;

            // Opens a new step at the current slideTime and moves slideTime past it.
            Action<float, PowerPoint.Effect> addAction = (time, effect) =>
            {
                dividableAnimations.Add(new Animation {Position = slideTime, Duration = time, Effect = effect});
                slideTime += time;
                prevTime = time;
            };

            foreach (PowerPoint.Effect effect in slide.TimeLine.MainSequence)
            {
                // アニメーション時間を取得
                var time = effect.Timing.TriggerDelayTime + effect.Timing.Duration*effect.Timing.RepeatCount;
                // Effect time is the delay plus one run times the repeat count, e.g. 0.5 + 1 × 2 =
                // 2.5. A positive RepeatDuration replaces that total outright.
                if (effect.Timing.RepeatDuration > 0) time = effect.Timing.RepeatDuration;

                // アニメーション分類
                switch (effect.Timing.TriggerType)
                {
                    case MsoAnimTriggerType.msoAnimTriggerOnPageClick:
                        // スライドクリックで次へ動く場合，分けられる
                        addAction(time, effect);
                        break;
                    case MsoAnimTriggerType.msoAnimTriggerWithPrevious:
                        // A WithPrevious or AfterPrevious effect that comes first in the sequence
                        // has no step to join, so it opens one, as a click would.
                        if (dividableAnimations.Count == 0)
                        {
                            addAction(time, effect);
                            break;
                        }
                        // 複数が同時に動くのと，前の時間が足りない場合に延長される
                        var withPreviousStep = dividableAnimations[dividableAnimations.Count - 1];
                        withPreviousStep.Effects.Add(effect);
                        // Effects run together, so the step grows by as much as this effect
                        // outlasts the previous one. Example: step of 2 s, new effect of 3 s gives
                        // Duration 3 and slideTime up by 1.
                        if (time > prevTime)
                        {
                            withPreviousStep.Duration += time - prevTime;
                            slideTime += time - prevTime;
                            prevTime = time;
                        }
                        break;
                    case MsoAnimTriggerType.msoAnimTriggerAfterPrevious:
                        if (dividableAnimations.Count == 0)
                        {
                            addAction(time, effect);
                            break;
                        }
                        // 前のアニメーションが動いた後に動く場合．それらは一つの動きとして扱う
                        var afterPreviousStep = dividableAnimations[dividableAnimations.Count - 1];
                        afterPreviousStep.Effects.Add(effect);
                        // The step grows by the full effect time because this effect waits for the
                        // previous one to end. prevTime becomes this effect's time alone.
                        afterPreviousStep.Duration += time;
                        slideTime += time;
                        prevTime = time;
                        break;
                    // These trigger types are not folded into steps. Any of them aborts the whole
                    // call with NotImplementedException, so no partial result is returned.
                    case MsoAnimTriggerType.msoAnimTriggerMixed:
                        throw new NotImplementedException(effect.Timing.TriggerType.ToString());
                    case MsoAnimTriggerType.msoAnimTriggerNone:
                        throw new NotImplementedException(effect.Timing.TriggerType.ToString());
                    case MsoAnimTriggerType.msoAnimTriggerOnMediaBookmark:
                        throw new NotImplementedException(effect.Timing.TriggerType.ToString());
                    case MsoAnimTriggerType.msoAnimTriggerOnShapeClick:
                        throw new NotImplementedException(effect.Timing.TriggerType.ToString());
                }
            }
            return dividableAnimations.ToArray();
        }

        /// <summary>
        /// Deletes index 1 on each pass because the interop collection is 1-based and renumbers
        /// after every delete. The loop ends when Count reaches 0.
        /// </summary>
        public static void DeleteAllShapes(this Slide self)
        {
            while (self.Shapes.Count > 0) self.Shapes[1].Delete();
        }

        /// <summary>
        /// Goes through the clipboard, replacing its contents, and Range() with no argument takes
        /// every shape. Pasted shapes are added to what self already holds, which is why
        /// Slide.CopyFrom clears self first.
        /// </summary>
        public static void CopyAllShapesFrom(this Slide self, Slide other)
        {
            other.Shapes.Range().Copy();
            self.Shapes.Paste();
        }

        public static IEnumerable<Shape> ToEnumerable(this Shapes self)
        {
            return self.Cast<Shape>();
        }

        /// <summary>
        /// The name is copied only when the source has a sound, and before Type. A source without
        /// sound leaves self's Name as it was.
        /// </summary>
        public static SoundEffect CopyFrom(this SoundEffect self, SoundEffect other)
        {
            if (other.Type != PpSoundEffectType.ppSoundNone)
                self.Name = other.Name;
            self.Type = other.Type;
            return self;
        }

        /// <summary>
        /// Copies timing, effect and hidden state field by field and returns self for chaining.
        /// LoopSoundUntilNext, like the sound name, is taken only when the source has a sound.
        /// </summary>
        public static SlideShowTransition CopyFrom(this SlideShowTransition self, SlideShowTransition other)
        {
            self.AdvanceOnClick = other.AdvanceOnClick;
            self.AdvanceOnTime = other.AdvanceOnTime;
            self.AdvanceTime = other.AdvanceTime;
            self.Duration = other.Duration;
            self.EntryEffect = other.EntryEffect;
            self.Hidden = other.Hidden;
            if (other.SoundEffect.Type != PpSoundEffectType.ppSoundNone)
                self.LoopSoundUntilNext = other.LoopSoundUntilNext;
            self.SoundEffect.CopyFrom(other.SoundEffect);
            self.Speed = other.Speed;
            return self;
        }

        /// <summary>
        /// Copies the notes text, the body placeholder that GetNotes reads.
        /// </summary>
        public static SlideRange CopyFrom(this SlideRange self, SlideRange other)
        {
            // Finds the body placeholder with IsNotesBody. When self has none, nothing is written;
            // when other has none, self's body is set to empty text.
            var body = self.Shapes.ToEnumerable().FirstOrDefault(IsNotesBody);
            if (body != null)
                body.TextFrame.TextRange.Text = other.Shapes.ToEnumerable().FirstOrDefault(IsNotesBody)?.TextFrame.TextRange.Text ?? "";
            return self;
        }

        private static bool IsNotesBody(Shape shape)
            => shape.Type == MOffice.MsoShapeType.msoPlaceholder &&
               shape.PlaceholderFormat.Type == PpPlaceholderType.ppPlaceholderBody;

        /// <summary>
        /// Copies into an existing slide in this order: layout-level properties, notes, then all
        /// shapes, then the transition. Failures of BackgroundStyle, Layout and Name are swallowed
        /// so the rest still copies; the other assignments let exceptions through.
        /// </summary>
        public static Slide CopyFrom(this Slide self, Slide other)
        {
            try
            {
                self.BackgroundStyle = other.BackgroundStyle;
            }
            catch (Exception)
            {
            }

            self.ColorScheme = other.ColorScheme;
            self.CustomLayout = other.CustomLayout;
            self.Design = other.Design;
            self.DisplayMasterShapes = other.DisplayMasterShapes;
            self.FollowMasterBackground = other.FollowMasterBackground;

            try
            {
                self.Layout = other.Layout;
            }
            catch (Exception)
            {
            }

            try
            {
                // Example: a source named Title gives Title_clone.
                self.Name = other.Name + "_clone";
            }
            catch (Exception)
            {
            }

            self.NotesPage.CopyFrom(other.NotesPage);

            // Shapes self already has, such as placeholders from its layout, are removed before
            // the paste so the copy does not double them.
            self.DeleteAllShapes();
            self.CopyAllShapesFrom(other);
            self.SlideShowTransition.CopyFrom(other.SlideShowTransition);

            return self;
        }

        /// <summary>
        /// Inserts the copy directly after self with the same custom layout and returns it. Parent
        /// must be a Presentation, or the cast throws InvalidCastException.
        /// </summary>
        public static Slide Clone(this Slide self)
        {
            // 自分の次の位置に作成
            var newSlide = ((PowerPoint.Presentation) self.Parent).Slides.AddSlide(self.SlideIndex + 1, self.CustomLayout);
            newSlide.CopyFrom(self);
            return newSlide;
        }

        #region Debug

        /// <summary>
        /// Two spaces per level, e.g. level 3 gives six spaces.
        /// </summary>
        private static string GetIndentString(int level)
        {
            return new string(' ', level*2);
        }

        /// <summary>
        /// Conditional on DEBUG: in builds without that symbol, calls to this method and their
        /// argument expressions are not executed.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this SoundEffect self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this SlideShowTransition self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
            try
            {
            }
            catch (Exception)
            {
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this PowerPoint.Placeholders self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
            // Interop collections start at 1, so the loop runs i = 1 through Count inclusive.
            for (var i = 1; self.Count >= i; ++i)
            {
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this Shapes self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
            for (var i = 1; self.Count >= i; ++i)
            {
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this SlideRange self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this Slide self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);

        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this AnimationSettings self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this ColorFormat self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this FillFormat self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
            try
            {
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
            }
            catch (Exception)
            {
            }

            try
            {
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
            }
            catch (Exception)
            {
                // ignored
            }

        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this TextEffectFormat self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
            try
            {
            }
            catch (Exception)
            {
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this PowerPoint.TextRange self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this Microsoft.Office.Core.TextRange2 self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this TextFrame self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this TextFrame2 self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
            try
            {
            }
            catch (Exception)
            {
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this Shape self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
            try
            {
            }
            catch (Exception)
            {
            }

            try
            {
            }
            catch (Exception)
            {
            }

            try
            {
            }
            catch (Exception)
            {
            }

            // Shapes reporting the mixed auto-shape type are walked through GroupItems, starting
            // at 1. An exception while reading the group is swallowed.
            if (self.AutoShapeType == MOffice.MsoAutoShapeType.msoShapeMixed)
            {
                try
                {
                    for (var i = 1; self.GroupItems.Count >= i; ++i)
                    {
                        var j = idt + $"GroupItems[{i}].";
                        var shape = self.GroupItems[i];

                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this PowerPoint.Timing self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
            try
            {
            }
            catch (Exception)
            {
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this AnimationBehaviors self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this PowerPoint.EffectInformation self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this PowerPoint.EffectParameters self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugPrint(this PowerPoint.Effect self, int indentLevel = 0)
        {
            var idt = GetIndentString(indentLevel);
            try
            {
            }
            catch (Exception)
            {
            }

            try
            {
            }
            catch (Exception)
            {
            }

            try
            {
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
