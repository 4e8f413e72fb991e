// Stand-in for PowerPoint's automation library (Microsoft.Office.Interop.PowerPoint): slides, their
// transitions and their animation timelines, read from the deck's slide parts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Slides : IEnumerable
    {
        private readonly Presentation _parent;
        private readonly List<Slide> _slides;

        internal Slides(Presentation parent, List<Slide> slides)
        {
            _parent = parent;
            _slides = slides;
            Renumber();
        }

        /// <summary>
        /// Inserts an empty slide at the 1-based index; the slides after it move up by one.
        /// </summary>
        public Slide AddSlide(int Index, CustomLayout pCustomLayout)
        {
            // The new slide has no shapes here, while Office fills it with the placeholders of the
            // given layout.
            var slide = new Slide(_parent, new XElement(Ooxml.P + "sld"), null) {CustomLayout = pCustomLayout};
            _slides.Insert(Index - 1, slide);
            Renumber();
            return slide;
        }

        private void Renumber()
        {
            for (var i = 0; i < _slides.Count; ++i) _slides[i].SlideIndex = i + 1;
        }

        public IEnumerator GetEnumerator() => _slides.GetEnumerator();
    }

    public class Slide
    {
        private SlideRange _notesPage;

        public object Parent { get; }
        public int SlideIndex { get; internal set; }
        public string Name { get; set; }
        public Shapes Shapes { get; }
        public SlideShowTransition SlideShowTransition { get; }
        public TimeLine TimeLine { get; }
        public MsoBackgroundStyleIndex BackgroundStyle { get; set; }
        public ColorScheme ColorScheme { get; set; } = new ColorScheme();
        /// <summary>
        /// CustomLayout, Design and ColorScheme start as new objects not read from the deck, unlike
        /// Office, which returns those the slide uses.
        /// </summary>
        public CustomLayout CustomLayout { get; set; } = new CustomLayout();
        public Design Design { get; set; } = new Design();
        public MsoTriState DisplayMasterShapes { get; set; }
        public MsoTriState FollowMasterBackground { get; set; }
        /// <summary>
        /// Always ppLayoutCustom here, whatever layout the deck names, unlike Office, which reports
        /// the slide's own layout.
        /// </summary>
        public PpSlideLayout Layout { get; set; } = PpSlideLayout.ppLayoutCustom;

        public MsoTriState HasNotesPage => _notesPage != null ? MsoTriState.msoTrue : MsoTriState.msoFalse;

        /// <summary>
        /// A slide without notes gets an empty notes page, with its body placeholder, when it is
        /// first asked for one.
        /// </summary>
        public SlideRange NotesPage => _notesPage ?? (_notesPage = new SlideRange(new Shapes(new[]
        {
            new Shape(MsoShapeType.msoPlaceholder, new PlaceholderFormat(PpPlaceholderType.ppPlaceholderBody))
        })));

        internal Slide(Presentation parent, XElement slide, XElement notes)
        {
            Parent = parent;
            var commonData = slide.Element(Ooxml.P + "cSld");
            Name = (string) commonData?.Attribute("name") ?? string.Empty;
            Shapes = new Shapes(Shape.Read(commonData?.Element(Ooxml.P + "spTree")));
            if (notes != null)
                _notesPage = new SlideRange(new Shapes(Shape.Read(notes.Element(Ooxml.P + "cSld")?.Element(Ooxml.P + "spTree"))));
            SlideShowTransition = new SlideShowTransition(slide);
            TimeLine = new TimeLine(slide.Element(Ooxml.P + "timing"));
            DisplayMasterShapes = (bool?) slide.Attribute("showMasterSp") ?? true ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            FollowMasterBackground = commonData?.Element(Ooxml.P + "bg") == null ? MsoTriState.msoTrue : MsoTriState.msoFalse;
        }

        internal static Slide Read(Presentation parent, ZipArchive package, string part)
        {
            var notesPart = Ooxml.Relationships(package, part).FirstOrDefault(o => o.Type.EndsWith("/notesSlide")).Part;
            return new Slide(parent, Ooxml.Load(package, part), notesPart == null ? null : Ooxml.Load(package, notesPart));
        }
    }

    public class SlideRange
    {
        public Shapes Shapes { get; }

        internal SlideRange(Shapes shapes)
        {
            Shapes = shapes;
        }
    }

    public class SlideShowTransition
    {
        private static readonly Dictionary<string, PpTransitionSpeed> Speeds = new Dictionary<string, PpTransitionSpeed>
        {
            {"slow", PpTransitionSpeed.ppTransitionSpeedSlow},
            {"med", PpTransitionSpeed.ppTransitionSpeedMedium},
            {"fast", PpTransitionSpeed.ppTransitionSpeedFast},
        };

        public MsoTriState Hidden { get; set; }
        public MsoTriState AdvanceOnClick { get; set; }
        public MsoTriState AdvanceOnTime { get; set; }
        public float AdvanceTime { get; set; }
        public float Duration { get; set; }
        public PpEntryEffect EntryEffect { get; set; }
        public MsoTriState LoopSoundUntilNext { get; set; }
        public SoundEffect SoundEffect { get; } = new SoundEffect();
        public PpTransitionSpeed Speed { get; set; }

        /// <summary>
        /// Reads the slide's show attribute and its transition; a transition's first child other
        /// than its sound names the entry effect.
        /// </summary>
        internal SlideShowTransition(XElement slide)
        {
            var transition = slide.Descendants(Ooxml.P + "transition").FirstOrDefault();
            Hidden = (bool?) slide.Attribute("show") == false ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            AdvanceOnClick = (bool?) transition?.Attribute("advClick") == false ? MsoTriState.msoFalse : MsoTriState.msoTrue;
            var advanceTime = (int?) transition?.Attribute("advTm");
            AdvanceOnTime = advanceTime.HasValue ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            AdvanceTime = (advanceTime ?? 0) / 1000f;
            Speed = Speeds[(string) transition?.Attribute("spd") ?? "fast"];
            Duration = (int?) transition?.Attribute(Ooxml.P14 + "dur") / 1000f
                       ?? (Speed == PpTransitionSpeed.ppTransitionSpeedSlow ? 1f : Speed == PpTransitionSpeed.ppTransitionSpeedMedium ? 0.75f : 0.5f);
            var effect = transition?.Elements().FirstOrDefault(o => o.Name.LocalName != "sndAc" && o.Name.LocalName != "extLst");
            PpEntryEffect entryEffect;
            EntryEffect = effect == null ? PpEntryEffect.ppEffectNone
                : Enum.TryParse("ppEffect" + effect.Name.LocalName, true, out entryEffect) ? entryEffect : PpEntryEffect.ppEffectMixed;
            var startSound = transition?.Element(Ooxml.P + "sndAc")?.Element(Ooxml.P + "stSnd");
            SoundEffect.Type = startSound != null ? PpSoundEffectType.ppSoundFile
                : transition?.Element(Ooxml.P + "sndAc")?.Element(Ooxml.P + "endSnd") != null ? PpSoundEffectType.ppSoundStopPrevious
                : PpSoundEffectType.ppSoundNone;
            SoundEffect.Name = (string) startSound?.Element(Ooxml.P + "snd")?.Attribute("name") ?? string.Empty;
            LoopSoundUntilNext = (bool?) startSound?.Attribute("loop") == true ? MsoTriState.msoTrue : MsoTriState.msoFalse;
        }
    }

    public class SoundEffect
    {
        public string Name { get; set; }
        public PpSoundEffectType Type { get; set; }
    }

    public class TimeLine
    {
        private static readonly Dictionary<string, MsoAnimTriggerType> Triggers = new Dictionary<string, MsoAnimTriggerType>
        {
            {"clickEffect", MsoAnimTriggerType.msoAnimTriggerOnPageClick},
            {"withEffect", MsoAnimTriggerType.msoAnimTriggerWithPrevious},
            {"afterEffect", MsoAnimTriggerType.msoAnimTriggerAfterPrevious},
        };

        /// <summary>
        /// Only the main sequence is read; Office's TimeLine also offers InteractiveSequences for
        /// shape-click triggers, which have no counterpart here.
        /// </summary>
        public Sequence MainSequence { get; }

        /// <summary>
        /// The main sequence holds the effects under the mainSeq node, in document order.
        /// </summary>
        internal TimeLine(XElement timing)
        {
            var mainSequence = timing?.Descendants(Ooxml.P + "cTn").FirstOrDefault(o => (string) o.Attribute("nodeType") == "mainSeq");
            MainSequence = new Sequence((mainSequence?.Descendants(Ooxml.P + "cTn") ?? Enumerable.Empty<XElement>())
                .Where(o => Triggers.ContainsKey((string) o.Attribute("nodeType") ?? ""))
                .Select(o => new Effect(new Timing(Triggers[(string) o.Attribute("nodeType")], o)))
                .ToList());
        }
    }

    public class Sequence : IEnumerable
    {
        private readonly List<Effect> _effects;

        internal Sequence(List<Effect> effects)
        {
            _effects = effects;
        }

        public int Count => _effects.Count;

        public IEnumerator GetEnumerator() => _effects.GetEnumerator();
    }

    public class Effect
    {
        /// <summary>
        /// Only timing is kept; the effect's shape and kind, which Office's Effect also exposes,
        /// are not read.
        /// </summary>
        public Timing Timing { get; }

        internal Effect(Timing timing)
        {
            Timing = timing;
        }
    }

    /// <summary>
    /// Times in seconds; the deck gives them in milliseconds and a repeat count in thousandths.
    /// </summary>
    public class Timing
    {
        public MsoAnimTriggerType TriggerType { get; }
        public float TriggerDelayTime { get; }
        public float Duration { get; }
        public int RepeatCount { get; }
        public float RepeatDuration { get; }

        /// <summary>
        /// The effect lasts until its last behaviour ends.
        /// </summary>
        internal Timing(MsoAnimTriggerType triggerType, XElement effect)
        {
            TriggerType = triggerType;
            TriggerDelayTime = Seconds(StartDelay(effect));
            Duration = effect.Descendants(Ooxml.P + "cTn")
                .Select(o => Seconds(StartDelay(o)) + Seconds(o.Attribute("dur")))
                .DefaultIfEmpty(0f).Max();
            int repeatCount;
            RepeatCount = int.TryParse((string) effect.Attribute("repeatCount"), out repeatCount) ? repeatCount / 1000 : 1;
            RepeatDuration = Seconds(effect.Attribute("repeatDur"));
        }

        private static XAttribute StartDelay(XElement timeNode)
            => timeNode.Element(Ooxml.P + "stCondLst")?.Element(Ooxml.P + "cond")?.Attribute("delay");

        private static float Seconds(XAttribute milliseconds)
        {
            int value;
            return int.TryParse((string) milliseconds, out value) ? value / 1000f : 0f;
        }
    }
}
